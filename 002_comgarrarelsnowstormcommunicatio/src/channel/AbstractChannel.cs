/*
 * Base class for a client connection to a game server that tracks authentication and connection
 * state and runs a heartbeat to detect lost connections. Callers authenticate first, which queues
 * work on the driver and stores the host and port returned by the server. Connect then hands off
 * to the subclass ConnectImpl, and Disconnect hands off to DisconnectImpl. Outbound messages go
 * through SendMessage to SendMessageImpl and restart the inactivity countdown. Subclasses push
 * inbound messages into RaiseMessageReceived, which consumes heartbeat and some connection drop
 * driver messages before forwarding the rest, while the heartbeat timer's Elapsed handler changes
 * the same state flags.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Timers;
using System.Net;
using com.garrarel.snowstorm.communication.application;
using com.garrarel.snowstorm.communication.channel.config;
using com.garrarel.snowstorm.communication.channel.exception;
using com.garrarel.snowstorm.communication.codec;
using com.garrarel.snowstorm.communication.driver;
using com.garrarel.snowstorm.communication.frame;
using com.garrarel.snowstorm.communication.messaging;
using com.garrarel.snowstorm.communication.messaging.driver;
using com.garrarel.snowstorm.communication.processable;
using com.garrarel.snowstorm.communication.protocol;
using com.garrarel.snowstorm.communication.session;
using com.garrarel.snowstorm.communication.utils;

using allalor.common.log;

namespace com.garrarel.snowstorm.communication.channel
{
    /// <summary>
    /// Subclasses supply the transport through the three Impl methods and report inbound traffic
    /// and losses through the protected Raise methods.
    /// </summary>
    public abstract class AbstractChannel : IDisposable
    {
        public CommunicationDriverBase Driver { get; private set; }

        public string RemoteHost { get; private set; }
        public int RemotePort { get; private set; }

        public Application Application { get; private set; }

        /// <summary>
        /// Set only by a successful authentication; cleared by a connection drop, by Dispose, or by
        /// OnSessionInformationCleared. Connect requires it.
        /// </summary>
        public bool Authentified { get; private set; }
        public bool Connected { get; private set; }
        public bool Connecting { get; private set; }
        public bool Disconnecting { get; private set; }
        /// <summary>
        /// Set when a disconnect or drop happens while a connect is still in progress; it blocks
        /// new Connect calls until the pending connect completion clears it.
        /// </summary>
        protected bool ConnectionAborted { get; private set; }

        public AbstractCodec GameMessagesCodec { get; private set; }
        protected AbstractCodec DriverCommunicationsCodec { get; private set; }
        
        public Protocol Protocol { get; private set; }
        public bool Debug { get; private set; }

        public readonly ChannelConfiguration Configuration;

        /// <summary>
        /// Defaults to WaitingForInactivity, the enum's zero value; only SetHeartbeatState changes
        /// it.
        /// </summary>
        private HeartbeatState heartbeatState;
        /// <summary>
        /// Created in the constructor but first started when a connection succeeds or a message is
        /// sent.
        /// </summary>
        private Timer heartbeatTimer;

        //Since the channel can be connected to the server and not actively
        //exchanging data (e.g. waiting for a match), the usual TCP keepalive
        //timers can get in the way in trying to detect disconnections early.
        //Therefore, we are using our own connection maintenance scheme where
        //the channel, when inactive, will send a heartbeat message after N
        //milliseconds, expecting to receive a heartbeat back within X milliseconds
        //otherwise the connection is considered lost.

        protected AbstractChannel(CommunicationDriverBase driver, Application application, AbstractCodec gameMessagesCodec, Protocol protocol, ChannelConfiguration configuration, bool debug = false)
        {
            // Every dependency is required, and the constructor throws before touching any state
            // or the driver.
            if (driver == null) throw new ArgumentNullException("driver");
            if (application == null) throw new ArgumentNullException("application");
            if (gameMessagesCodec == null) throw new ArgumentNullException("gameMessagesCodec");
            if (protocol == null) throw new ArgumentNullException("protocol");
            if (configuration == null) throw new ArgumentNullException("configuration");

            Driver = driver;
            Application = application;
            GameMessagesCodec = gameMessagesCodec;
            Protocol = protocol;
            Debug = debug;

            Configuration = configuration;
            // Driver messages always use this internally created codec, independent of the game
            // codec passed in.
            DriverCommunicationsCodec = new DriverCodec();

            heartbeatTimer = new Timer();
            heartbeatTimer.Elapsed += new ElapsedEventHandler(heartbeatTimer_Elapsed);

            // Runs after all base fields are set but before any subclass constructor body, so the
            // driver sees a channel whose subclass state is not yet initialized.
            Driver.OnChannelCreated(this);
        }

        /// <summary>
        /// Leaves every field unset, including Driver, Configuration and the heartbeat timer.
        /// </summary>
        internal AbstractChannel()
        {
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The driver is notified on both the explicit and the finalizer path; managed cleanup only
        /// happens when disposing is true.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            Driver.OnChannelDisposed(this);

            if (disposing)
            {
                if (Connected)
                {
                    // Dispose does not wait on this no-op callback, so the fields below may be
                    // cleared before DisconnectImpl reports completion.
                    Disconnect(() => { });
                }

                if (heartbeatTimer != null) heartbeatTimer.Dispose();

                RemoteHost = null;
                RemotePort = -1;

                Application = null;
                Authentified = false;
                Connected = false;
                Connecting = false;

                GameMessagesCodec = null;
                Driver = null;
            }
        }

        ~AbstractChannel()
        {
            Dispose(false);
        }

        /// <summary>
        /// Calling again while already authentified is allowed only when reuseExistingSession is
        /// true; the work itself is handed to the driver's authentication queue.
        /// </summary>
        public void Authenticate(SessionAuthenticator authenticator, Action<HttpStatusCode, Exception, SessionAuthenticationResponse> resultHandler, bool reuseExistingSession)
        {
            if (Authentified && !reuseExistingSession) throw new InvalidOperationException("Channel is already authentified. Disconnect the channel and clear the session information from the driver before attempting to re-authenticate.");
            if (authenticator == null) throw new ArgumentNullException("authenticator");
            if (resultHandler == null) throw new ArgumentNullException("resultHandler");

            Driver.QueueChannelAuthentication(delegate ()
            {
                authenticator.Authenticate(this, (status, exception, response) =>
                {
                    // Only a 200 status with a response and no exception counts as success; for
                    // example, a 200 that carries an exception is logged as a failure and leaves
                    // the remote endpoint untouched.
                    if (status == HttpStatusCode.OK && response != null && exception == null)
                    {
                        Authentified = true;
                        RemoteHost = response.GameServerHost;
                        RemotePort = response.GameServerPort;

                        GameMessagesCodec.UseCompression = response.UseCompression;
                    }
                    else
                    {
                        Log.Error("'{0}' failed to authenticate with server. Received status = '{1}', received exception = '{2}'.",
                            this, status, exception);
                    }

                    // The driver is notified on both outcomes, before the caller's handler, and
                    // receives a null response when the authenticator supplied none.
                    Driver.OnChannelAuthentified(response);

                    resultHandler(status, exception, response);
                }, reuseExistingSession);
            });
        }

        /// <summary>
        /// Checks run in a fixed order, so a pending abort is reported before missing
        /// authentication even when both hold.
        /// </summary>
        public void Connect(Action<Exception> completionCallback)
        {
            if (ConnectionAborted) throw new InvalidChannelConnectionStateException("Previous connection to server was aborted and disconnection is still pending.");
            if (!Authentified) throw new InvalidOperationException("Channel needs to be authentified before attempting connection.");
            if (Connecting) throw new InvalidChannelConnectionStateException("Channel is already connecting.");
            if (Connected) throw new InvalidChannelConnectionStateException("Channel is already connected.");

            if (completionCallback == null) throw new ArgumentNullException("completionCallback");

            // Set before ConnectImpl so that a Disconnect or DropConnection arriving mid-connect
            // takes the abort path instead.
            Connecting = true;
            ConnectImpl((exception) =>
            {
                // On the abort path, completionCallback is never invoked and Connecting is
                // cleared.
                if (ConnectionAborted)
                {
                    Connecting = false;
                    if (exception == null)
                    {
                        // Marked connected only so that Disconnect passes its state check;
                        // ConnectionAborted stays set, blocking new Connect calls, until
                        // DisconnectImpl completes.
                        Connected = true;
                        Disconnect(() => { ConnectionAborted = false; });
                    }
                    else
                    {
                        // Here we received an exception concerning the ABORT_CONNECTION action, which
                        // may or may not mean the handshake was completed. To receive this exception,
                        // the handshake process must have succeeded or the entire thing would've been
                        // aborted much earlier. This scenario is possible on iOS (iPhone 4) have the
                        // OS shut down the socket when the app is backgrounded.
                        ConnectionAborted = false;
                    }

                    return;
                }

                Connecting = false;
                // A null exception means success, which starts the inactivity countdown; with
                // HeartbeatDelay 5000, a heartbeat goes out 5000 ms after connecting if nothing is
                // sent.
                Connected = (exception == null);

                if (Connected)
                {
                    SetHeartbeatState(Configuration.HeartbeatDelay, HeartbeatState.WaitingForInactivity);
                }
                else
                {
                    Log.Error("Channel '{0}' failed to connect. Cause = '{1}'.",
                        this, exception);
                }

                completionCallback(exception);
            });
        }

        /// <summary>
        /// Forces a new Authenticate before the next Connect.
        /// </summary>
        internal void OnSessionInformationCleared()
        {
            Authentified = false;
        }

        public void Disconnect(Action completionCallback)
        {
            if (!Connected && !Connecting) throw new InvalidChannelConnectionStateException("Channel not connected.");
            if (completionCallback == null) throw new ArgumentNullException("completionCallback");
            if (Disconnecting) throw new InvalidChannelConnectionStateException("Channel already disconnecting");

            // Stopped first so no new heartbeat countdown fires while the disconnect runs.
            heartbeatTimer.Stop();

            if (Connecting)
            {
                // The callback runs at once; the actual teardown happens later, when the pending
                // ConnectImpl completion sees ConnectionAborted.
                ConnectionAborted = true;
                completionCallback();
            }
            else
            {
                // Connected stays true until DisconnectImpl completes; SendMessage checks
                // Disconnecting to refuse sends in the meantime.
                Disconnecting = true;
                DisconnectImpl(() =>
                {
                    Disconnecting = false;
                    Connected = false;

                    completionCallback();
                });
            }
        }

        /// <summary>
        /// Raised instead of restarting the inactivity countdown, so sending data never postpones a
        /// pending heartbeat timeout.
        /// </summary>
        public event Action<ProcessableOutboundMessage> OnMessageSentWhileWaitingForHeartbeatResponse;

        internal void SendMessage(ProcessableOutboundMessage message)
        {
            if (message == null) throw new ArgumentNullException("message");
            if (!Connected) throw new InvalidChannelConnectionStateException("Channel is not connected");
            if (Disconnecting) throw new InvalidChannelConnectionStateException("Channel is disconnecting");

            if (Debug)
            {
                Log.Debug("Channel '{0}' sending message '{1}'", this, message);
            }

            // The message reaches the transport before any heartbeat bookkeeping, so a send that
            // throws leaves the heartbeat state unchanged.
            SendMessageImpl(message);

            if (heartbeatState == HeartbeatState.WaitingForHeartbeatTimeout)
            {
                Action<ProcessableOutboundMessage> handler = OnMessageSentWhileWaitingForHeartbeatResponse;
                if (handler != null)
                {
                    OnMessageSentWhileWaitingForHeartbeatResponse(message);
                }
            }
            else
            {
                // Each send restarts the full HeartbeatDelay countdown, so a heartbeat only goes
                // out after a whole delay with no sends.
                WaitForInactivity();
            }
        }

        /// <summary>
        /// Connect relies on this callback to clear Connecting and set Connected; a null exception
        /// means success.
        /// </summary>
        protected abstract void ConnectImpl(Action<Exception> completionCallback);
        /// <summary>
        /// Disconnect relies on this callback to clear Disconnecting and Connected.
        /// </summary>
        protected abstract void DisconnectImpl(Action completionCallback);
        /// <summary>
        /// Called both by SendMessage and directly for heartbeats; heartbeats skip the connection
        /// checks and do not reset the inactivity countdown.
        /// </summary>
        protected abstract void SendMessageImpl(ProcessableOutboundMessage message);

        /// <summary>
        /// Maps application messages to the game codec and driver messages to the internal codec;
        /// any other value throws ArgumentException.
        /// </summary>
        protected virtual AbstractCodec GetCodecForMessageType(EMessageTypes messageType)
        {
            switch (messageType)
            {
                case EMessageTypes.ApplicationMessage:
                    return GameMessagesCodec;

                case EMessageTypes.DriverMessage:
                    return DriverCommunicationsCodec;

                default:
                    throw new ArgumentException(string.Format("Unhandled message type '{0}'", messageType), "messageType");
            }
        }

        /// <summary>
        /// Returns true when the driver message is consumed and must not reach OnMessageReceived
        /// listeners.
        /// </summary>
        private delegate bool DriverMessageHandler(DriverMessage driverMessage);
        private bool HandleConnectionDrop(DriverMessage driverMessage)
        {
            // The first byte of ExtraContent is the drop cause and further bytes are ignored; an
            // empty array makes ReadByte throw EndOfStreamException.
            using (MemoryStream ms = new MemoryStream(driverMessage.ExtraContent))
            {
                using (BinaryReader reader = new BinaryReader(ms))
                {
                    EConnectionDropCause dropCause = (EConnectionDropCause)reader.ReadByte();

                    // if the connection is dropped because of hartbeat timeouts,
                    // we'll report back to the client that the communication
                    // driver should make sure the session is genuinely terminated.
                    // This can be necessary to avoid false negative on the connection
                    // being actually terminated (mainly caused by disparities between
                    // the TCP KeepAlives and our heartbeat that can cause the
                    // server-side to see the connection as dead whereas the client
                    // has received data, but without the client noticed it).
                    // This can be caused by the server side dropping the connection
                    // while we're idle for one heartbeat delay. Therefore, there's
                    // still a miniscule probability that the server side sees the
                    // connection as alive while it was actually dropped (e.g. client
                    // heartbeat isn't getting processed because we've sent something,
                    // and the client will send us an ACK_ONLY right after that data,
                    // which will trigger a heartbeat (sort of mutual), but this such
                    // cyclical process can disappear if one side terminates for any
                    // reason (also, with luck...).
                    bool clientDroppedBecauseOfIdle = dropCause == EConnectionDropCause.Idle;

                    // State is cleared before listeners run, so OnConnectionDropped handlers see a
                    // disconnected, unauthentified channel.
                    DropConnection();
                    RaiseConnectionDropped(dropCause);

                    // Only the Idle cause is consumed; any other cause returns false, so
                    // RaiseMessageReceived also forwards that drop message to OnMessageReceived
                    // listeners.
                    return clientDroppedBecauseOfIdle;
                }
            }
        }

        private void DropConnection()
        {
            Authentified = false;
            RemoteHost = null;
            RemotePort = -1;
            Connected = false;

            // A drop during a pending connect is remembered, so the connect completion tears the
            // connection down and skips the caller's callback.
            if (Connecting)
            {
                ConnectionAborted = true;
            }
        }

        public override string ToString()
        {
            return string.Format("[{0} Application='{1}', Connected='{2}', RemoteEndPoint='{3}:{4}']", GetType().Name, Application, Connected, RemoteHost, RemotePort);
        }

        #region heartBeat

        /// <summary>
        /// System.Timers.Timer raises Elapsed on a thread-pool thread, so this runs concurrently
        /// with the callbacks and send calls that change the same flags.
        /// </summary>
        private void heartbeatTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            switch (heartbeatState)
            {
                case HeartbeatState.WaitingForInactivity:
                {
                    SendHeartbeat();
                }
                break;

                case HeartbeatState.WaitingForHeartbeatTimeout:
                {
                    OnHeartbeatTimeout();
                }
                break;

                default:
                {
                    throw new InvalidOperationException(string.Format("Unhandled state {0}.", heartbeatState));
                }
            }
        }

        private void WaitForInactivity()
        {
            SetHeartbeatState(Configuration.HeartbeatDelay, HeartbeatState.WaitingForInactivity);
        }

        private void WaitForHeartbeatTimeout()
        {
            SetHeartbeatState(Configuration.HeartbeatTimeout, HeartbeatState.WaitingForHeartbeatTimeout);
        }

        /// <summary>
        /// Stopping before setting Interval makes the countdown restart from the full interval.
        /// With delay 5000 and timeout 3000, a heartbeat goes out after 5000 ms idle. No reply by
        /// 8000 ms means a disconnect, while a reply at 6000 ms schedules the next heartbeat at
        /// 11000 ms.
        /// </summary>
        private void SetHeartbeatState(uint interval, HeartbeatState state)
        {
            heartbeatTimer.Stop();
            heartbeatTimer.Interval = interval;
            heartbeatState = state;
            heartbeatTimer.Start();
        }

        private void SendHeartbeat()
        {
            // Checked again because an Elapsed event can arrive after the channel disconnected or
            // after the state already moved on.
            if (Connected && heartbeatState != HeartbeatState.WaitingForHeartbeatTimeout)
            {
                if (Debug) Log.Trace("Channel '{0}' hasn't sent anything in {1} ms, sending heartbeat.", this, Configuration.HeartbeatDelay);

                // Sent straight to the transport so it does not restart the inactivity countdown;
                // the timer then switches to HeartbeatTimeout.
                SendMessageImpl(BuildHeartbeat());
                WaitForHeartbeatTimeout();
            }
        }

        private ProcessableOutboundMessage BuildHeartbeat()
        {
            DriverMessage driverMessage = new DriverMessage(DriverMessageTypes.Heartbeat);
            // Each heartbeat takes a fresh id from SequenceId and is typed as a driver message
            // rather than an application message.
            return new ProcessableOutboundMessage(SequenceId.GetNextId(), driverMessage, EMessageTypes.DriverMessage);
        }

        private void OnHeartbeatTimeout()
        {
            if (Connected && heartbeatState == HeartbeatState.WaitingForHeartbeatTimeout)
            {
                Log.Info("Channel '{0}' didn't receive a heartbeat response in {1} ms, assuming connection is lost.", this, Configuration.HeartbeatTimeout);
                // The loss is reported only after DisconnectImpl completes, through the Disconnect
                // callback.
                Disconnect(() => { RaiseConnectionLost(EConnectionLossCause.HeartbeatTimeout); });
            }
        }

        private bool HandleHeartbeatResponse(DriverMessage driverMessage)
        {
            if (Debug) Log.Trace("Channel '{0}' received heartbeat response.", this);

            // A response that arrives outside the timeout wait changes nothing, yet it is still
            // consumed because this method returns true.
            if (heartbeatState == HeartbeatState.WaitingForHeartbeatTimeout)
            {
                WaitForInactivity();
                RaiseHeartbeatResponseReceived();
            }

            return true;
        }

        private enum HeartbeatState : byte
        {
            WaitingForInactivity,
            WaitingForHeartbeatTimeout
        }
        #endregion

        public event Action<EConnectionLossCause> OnConnectionLost;
        /// <summary>
        /// Protected so subclasses can report transport failures; it stops heartbeats and logs an
        /// error, rather than throwing, when nobody listens.
        /// </summary>
        protected void RaiseConnectionLost(EConnectionLossCause lossCause)
        {
            Connecting = false;
            Connected = false;

            heartbeatTimer.Stop();

            Action<EConnectionLossCause> handler = OnConnectionLost;
            if (handler != null)
            {
                handler(lossCause);
            }
            else
            {
                Log.Error("Channel '{0}' lost connection to server (cause = '{1}') but doesn't have any 'ConnectionLost' listeners.", this, lossCause);
            }
        }

        public event Action<EConnectionDropCause> OnConnectionDropped;
        /// <summary>
        /// Unlike RaiseConnectionLost, this also clears Authentified, so the channel must
        /// authenticate again before reconnecting.
        /// </summary>
        protected void RaiseConnectionDropped(EConnectionDropCause dropCause)
        {
            Connecting = false;
            Connected = false;
            Authentified = false;

            if (OnConnectionDropped != null)
            {
                OnConnectionDropped(dropCause);
            }
            else
            {
                Log.Error("Channel '{0}' had its connection dropped (cause='{1}'), but doesn't have any 'ConnectionDropped' listeners.", this, dropCause);
            }
        }

        internal event Action<ProcessedInboundMessage> OnMessageReceived;
        protected void RaiseMessageReceived(ProcessedInboundMessage message)
        {
            if (Debug)
            {
                Log.Debug("Channel '{0}' received message '{1}'", this, message);
            }
            bool isDriverMessage = TryHandleDriverMessage(message);

            if (isDriverMessage)
            {
                // Driver messages aren't exposed by the ICommunicationChannel interface, we can consume
                // and send them to the message.ReceivedData's class implementation
                // for custom processing.
            }
            else if (OnMessageReceived != null)
            {
                OnMessageReceived(message);
            }
            else
            {
                Log.Error("Channel '{0}' received message '{1}' but doesn't have any 'MessageReceived' listener.", this, message);
            }
        }

        /// <summary>
        /// Returns false for non-driver messages, for a payload that is not a DriverMessage and for
        /// an unknown driver message type, so all of these are forwarded to listeners.
        /// </summary>
        private bool TryHandleDriverMessage(ProcessedInboundMessage message)
        {
            if (message.MessageType != EMessageTypes.DriverMessage) return false;
            DriverMessage driverMessage = message.ReceivedData as DriverMessage;

            if (driverMessage == null) return false;

            DriverMessageHandler handler = null;

            if (driverMessage.Type == DriverMessageTypes.Heartbeat)
            {
                handler = new DriverMessageHandler(HandleHeartbeatResponse);
            }
            else if (driverMessage.Type == DriverMessageTypes.ConnectionDrop)
            {
                handler = new DriverMessageHandler(HandleConnectionDrop);
            }

            if (handler == null) return false;
            bool forwardConnectionDropToDriver = handler(driverMessage);

            return forwardConnectionDropToDriver;
        }

        #region CommunicationDriver for Driver messages
        public event Action OnHeartbeatResponseReceived;
        /// <summary>
        /// Raised only when a response ends a pending timeout wait, after the timer has been
        /// switched back to the inactivity countdown.
        /// </summary>
        private void RaiseHeartbeatResponseReceived()
        {
            Action handler = OnHeartbeatResponseReceived;
            if (handler != null)
            {
                handler();
            }
        }
        #endregion
    }
}
