using UnityEngine;
using System.Collections;
using System.Collections.Generic;

using FrimaEngine;
using toa;
public class ApplicationStarter : UnityBehaviour {
	public RDataLauncher m_RDataLauncher;
	[SerializeField]
	private RoutingServiceHandler m_RoutingServiceHandler;
	
	void OnConnectionSuccess ()
	{
		LoadModules();
	}
	
	void LoadModules()
	{
		MonoSingleton<DataManager>.Instance.Load(OnModuleLoaded);
		// Configuration loading starts right after the data load but is not awaited by
		// OnModuleLoaded.
		MonoSingleton<ParameterManager>.Instance.LoadConfigurations();
	}

	void OnModuleLoaded ()
	{
		MonoSingleton<EventManager>.Instance.Dispatch(EGlobalEvent.OnLoadingComplete);
		MonoSingleton<SceneManager>.Instance.HideScreen(EScreen.SCREEN_TitleLoading);

		MonoSingleton<TutorialManager>.Instance.SceneSelection();

		// The finishLoading step is sent only while the tutorial has not started.
		if (MonoSingleton<TutorialManager>.Instance.Step == TutorialManager.ETutorialStep.STEP_FACTION_SELECTION) 
		{
			MonoSingleton<DeltaDNAManager>.Instance.SendFTUECompletedStep(EAnalyticTutorialStep.finishLoading, "None");
		}

	}
	
	void OnManagersLoaded (object		aAbstractLauncher)
	{
		// Unsubscribes first so the preload runs only once, even if the launcher raises the event
		// again.
		m_RDataLauncher.OnTargetsLaunched -= OnManagersLoaded;
		StartCoroutine(PreloadingGame());
	}
	
	IEnumerator PreloadingGame ()
	{
		List<RDataAndEnum<SoundCategory>> toLoad = new List<RDataAndEnum<SoundCategory>>() { ESoundBankMap.GetValue(SoundBank.MainMusic),
																							 ESoundBankMap.GetValue(SoundBank.SFX)};
		// Music and SFX banks must finish loading before the server connection starts.
		yield return MonoSingleton<AudioManager>.Instance.LoadSoundBanks(toLoad);

		ServerConnection ();
	}

	void ServerConnection()
	{
		// With no network, nothing is registered or subscribed. The popup's button calls
		// ServerConnection again, so retries repeat until reachability returns.
		if(Application.internetReachability != NetworkReachability.NotReachable)
		{
			MonoSingleton<DataManager>.Instance.RegisterModules();
			MonoSingleton<ConnectionManager>.Instance.ConnectionHandler.OnConnectionSuccess += OnConnectionSuccess;
			m_RoutingServiceHandler.ConnectToRoutingService(OnRoutingServerResponse);

			// Get Session Status from APNS launch
			bool isStartFromPushNotifications = false;
			// Android-only calls. A launch from a push notification is known by the
			// "fromNotification" extra on the starting intent.
#if UNITY_ANDROID && !UNITY_EDITOR
			var actUnityClass = new AndroidJavaClass("com.unity3d.player.UnityPlayer"); 
			var currActivity = actUnityClass.GetStatic<AndroidJavaObject>("currentActivity"); 
			var intent = currActivity.Call<AndroidJavaObject>("getIntent");
			isStartFromPushNotifications = intent.Call<bool>("hasExtra", "fromNotification");
#endif

			MonoSingleton<DeltaDNAManager>.Instance.SendGameStart(isStartFromPushNotifications);
		}
		else
		{
			ShowNoInternetPopup ();
		}
	}

	void ShowNoInternetPopup()
	{
		string popupTitle = I2.Loc.ScriptLocalization.Get("UI/POPUP/POPUP_NoConnection_Title");
		string popupDesc = I2.Loc.ScriptLocalization.Get("UI/POPUP/POPUP_NoConnection_Desc");
		string ButtonText = I2.Loc.ScriptLocalization.Get("UI/BUTTON/BTN_TryAgain");
		MonoSingleton<SceneManager>.Instance.ShowPopupText(EPopupStyle.Ok, popupTitle,popupDesc , OnRetryConnection, ButtonText );
	}

	void OnRetryConnection(EDialogResult aAnswer)
	{
		ServerConnection ();
	}
	
	void OnRoutingServerResponse(bool mIsASuccess)
	{
		// On failure nothing is shown or retried here.
		if(mIsASuccess)
		{
 			string serverDns = MonoSingleton<ToaConfiguration>.Instance.GetGameServerDNS();
			string port = MonoSingleton<ToaConfiguration>.Instance.GetPort();
			bool useSSL = MonoSingleton<ToaConfiguration>.Instance.CanUseSSL();

			//Hardcode useSSL to TRUE since TOA has always been using it regardless of port.
			useSSL = true;

			MonoSingleton<ConnectionManager>.Instance.Connect(serverDns, port, useSSL);
			MonoSingleton<SceneManager>.Instance.ShowScreen(EScreen.SCREEN_TitleLoading, true);
		}
	}
	
	void Start () 
	{
		GameObject refConsole = GameObject.Find("DebugConsole");
		
		Input.multiTouchEnabled = false;
		
		if(refConsole != null) { refConsole.SetActive(false); }
		Screen.sleepTimeout = SleepTimeout.NeverSleep;
		
		// Saved user info is loaded before any manager runs, since later code reads
		// UserSavedInfo.mCurrent.
		UserSavedInfo.Load();


		m_RDataLauncher.OnTargetsLaunched += OnManagersLoaded;
	}
}
