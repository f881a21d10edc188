using UnityEngine;

namespace toa
{
	/// <summary>
	/// Tutorial blocker made of its own canvas: while enabled, it covers the screen and catches
	/// every touch, except on objects put on the "Tutorial" layer, which are drawn and touched
	/// above it.
	/// </summary>
	public class TutorialBlockerCanvas : MonoBehaviour
	{
		[SerializeField]
		private GameObject m_Blocker;

		/// <summary>
		/// Shows the blocker when aIsEnabled is true and hides it otherwise.
		/// </summary>
		public void EnableTutorial(bool aIsEnabled)
		{
			m_Blocker.SetActive(aIsEnabled);
		}

		public void DisableTutorial()
		{
			EnableTutorial(false);
		}
	}
}
