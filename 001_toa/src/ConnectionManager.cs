/*
 * Owns the game-server connection. At startup it builds one update-loop communication driver and
 * one TCP channel, then runs a per-frame state machine that goes from authentication to the TCP
 * connect and raises success, failure, drop and loss events. Callers start it with Connect, which
 * records the address, port and SSL flag and picks Authentify or Connect depending on whether the
 * channel is already authenticated. Channel callbacks only change CurrentState; Update then runs
 * the handler for that state on a later frame. A lost connection queues an automatic reconnection,
 * and failed attempts retry with a growing delay unless a game is being played.
 */
using System;
using toa;
using com.garrarel.snowstorm.communication;
using com.garrarel.snowstorm.communication.channel.tcp;
using com.garrarel.snowstorm.communication.channel.tcp.config;
using com.garrarel.snowstorm.toa.module.authentication;
using FrimaEngine;
using allalor.common.log;
using allalor.common.patterns;
using com.garrarel.snowstorm.communication.channel;
using com.garrarel.snowstorm.communication.application;
using com.garrarel.snowstorm.communication.codec;
using com.garrarel.snowstorm.communication.driver;
using com.garrarel.snowstorm.communication.driver.configuration;
using com.garrarel.snowstorm.communication.channel.tcp.exception;
using com.garrarel.snowstorm.communication.session;
using com.garrarel.snowstorm.core.module;
using com.garrarel.snowstorm.toa;
using com.garrarel.snowstorm.toa.module.matchmaking;
using UnityEngine;

[AllalorManager]
public class ConnectionManager : MonoSingleton<ConnectionManager>
{
    #region Constant

    /// <summary>
    /// Number of retries allowed in a cycle. ConnectionFailed compares the already incremented
    /// counter against this, so attempts 1 and 2 retry and the third failure ends the cycle.
    /// </summary>
    private const byte MaxReconnectionAttempts = 2;
    /// <summary>
    /// Base delay in seconds, since it is counted down with Time.deltaTime. It is multiplied by the
    /// attempt number, giving 2 s and then 4 s.
    /// </summary>
    private const byte ReconnectionAttemptDelay = 2;
    /// <summary>
    /// Passed to the driver as milliseconds through TimeSpan.FromMilliseconds.
    /// </summary>
    private const int MaximumDriverUpdateLoopRunTime = 10;
    private const bool KeepOutboundStackTraces = false;
    private const int ConnectionPollRate = 15;
    /// <summary>
    /// The heartbeat values and the write timeout are handed unchanged to the TCP channel
    /// configuration.
    /// </summary>
    private const int HeartbeatDelay = 10 * 1000;
    private const int HeartbeatTimeout = 2 * 1000;
    private const int WriteTimeout = 1 * 1000;
    private const bool DebugChannel = false;

    #endregion

    #region Void Delegates

    public event Action ConnectionSuccess;
    public event Action ConnectionFail;
    public event Action ConnectionDropped;
    public event Action<EConnectionLossCause> ConnectionLost;

    #endregion

    #region Private Members

    private AbstractChannel _communicationChannel;
    private CommunicationDriverBase _communicationDriver;
    private CommunicationAFKHandler _communicationAfkHandler;
    /// <summary>
    /// Number of failed attempts in the current cycle. It is reset to zero on success, when a
    /// reconnection is queued, and when retries run out.
    /// </summary>
    private byte _reconnectionAttempt;
    /// <summary>
    /// Seconds left before the WaitForReconnectionDelay state moves on.
    /// </summary>
    private float _remainingReconnectionDelay;
    private bool _useSsl;
    [SerializeField]
    private ConnectionHandler m_ConnectionHandler;
    private string mServerUrl;
    private int mServerPort;

    #endregion
    

    #region Public Properties

    /// <summary>
    /// True from QueueReconnection until a successful connection. It decides whether an
    /// authentication failure is handled as a reconnection failure or logged as a failed initial
    /// handshake.
    /// </summary>
    public bool IsReconnecting
    {
        get;
        private set;
    }

    public ConnectionStates CurrentState
    {
        get;
        private set;
    }

    public ConnectionStates PreviousState
    {
        get;
        private set;
    }

    #endregion

    #region MonoSingleton

