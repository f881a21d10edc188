/*
 * Client-side account sign-in built on RPC requests. Login chooses one of three paths: it logs in
 * with a saved user id, creates a new account under a fresh GUID, or first asks the server whether
 * the signed-in platform social user already has an account. Each request is answered by a method
 * bound to the same request name through ResponseAttribute or ExceptionHandlerAttribute. Those
 * handlers rebuild the account entity with PrefabManager, persist ids through UserSavedInfo and
 * raise the module's events. The entity in mLoggedInAccount is the only login state, and both
 * success handlers end by requesting the server time, which is queued for reconnection when
 * offline.
 */
using System;
using com.garrarel.entitysystem.entity;
using com.garrarel.entitysystem.entity.caching;
using com.garrarel.entitysystem.entity.messaging;
using com.garrarel.entitysystem.prefab;
using com.garrarel.snowstorm.core.authentication;
using com.garrarel.snowstorm.core.module;
using com.garrarel.snowstorm.rpc.attributes;
using com.garrarel.snowstorm.rpc.request;
using com.garrarel.snowstorm.toa.module.authentication.component;
using com.garrarel.snowstorm.toa.module.authentication.exception;
using com.garrarel.snowstorm.toa.module.authentication.messaging;
using com.garrarel.snowstorm.toa.module.player;
using allalor.common.patterns;
using FrimaEngine;
using UnityEngine;
using GooglePlayGames;
using I2.Loc;
using toa;

namespace com.garrarel.snowstorm.toa.module.authentication
{
    /// <summary>
    /// Defines the authentication-module.
    /// </summary>
    public class AuthenticationModule : AbstractAuthenticationModule
    {
        /// <summary>
        /// Raised by the Login and CreateAccountAndLogin response handlers, and raised straight
        /// away by LoginRequest when an account is already held.
        /// </summary>
        public event AuthenticationEvent OnLoginComplete;
        /// <summary>
        /// Raised with the exception's message after the Login or CreateAccountAndLogin failure
        /// popup has been shown.
        /// </summary>
        public event AuthenticationErrorEvent OnLoginError;
        /// <summary>
        /// Raised by the Logout response, or raised synchronously by LogoutRequest when no account
        /// is held.
        /// </summary>
        public event AuthenticationEvent OnLogoutComplete;

        public delegate void AuthenticationEvent();
        public delegate void AuthenticationErrorEvent(string aMessage);

        // Members
        private const string EXPONENT = "10001";
        /// <summary>
        /// Together with EXPONENT, these are the key values that Init passes to the base class's
        /// RSA setup once, from the constructor.
        /// </summary>
        private const string MODULUS = "9b885ed85f2ebb30f026eea3ad4cf065e2f445344b8907f6297b1fd08e5eb4e1e304121ea054c7dbb15d3edcae3f457444880f58d9c5316d8c470c311ed98d97";

        /// <summary>
        /// Entity rebuilt from the last successful Login or CreateAccountAndLogin response.
        /// IsLoggedIn only checks whether this is non-null, so clearing it makes every later
        /// request behave as logged out.
        /// </summary>
        private IEntity mLoggedInAccount = null;
        /// <summary>
        /// Holds the user name of the account found for the social id. It is kept between the
        /// CheckSocialAccount response and the player's answer to the popup.
        /// </summary>
        private string                  mTemporaryUserName = string.Empty;
        /// <summary>
        /// One-shot handler for the next CheckSocialAccount response. When set, it replaces the
        /// popup flow in OnCheckSocialAccountResponse and is cleared after its single use.
        /// </summary>
        private System.Action<TransportEntity>  mCallback = null;

        ///--------------------------------------------------------------------
        /// <summary>
        /// Constructor of class <code>AuthenticationModule</code>.
        /// </summary>
        public AuthenticationModule()
        {
            // The RSA setup happens once per instance, at construction.
            this.Init();
        }

        /// <summary>
        /// If logged in
        /// </summary>
        public bool                     IsLoggedIn                  { get { return mLoggedInAccount != null; } }

        /// <summary>
        /// Logged in account
        /// </summary>
        public IEntity                  LoggedAccount               { get { return mLoggedInAccount; } }

        /// <summary>
        /// Forgets the account locally only: no Logout request is sent and OnLogoutComplete is not
        /// raised.
        /// </summary>
        public void ResetLoggedAccount()
        {
            mLoggedInAccount = null;
        }

