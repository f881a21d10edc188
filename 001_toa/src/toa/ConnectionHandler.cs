/*
 * Drives the client's connection lifecycle from ConnectionManager events. On success it registers
 * assemblies, sets up versioning loaders and requests the census and templates. After the
 * templates load, it signs in to the Play Games social platform and then logs in, or logs in
 * again, through the authentication module. Actions queued while offline run in order after a
 * completed login, and then OnConnectionSuccess fires. A failure or drop shows a retry popup,
 * whose OK goes through the routing service and then connects to the configured game server, which
 * restarts the chain. Init must run first so the ConnectionManager handlers are attached.
 */
using System.Linq;

using UnityEngine;
using System.Collections.Generic;

using allalor.common.patterns;
using allalor.common.log;
using allalor.common.typeregistry;
using FrimaEngine;
using toa.entity.factory;
using com.garrarel.snowstorm.core.module;
using com.garrarel.snowstorm.core.module.versioning;
using com.garrarel.snowstorm.versioning;
using com.garrarel.snowstorm.versioning.census;
using com.garrarel.snowstorm.versioning.unity.loaders;
using com.garrarel.snowstorm.versioning.unity.loaders.scripts;
using com.garrarel.snowstorm.template;
using com.garrarel.snowstorm.template.loaders;
using com.garrarel.snowstorm.toa.module.authentication;
using com.garrarel.snowstorm.communication;
using com.garrarel.snowstorm.communication.exceptions;
using com.garrarel.snowstorm.communication.channel.easy;
using com.garrarel.snowstorm.communication.channel.factory;
using com.garrarel.snowstorm.communication.channel;
using com.garrarel.snowstorm.communication.messaging;
using com.garrarel.snowstorm.communication.messaging.exceptions;
using com.garrarel.snowstorm.communication.messaging.timeout;
using com.garrarel.snowstorm.communication.routing;
using com.garrarel.snowstorm.communication.routing.easy;
using com.garrarel.snowstorm.communication.routing.exceptions;

using GooglePlayGames;
using GooglePlayGames.BasicApi;

namespace toa
{
    public class ConnectionHandler : UnityBehaviour
    {
        /// <summary>
        /// Passed to TemplateLoader as its archive flag and its parallelism.
        /// </summary>
        private const bool LOAD_ARCHIVED_TEMPLATES = false;
        private const ushort TEMPLATE_LOADING_PARALLELISM = 5;

        /// <summary>
        /// Shared parameterless signature of every public event below.
        /// </summary>
        public delegate void OnConnectionEvent();

        /// <summary>
        /// Actions waiting for the next completed login. OnLoginComplete runs them in insertion
        /// order and then clears the list.
        /// </summary>
        private List<BaseToaAction> mReconnectionQueue = new List<BaseToaAction>();

        /// <summary>
        /// RetryConnection asks this handler for a routing response before any game server
        /// connection is attempted.
        /// </summary>
        [SerializeField]
        public RoutingServiceHandler m_RoutingServiceHandler;

        /// <summary>
        /// Looked up from ModuleManager. It stays null until templates load, a social sign-in
        /// returns, or ReLogin runs.
        /// </summary>
        private AuthenticationModule mAuthenticationModule;

        /// <summary>
        /// Set true on ConnectionManager success and false on failure or loss. A dropped connection
        /// leaves it unchanged.
        /// </summary>
        private bool mConnected = false;
        /// <summary>
        /// Keeps a second fail popup from opening while one is on screen. It is cleared when that
        /// popup closes.
        /// </summary>
        private bool mReconnectionPopupDisplayed = false;
        /// <summary>
        /// Same guard for the dropped-connection popup, which is tracked separately from the fail
        /// popup.
        /// </summary>
        private bool mConnectionDroppedPopupDisplayed = false;