    /// <summary>
    /// The driver and channel are created before the AFK handler and the connection handler are
    /// used. The CommunicationAFKHandler component must be on the same GameObject, or the event
    /// subscription throws on a null component.
    /// </summary>
    protected override void Init()
    {
        CommunicationAssembly.Initialize();

        CreateDriverAndChannel();
        _communicationAfkHandler = gameObject.GetComponent<CommunicationAFKHandler>();
        _communicationAfkHandler.OnUserAFK += OnUserAfk;

        m_ConnectionHandler.Init();
    }

    #endregion

    #region ConnectionManager


    public toa.ConnectionHandler ConnectionHandler
    {
        get
        {
            return m_ConnectionHandler;
        }
    }

    #endregion

    #region MonoBehaviour

    /// <summary>
    /// Advances the state machine once per frame; every state set by a callback or public method is
    /// acted on here.
    /// </summary>
    private void Update()
    {
        StateUpdateLoop();
    }

    /// <summary>
    /// Requests a disconnect only while connected, with an empty completion callback because the
    /// application is exiting.
    /// </summary>
    private void OnApplicationQuit()
    {
        if(!_communicationChannel.Connected)
        {
            return;
        }

        Log.Debug("Application exiting, disconnecting from GameServer.");
        _communicationChannel.Disconnect(() => {});
    }

    #endregion

    #region Void Event Handlers

    /// <summary>
    /// Each raiser checks for subscribers first, because invoking an event with no subscribers
    /// throws.
    /// </summary>
    protected virtual void OnConnectionSuccess()
    {
        if(ConnectionSuccess == null)
            return;
        ConnectionSuccess();
    }

    protected virtual void OnConnectionFail()
    {
        if(ConnectionFail == null)
            return;
        ConnectionFail();
    }

    protected virtual void OnConnectionDropped()
    {
        if(ConnectionDropped == null)
            return;
        ConnectionDropped();
    }

    protected virtual void OnConnectionLostEvent(EConnectionLossCause lossCause)
    {
        if(ConnectionLost == null)
            return;
        ConnectionLost(lossCause);
    }

    #endregion

    #region Extrenal Accessor

    public bool IsConnected
    {
        get 
        {
            return m_ConnectionHandler.IsConnected();
        }
    }

    #endregion

    /// <summary>
    /// Forwards to the connection handler's method of the same name.
    /// </summary>
    public void AddActionToReconnectionQueue(BaseToaAction aAction)
    {
        m_ConnectionHandler.AddActionToReconnectionQueue(aAction);
    }
    #region Private Methods

    private void CreateDriverAndChannel()
    {
        // The driver must exist first because the channel is built with it.
        CreateDriver();
        CreateChannel();
    }

    private void CreateDriver()
    {
        UpdateLoopDriverConfiguration driverConfiguration = new UpdateLoopDriverConfiguration.Builder
        {
            KeepOutgoingMessageStackTraces = KeepOutboundStackTraces,
            MaximumUpdateLoopTime = TimeSpan.FromMilliseconds(MaximumDriverUpdateLoopRunTime)
        }.Build();

        // Published as the global main driver and registered with CommunicationUpdaterScript,
        // which must also be on this GameObject.
        Communication.MainDriver = _communicationDriver = new UpdateLoopCommunicationDriver(driverConfiguration);
        gameObject.GetComponent<CommunicationUpdaterScript>().AddDriver(_communicationDriver);
    }

    private void CreateChannel()
    {
        TcpChannelConfiguration channelConfiguration = new TcpChannelConfiguration.Builder
        {
            ConnectionPollRate = ConnectionPollRate,
            HeartbeatDelay = HeartbeatDelay,
            HeartbeatTimeout = HeartbeatTimeout,
            WriteTimeout = WriteTimeout
        }.Build();

        com.garrarel.snowstorm.communication.application.Application application = new com.garrarel.snowstorm.communication.application.Application(ToaConfiguration.Instance.ServerAppName, ToaConfiguration.Instance.ServerAppVersion);
        AbstractCodec codec = new AMFCodec();
        // Stored both in the field and as the global main channel. Connect reads
        // Communication.MainChannel, while the rest of this class uses the field.
        Communication.MainChannel = _communicationChannel = new TcpChannel(_communicationDriver, application, codec, channelConfiguration, DebugChannel);
        // The private OnConnectionDropped taking a cause is an overload of the protected event
        // raiser with the same name.
        _communicationChannel.OnConnectionLost += OnConnectionLost;
        _communicationChannel.OnConnectionDropped += OnConnectionDropped;
    }
    
