/*
 * Drives the loading overlay through three states: fade in, idle while the next content loads, and
 * fade out. The overlay survives scene loads. On entering idle it can swap the level, then waits
 * until OnTransitionCompleted arrives and a minimum delay has passed. During fade out it waits for
 * SetCompleted, then marks the transition done, hides the loading screen and dispatches
 * OnTransitionOutCompleted.
 */
using UnityEngine;
using FrimaEngine;

namespace toa
{
	public class ScreenTransition : UIScreen 
	{
		/// <summary>
		/// Per-transition options: whether idle should load the scene mapped to the current scene,
		/// and whether the loading icon is shown.
		/// </summary>
		public struct SScreenConfig
		{
			public bool mIsNeedSceneChange;
			public bool mIsShowLoadingIcon;

			public SScreenConfig(bool aIsNeedSceneChange, bool aIsShowLoadingIcon)
			{
				this.mIsNeedSceneChange = aIsNeedSceneChange;
				this.mIsShowLoadingIcon = aIsShowLoadingIcon;
			}
		}

		private enum EStateLoading 
		{
			FadeIn,
			Idle,
			FadeOut,
		}

		[SerializeField]
		private RectTransform m_LoadingIconTransform;

		//seconds
		[SerializeField]
		private float m_MinIdleDelay;

		private float mElapsedTime;
		/// <summary>
		/// Set by SetCompleted. It is read only in fade out, where it is cleared so the finishing
		/// steps run once.
		/// </summary>
		private bool mIsEventCompletedReceived;

		/// <summary>
		/// Becomes true when OnTransitionCompleted arrives, dispatched by a screen such as
		/// ScreenPvp once it is set up.
		/// </summary>
		private bool mIsLoadingCompleted;
		private UIScreenAnimator mScreenAnimator;
		/// <summary>
		/// The default is no scene change and a visible icon, used when InitInfos is not called.
		/// </summary>
		private SScreenConfig mScreenConfig = new SScreenConfig(false, true);

		private StateMachine mStateMachine;

		/// <summary>
		/// Registers an enter and an update handler for each state, then starts in fade in.
		/// </summary>
		public void Awake()
		{
			this.mScreenAnimator = GetComponent<UIScreenAnimator>();

			this.mStateMachine = new StateMachine();
			this.mStateMachine.Register(EStateLoading.FadeIn, EStateAction.OnEnter, new System.Action(this.StateFadeInEnter));
			this.mStateMachine.Register(EStateLoading.FadeIn, EStateAction.Update, new System.Action(this.StateFadeInUpdate));
			this.mStateMachine.Register(EStateLoading.Idle, EStateAction.OnEnter, new System.Action(this.StateIdleEnter));
			this.mStateMachine.Register(EStateLoading.Idle, EStateAction.Update, new System.Action(this.StateIdleUpdate));
			this.mStateMachine.Register(EStateLoading.FadeOut, EStateAction.OnEnter, new System.Action(this.StateFadeOutEnter));
			this.mStateMachine.Register(EStateLoading.FadeOut, EStateAction.Update, new System.Action(this.StateFadeOutUpdate));
			this.mStateMachine.ChangeState(EStateLoading.FadeIn, false);

			DontDestroyOnLoad(base.gameObject);
		}

		/// <summary>
		/// Expects an SScreenConfig. Start reads the config, so it must arrive before Start for the
		/// icon setting to apply.
		/// </summary>
		public override void InitInfos(object aScreenConfig)
		{
			this.mScreenConfig = (SScreenConfig)aScreenConfig;
		}

		public void SetCompleted()
		{
			this.mIsEventCompletedReceived = true;
		}

		public void Start()
		{
			this.mIsLoadingCompleted = false;
			this.m_LoadingIconTransform.gameObject.SetActive(this.mScreenConfig.mIsShowLoadingIcon);
		}

		public void Update()
		{
			if (this.mStateMachine != null)
			{
				this.mStateMachine.Update();
			}
		}

		private void OnTransitionCompleted()
		{
			this.mIsLoadingCompleted = true;
			MonoSingleton<EventManager>.Instance.RemoveListener(EGlobalEvent.OnTransitionCompleted, new System.Action(this.OnTransitionCompleted));
		}

		private void StateFadeInEnter()
		{
			// Listening starts on fade in, so a completion event sent before that is not seen.
			MonoSingleton<EventManager>.Instance.AddListener(EGlobalEvent.OnTransitionCompleted, new System.Action(this.OnTransitionCompleted));
		}

		private void StateFadeInUpdate()
		{
			// Fade in ends when animator layer 0 reaches the state named "Idle".
			if (mScreenAnimator.m_Animator.GetCurrentAnimatorStateInfo(0).IsName("Idle"))
			{
				mStateMachine.ChangeState(EStateLoading.Idle, false);
			}
		}

		private void StateFadeOutEnter()
		{
			mScreenAnimator.m_Animator.SetBool("FadeOut", true);
		}

		private void StateFadeOutUpdate()
		{
			if (mIsEventCompletedReceived)
			{
				mIsEventCompletedReceived = false;

				MonoSingleton<SceneManager>.Instance.SetTransitionCompleted();
				MonoSingleton<SceneManager>.Instance.HideScreen(EScreen.SCREEN_Loading);
				MonoSingleton<EventManager>.Instance.Dispatch(EGlobalEvent.OnTransitionOutCompleted);
			}
		}

		private void StateIdleEnter()
		{
			mElapsedTime = 0.0f;

			// The level loaded is the scene mapped to SceneManager's current scene.
			if (mScreenConfig.mIsNeedSceneChange)
			{
				ScreenManager.Instance.ChangeLevel(SceneMap.GetValue(MonoSingleton<SceneManager>.Instance.CurrentScene).m_Scene);
			}

			MonoSingleton<EventManager>.Instance.Dispatch(EGlobalEvent.OnLoadingIdle);
			// Pending cache actions are flushed and popups cleared while the screen is covered.
			MonoSingleton<CacheManager>.Instance.FlushActions();
			MonoSingleton<PopupManager>.Instance.ClearPopup();
		}

		private void StateIdleUpdate()
		{
			this.mElapsedTime += Time.deltaTime;
			// Both conditions must hold, so even a quick load keeps the overlay for m_MinIdleDelay
			// seconds.
			if (mIsLoadingCompleted && this.mElapsedTime >= m_MinIdleDelay)
			{
				this.mStateMachine.ChangeState(EStateLoading.FadeOut, false);
			}
		}
	}
}