        public event OnConnectionEvent OnConnectionFail;
        public event OnConnectionEvent OnConnectionLost;
        public event OnConnectionEvent OnConnectionSuccess;
        public event OnConnectionEvent OnHotReloading;
        public event OnConnectionEvent OnReloadComplete;
        public event OnConnectionEvent OnReloadFail;
        public event OnConnectionEvent OnTemplateFail;
        public event OnConnectionEvent OnUpdateCensusReady;

        public void AddActionToReconnectionQueue(BaseToaAction aAction)
        {
            // Read before the Add, so only the action that makes the queue non-empty can open the
            // popup. With two actions already waiting, a third is queued silently.
            bool showReconnectionPopup = mReconnectionQueue.Count == 0;

            mReconnectionQueue.Add(aAction);

            if (showReconnectionPopup && !mReconnectionPopupDisplayed)
            {
                string content = I2.Loc.ScriptLocalization.Get("UI/POPUP/CONNECTION_FAIL_MSG", false, 0);
                string title = I2.Loc.ScriptLocalization.Get("UI/POPUP/CONNECTION_EVENT_MSG", false, 0);
                string okButton = I2.Loc.ScriptLocalization.Get("UI/BUTTON/BTN_TryAgain", false, 0);
                MonoSingleton<SceneManager>.Instance.ShowPopupText(EPopupStyle.Ok, title, content, OnConnectionFailPopupOk, okButton, string.Empty, false, true);
                mReconnectionPopupDisplayed = true;
            }
        }

        /// <summary>
        /// Attaches the four ConnectionManager handlers. None of the connection flow reaches this
        /// class until this has run.
        /// </summary>
        public void Init()
        {
            MonoSingleton<ConnectionManager>.Instance.ConnectionSuccess += OnConnectionSuccessEvent;
            MonoSingleton<ConnectionManager>.Instance.ConnectionFail += OnConnectionFailEvent;
            MonoSingleton<ConnectionManager>.Instance.ConnectionLost += OnConnectionLostEvent;

            MonoSingleton<ConnectionManager>.Instance.ConnectionDropped += OnConnectionDroppedEvent;
        }

        public bool IsConnected()
        {
            return mConnected;
        }

        private void OnConnectionFailEvent()
        {
            mConnected = false;

            if (!mReconnectionPopupDisplayed)
            {
                // A popup appears when actions are waiting or the player is not logged in, which
                // includes the case where the auth module has not been fetched yet. A logged-in
                // client with an empty queue only raises OnConnectionFail.
                if (mReconnectionQueue.Count > 0 || (mAuthenticationModule == null || (mAuthenticationModule != null && !mAuthenticationModule.IsLoggedIn)))
                {
                    string content = I2.Loc.ScriptLocalization.Get("UI/POPUP/CONNECTION_FAIL_MSG", false, 0);
                    string title = I2.Loc.ScriptLocalization.Get("UI/POPUP/CONNECTION_EVENT_MSG", false, 0);
                    string okButton = I2.Loc.ScriptLocalization.Get("UI/BUTTON/BTN_TryAgain", false, 0);
                    MonoSingleton<SceneManager>.Instance.ShowPopupText(EPopupStyle.Ok, title, content, OnConnectionFailPopupOk, okButton, string.Empty, false, true);
                    mReconnectionPopupDisplayed = true;
                }
            }

            if (OnConnectionFail != null)
            {
                OnConnectionFail();
            }
        }

        /// <summary>
        /// The flag is cleared before retrying, so a failure during the retry can show a fresh
        /// popup. Any result other than Ok just closes the popup.
        /// </summary>
        private void OnConnectionFailPopupOk(EDialogResult aResult)
        {
            mReconnectionPopupDisplayed = false;
            if (aResult == EDialogResult.Ok)
            {
                this.RetryConnection();
            }
        }

