using UnityEngine;
using FrimaEngine;

/// <summary>
/// Hint bubbles of the tutorial popup, one BubbleButton per ETutorialBubble (m_Bubbles is
/// indexed by the bubble's value). Init shows the first bubble; a press on the shown bubble, or
/// OnNextTutoBubble, closes it and shows the bubble it names as next, unless it is set to
/// close on click, in which case it only closes. A press on USE_YOUR_ESSENCE opens the essence
/// upgrade hint.
/// </summary>
public class TutorialBubbleManager : MonoBehaviour
{
	[SerializeField]
	private BubbleButton[] m_Bubbles;

	/// <summary>
	/// Bubbles whose press also moves the tutorial to its next step (the first battle's essence
	/// hint: its step ends when the player has read it).
	/// </summary>
	[SerializeField]
	private ETutorialBubble[] m_NextStepBubbles;

	private BubbleButton mCurrentBubble;

	public bool IsInitialized { get; private set; }

	public void Init(ETutorialBubble aBubble)
	{
		if (!IsInitialized)
		{
			IsInitialized = true;
			MonoSingleton<EventManager>.Instance.AddListener(EGlobalEvent.OnNextTutoBubble, OnNextTutoBubble);
		}

		Display(aBubble);
	}

	/// <summary>
	/// Press on the shown bubble. Ignored while its animation has not settled.
	/// </summary>
	public void OnBubblePressed()
	{
		if (mCurrentBubble != null && mCurrentBubble.IsReady())
		{
			int lIndex = System.Array.IndexOf(m_Bubbles, mCurrentBubble);
			NextBubble();
			if (m_NextStepBubbles != null && System.Array.IndexOf(m_NextStepBubbles, (ETutorialBubble)lIndex) >= 0)
			{
				MonoSingleton<toa.TutorialManager>.Instance.NextStep();
			}
			else if ((ETutorialBubble)lIndex == ETutorialBubble.USE_YOUR_ESSENCE)
			{
				// The second battle's essence hint read: the HUD lifts the tank above its blocker
				// with the tap finger on it; the upgrade then moves the tutorial on.
				MonoSingleton<EventManager>.Instance.Dispatch(EGlobalEvent.OnUpgradeTutorial, true);
			}
		}
	}

	private void OnDestroy()
	{
		if (IsInitialized && MonoSingleton<EventManager>.IsInstantiated)
		{
			MonoSingleton<EventManager>.Instance.RemoveListener(EGlobalEvent.OnNextTutoBubble, OnNextTutoBubble);
		}
	}

	private void OnNextTutoBubble()
	{
		NextBubble();
	}

	private void NextBubble()
	{
		if (mCurrentBubble == null)
		{
			return;
		}

		BubbleButton lBubble = mCurrentBubble;
		Close(lBubble);
		mCurrentBubble = null;

		if (!lBubble.IsClosedOnClick())
		{
			Display(lBubble.GetNextBubbleToDisplay());
		}
	}

	private void Display(ETutorialBubble aBubble)
	{
		int lIndex = (int)aBubble;
		if (lIndex < 0 || lIndex >= m_Bubbles.Length || m_Bubbles[lIndex] == null)
		{
			return;
		}

		if (mCurrentBubble != null && mCurrentBubble != m_Bubbles[lIndex])
		{
			Close(mCurrentBubble);
		}

		mCurrentBubble = m_Bubbles[lIndex];
		// Bubbles not shown are inactive (their hidden animation state).
		mCurrentBubble.gameObject.SetActive(true);
		mCurrentBubble.DisplayBubble();
	}

	private void Close(BubbleButton aBubble)
	{
		aBubble.CloseBubble();
		aBubble.gameObject.SetActive(false);
	}
}
