/*
 * Drives a tutorial bubble's Animator through bool parameters named after its state enum, clearing
 * the previous one so only the last state set stays true. It also exposes the inspector-set next
 * bubble, the close-on-click flag and an idle check.
 */
using UnityEngine;
using FrimaEngine;

public class BubbleButton : UnityBehaviour
{
	private enum EBubbleState
	{
		Pressed,
		Normal,
		isVisible,
		None
	}

	[SerializeField]
	private Animator m_ButtonAnimator;

	[SerializeField]
	private ETutorialBubble m_NextTutorialBubble;

	[SerializeField]
	private bool m_IsClosedOnClick;

	private EBubbleState mState = EBubbleState.None;

	public void CloseBubble()
	{
		// None is the starting value and has no matching Animator parameter, so it is never
		// cleared.
		if (mState != EBubbleState.None)
		{
			m_ButtonAnimator.SetBool(mState.ToString(), false);
		}

		mState = EBubbleState.Pressed;
		m_ButtonAnimator.SetBool(mState.ToString(), true);
	}

	public void DisplayBubble()
	{
		if (mState != EBubbleState.None)
		{
			m_ButtonAnimator.SetBool(mState.ToString(), false);
		}

		mState = EBubbleState.isVisible;
		m_ButtonAnimator.SetBool(mState.ToString(), true);
	}

	public ETutorialBubble GetNextBubbleToDisplay()
	{
		return m_NextTutorialBubble;
	}

	public bool IsClosedOnClick()
	{
		return m_IsClosedOnClick;
	}

	public bool IsReady()
	{
		// Ready only when Animator layer 1, not the base layer, is in the state named Idle.
		return m_ButtonAnimator.GetCurrentAnimatorStateInfo(1).IsName("Idle");
	}
}
