using System;

namespace allalor.common.time
{
    /// <summary>
    /// A clock set to a reference time (the server's), that runs on from the moment it was set.
    /// </summary>
    public class Clock
    {
        private TimeSpan _offset;

        public DateTime CurrentTime
        {
            get { return DateTime.UtcNow + _offset; }
            set { _offset = value.ToUniversalTime() - DateTime.UtcNow; }
        }
    }
}