        /// <summary>
        /// Asks the server whether aSocialId belongs to an existing account. Passing aCallback
        /// routes the response to it instead of the popup flow; passing null leaves that flow in
        /// place.
        /// </summary>
        public void CheckSocialAccount(string aSocialId, System.Action<TransportEntity> aCallback = null)
        {
            this.mCallback = aCallback;

            // A null or empty social id is rejected with ArgumentOutOfRangeException.
            if (string.IsNullOrEmpty(aSocialId))
            {
                throw new ArgumentOutOfRangeException();
            }

            this.RPC(RequestInfo.OnlineOnly("CheckSocialAccount", aSocialId));
        }

        /// <summary>
        /// Creates a server account named aUsername and logs into it, sending the app version from
        /// ToaConfiguration with the request. Nothing is sent when an account is already held.
        /// </summary>
        public void CreateAccountAndLogin(string aUsername)
        {
            if (string.IsNullOrEmpty(aUsername))
            {
                throw new ArgumentOutOfRangeException();
            }

            if (this.IsLoggedIn)
            {
                return;
            }

            this.RPC(RequestInfo.OnlineOnly("CreateAccountAndLogin", aUsername, MonoSingleton<ToaConfiguration>.Instance.AppVersion));
        }

        /// <summary>
        /// Picks the sign-in path from saved state and the platform social user. A saved user id
        /// logs in directly. With no saved id and no authenticated social user, a new account is
        /// created under the GUID that GetCredentials produced. With no saved id but an
        /// authenticated social user, the server is asked about that social id.
        /// </summary>
        public void Login()
        {
            string aUsername = string.Empty;
            string aSocialId = string.Empty;

            if (GetCredentials(out aUsername, out aSocialId))
            {
                this.LoginRequest(aUsername);
            }
            else if (!UnityEngine.Social.localUser.authenticated)
            {
                this.CreateAccountAndLogin(aUsername);
            }
            else
            {
                this.CheckSocialAccount(UnityEngine.Social.localUser.id);
            }
        }

        /// <summary>
        /// Starts the login-process.
        /// </summary>
        /// <param name="aUserName">UserName</param>
        public void LoginRequest(string aUserName)
        {
            // Null or empty names throw. If an account is already held, the method goes straight
            // to OnLoginComplete without contacting the server.
            if (string.IsNullOrEmpty(aUserName))
            {
                throw new ArgumentOutOfRangeException();
            }

            if (this.IsLoggedIn)
            {
                if (this.OnLoginComplete != null)
                {
                    this.OnLoginComplete();
                }
            }
            else
            {
                this.RPC(RequestInfo.OnlineOnly("Login", aUserName));
            }
        }

        /// <summary>
        /// Logs the user back in.
        /// </summary>
        public void Relogin()
        {
            // Clearing the account first makes IsLoggedIn false, so the LogoutRequest below takes
            // its not-logged-in branch. That branch raises OnLogoutComplete synchronously, Login
            // runs inside that call, and no Logout request is sent. The entity cache is emptied as
            // well.
            this.mLoggedInAccount = null;
            Singleton<EntityCache>.Instance.Cache.Clear();

            // Login is subscribed here for this one logout and removed again once it has run.
            this.OnLogoutComplete += this.Login;
            this.LogoutRequest();
            this.OnLogoutComplete -= this.Login;
        }

        /// <summary>
        /// Starts the logout-process.
        /// </summary>
        private void LogoutRequest()
        {
            // With no account held, the completion event fires at once; otherwise it fires later
            // from OnLogoutResponse.
            if (!this.IsLoggedIn)
            {
                if (this.OnLogoutComplete != null)
                {
                    this.OnLogoutComplete();
                }
            }
            else
            {
                this.RPC(RequestInfo.OnlineOnly("Logout"));
            }
        }

        /// <summary>
        /// Retry button of the login-failure popup. GetCredentials' return value is ignored here,
        /// so the retry logs in with the saved user id, or with a new GUID if none is saved.
        /// </summary>
        private void OnLoginFailPopupOk(EDialogResult aResult)
        {
            if (aResult == EDialogResult.Ok)
            {
                string aUsername = string.Empty;
                string aSocialId = string.Empty;

                GetCredentials(out aUsername, out aSocialId);

                this.LoginRequest(aUsername);
            }
        }

