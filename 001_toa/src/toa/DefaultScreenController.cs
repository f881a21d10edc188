/*
 * Shows a configured screen when this object wakes and hides it on destroy, and lazily creates one
 * static filter shared by all instances.
 */
using FrimaEngine;
using UnityEngine;

namespace toa
{
	public class DefaultScreenController : UnityBehaviour
	{
		[SerializeField]
		private EScreen				m_DefaultScreen;
		
		static private ToaFilter	mFilter;
		static public ToaFilter		Filter
		{
			get
			{
				if (mFilter == null)
				mFilter = new ToaFilter();
				return mFilter;
			}
		}
		
		public void Awake()
		{
			MonoSingleton<SceneManager>.Instance.ShowScreen(m_DefaultScreen, true);
		}
		
		public void OnDestroy()
		{
			// The screen is hidden only while the scene manager is still instantiated during
			// teardown.
			if (MonoSingleton<SceneManager>.IsInstantiated)
				MonoSingleton<SceneManager>.Instance.HideScreen(m_DefaultScreen);
			base.OnDestroy();
		}
	}
}
