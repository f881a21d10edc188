/*
 * Drives an Animator from Unity pointer events through a small state machine kept in mState.
 * Entering moves Normal to Highlighted, pressing moves Highlighted to Pressed, releasing moves
 * Pressed back to Normal, and exiting returns Highlighted or Pressed to Normal. Each move fires
 * the matching trigger name on m_Animator unless that name is null or empty. Events that arrive in
 * any other state are ignored.
 */
using UnityEngine;

using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.Assertions;
using UnityEngine.Animations;
using UnityEngine.EventSystems;

namespace toa
{
public class AnimatedButton : UIBehaviour, IPointerClickHandler,
                                           IPointerDownHandler,
                                           IPointerUpHandler,
                                           IPointerEnterHandler,
                                           IPointerExitHandler
{
    protected enum EButtonState
    {
        Normal,
        Highlighted,
        Pressed,
        Disabled,
        Selected
    }

    /// <summary>
    /// Starts at Normal, so a press does nothing until the pointer has entered, because
    /// OnPointerDown acts only from Highlighted.
    /// </summary>
    protected EButtonState mState = EButtonState.Normal;

    [SerializeField]
    protected Animator m_Animator;

    [SerializeField]
    protected string m_NormalTrigger = "Normal";

    [SerializeField]
    protected string m_HighlightedTrigger = "Highlighted";

    [SerializeField]
    protected string m_PressedTrigger = "Pressed";

    [SerializeField]
    protected string m_DisabledTrigger = "Disabled";

    [SerializeField]
    protected string m_SelectedTrigger = "Selected";

    public virtual void OnPointerClick(PointerEventData eventData)
    {
    }

    public virtual void OnPointerDown(PointerEventData eventData)
    {
        if (mState == EButtonState.Highlighted)
        {
            if (string.IsNullOrEmpty(m_PressedTrigger) == false)
                m_Animator.SetTrigger(m_PressedTrigger);

            mState = EButtonState.Pressed;
        }
    }

    public virtual void OnPointerUp(PointerEventData eventData)
    {
        // Releasing returns to Normal rather than Highlighted. With the pointer still over the
        // button, the next press is ignored until another enter event arrives.
        if (mState == EButtonState.Pressed)
        {
            if (string.IsNullOrEmpty(m_NormalTrigger) == false)
                m_Animator.SetTrigger(m_NormalTrigger);
            
            mState = EButtonState.Normal;
        }
    }

    public virtual void OnPointerEnter(PointerEventData eventData)
    {
        if (mState == EButtonState.Normal)
        {
            if (string.IsNullOrEmpty(m_HighlightedTrigger) == false)
                m_Animator.SetTrigger(m_HighlightedTrigger);

            mState = EButtonState.Highlighted;
        }
    }

    public virtual void OnPointerExit(PointerEventData eventData)
    {
        // Leaving while pressed also resets to Normal, so a later pointer-up finds no Pressed
        // state and fires nothing.
        if (mState == EButtonState.Highlighted || mState == EButtonState.Pressed)
        {
            if (string.IsNullOrEmpty(m_NormalTrigger) == false)
                m_Animator.SetTrigger(m_NormalTrigger);

            mState = EButtonState.Normal;
        }
    }
}
}