        /// <summary>
        /// Unlike a failure, a drop neither clears mConnected nor raises a public event. It only
        /// offers a retry.
        /// </summary>
        private void OnConnectionDroppedEvent()
        {
            if (!mConnectionDroppedPopupDisplayed)
            {
                string content = I2.Loc.ScriptLocalization.Get("UI/POPUP/CONNECTION_FAIL_MSG", false, 0);
                string title = I2.Loc.ScriptLocalization.Get("UI/POPUP/CONNECTION_EVENT_MSG", false, 0);
                string okButton = I2.Loc.ScriptLocalization.Get("UI/BUTTON/BTN_TryAgain", false, 0);
                MonoSingleton<SceneManager>.Instance.ShowPopupText(EPopupStyle.Ok, title, content, OnConnectionDroppedPopupOk, okButton, string.Empty, false, true);
                mConnectionDroppedPopupDisplayed = true;
            }
        }

        private void OnConnectionDroppedPopupOk(EDialogResult aResult)
        {
            mConnectionDroppedPopupDisplayed = false;
            if (aResult == EDialogResult.Ok)
            {
                // The drop closed the connection: connect again first (a reconnection logs in again).
                if (Communication.MainChannel.Connected)
                {
                    // The channel is still up, so only the session is renewed, without any routing
                    // or template reload.
                    this.ReLogin();
                }
                else
                {
                    // A full retry goes back through routing, connection success and template
                    // loading, and OnTemplatesLoaded logs in again from there.
                    this.RetryConnection();
                }
            }
        }

        /// <summary>
        /// Unhooks the versioning handlers so that the next OnConnectionSuccessEvent, which hooks
        /// them again, leaves each one subscribed once.
        /// </summary>
        private void OnConnectionLostEvent(EConnectionLossCause aCause)
        {
            mConnected = false;

            var versioningModule = Singleton<ModuleManager>.Instance.GetModule<VersioningModule>();
            versioningModule.OnHotReloadingIncoming -= OnHotReloadingIncomingEvent;
            versioningModule.OnNewVersionReloadComplete -= OnNewVersionReloadComplete;
            versioningModule.OnNewOrUpdatedCensusItemsReady -= OnNewOrUpdatedCensusItemsReady;

            if (OnConnectionLost != null)
            {
                OnConnectionLost();
            }
        }

        private void OnConnectionSuccessEvent()
        {
            mConnected = true;

            // Types from these assemblies are registered before the versioning module preloads and
            // starts loading.
            TypeRegistry.RegisterAssembly(typeof(RData).Assembly);
            TypeRegistry.RegisterAssembly(typeof(ApplicationStarter).Assembly);

            Singleton<ModuleManager>.Instance.PreloadModules(typeof(VersioningModule));
            VersioningModule versioningModule = Singleton<ModuleManager>.Instance.GetModule<VersioningModule>();

            // Loaders are set only once per versioning module, so reconnections reuse the existing
            // loaders.
            if (!versioningModule.AreLoadersSet)
            {
                var templateLoader = new TemplateLoader(TEMPLATE_LOADING_PARALLELISM, LOAD_ARCHIVED_TEMPLATES);
                var jsonLoader = new UnityJSONLoader<JSONLoadingScript>(string.Empty, gameObject, 0, 0.25f, true);

                versioningModule.SetLoaders(templateLoader, jsonLoader);
            }

            // Handlers are hooked before the request so that events raised during loading reach
            // them.
            versioningModule.OnHotReloadingIncoming += OnHotReloadingIncomingEvent;
            versioningModule.OnNewVersionReloadComplete += OnNewVersionReloadComplete;
            versioningModule.OnNewOrUpdatedCensusItemsReady += OnNewOrUpdatedCensusItemsReady;

            // OnTemplatesLoaded gets the overall result. OnTemplateLoaded is called once for each
            // loaded item.
            versioningModule.RequestVersionAndLoadCensusAndTemplates(OnTemplatesLoaded, OnTemplateLoaded);
        }