        /// <summary>
        /// Response-Method for the CheckSocialAccount request
        /// </summary>
        /// <param name="aAccountTransport">Account transport-entity.</param>
        [ResponseAttribute("CheckSocialAccount")]
        public void OnCheckSocialAccountResponse(TransportEntity aAccountTransport)
        {
            // A pending callback takes the response instead of the flow below and is then cleared,
            // so it sees exactly one response.
            if (this.mCallback != null)
            {
                mCallback(aAccountTransport);
                mCallback = null;
                return;
            }

            // A non-null transport means an account exists for the social id. It is rebuilt only
            // to read its user name, player name and level for the Yes/No popup, and the user name
            // is kept until the answer arrives.
            if (aAccountTransport != null)
            {
                IEntity _existingEntity =  Singleton<PrefabManager>.Instance.Reconstruct(aAccountTransport) as IEntity;
                CPlayer playerComponent = _existingEntity.GetComponentByType<CPlayer>();
                CLevel levelComponent = _existingEntity.GetComponentByType<CLevel>();

                mTemporaryUserName = playerComponent.UserName;

                string title = string.Empty;
                string desc = string.Empty;

                title = ScriptLocalization.Get("UI/POPUP/POPUP_SavegameGoogle_Title");
                desc = string.Format(ScriptLocalization.Get("UI/POPUP/POPUP_SavegameGoogle_Desc"), playerComponent.PlayerName, levelComponent.Level);

                string yes = ScriptLocalization.Get("UI/BUTTON/BTN_Yes");
                string no = ScriptLocalization.Get("UI/BUTTON/BTN_No");

                SceneManager.Instance.ShowPopupText(EPopupStyle.Yes_No, title, desc, OnSocialAccountPopupClosed, yes, no, false, true);
            }
            else
            {
                // No account exists for this social id, so the code falls back to the saved user
                // id, or creates an account under a new GUID.
                string aUsername = string.Empty;
                string aSocialId = string.Empty;

                if (GetCredentials(out aUsername, out aSocialId))
                {
                    this.LoginRequest(aUsername);
                }
                else
                {
                    this.CreateAccountAndLogin(aUsername);
                }
            }
        }

        private void OnSocialAccountPopupClosed(EDialogResult aPopupAnswer)
        {
            // Yes adopts the found account. Its user name and the device's social id replace the
            // saved ones, the app-rating and social sign-in refusals are reset, and the saved
            // player name is emptied. All of this is saved before logging in with that user name.
            if (aPopupAnswer == EDialogResult.Yes)
            {
                // Save the user id
                UserSavedInfo.mCurrent.UserId = this.mTemporaryUserName;
                UserSavedInfo.mCurrent.UserDeniedAppRating = false;
                UserSavedInfo.mCurrent.UserDeniedSocialSignIn = false;
                UserSavedInfo.mCurrent.SocialId = UnityEngine.Social.localUser.id;
                ToaConfiguration.LocalUserName = UnityEngine.Social.localUser.userName;
                UserSavedInfo.mCurrent.PlayerName = string.Empty;
                UserSavedInfo.Save();

                this.LoginRequest(this.mTemporaryUserName);
            }
            else
            {
                // No keeps the device's own account instead of the one found for the social id.
                CancelSocialAndLogin();
            }
        }

        /// <summary>
        /// Signs out of Google Play Games when a social user is authenticated, and records that
        /// social sign-in was refused, saving only when that flag actually changes. It then logs in
        /// with the saved id or creates a new account.
        /// </summary>
        private void CancelSocialAndLogin()
        {
            if (UnityEngine.Social.localUser.authenticated)
            {
                ((GooglePlayGames.PlayGamesPlatform)UnityEngine.Social.Active).SignOut();

                if (!UserSavedInfo.mCurrent.UserDeniedSocialSignIn)
                {
                    UserSavedInfo.mCurrent.UserDeniedSocialSignIn = true;
                    UserSavedInfo.Save();
                }
            }

            string aUsername = string.Empty;
            string aSocialId = string.Empty;

            if (GetCredentials(out aUsername, out aSocialId))
            {
                this.LoginRequest(aUsername);
            }
            else
            {
                this.CreateAccountAndLogin(aUsername);
            }
        }

