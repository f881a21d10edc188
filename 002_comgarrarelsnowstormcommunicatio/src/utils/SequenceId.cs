/*
 * Supplies new sequence ids from UniqueId.Next and defines -1 as the no-response id.
 */
using allalor.common.id;

namespace com.garrarel.snowstorm.communication.utils
{
    public static class SequenceId
    {
        public const int NO_RESPONSE_ID = -1;

        internal static int GetNextId()
        {
            return UniqueId.Next;
        }
    }
}