        /// <summary>
        /// Login proceeds whether or not social sign-in succeeded. A failure is saved once as
        /// UserDeniedSocialSignIn, which makes later loads skip the social prompt for a user with a
        /// saved id.
        /// </summary>
        private void OnSocialPlatformConnected(bool aSuccess)
        {
            mAuthenticationModule = Singleton<ModuleManager>.Instance.GetModule<AuthenticationModule>();
            if (mAuthenticationModule != null && (!mAuthenticationModule.IsLoggedIn))
            {
                SubscribeToAuthentication();
                mAuthenticationModule.Login();
            }

            if (!aSuccess && !UserSavedInfo.mCurrent.UserDeniedSocialSignIn)
            {
                UserSavedInfo.mCurrent.UserDeniedSocialSignIn = true;
                UserSavedInfo.Save();
            }
        }

        /// <summary>
        /// Renews the session through the auth module, fetching the module first if no earlier step
        /// has.
        /// </summary>
        public void ReLogin()
        {
            if (mAuthenticationModule == null)
                mAuthenticationModule = Singleton<ModuleManager>.Instance.GetModule<AuthenticationModule>();

            if (mAuthenticationModule != null)
            {
                SubscribeToAuthentication();
                mAuthenticationModule.Relogin();
            }
        }

        /// <summary>
        /// Subscribes the login and logout handlers once, whatever an earlier attempt left
        /// subscribed; OnLoginComplete removes them.
        /// </summary>
        private void SubscribeToAuthentication()
        {
            mAuthenticationModule.OnLoginComplete -= OnLoginComplete;
            mAuthenticationModule.OnLoginError -= OnLoginError;
            mAuthenticationModule.OnLogoutComplete -= OnLogoutComplete;
            mAuthenticationModule.OnLoginComplete += OnLoginComplete;
            mAuthenticationModule.OnLoginError += OnLoginError;
            mAuthenticationModule.OnLogoutComplete += OnLogoutComplete;
        }

        #region Hotreload EventHandling
        private void OnHotReloadingIncomingEvent()
        {
            if (OnHotReloading != null)
            {
                OnHotReloading();
            }
        }
        #endregion Hotreload EventHandling

        #region Login / Logout EventHandling
        /// <summary>
        /// Handlers are removed so that the next login attempt subscribes them fresh. The loop
        /// rereads Count on each pass, so actions queued by a running action also run before the
        /// Clear.
        /// </summary>
        private void OnLoginComplete()
        {
            mAuthenticationModule.OnLoginComplete -= OnLoginComplete;
            mAuthenticationModule.OnLoginError -= OnLoginError;
            mAuthenticationModule.OnLogoutComplete -= OnLogoutComplete;

            for (int i = 0; i < mReconnectionQueue.Count; i++)
            {
                mReconnectionQueue[i].ProcessAction();
            }
            mReconnectionQueue.Clear();

            if (OnConnectionSuccess != null)
            {
                OnConnectionSuccess();
            }
        }

        private void OnLoginError(string aMessage)
        {
        }

        private void OnLogoutComplete()
        {

        }
        #endregion Login / Logout EventHandling

        #region Censusing EventHandling
        /// <summary>
        /// Grows the loading-screen step total by the number of new or updated items. For example,
        /// 3 items add 3 steps, and OnTemplateLoaded later counts them off.
        /// </summary>
        private void OnNewOrUpdatedCensusItemsReady(IEnumerable<CensusItem> aCensusItems)
        {
            ScreenLoadingTitle.m_LoadingSteps += Enumerable.Count<CensusItem>(aCensusItems);

            if (OnUpdateCensusReady != null)
            {
                OnUpdateCensusReady();
            }
        }
        #endregion Censusing EventHandling

        #region HotReload EventHandling
        /// <summary>
        /// Turns the reload result into exactly one of OnReloadComplete or OnReloadFail.
        /// </summary>
        private void OnNewVersionReloadComplete(bool aSuccess)
        {
            if (aSuccess)
            {
                if (OnReloadComplete != null)
                {
                    OnReloadComplete();
                }
            }
            else
            {
                if (OnReloadFail != null)
                {
                    OnReloadFail();
                }
            }
        }
        #endregion HotReload EventHandling