        /// <summary>
        /// Response-Method for the LoginRequest
        /// </summary>
        /// <param name="aAccountTransport">Account transport-entity.</param>
        [ResponseAttribute("Login")]
        public void OnLoginResponse(TransportEntity aAccountTransport)
        {
            // The response entity becomes the held account, so IsLoggedIn is true from here on.
            this.mLoggedInAccount = Singleton<PrefabManager>.Instance.Reconstruct(aAccountTransport) as IEntity;

            CPlayer playerComponent = mLoggedInAccount.GetComponentByType<CPlayer>();
            UserSavedInfo.mCurrent.UserId = playerComponent.UserName;

            // If gms is connected
            if (UnityEngine.Social.localUser.authenticated)
            {
                // Social data is copied only when the platform gives both a name and an id. The
                // server is updated through PlayerModule when either value differs from the
                // account's, because the two comparisons are joined with ||. A changed name with
                // an unchanged id still sends the update.
                if (!string.IsNullOrEmpty(UnityEngine.Social.localUser.userName) && !string.IsNullOrEmpty(UnityEngine.Social.localUser.id))
                {
                    UserSavedInfo.mCurrent.PlayerName = UnityEngine.Social.localUser.userName;
                    // The saved social id is taken from the account, not from the device.
                    UserSavedInfo.mCurrent.SocialId = playerComponent.SocialId;

                    if (string.Compare(UnityEngine.Social.localUser.userName, playerComponent.PlayerName) != 0
                        || string.Compare(UnityEngine.Social.localUser.id, playerComponent.SocialId) != 0)
                    {
                        Singleton<ModuleManager>.Instance.GetModule<PlayerModule>().UpdatePlayerSocialData(UnityEngine.Social.localUser.userName, UnityEngine.Social.localUser.id);
                    }
                }

                ToaConfiguration.LocalUserName = UnityEngine.Social.localUser.userName;
            }
            else        // GMS is disconnected while game is playing
            {
                // Without a social user, the display name is the saved player name, or the
                // localized generic name when none is saved.
                if (!string.IsNullOrEmpty(UserSavedInfo.mCurrent.PlayerName))
                {
                    ToaConfiguration.LocalUserName = UserSavedInfo.mCurrent.PlayerName;
                }
                else
                {
                    ToaConfiguration.LocalUserName = ScriptLocalization.Get("UI/GENERIC/GuessPlayerName");
                }
            }

            // Persists the user id and any social fields changed above before listeners are
            // notified.
            UserSavedInfo.Save();

            if (this.OnLoginComplete != null)
            {
                this.OnLoginComplete();
            }

            // The server time is requested only after the OnLoginComplete handlers have run.
            GetServerTime();
        }

        /// <summary>
        /// Response-Method for the LogoutRequest
        /// </summary>
        [ResponseAttribute("Logout")]
        public void OnLogoutResponse()
        {
            // The account is cleared before listeners run, so they already see IsLoggedIn as
            // false.
            this.mLoggedInAccount = null;

            if (this.OnLogoutComplete != null)
            {
                this.OnLogoutComplete();
                // Removes the handler added by Relogin once it has run.
                this.OnLogoutComplete -= this.Login;
            }
        }

        /// <summary>
        /// Handles UsernameAlreadyTakenException from CreateAccountAndLogin. It shows an Ok popup
        /// whose button retries account creation, then reports the message through OnLoginError.
        /// </summary>
        [ExceptionHandlerAttribute("CreateAccountAndLogin")]
        protected void OnCreateAccountAndLoginException(UsernameAlreadyTakenException aException)
        {
            string title = ScriptLocalization.Get("UI/POPUP/CONNECTION_FAIL_MSG");
            string desc = ScriptLocalization.Get("UI/POPUP/CONNECTION_EVENT_MSG");
            string yes = ScriptLocalization.Get("UI/BUTTON/BTN_TryAgain");

            SceneManager.Instance.ShowPopupText(EPopupStyle.Ok, desc, title, OnCreatAccountFailPopupOk, yes);


            if (this.OnLoginError != null)
            {
                this.OnLoginError(aException.message);
            }
        }

        /// <summary>
        /// Retry for account creation uses the saved user id if there is one, otherwise a new GUID,
        /// so each retry with no saved id sends a different name.
        /// </summary>
        private void OnCreatAccountFailPopupOk(EDialogResult aResult)
        {
            if (aResult == EDialogResult.Ok)
            {
                string aUsername = string.Empty;
                string aSocialId = string.Empty;

                GetCredentials(out aUsername, out aSocialId);

                this.CreateAccountAndLogin(aUsername);
            }
        }

