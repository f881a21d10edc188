/*
 * Base class for an in-flight request, identified by sequence id, that collects client and server
 * exception callbacks and forwards errors to them. When no callback of the matching kind is
 * registered, the error is logged instead. The log entry is a framed report holding the server's
 * stack and the stack captured when the request was made. Response handling is left to subclasses
 * through OnRequestDone. Dispose clears and nulls the handler lists, so handlers must not be added
 * or dispatched after it.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Collections.Generic;
using System.Text;
using com.garrarel.snowstorm.communication.channel;
using com.garrarel.snowstorm.communication.messaging.amf;
using com.garrarel.snowstorm.communication.messaging.exceptions;
using com.garrarel.snowstorm.communication.utils;
using allalor.common.log;

namespace com.garrarel.snowstorm.communication.task
{
    public abstract class RequestTask : IDisposable
    {
        private List<Action<ClientException>> clientExceptionHandlers;
        private List<Action<ServerException>> serverExceptionHandlers;

        /// <summary>
        /// requestStack may be null; both the error report and ToString handle that case.
        /// </summary>
        protected RequestTask(int sequenceId, StackTrace requestStack, AbstractChannel channel)
        {
            SequenceId = sequenceId;
            RequestStack = requestStack;
            Channel = channel;

            clientExceptionHandlers = new List<Action<ClientException>>();
            serverExceptionHandlers = new List<Action<ServerException>>();
        }

        public int SequenceId { get; private set; }

        public AbstractRequest Request { get; protected set; }

        public StackTrace RequestStack { get; private set; }

        public AbstractChannel Channel { get; private set; }

        #region IDispose implementation

        /// <summary>
        /// Clears and drops all references; the generic subclass removes the task from
        /// RequestTaskCache before it calls this.
        /// </summary>
        public virtual void Dispose()
        {
            clientExceptionHandlers.Clear();
            clientExceptionHandlers = null;
            serverExceptionHandlers.Clear();
            serverExceptionHandlers = null;
            Channel = null;
            RequestStack = null;
            Request = null;
        }

        #endregion
        
        #region ExceptionHandler
        
        /// <summary>
        /// Returns the task itself so that handler registrations can be chained; every handler
        /// added runs, in the order it was added.
        /// </summary>
        public RequestTask AddClientExceptionHandler(Action<ClientException> handler)
        {
            if(handler == null)
                throw new ArgumentNullException("handler");
                
            clientExceptionHandlers.Add(handler);
            return this;
        }      
        
        /// <summary>
        /// Being internal, this lets only the same assembly deliver exceptions; OnServerException
        /// works the same way with its own list.
        /// </summary>
        internal void OnClientException(ClientException exception)
        {
            DispatchException(clientExceptionHandlers, exception);
        }   
        
        public RequestTask AddServerExceptionHandler(Action<ServerException> handler)
        {
            if(handler == null)
                throw new ArgumentNullException("handler");
                
            serverExceptionHandlers.Add(handler);
            return this;
        }      

        internal void OnServerException(ServerException exception)
        {
            DispatchException(serverExceptionHandlers, exception);
        }             
        
        internal abstract void OnRequestDone(AbstractResponse response);   
        
        private void DispatchException<T>(List<Action<T>> handlers, T exception) where T : AppException
        {
            // Handlers of the other kind do not count, so a server error with only client handlers
            // registered is still just logged.
            if (handlers.Any() == false)
            {
                Log.Error(BuildExceptionErrorMessage(exception));
                return;
            }
            
            // A handler that throws stops the loop, and the later handlers never see the
            // exception.
            foreach(var handler in handlers)
            {
                handler(exception);
            }
        }

        /// <summary>
        /// The report has a header with the sequence id, a line of hashes, the name and message,
        /// and the request's ToString. It ends with both stacks, each line tab-indented.
        /// </summary>
        public string BuildExceptionErrorMessage(AppException exception)
        {
            var sb = new StringBuilder();
            
            sb.AppendLine(string.Format("RequestTask #{0} - Received unhandled exception from server :", SequenceId));
            sb.AppendLine("###########################################################################");
            sb.AppendLine(string.Format("'{0}' : '{1}'", exception.name, exception.message));
            sb.AppendLine(string.Format("Original request : '{0}'", Request));
            sb.AppendLine("Backend stack :");    
            sb.AppendLine(CleanupStackTrace(exception.stackMessage));
            sb.AppendLine("Frontend stack :");
            sb.AppendLine(CleanupStackTrace(RequestStack));   
            sb.AppendLine("###########################################################################");         
            
            return sb.ToString();
        }

        /// <summary>
        /// A null stack goes to the string overload, which prints the unavailable marker.
        /// </summary>
        private static string CleanupStackTrace(StackTrace stackTrace)
        {
            if (stackTrace == null)
                return CleanupStackTrace(string.Empty);
            
            return CleanupStackTrace(stackTrace.ToString());
        }

        private static string CleanupStackTrace(string stackTrace)
        {
            if (string.IsNullOrEmpty(stackTrace))
                return "\tSTACK UNAVAILABLE";
            
            var clean = new StringBuilder();

            // Splitting on '\r' and trimming turns 'at A\r\n   at B' into the lines '\tat A' and
            // '\tat B'; blank pieces are dropped.
            foreach (var line in stackTrace.Split('\r'))
            {
                var l = line.Trim();
                if (string.IsNullOrEmpty(l))
                    continue;
                var added = "\t" + l;
                clean.AppendLine(added);
            }

            return clean.ToString();
        }
        
        #endregion

        public override string ToString()
        {
            var sb = new StringBuilder();
            sb.AppendFormat("[RequestTask SequenceId='{0}', Request='{1}']", SequenceId, Request);
            // The stack is appended only when one was captured.
            if (RequestStack != null)
            {
                sb.AppendFormat("\tStack trace : \r\n{0}", RequestStack);
            }

            return sb.ToString();
        }
    }
}