        #region Reconnection EventHandling
        /// <summary>
        /// On a positive routing response, connects to the game server taken from ToaConfiguration.
        /// OnConnectionSuccessEvent or OnConnectionFailEvent then follows.
        /// </summary>
        private void OnRoutingServerResponse(bool mIsASuccess)
        {
            if (mIsASuccess)
            {
                string dnsHostname = MonoSingleton<ToaConfiguration>.Instance.GetGameServerDNS();
                string port = MonoSingleton<ToaConfiguration>.Instance.GetPort();
                bool useSSL = MonoSingleton<ToaConfiguration>.Instance.CanUseSSL();

                MonoSingleton<ConnectionManager>.Instance.Connect(dnsHostname, port, useSSL);
            }
        }

        /// <summary>
        /// Only an Ok result raises OnTemplateFail.
        /// </summary>
        private void OnTemplateFailPopupOk(EDialogResult aResult)
        {
            if (aResult == EDialogResult.Ok)
            {
                if (OnTemplateFail != null)
                {
                    OnTemplateFail();
                }
            }
        }

        /// <summary>
        /// Each non-null template advances the loading progress by one step. A null template adds
        /// no progress.
        /// </summary>
        private void OnTemplateLoaded(CensusItem aCensusItem, Template aTemplate)
        {
            if (aTemplate != null)
            {
                MonoSingleton<EventManager>.Instance.Dispatch(EGlobalEvent.OnLoadingProgressed, new object[] { 1 });
            }
        }

        /// <summary>
        /// If the player is not logged in, a social sign-in is tried unless a saved user already
        /// declined it, in which case the code goes straight to login. If the player is already
        /// logged in, ReLogin runs. If loading failed, a template error popup is shown instead.
        /// </summary>
        private void OnTemplatesLoaded(bool aSuccess)
        {
            if (aSuccess)
            {
                mAuthenticationModule = Singleton<ModuleManager>.Instance.GetModule<AuthenticationModule>();

                if (mAuthenticationModule != null && (!mAuthenticationModule.IsLoggedIn))
                {
                    if (string.IsNullOrEmpty(UserSavedInfo.mCurrent.UserId))
                    {
                        ConnectToSocialAccount();
                    }
                    else
                    {
                        if (UserSavedInfo.mCurrent.UserDeniedSocialSignIn)
                        {
                            // The saved flag is already true, so calling with false only starts
                            // the login and writes nothing again.
                            OnSocialPlatformConnected(false);
                        }
                        else
                        {
                            ConnectToSocialAccount();
                        }
                    }
                }
                else if (mAuthenticationModule != null)
                {
                    // A reconnection: the server may hold a new session, so the account logs in again.
                    ReLogin();
                }
            }
            else
            {
                MonoSingleton<SceneManager>.Instance.ShowPopupText(EPopupStyle.Ok, I2.Loc.ScriptLocalization.Get("UI/POPUP/CONNECTION_EVENT_MSG", false, 0), I2.Loc.ScriptLocalization.Get("UI/POPUP/TEMPLATE_FAIL_MSG", false, 0), OnTemplateFailPopupOk, string.Empty, string.Empty, false, true);

            }
        }

        /// <summary>
        /// If the local user is already authenticated, the callback runs directly with true.
        /// Otherwise Play Games is set up with a default configuration, made the active Social
        /// platform, and asked to authenticate, and the callback gets the result.
        /// </summary>
        private void ConnectToSocialAccount()
        {
            if (!UnityEngine.Social.localUser.authenticated)
            {
                PlayGamesClientConfiguration.Builder builder = new PlayGamesClientConfiguration.Builder();
                PlayGamesClientConfiguration config = builder.Build();
                PlayGamesPlatform.InitializeInstance(config);
                PlayGamesPlatform.Activate();

                UnityEngine.Social.localUser.Authenticate(OnSocialPlatformConnected);
            }
            else
            {
                OnSocialPlatformConnected(true);
            }
        }

        private void RetryConnection()
        {
            m_RoutingServiceHandler.ConnectToRoutingService(OnRoutingServerResponse);
        }
        #endregion Reconnection EventHandling
    }
}