        /// <summary>
        /// Exception-handler for the LoginRequest
        /// </summary>
        /// <param name="aException">The exception.</param>
        [ExceptionHandlerAttribute("Login")]
        protected void OnLoginException(LoginFailedException aException)
        {
            // Uses the same popup texts as the account-creation failure, but the retry button here
            // leads to OnLoginFailPopupOk.
            string title = ScriptLocalization.Get("UI/POPUP/CONNECTION_FAIL_MSG");
            string desc = ScriptLocalization.Get("UI/POPUP/CONNECTION_EVENT_MSG");
            string yes = ScriptLocalization.Get("UI/BUTTON/BTN_TryAgain");

            SceneManager.Instance.ShowPopupText(EPopupStyle.Ok, desc, title, OnLoginFailPopupOk, yes);

            if (this.OnLoginError != null)
            {
                this.OnLoginError(aException.message);
            }
        }

        /// <summary>
        /// Returns true when a user id is saved. Otherwise it replaces the empty name with a new
        /// GUID string and returns false, so account creation always receives a non-empty name. The
        /// saved social id is returned in both cases.
        /// </summary>
        private bool GetCredentials(out string aUsername, out string aSocialId)
        {
            aUsername = UserSavedInfo.mCurrent.UserId;
            aSocialId = UserSavedInfo.mCurrent.SocialId;

            if (String.IsNullOrEmpty(aUsername))
            {
                aUsername = Guid.NewGuid().ToString();
                return false;
            }

            return true;
        }

        /// <summary>
        /// Sends the request when connected; otherwise it queues itself to run again on
        /// reconnection, so the request is deferred rather than dropped.
        /// </summary>
        public void GetServerTime()
        {
            if (ConnectionManager.Instance.IsConnected)
            {
                RPC(RequestInfo.OnlineOnly("GetServerTime"));
            }
            else
            {
                ConnectionManager.Instance.AddActionToReconnectionQueue(new global::toa.NoParamAction(GetServerTime));
            }
        }

        private void Init()
        {
            SetupRsaEncryption(AuthenticationModule.MODULUS, AuthenticationModule.EXPONENT, 16, 16);
        }

        /// <summary>
        /// Success handler for account creation, following the same steps as OnLoginResponse with
        /// two differences. When a social user with an id is signed in, it always saves the
        /// device's social name and id and sends them to the server, with no comparison. Without a
        /// social user, the display name is always the localized generic name, never the saved one.
        /// </summary>
        [ResponseAttribute("CreateAccountAndLogin")]
        private void OnCreateAccountAndLoginResponse(TransportEntity aTransportEntity)
        {
            mLoggedInAccount = Singleton<PrefabManager>.Instance.Reconstruct(aTransportEntity) as IEntity;

            CPlayer playerComponent = mLoggedInAccount.GetComponentByType<CPlayer>();
            UserSavedInfo.mCurrent.UserId = playerComponent.UserName;

            if (UnityEngine.Social.localUser.authenticated)
            {
                if (!string.IsNullOrEmpty(UnityEngine.Social.localUser.id))
                {
                    UserSavedInfo.mCurrent.PlayerName = UnityEngine.Social.localUser.userName;
                    UserSavedInfo.mCurrent.SocialId = UnityEngine.Social.localUser.id;

                    Singleton<ModuleManager>.Instance.GetModule<PlayerModule>().UpdatePlayerSocialData(UnityEngine.Social.localUser.userName, UnityEngine.Social.localUser.id);
                }

                ToaConfiguration.LocalUserName = UnityEngine.Social.localUser.userName;
            }
            else
            {
                ToaConfiguration.LocalUserName = ScriptLocalization.Get("UI/GENERIC/GuessPlayerName");
            }

            UserSavedInfo.Save();

            if (this.OnLoginComplete != null)
            {
                this.OnLoginComplete();
            }

            GetServerTime();
        }

        [ResponseAttribute("GetServerTime")]
        public void OnGetServerTimeResponse(ServerTimeResponse aResponse) 
        {
            // The energy entity is rebuilt only when the response carries one; the server time is
            // applied in both cases.
            if(aResponse.energy != null)
                Singleton<PrefabManager>.Instance.Reconstruct(aResponse.energy);

            global::toa.GachaTimeUtils.SetServerTime(aResponse.serverTime);
        }
    }
}
