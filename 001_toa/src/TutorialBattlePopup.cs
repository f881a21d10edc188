/*
 * Popup screen that stores a tutorial bubble id from InitInfos and, after a half-second delay,
 * starts its bubble manager with it unless the manager is already initialized.
 */
using UnityEngine;
using FrimaEngine;

public class TutorialBattlePopup : UIScreen
{
	[SerializeField]
	private TutorialBubbleManager m_BubbleManager;

	private ETutorialBubble mTutorialBubble;

	public override void InitInfos(object aInfos)
	{
		mTutorialBubble = (ETutorialBubble)(int)aInfos;
	}

	public void Start()
	{
		if (!m_BubbleManager.IsInitialized)
		{
			StartCoroutine(InitScreen());
		}
	}

	private System.Collections.IEnumerator InitScreen()
	{
		yield return new WaitForSeconds(0.5f);

		m_BubbleManager.Init(mTutorialBubble);
	}
}
