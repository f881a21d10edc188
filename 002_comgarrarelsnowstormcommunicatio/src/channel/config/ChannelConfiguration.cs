using System;

namespace com.garrarel.snowstorm.communication.channel.config
{
    /// <summary>
    /// Holds configuration data for protocol exchanges.
    /// 
    /// Time intervals are in milliseconds.
    /// </summary>
    public abstract class ChannelConfiguration
    {
        public readonly uint HeartbeatDelay;
        public readonly uint HeartbeatTimeout;

        /// <summary>
        /// Values are in milliseconds. The delay must be non-zero, while a zero timeout passes.
        /// With a delay of 10000 and a timeout of 5000, loss is detected about 15 s after the last
        /// send.
        /// </summary>
        protected ChannelConfiguration(uint heartBeatDelay, uint heartBeatTimeout)
        {
            if (heartBeatDelay == 0) throw new ArgumentOutOfRangeException("heartBeatDelay", "heartBeatDelay needs to be > 0.");
            if (heartBeatTimeout < 0) throw new ArgumentOutOfRangeException("heartBeatTimeout", "heartBeatTimeout needs to be > -1.");

            HeartbeatDelay = heartBeatDelay;
            HeartbeatTimeout = heartBeatTimeout;
        }

        /// <summary>
        /// Build configuration objects. Implementers are responsible for limiting the
        /// setting of certain values.
        /// </summary>
        public abstract class Builder
        {
            /// <summary>
            /// These fields are not validated here. The configuration constructor checks them when
            /// the object is built.
            /// </summary>
            public uint HeartbeatDelay;
            public uint HeartbeatTimeout;

            protected Builder() { }
        }
    }
}
