/*
 * Keeps a process-wide static map from sequence id to RequestTask. It offers an untyped lookup and
 * a typed lookup for callers that know the request and response types.
 */
using System.Collections.Generic;
using com.garrarel.snowstorm.communication.messaging.amf;
using allalor.common.log;

namespace com.garrarel.snowstorm.communication.task
{
    public static class RequestTaskCache
    {
        private static Dictionary<int, RequestTask> cache;

        static RequestTaskCache()
        {
            cache = new Dictionary<int, RequestTask>();
        }

        internal static void Clear()
        {
            cache.Clear();
        }
        
        internal static void Put(RequestTask task)
        {
            // -1 is the same value as SequenceId.NO_RESPONSE_ID; a duplicate id makes
            // Dictionary.Add throw ArgumentException.
            if (task.SequenceId == -1)
            {
                throw new System.InvalidOperationException(string.Format("Cannot cache RequestTasks with the default '{0}' id", -1));
            }
            cache.Add(task.SequenceId, task);
        }

        public static bool HasRequestCached(int sequenceId)
        {
            return cache.ContainsKey(sequenceId);
        }
        
        internal static RequestTask GetTask(int sequenceId)
        {
            // A missing id returns null after a debug log rather than throwing.
            if (HasRequestCached(sequenceId))
            {
                return cache[sequenceId];
            }
            Log.Debug("No task found with sequenceId #{0}", sequenceId);
            
            return null;
        }
        
        public static RequestTask<TRequestType, TResponseType> GetTask<TRequestType, TResponseType>(int sequenceId) 
                                                    where TRequestType: AbstractRequest 
                                                    where TResponseType : AbstractResponse
        {
            // The 'as' cast also yields null when the stored task has different type arguments.
            return GetTask(sequenceId) as RequestTask<TRequestType, TResponseType>;
        }

        internal static bool Remove(int sequenceId)
        {
            // Returns false when the id was not cached.
            return cache.Remove(sequenceId);
        }
    }
}
