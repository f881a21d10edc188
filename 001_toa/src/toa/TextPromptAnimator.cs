using TMPro;
using UnityEngine;

namespace toa
{
	/// <summary>
	/// Short text prompt of the battle HUD (cards left, not enough essence): ShowText writes the
	/// text and replays the prompt's "Show" animation, which fades it in and out by itself.
	/// </summary>
	public class TextPromptAnimator : MonoBehaviour
	{
		private const string SHOW_TRIGGER = "Show";

		[SerializeField]
		private Animator m_Animator;
		[SerializeField]
		private TextMeshProUGUI m_Text;

		/// <summary>
		/// A prompt shown again while still playing restarts with the new text.
		/// </summary>
		public void ShowText(string aText)
		{
			m_Text.text = aText;

			if (!gameObject.activeSelf)
			{
				gameObject.SetActive(true);
			}

			if (m_Animator != null && m_Animator.isInitialized)
			{
				m_Animator.SetTrigger(SHOW_TRIGGER);
			}
		}
	}
}
