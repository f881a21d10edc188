/*
 * Base driver that owns a set of channels, sends requests through them and dispatches what they
 * receive. A send goes through SendMessage or SendMessageAndForget, then PrepareMessage, which
 * validates the request and requires a channel registered by OnChannelCreated, then the subclass
 * hook OnMessageReadyToBeSent. Received messages arrive via the subscription OnChannelCreated
 * adds; application messages go to the subclass hook OnGameMessageReceived, and driver messages
 * are handled here. Channel authentication runs one at a time: QueueChannelAuthentication starts
 * or queues a callback, and OnChannelAuthentified stores the session and starts the next one.
 * Update runs calls queued from any thread, then the subclass's UpdateImpl.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using com.garrarel.snowstorm.communication.channel;
using com.garrarel.snowstorm.communication.driver.configuration;
using com.garrarel.snowstorm.communication.driver.notification;
using com.garrarel.snowstorm.communication.driver.utils;
using com.garrarel.snowstorm.communication.frame;
using com.garrarel.snowstorm.communication.messaging.amf;
using com.garrarel.snowstorm.communication.messaging.driver;
using com.garrarel.snowstorm.communication.processable;
using com.garrarel.snowstorm.communication.session;
using com.garrarel.snowstorm.communication.task;
using com.garrarel.snowstorm.communication.utils;
using allalor.common;
using allalor.common.atomic;
using allalor.common.time;

namespace com.garrarel.snowstorm.communication.driver
{
    /// <summary>
    /// Although some are abstract methods, these methods are common across the codebase (for ease-of-use purposes only).
    /// <para /> - Have a global exception listener - No need to implement TaskFaulted() everytime we want to print an error in the
    /// debug.
    /// </summary>
    public abstract class CommunicationDriverBase : IUpdatable, IDisposable
    {
        #region State

        /// <summary>
        /// Channels registered through OnChannelCreated; PrepareMessage refuses any channel not in
        /// this set.
        /// </summary>
        protected readonly HashSet<AbstractChannel> channels;
        /// <summary>
        /// Authentication callbacks waiting for the one in progress to finish; read and changed
        /// only under authenticationQueueLock.
        /// </summary>
        private Queue<Action> authenticationQueue;
        private ReaderWriterLockSlim authenticationQueueLock;
        /// <summary>
        /// True from the moment a callback is allowed to run until OnChannelAuthentified finds no
        /// callback waiting.
        /// </summary>
        private AtomicBoolean channelAuthenticating;

        private InboundMessageHandler inboundHandler;
        /// <summary>
        /// Calls to run on the next Update; the queue object is also the lock that guards it.
        /// </summary>
        private Queue<Action> updateLoopQueue;

        /// <summary>
        /// Subclasses decide here when and how a validated message reaches its channel; e.g.
        /// DirectCommunicationDriver calls SendMessageToChannel at once.
        /// </summary>
        protected abstract void OnMessageReadyToBeSent(ProcessableOutboundMessage message, AbstractChannel channel);

        /// <summary>
        /// Receives application messages from every registered channel; DirectCommunicationDriver
        /// forwards them to HandleInboundMessage.
        /// </summary>
        protected abstract void OnGameMessageReceived(ProcessedInboundMessage message);

        #endregion

        #region Properties

        /// <summary>
        /// Set by OnChannelAuthentified and cleared by ClearSessionInformation, OnSessionExpired
        /// and Dispose.
        /// </summary>
        public Session Session { get; private set; }

        public Clock ServerTime { get; private set; }

        public DriverConfiguration Configuration { get; private set; }

        /// <summary>
        /// True only while Dispose runs; OnChannelDisposed reads it.
        /// </summary>
        private bool Disposing { get; set; }

        #endregion

        #region Constructors

        protected CommunicationDriverBase(DriverConfiguration configuration)
        {
            // Required because SendMessage reads KeepOutgoingMessageStackTraces from it.
            if (configuration == null)
                throw new ArgumentNullException("configuration");
            Configuration = configuration;

            // NoRecursion makes re-entering the lock on the same thread throw, which is why queued
            // callbacks are invoked only after it is released.
            authenticationQueueLock = new ReaderWriterLockSlim(LockRecursionPolicy.NoRecursion);
            authenticationQueue = new Queue<Action>();
            channelAuthenticating = new AtomicBoolean(false);

            channels = new HashSet<AbstractChannel>();

            inboundHandler = new InboundMessageHandler();

            updateLoopQueue = new Queue<Action>();
        }

        #endregion

        #region Methods

        /// <inheritdoc cref="IUpdatable.UpdateImpl" />
        protected abstract void UpdateImpl();

        /// <inheritdoc cref="IDisposable.Dispose" />
        public void Dispose()
        {
            // Set first so that a channel calling OnChannelDisposed during the loop below leaves
            // the set unchanged; removing from it would make the foreach throw.
            Disposing = true;
            Session = null;
            ServerTime = null;
            Configuration = null;
            foreach (var channel in channels)
            {
                channel.Dispose();
            }
            channels.Clear();
            // The driver cannot be used after this: later calls that reach these nulled fields
            // throw.
            authenticationQueueLock.Dispose();
            authenticationQueueLock = null;
            authenticationQueue.Clear();
            authenticationQueue = null;
            inboundHandler.Dispose();
            inboundHandler = null;
            // Cleared under the lock so a concurrent QueueToUpdateLoop cannot enqueue mid-clear.
            lock (updateLoopQueue)
            {
                updateLoopQueue.Clear();
            }
            updateLoopQueue = null;
            Disposing = false;
        }

        /// <summary>
        /// Will execute a callback when the channels are not authenticating. This method is useful for relogin attempts.
        /// </summary>
        /// <param name="callback"></param>
        internal void QueueChannelAuthentication(Action callback)
        {
            bool hasToAuthenticate = false;
            // Only one thread can hold the upgradeable lock at a time, so this check-then-enqueue
            // cannot interleave with another caller or with the hand-off in OnChannelAuthentified.
            authenticationQueueLock.EnterUpgradeableReadLock();
            try
            {
                // Runs at once only when nothing waits and no authentication is in flight; e.g.
                // the first caller claims the flag and runs, while a second caller arriving before
                // OnChannelAuthentified is queued behind it.
                if(authenticationQueue.Count == 0 && channelAuthenticating.CompareAndSet(false, true))
                {
                    hasToAuthenticate = true;
                }
                else
                {
                    // Upgrading to the write lock is required before changing the queue.
                    authenticationQueueLock.EnterWriteLock();
                    try
                    {
                        authenticationQueue.Enqueue(callback);
                    }
                    finally
                    {
                        authenticationQueueLock.ExitWriteLock();
                    }
                }
            }
            finally
            {
                authenticationQueueLock.ExitUpgradeableReadLock();
            }

            // Invoked outside the lock so the callback can call back into these methods; it must
            // lead to OnChannelAuthentified, or the flag stays set and every later callback waits
            // forever.
            if(hasToAuthenticate)
            {
                callback();
            }
        }

        /// <summary>
        /// This method stores the current session information for all the managed channels.
        /// Each channel should have an event for session modification.
        /// </summary>
        internal void OnChannelAuthentified(SessionAuthenticationResponse authResponse)
        {
            // A null response leaves Session and ServerTime untouched but still passes the turn to
            // the next waiting callback.
            if(authResponse != null)
            {
                // Accepts when no session is stored or the same session comes back; a different
                // one requires ClearSessionInformation or OnSessionExpired first.
                if(Session != null && Session != authResponse.Session)
                {
                    throw new InvalidOperationException(
                        "Cannot set a new session without first clearing the previous one. Your game is now in a broken state.");
                }
                Session = authResponse.Session;
                ServerTime = authResponse.ServerTime;
            }

            Action callback = null;
            authenticationQueueLock.EnterUpgradeableReadLock();
            try
            {
                // With callbacks waiting, the flag stays true and the turn goes straight to the
                // next one in order, so no new caller can jump ahead; with none, the flag is
                // released.
                if(authenticationQueue.Count > 0)
                {
                    authenticationQueueLock.EnterWriteLock();
                    try
                    {
                        callback = authenticationQueue.Dequeue();
                    }
                    finally
                    {
                        authenticationQueueLock.ExitWriteLock();
                    }
                }
                else
                {
                    channelAuthenticating.SetValue(false);
                }
            }
            finally
            {
                authenticationQueueLock.ExitUpgradeableReadLock();
            }

            // Runs outside the lock for the same reason as in QueueChannelAuthentication.
            if(callback != null)
            {
                callback();
            }
        }

        internal void OnChannelCreated(AbstractChannel channel)
        {
            // Subscribing makes this driver dispatch every message the channel receives; calling
            // this twice for one channel adds the handler twice even though the set keeps one
            // entry.
            channel.OnMessageReceived += OnMessageReceivedInternal;
            channels.Add(channel);
        }

        internal void OnChannelDisposed(AbstractChannel channel)
        {
            channel.OnMessageReceived -= OnMessageReceivedInternal;
            // Skipped during Dispose, which clears the whole set after its loop.
            if(!Disposing)
            {
                channels.Remove(channel);
            }
        }

        /// <summary>
        /// No channels should be connected or connecting or it will break the driver state.
        /// </summary>
        public void ClearSessionInformation()
        {
            // Throws before any state changes, so a failed call leaves Session and the channels
            // untouched.
            if(channels.Where(c => c.Connected || c.Connecting).Any())
            {
                throw new InvalidOperationException(
                    "Cannot clear session information if any of the driver's channels is connected/connecting.");
            }

            Session = null;
            // Each registered channel is notified after Session is cleared.
            foreach (var channel in channels)
            {
                channel.OnSessionInformationCleared();
            }
        }

        /// <inheritdoc cref="AbstractChannel.RetrieveQueuedResponsesAndNotifications" />
        public void RetrieveQueuedResponsesAndNotifications(AbstractChannel channel)
        {
            // Sent with no sequence id, so no RequestTask waits for a reply.
            var request = new DriverMessage(DriverMessageTypes.GetQueuedMessages);
            SendMessageAndForget(request, channel, EMessageTypes.DriverMessage);
        }

        private void OnDriverMessageReceived(ProcessedInboundMessage message)
        {
            var driverMessage = (DriverMessage)message.ReceivedData;
            // ConnectionDrop is the only driver message handled; any other type throws
            // NotSupportedException from inside the channel's receive event.
            if(driverMessage.Type == DriverMessageTypes.ConnectionDrop)
            {
                OnSessionExpired();
            }
            else
            {
                throw new NotSupportedException(string.Format("Unsupported message '{0}'.", driverMessage.Type));
            }
        }

        /// <summary>
        /// Overrides that skip the base call keep Session set, and OnChannelAuthentified would then
        /// reject a different session.
        /// </summary>
        protected virtual void OnSessionExpired()
        {
            Session = null;
        }

        public RequestTask<TRequestType, TResponseType> SendMessage<TRequestType, TResponseType>(TRequestType message,
                AbstractChannel channel)
            where TRequestType : AbstractRequest
            where TResponseType : AbstractResponse
        {
            if(message == null)
                throw new ArgumentNullException("message");
            if(channel == null)
                throw new ArgumentNullException("channel");

            // The sequence id links the eventual response to this task; fire-and-forget sends use
            // NO_SEQUENCE_ID instead.
            int sequenceId = SequenceId.GetNextId();
            // Validation failures throw here, before any task is created or cached.
            PrepareMessage(sequenceId, message, channel, EMessageTypes.ApplicationMessage);

            StackTrace requestCreationTrace = null;

            // A full stack trace with file information is captured only when the configuration
            // asks for it.
            if (Configuration.KeepOutgoingMessageStackTraces)
            {
                requestCreationTrace = new StackTrace(true);
            }

            var requestTask = new RequestTask<TRequestType, TResponseType>(message, sequenceId, requestCreationTrace, channel);
            RequestTaskCache.Put(requestTask);
            return requestTask;
        }

        public RequestTask<TRequestType, TResponseType> SendMessage<TRequestType, TResponseType>(TRequestType message,
                AbstractChannel channel, Action<TResponseType> responseHandler)
            where TRequestType : AbstractRequest
            where TResponseType : AbstractResponse
        {
            // Checked before sending, so a null handler means nothing is sent.
            if(responseHandler == null)
                throw new ArgumentNullException("responseHandler");

            var requestTask = SendMessage<TRequestType, TResponseType>(message, channel);
            requestTask.AddResponseHandler(responseHandler);
            return requestTask;
        }

        /// <inheritdoc cref="SendMessage{TRequestType, TResponseType}(TRequestType, AbstractChannel)" />
        public void SendMessageAndForget(AbstractRequest message, AbstractChannel channel)
        {
            if(message == null)
                throw new ArgumentNullException("message");
            if(channel == null)
                throw new ArgumentNullException("channel");

            // Always sent as an application message; the protected overload below lets derived
            // drivers and RetrieveQueuedResponsesAndNotifications pick the type.
            PrepareMessage(AbstractFrameHeader.NO_SEQUENCE_ID, message, channel, EMessageTypes.ApplicationMessage);
        }

        protected void SendMessageAndForget(AbstractRequest message, AbstractChannel channel, EMessageTypes messageType)
        {
            if(message == null)
                throw new ArgumentNullException("message");
            if(channel == null)
                throw new ArgumentNullException("channel");

            PrepareMessage(AbstractFrameHeader.NO_SEQUENCE_ID, message, channel, messageType);
        }

        private void PrepareMessage(int sequenceId, AbstractRequest message, AbstractChannel channel, EMessageTypes messageType)
        {
            if(message == null)
                throw new ArgumentNullException("message");
            if(channel == null)
                throw new ArgumentNullException("channel");

            // Checks run in order: null arguments, message validity, then channel registration;
            // each throws before the subclass hook sees anything.
            if(!message.IsValid())
            {
                throw new InvalidOperationException(string.Format("Message '{0}' is invalid and cannot be sent.", message));
            }

            if(!channels.Contains(channel))
            {
                throw new InvalidOperationException(string.Format("Specified channel '{0}' is not linked to driver.", channel));
            }

            // The sequence id and message type travel with the request to the channel.
            var processableMessage = new ProcessableOutboundMessage(sequenceId, message, messageType);

            OnMessageReadyToBeSent(processableMessage, channel);
        }

        /// <summary>
        /// Gives derived drivers a way to push a prepared message onto a channel from
        /// OnMessageReadyToBeSent.
        /// </summary>
        protected void SendMessageToChannel(ProcessableOutboundMessage message, AbstractChannel channel)
        {
            channel.SendMessage(message);
        }

        private void OnMessageReceivedInternal(ProcessedInboundMessage message)
        {
            // Raised by each registered channel's OnMessageReceived event; the message type alone
            // decides the route.
            if(message.MessageType == EMessageTypes.ApplicationMessage)
            {
                OnGameMessageReceived(message);
            }
            else if(message.MessageType == EMessageTypes.DriverMessage)
            {
                OnDriverMessageReceived(message);
            }
            else
            {
                throw new NotSupportedException(string.Format("Unsupported message type '{0}'.", message.MessageType));
            }
        }

        protected void HandleInboundMessage(ProcessedInboundMessage message)
        {
            // Hands the message to the shared InboundMessageHandler, where listeners added with
            // AddNotificationListener and the global exception listeners are registered.
            inboundHandler.HandleInboundMessage(message);
        }

        /// <summary>
        /// Associate a notification type to a delegate function, a NotificationListener that will process
        /// this notification when it's received.
        /// </summary>
        /// <typeparam name="T">The notification's type.</typeparam>
        /// <param name="listener">The notification processing function.</param>
        [Obsolete("Use corresponding 'AddNotificationListener' method.")]
        public void AddMessageListener<T>(Action<T> listener) where T : AbstractNotification
        {
            // Forwards unchanged to AddNotificationListener.
            AddNotificationListener<T>(listener);
        }

        /// <summary>
        /// Associate a notification type to a delegate function, a NotificationListener that will process
        /// this notification when it's received.
        /// </summary>
        /// <typeparam name="T">The notification's type.</typeparam>
        /// <param name="listener">The notification processing function.</param>
        public void AddNotificationListener<T>(Action<T> listener) where T : AbstractNotification
        {
            inboundHandler.AddNotificationListener(listener);
        }

        /// <summary>
        /// Removes a notification listener, so a previously associated notification will no longer be passed to the listener
        /// function
        /// when it's received.
        /// </summary>
        /// <typeparam name="T">The notification's type.</typeparam>
        /// <param name="listener">The notification processing function.</param>
        [Obsolete("Use corresponding 'AddNotificationListener' method.")]
        public void RemoveMessageListener<T>(Action<T> listener) where T : AbstractNotification
        {
            // Forwards unchanged to RemoveNotificationListener.
            RemoveNotificationListener<T>(listener);
        }

        /// <summary>
        /// Removes a notification listener, so a previously associated notification will no longer be passed to the listener
        /// function
        /// when it's received.
        /// </summary>
        /// <typeparam name="T">The notification's type.</typeparam>
        /// <param name="listener">The notification processing function.</param>
        public void RemoveNotificationListener<T>(Action<T> listener) 
            where T : AbstractNotification
        {
            inboundHandler.RemoveNotificationListener(listener);
        }

        /// <summary>
        /// Update lock driver's methods call and update each driver's managed channels.
        /// </summary>
        public void Update()
        {
            lock(updateLoopQueue)
            {
                // Queued calls run while the lock is held; a queued call that itself queues on
                // another thread will wait, and one that queues on this thread runs in this pass.
                // Each call leaves the queue before it runs, so none runs twice.
                while(updateLoopQueue.Count > 0)
                {
                    updateLoopQueue.Dequeue()();
                }
            }

            // Runs after the queue is drained and outside its lock, so calls queued during
            // UpdateImpl wait for the next Update.
            UpdateImpl();
        }

        public void QueueToUpdateLoop(Action call)
        {
            // Callable from any thread, as the enqueue is locked; the call later runs on whichever
            // thread calls Update.
            lock(updateLoopQueue)
            {
                updateLoopQueue.Enqueue(call);
            }
        }

        public virtual void AddGlobalExceptionListener(IGlobalExceptionListener listener)
        {
            // Derived drivers may override this; the base version forwards to the inbound handler.
            inboundHandler.AddGlobalExceptionListener(listener);
        }

        public virtual void RemoveGlobalExceptionListener(IGlobalExceptionListener listener)
        {
            inboundHandler.RemoveGlobalExceptionListener(listener);
        }

        #endregion
    }
}
