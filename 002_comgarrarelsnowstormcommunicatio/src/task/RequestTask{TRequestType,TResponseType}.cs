/*
 * A typed request task that holds the concrete request and a list of handlers, each of which
 * receives the response cast to TResponseType.
 */
using System;
using System.Diagnostics;
using System.Collections.Generic;
using com.garrarel.snowstorm.communication.channel;
using com.garrarel.snowstorm.communication.messaging.amf;

namespace com.garrarel.snowstorm.communication.task
{
    public sealed class RequestTask<TRequestType, TResponseType> : RequestTask where TRequestType : AbstractRequest
                                                            where TResponseType : AbstractResponse
    {
        private List<Action<TResponseType>> actions = new List<Action<TResponseType>>();

        public RequestTask(TRequestType request, int sequenceId, StackTrace requestStack, AbstractChannel channel) : 
            base(sequenceId, requestStack, channel)
        {
            // Both properties must be set, because this typed Request hides the base one, and the
            // error report and ToString read the base one.
            Request = request;
            base.Request = request;
        }

        public new TRequestType Request { get; private set; }

        internal override void OnRequestDone(AbstractResponse response)
        {
            foreach(var action in actions)
            {
                // Every handler gets the same response; a response of another type makes the cast
                // throw InvalidCastException.
                action((TResponseType) response);
            }
        }

        public void AddResponseHandler(Action<TResponseType> handler)
        {
            if (handler == null)
                throw new ArgumentNullException("handler");

            actions.Add(handler);
        }
        
        public override void Dispose()
        {
            // Takes the task out of the shared cache before the base class clears its state.
            RequestTaskCache.Remove(SequenceId);
            
            actions.Clear();
            actions = null;
            Request = null;
            base.Dispose();
        }
    }
}