    /// <summary>
    /// Handles an unexpected loss. Raising the event and queueing the reconnection are deferred to
    /// the driver's update loop instead of running inside the channel's callback.
    /// </summary>
    private void OnConnectionLost(EConnectionLossCause lossCause)
    {
        Log.Error("Connection lost, cause = '{0}'.", lossCause);
        _communicationDriver.QueueToUpdateLoop(() =>
        {
            OnConnectionLostEvent(lossCause);
            QueueReconnection();
        });
    }

    private void OnConnectionDropped(EConnectionDropCause dropCause)
    {
        Log.Error("Connection dropped, cause = '{0}'.", dropCause);
        // Stored session information is cleared for every drop cause.
        _communicationDriver.ClearSessionInformation();

        // Only SessionExpired moves to ConnectionDropped, which raises the ConnectionDropped event
        // on the next frame. Every other cause, including unlisted ones, just parks the machine at
        // NoOp with no event.
        switch(dropCause)
        {
            case EConnectionDropCause.Idle:
                SetState(ConnectionStates.NoOp);
                break;
            case EConnectionDropCause.DuplicateAuthentication:
                SetState(ConnectionStates.NoOp);
                break;
            case EConnectionDropCause.Close:
                SetState(ConnectionStates.NoOp);
                break;
            case EConnectionDropCause.SessionExpired:
                SetState(ConnectionStates.ConnectionDropped);
                break;
            default:
                SetState(ConnectionStates.NoOp);
                break;
        }
    }

    /// <summary>
    /// Clears the session and parks the machine at NoOp without raising an event or queueing a
    /// reconnection.
    /// </summary>
    private void OnUserAfk()
    {
        Log.Debug("User is AFK, disconnecting from server.");
        _communicationDriver.ClearSessionInformation();
        SetState(ConnectionStates.NoOp);
    }

    #endregion

    #region Public Methods

    /// <summary>
    /// Connect to specified address and port, if SSL is used it is also configurable via argument.
    /// </summary>
    /// <param name="address">address to connect to</param>
    /// <param name="handshakePort">port through handshake request is performed</param>
    /// <param name="useSsl">protocol that will be used for handshake request</param>
    public void Connect(string address, string handshakePort, bool useSsl)
    {
        // Ignored unless the machine is idle (NoOp) or has given up (ConnectionFailed). A call
        // made during an attempt or a reconnection wait has no effect.
        if (CurrentState != ConnectionStates.ConnectionFailed && CurrentState != ConnectionStates.NoOp)
        {
            return;
        }

        // int.Parse throws on a non-numeric port before any field or state is changed.
        mServerPort = int.Parse(handshakePort);
        mServerUrl = address;

        _useSsl = useSsl;

        // An already authenticated channel skips straight to the TCP connect.
        if(Communication.MainChannel.Authentified)
        {
            SetState (ConnectionStates.Connect);
        }
        else
        {
            SetState (ConnectionStates.Authentify);
        }
    }

    public void Disconnect()
    {
        // A disconnect is requested only while a connection exists or is being made.
        if (!_communicationChannel.Connected && !_communicationChannel.Connecting)
        {
            return;
        }
        _communicationChannel.Disconnect(() => {});
    }

    /// <summary>
    /// Shows the title loading screen, then lets the connection handler perform the re-login.
    /// </summary>
    public void SwitchAccount()
    {
        SceneManager.Instance.ShowScreen(EScreen.SCREEN_TitleLoading, true);

        m_ConnectionHandler.ReLogin();
    }

    #endregion

    #region Private Methods (State Machine)

    /// <summary>
    /// Action states such as Authentify and Connect start an asynchronous call and immediately
    /// switch to a waiting state. NoOp, Authentifying and Connecting do nothing, so the machine
    /// rests there until a callback or a public method sets a new state.
    /// </summary>
    private void StateUpdateLoop()
    {
        switch(CurrentState)
        {
            case ConnectionStates.NoOp:
                break;
            case ConnectionStates.WaitForReconnectionDelay:
                StateWaitForReconnectionDelay();
                break;
            case ConnectionStates.Authentify:
                StateAuthentify();
                break;
            case ConnectionStates.Authentifying:
                StateAuthentifying();
                break;
            case ConnectionStates.AuthenticationSuccessful:
                StateAuthenticationSuccessful();
                break;
            case ConnectionStates.Connect:
                StateConnect();
                break;
            case ConnectionStates.Connecting:
                StateConnecting();
                break;
            case ConnectionStates.ConnectionFailed:
                StateConnectionFailed();
                break;
            case ConnectionStates.ConnectionSuccessful:
                StateConnectionSuccessful();
                break;
            case ConnectionStates.ConnectionDropped:
                StateConnectionDropped();
                break;
        }
    }

