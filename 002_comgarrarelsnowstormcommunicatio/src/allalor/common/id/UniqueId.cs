/*
 * Hands out increasing positive ints shared across threads.
 */
using System.Threading;

namespace allalor.common.id
{
    public static class UniqueId
    {
        private static int _last;

        /// <summary>A new positive id on each read, from any thread.</summary>
        public static int Next
        {
            get
            {
                int next = Interlocked.Increment(ref _last);
                // On wrap past int.MaxValue, resets the counter to 0 if no other thread moved it,
                // then retries, so ids restart at 1.
                if (next <= 0)
                {
                    Interlocked.CompareExchange(ref _last, 0, next);
                    return Next;
                }
                return next;
            }
        }
    }
}
