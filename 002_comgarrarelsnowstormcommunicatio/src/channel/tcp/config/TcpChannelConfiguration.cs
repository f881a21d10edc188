/*
 * Holds the TCP timing settings. They are built only through Builder, which validates them and
 * maps the obsolete ConnectionTimeOut onto WriteTimeout.
 */
using System;
using com.garrarel.snowstorm.communication.channel.config;

namespace com.garrarel.snowstorm.communication.channel.tcp.config
{
	public class TcpChannelConfiguration : ChannelConfiguration
	{
		/// <summary>
		/// The polling timer's interval, in milliseconds.
		/// </summary>
		public readonly int ConnectionPollRate;
		/// <summary>
		/// Used as both the send timeout and the receive timeout of the socket.
		/// </summary>
		public readonly int WriteTimeout;

		protected TcpChannelConfiguration(int connectionPollRate, int connectionTimeOut, uint heartBeatDelay, uint heartBeatTimeout) : base(heartBeatDelay, heartBeatTimeout)
		{
			ConnectionPollRate = connectionPollRate;
			WriteTimeout = connectionTimeOut;
		}

		public new class Builder : ChannelConfiguration.Builder
		{
			public int ConnectionPollRate = 0;
			[Obsolete("Use WriteTimeout instead.")]
			public int ConnectionTimeOut = 0;
			public int WriteTimeout = 0;

			public Builder() : base()
			{ }

			public TcpChannelConfiguration Build()
			{
				if (!(ConnectionPollRate > 0))
					throw new ArgumentOutOfRangeException("ConnectionPollRate", "ConnectionPollRate needs to be > 0.");

				// For example, ConnectionTimeOut 500 with WriteTimeout left at 0 gives
				// WriteTimeout 500. An explicit WriteTimeout wins.
				if (ConnectionTimeOut > 0 && WriteTimeout == 0)
					WriteTimeout = ConnectionTimeOut;

				if (!(WriteTimeout > 0))
					throw new ArgumentOutOfRangeException("WriteTimeout", "WriteTimeout needs to be > 0 (usually ~500).");

				return new TcpChannelConfiguration(ConnectionPollRate, WriteTimeout, HeartbeatDelay, HeartbeatTimeout);
			}
		}
	}
}