    private void StateWaitForReconnectionDelay()
    {
        // Example: on attempt 2 the delay is 4 s, which at 60 frames per second runs out after
        // about 240 frames. The machine then resumes at authentication or connection, depending on
        // the channel's authentication status.
        _remainingReconnectionDelay -= Time.deltaTime;

        if(_remainingReconnectionDelay > 0)
        {
            return;
        }

        if(_communicationChannel.Authentified)
        {
            SetState(ConnectionStates.AuthenticationSuccessful);
        }
        else
        {
            SetState(ConnectionStates.Authentify);
        }
    }

    /// <summary>
    /// Set once the stored session has been discarded in the current cycle, so a second refusal
    /// counts as a failure instead of re-authenticating again. It is reset on success, when a
    /// reconnection is queued, and when retries run out.
    /// </summary>
    private bool _sessionClearedDuringReconnection;

    private void StateAuthentify()
    {
        // A new authenticator is built from the stored URL, port and SSL flag on every attempt.
        // The callback treats the attempt as successful only when there is no exception and a
        // response is present.
        _communicationChannel.Authenticate(new UnitySessionAuthenticator(gameObject, mServerUrl, mServerPort, _useSsl), (status, authException, authResponse) =>
        {
            if(authException == null && authResponse != null)
            {
                Log.Debug("Received authentication response '{0}'.", authResponse);
                SetState(ConnectionStates.AuthenticationSuccessful);
            }
            else
            {
                if(IsReconnecting)
                {
                    Log.Error("Failed to authentify with server. Received status code (might not be valid on certain platform) '{0}'.", status);

                    if(authException != null)
                    {
                        Log.Error("Received exception '{0}'.", authException);
                    }

                    Log.Debug("Clearing local session information and re-authenticating");
                    Communication.MainDriver.ClearSessionInformation();
                    _sessionClearedDuringReconnection = true;
                    SetState(ConnectionStates.Authentify);
                }
                else
                {
                    Log.Error("Initial handshake with server failed. Server is most likely down.");
                }
                ConnectionFailed();
            }
        }, true);
        // The machine waits in Authentifying until the callback sets the next state.
        SetState(ConnectionStates.Authentifying);
    }

    private void StateAuthentifying()
    {
    }

    /// <summary>
    /// Passes straight through, so the TCP connection starts on the following frame.
    /// </summary>
    private void StateAuthenticationSuccessful()
    {
        SetState(ConnectionStates.Connect);
    }

    private void StateConnect()
    {
        // On success the callback moves to ConnectionSuccessful. Any exception other than a TCP
        // handshake error goes directly to the retry logic.
        _communicationChannel.Connect(exception =>
        {
            if(exception == null)
            {
                SetState(ConnectionStates.ConnectionSuccessful);
            }
            else
            {
                TCPHandshakeException handshakeException = exception as TCPHandshakeException;

                if(handshakeException != null)
                {
                    Log.Error("Tcp handshake with game server failed, received exception '{0}'.", handshakeException);

                    // A first 401 in a connection cycle means the stored session was refused, so the
                    // session is cleared and authentication restarts; a repeated 401 counts as a
                    // failed attempt.
                    if(handshakeException.ErrorCode == 401 && !_sessionClearedDuringReconnection)
                    {
                        Log.Debug("Clearing local session information and re-authenticating");
                        Communication.MainDriver.ClearSessionInformation();
                        _sessionClearedDuringReconnection = true;
                        SetState(ConnectionStates.Authentify);
                    }
                    else
                    {
                        ConnectionFailed();
                    }
                }
                else
                {
                    ConnectionFailed();
                }
            }
        });

        SetState(ConnectionStates.Connecting);
    }

    private void StateConnecting()
    {
    }

    /// <summary>
    /// Returns to NoOp before raising the event, so a listener that calls Connect finds an idle
    /// state and is accepted.
    /// </summary>
    private void StateConnectionDropped()
    {
        SetState(ConnectionStates.NoOp);
        OnConnectionDropped();
    }

