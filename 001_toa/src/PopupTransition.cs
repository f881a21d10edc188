/*
 * Plays a popup's show and hide animation through the Animator bool "isVisible", then hides the
 * screen once the hide animation ends. Awake subscribes to the global transition-out event and
 * registers the screen with the scene manager, and Start sets the bool to show. When the event
 * names this component's screen, the bool is cleared and a coroutine waits for the Hidden state
 * before it asks the scene manager to hide the screen. OnDestroy removes the listener.
 */
using System.Collections;
using UnityEngine;
using FrimaEngine;
using toa;

public class PopupTransition : UnityBehaviour
{
    [SerializeField]
    private EScreen m_Screen;
    [SerializeField]
    private Animator m_TransitionAnimator;

    public void Awake()
    {
        MonoSingleton<EventManager>.Instance.AddListener<EScreen>(EGlobalEvent.OnPlayTransitionOut, PlayTransitionOut);

        MonoSingleton<SceneManager>.Instance.AddTransitionInRegister(m_Screen);
    }

    public void Start()
    {
        PlayTransitionIn();
    }

    private void PlayTransitionIn()
    {
        if(m_TransitionAnimator.isInitialized)
        {
            m_TransitionAnimator.SetBool("isVisible", true);
        }
    }

    private void PlayTransitionOut(EScreen aScreenToClose)
    {
        // Every popup gets the same event, so the screen check stops other popups from closing.
        if (m_TransitionAnimator.isInitialized && m_Screen == aScreenToClose)
        {
            m_TransitionAnimator.SetBool("isVisible", false);
            StartCoroutine(TransitionOut());
        }
    }

    private IEnumerator TransitionOut()
    {
        // Polls layer 0 once per frame. If the controller never reaches a state named Hidden,
        // HideScreen is never called.
        while (!m_TransitionAnimator.GetCurrentAnimatorStateInfo(0).IsName("Hidden"))
        {
            yield return null;
        }
        MonoSingleton<SceneManager>.Instance.HideScreen(m_Screen);
    }

    public void OnDestroy()
    {
        MonoSingleton<EventManager>.Instance.RemoveListener<EScreen>(EGlobalEvent.OnPlayTransitionOut, PlayTransitionOut);
    }
}
