/*
 * Drives the title loading bar from global events. Each progress event adds its share of
 * m_LoadingSteps to a 0–100 percentage, and the completion event fills the slider.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

using FrimaEngine;


namespace toa
{
	public class ScreenLoadingTitle : ToaUIScreen
	{
		[SerializeField] private TextMeshProUGUI m_LoadingText;
		[SerializeField] private Slider m_LoadingProgress;

		private float mCurrentProgression;

		/// <summary>
		/// Must hold the total step count before the first progress event arrives, since each
		/// increment is divided by it.
		/// </summary>
		public static int m_LoadingSteps = 0; // Nb steps to load the game

		public void Awake()
		{
			mCurrentProgression = 0;
			DisplayProgression();

			MonoSingleton<EventManager>.Instance.AddListener<int>( EGlobalEvent.OnLoadingProgressed, IncreaseLoadingProgression );
			MonoSingleton< EventManager >.Instance.AddListener( EGlobalEvent.OnLoadingComplete, LoadingComplete );
		}

		protected override void Start()
		{
			base.Start();
			MonoSingleton<FrimaEngine.AudioManager>.Instance.PlaySound( ESfx.SFX_Intro.ToString() );
		}


		public void OnDestroy()
		{
			base.OnDestroy();
			MonoSingleton<EventManager>.Instance.RemoveListener<int>( EGlobalEvent.OnLoadingProgressed, IncreaseLoadingProgression );
			MonoSingleton<EventManager>.Instance.RemoveListener( EGlobalEvent.OnLoadingComplete, LoadingComplete );
		}

		private void IncreaseLoadingProgression( int aProgression )
		{
			// Example: with 4 steps, a progress of 1 adds 25 points, and the slider shows 0.25
			// after that event.
			float progressionIncrease = ((float)aProgression / ScreenLoadingTitle.m_LoadingSteps) * 100;
			mCurrentProgression += progressionIncrease;
			DisplayProgression();
		}

		private void LoadingComplete()
		{
			m_LoadingProgress.value = 1;
			MonoSingleton< EventManager >.Instance.RemoveListener( EGlobalEvent.OnLoadingComplete, LoadingComplete );
		}

		private void DisplayProgression()
		{
			// Scales the 0–100 percentage down to a 0–1 slider value.
			m_LoadingProgress.value = mCurrentProgression/100;
		}
	}
}