    /// <summary>
    /// Uses the same order: idle first, then ConnectionFail, so listeners may call Connect again.
    /// </summary>
    private void StateConnectionFailed()
    {
        SetState(ConnectionStates.NoOp);
        OnConnectionFail();
    }

    /// <summary>
    /// Clears all retry bookkeeping and registers the channel with the AFK handler, then raises
    /// ConnectionSuccess. If the player is already logged in, it also asks matchmaking to check for
    /// a missed PvP game.
    /// </summary>
    private void StateConnectionSuccessful()
    {
        SetState(ConnectionStates.NoOp);
        _reconnectionAttempt = 0;
        _remainingReconnectionDelay = 0;
        IsReconnecting = false;
        _sessionClearedDuringReconnection = false;
        gameObject.GetComponent<CommunicationAFKHandler>().RegisterChannel(_communicationChannel);
        OnConnectionSuccess();

        AuthenticationModule lAuthenticationModule = Singleton<ModuleManager>.Instance.GetModule<AuthenticationModule>();
        if( lAuthenticationModule != null && lAuthenticationModule.IsLoggedIn )
            Singleton<ModuleManager>.Instance.GetModule<MatchmakingModule>().CheckMissedPvpGame();

        Log.Debug("Successfully connected to server :D");
    }

    #endregion

    #region SetState

    /// <summary>
    /// Every transition goes through here, so PreviousState always holds the state just left.
    /// </summary>
    private void SetState(ConnectionStates newState)
    {
        PreviousState = CurrentState;
        CurrentState = newState;
        Log.Trace("Switched from '{0}' state to '{1}'.", PreviousState, CurrentState);
    }

    /// <summary>
    /// Starts a fresh reconnection cycle with the attempt count at zero and the base 2 s delay.
    /// While a game is being played the machine is left at NoOp instead, so no automatic
    /// reconnection happens then.
    /// </summary>
    private void QueueReconnection()
    {
        _reconnectionAttempt = 0;
        _remainingReconnectionDelay = ReconnectionAttemptDelay;
        IsReconnecting = true;
        _sessionClearedDuringReconnection = false;
        SetState(ConnectionStates.WaitForReconnectionDelay);

        if(!GameController.IsPlaying)
        {
            _reconnectionAttempt = 0;
            _remainingReconnectionDelay = ReconnectionAttemptDelay;
            IsReconnecting = true;
            _sessionClearedDuringReconnection = false;
            SetState(ConnectionStates.WaitForReconnectionDelay);
        }
        else
        {
            SetState(ConnectionStates.NoOp);
        }


    }

    private void ConnectionFailed()
    {
        // The counter is incremented before the comparison. Example: the first failure makes it 1,
        // so the machine waits 2 s; the second makes it 2 and waits 4 s; the third makes it 3 and
        // the cycle ends. During play, any failure ends the cycle at once.
        if(++_reconnectionAttempt <= MaxReconnectionAttempts && !GameController.IsPlaying)
        {
            SetState(ConnectionStates.WaitForReconnectionDelay);
            _remainingReconnectionDelay = ReconnectionAttemptDelay * _reconnectionAttempt;
            Log.Debug("Reconnection attempt {0} / {1}, waiting {2} seconds before retry.", _reconnectionAttempt, MaxReconnectionAttempts, _remainingReconnectionDelay);
        }
        else
        {
            Log.Debug("Maximum amount of retries reached, connection failed.");
            // ConnectionFailed raises the ConnectionFail event on the next frame and then idles at
            // NoOp.
            SetState(ConnectionStates.ConnectionFailed);
            _reconnectionAttempt = 0;
            _sessionClearedDuringReconnection = false;
        }
    }
    #endregion
    #region For testing
    /// <summary>
    /// Blanks the locally saved identity fields and saves them; the live connection and session are
    /// left as they are.
    /// </summary>
    public void ResetAccount()
    {
        UserSavedInfo.mCurrent.UserId = string.Empty;
        UserSavedInfo.mCurrent.UserDeniedAppRating = false;
        UserSavedInfo.mCurrent.UserDeniedSocialSignIn = false;
        UserSavedInfo.mCurrent.SocialId = string.Empty;
        UserSavedInfo.mCurrent.PlayerName = string.Empty;
        UserSavedInfo.Save();
    }
    #endregion
}
