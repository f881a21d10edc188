// The client's driver and TCP channel as the tests that talk to the server stand-in set them up.
using System;
using System.Diagnostics;
using System.Threading;
using com.garrarel.snowstorm.communication.application;
using com.garrarel.snowstorm.communication.channel.tcp;
using com.garrarel.snowstorm.communication.channel.tcp.config;
using com.garrarel.snowstorm.communication.codec;
using com.garrarel.snowstorm.communication.driver;
using com.garrarel.snowstorm.communication.driver.configuration;
using com.garrarel.snowstorm.communication.session;
using Xunit;

namespace Toa.Tests.Server
{
    /// <summary>An update-loop driver and a TcpChannel on it, both made the main ones.</summary>
    internal sealed class ClientChannel
    {
        public readonly UpdateLoopCommunicationDriver Driver;
        public readonly TcpChannel Channel;

        public ClientChannel(uint heartbeatDelay)
        {
            Driver = new UpdateLoopCommunicationDriver(new UpdateLoopDriverConfiguration.Builder { MaximumUpdateLoopTime = TimeSpan.FromMilliseconds(50) }.Build());
            Channel = new TcpChannel(Driver, new Application("toa", "0.1"), new AMFCodec(),
                new TcpChannelConfiguration.Builder { ConnectionPollRate = 15, WriteTimeout = 500, HeartbeatDelay = heartbeatDelay, HeartbeatTimeout = 1000 }.Build(), false);
            com.garrarel.snowstorm.communication.Communication.MainDriver = Driver;
            com.garrarel.snowstorm.communication.Communication.MainChannel = Channel;
        }

        /// <summary>Runs the driver's update loop until the condition holds or 10 s have passed.</summary>
        public bool Pump(Func<bool> until)
        {
            var clock = Stopwatch.StartNew();
            while (!until() && clock.Elapsed < TimeSpan.FromSeconds(10))
            {
                Driver.Update();
                Thread.Sleep(5);
            }
            return until();
        }

        /// <summary>Handshakes with the server's HTTP port and pumps until the answer; its exception (null on success).</summary>
        public Exception Authenticate(int httpPort)
        {
            bool done = false;
            Exception error = null;
            Channel.Authenticate(new SessionAuthenticator("127.0.0.1", httpPort), (status, e, response) =>
            {
                error = e;
                done = true;
            }, true);
            Assert.True(Pump(() => done), "no handshake answer");
            return error;
        }

        /// <summary>Connects and pumps until the callback; its exception (null on success).</summary>
        public Exception Connect()
        {
            bool done = false;
            Exception error = null;
            Channel.Connect(e =>
            {
                error = e;
                done = true;
            });
            Assert.True(Pump(() => done), "no connect answer");
            return error;
        }
    }
}
