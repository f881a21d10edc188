/*
 * Routes each decoded inbound message by the runtime type of its data. Notifications go to every
 * listener whose registered type the notification is an instance of. Responses and exceptions are
 * matched to a pending RequestTask through the message's sequence id, then that task is disposed.
 * Exceptions reach the global listeners before the task. Listener collections are copied before
 * each dispatch, so a listener that adds or removes listeners during a call changes only later
 * dispatches.
 */
using System;
using System.Collections.Generic;
using com.garrarel.snowstorm.communication.driver.utils;
using com.garrarel.snowstorm.communication.messaging.amf;
using com.garrarel.snowstorm.communication.messaging.exceptions;
using com.garrarel.snowstorm.communication.processable;
using com.garrarel.snowstorm.communication.task;
using allalor.common.log;

namespace com.garrarel.snowstorm.communication.driver.notification
{
    /// <summary>
    /// Hands each inbound application message on: a response to its request's task, an exception to its task's
    /// handlers and the global listeners, a notification to the listeners of its type.
    /// </summary>
    internal class InboundMessageHandler : IDisposable
    {
        private readonly Dictionary<Type, List<Delegate>> notificationListeners = new Dictionary<Type, List<Delegate>>();
        private readonly List<IGlobalExceptionListener> globalExceptionListeners = new List<IGlobalExceptionListener>();

        public void HandleInboundMessage(ProcessedInboundMessage message)
        {
            var data = message.ReceivedData;
            // Notifications are checked first and return before the task lookup, so their sequence
            // id never touches the task cache.
            if(data is AbstractNotification)
            {
                DispatchNotification((AbstractNotification)data);
                return;
            }

            // The task is null when no request waits on this sequence id; every branch below
            // checks for that.
            RequestTask task = RequestTaskCache.GetTask(message.SequenceId);
            if(data is AppException)
            {
                DispatchException((AppException)data, task);
            }
            else if(data is AbstractResponse)
            {
                // A response with no pending task is dropped without a log.
                if(task != null)
                {
                    task.OnRequestDone((AbstractResponse)data);
                }
            }
            else
            {
                Log.Error("Unhandled inbound message '{0}' for sequence #{1}.", data, message.SequenceId);
                // Returning here skips the disposal below, so a task whose answer had unknown data
                // stays pending.
                return;
            }

            // Reached only after an exception or a response, so the task is disposed once its
            // answer has been handed over.
            if(task != null)
            {
                task.Dispose();
            }
        }

        private void DispatchException(AppException exception, RequestTask task)
        {
            foreach(var listener in globalExceptionListeners.ToArray())
            {
                // UserException derives from ClientException, so it must be tested first or
                // OnUserException would never run. A bare AppException matches no branch and
                // reaches no global listener.
                if(exception is UserException)
                    listener.OnUserException((UserException)exception, task);
                else if(exception is ClientException)
                    listener.OnClientException((ClientException)exception, task);
                else if(exception is ServerException)
                    listener.OnServerException((ServerException)exception, task);
            }

            // Global listeners have already run even when no task waits on this exception.
            if(task == null)
            {
                Log.Error("Exception '{0}' received for no pending request.", exception);
            }
            else if(exception is ClientException)
            {
                task.OnClientException((ClientException)exception);
            }
            else
            {
                // Anything that is not a client error reaches the task as a ServerException. A
                // bare AppException is copied into a new one carrying its name, message and
                // stackMessage, so its runtime type is lost. A RawException passes through
                // unchanged because it is a ServerException.
                task.OnServerException(exception as ServerException ?? new ServerException
                {
                    name = exception.name,
                    message = exception.message,
                    stackMessage = exception.stackMessage
                });
            }
        }

        private void DispatchNotification(AbstractNotification notification)
        {
            var handled = false;
            foreach(var entry in new List<KeyValuePair<Type, List<Delegate>>>(notificationListeners))
            {
                // Matching uses IsInstanceOfType, so a listener registered for a base notification
                // type also receives subclasses. One notification can reach several entries.
                if(!entry.Key.IsInstanceOfType(notification))
                    continue;
                foreach(var listener in entry.Value.ToArray())
                {
                    // DynamicInvoke wraps a listener's exception in TargetInvocationException.
                    // That exception ends this dispatch, and the remaining listeners are not
                    // called.
                    listener.DynamicInvoke(notification);
                    handled = true;
                }
            }
            // An entry whose list is empty does not count as handled.
            if(!handled)
            {
                Log.Warning("No listener for notification '{0}'.", notification.GetType().FullName);
            }
        }

        public void AddNotificationListener<T>(Action<T> listener) where T : AbstractNotification
        {
            if(listener == null)
                throw new ArgumentNullException("listener");
            List<Delegate> listeners;
            // The key is the compile-time T of the call, not the runtime type of the listener's
            // target.
            if(!notificationListeners.TryGetValue(typeof(T), out listeners))
            {
                notificationListeners[typeof(T)] = listeners = new List<Delegate>();
            }
            listeners.Add(listener);
        }

        public void RemoveNotificationListener<T>(Action<T> listener) where T : AbstractNotification
        {
            List<Delegate> listeners;
            if(notificationListeners.TryGetValue(typeof(T), out listeners))
            {
                // List.Remove drops the first equal delegate. The emptied list stays in the
                // dictionary.
                listeners.Remove(listener);
            }
        }

        public void AddGlobalExceptionListener(IGlobalExceptionListener listener)
        {
            if(listener == null)
                throw new ArgumentNullException("listener");
            globalExceptionListeners.Add(listener);
        }

        public void RemoveGlobalExceptionListener(IGlobalExceptionListener listener)
        {
            globalExceptionListeners.Remove(listener);
        }

        public void Dispose()
        {
            notificationListeners.Clear();
            globalExceptionListeners.Clear();
        }
    }
}
