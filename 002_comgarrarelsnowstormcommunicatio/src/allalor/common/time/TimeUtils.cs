using System;

namespace allalor.common.time
{
    public static class TimeUtils
    {
        /// <summary>Milliseconds since the Unix epoch.</summary>
        public static long CurrentTimeStamp
        {
            get { return DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(); }
        }

        /// <summary>A Unix time stamp in milliseconds, as a UTC date.</summary>
        public static DateTime TimeStampToDateTime(long timestamp)
        {
            return DateTimeOffset.FromUnixTimeMilliseconds(timestamp).UtcDateTime;
        }
    }
}
