/*
 * Stands in for the network in tests. It installs itself as the main communication driver, with a
 * TCP main channel using the AMF codec. It records each outbound message instead of sending it,
 * and lets a test inject replies that go through AMF serialization and back before being handled
 * as inbound application messages.
 */
using System;
using System.Collections.Generic;
using com.garrarel.snowstorm.communication.application;
using com.garrarel.snowstorm.communication.channel;
using com.garrarel.snowstorm.communication.channel.tcp;
using com.garrarel.snowstorm.communication.channel.tcp.config;
using com.garrarel.snowstorm.communication.codec;
using com.garrarel.snowstorm.communication.driver;
using com.garrarel.snowstorm.communication.driver.configuration;
using com.garrarel.snowstorm.communication.frame;
using com.garrarel.snowstorm.communication.processable;
using Snowstorm.Serialization.Amf;

namespace Toa.Tests
{
    /// <summary>
    /// Test driver installed as the main driver: keeps what is sent, and answers it with objects that go
    /// through an AMF0 round trip first, as a reply from the server would.
    /// </summary>
    public class LoopbackDriver : CommunicationDriverBase
    {
        public readonly List<ProcessableOutboundMessage> Sent = new List<ProcessableOutboundMessage>();

        public LoopbackDriver() : base(new UpdateLoopDriverConfiguration.Builder { MaximumUpdateLoopTime = TimeSpan.FromSeconds(1) }.Build())
        {
            com.garrarel.snowstorm.communication.Communication.MainDriver = this;
            com.garrarel.snowstorm.communication.Communication.MainChannel = new TcpChannel(this, new Application("toa", "0.1"), new AMFCodec(),
                new TcpChannelConfiguration.Builder { ConnectionPollRate = 15, WriteTimeout = 500, HeartbeatDelay = 10000, HeartbeatTimeout = 2000 }.Build(), false);
        }

        public void Reply(object answer, int sequenceId = -1)
        {
            // With the default -1, this answers the last message sent; with Sent empty, the index
            // is -1 and the list throws.
            var seq = sequenceId == -1 ? Sent[Sent.Count - 1].SequenceId : sequenceId;
            // The serialize-deserialize round trip hands the handler the types AMF decoding
            // yields, not the test's own object.
            HandleInboundMessage(new ProcessedInboundMessage(com.garrarel.snowstorm.communication.Communication.MainChannel, seq, EMessageTypes.ApplicationMessage,
                AmfUtils.Deserialize(AmfUtils.Serialize(answer))));
        }

        protected override void OnMessageReadyToBeSent(ProcessableOutboundMessage message, AbstractChannel channel)
        {
            // Nothing reaches a channel; the message is only kept for tests and for Reply's
            // default sequence id.
            Sent.Add(message);
        }

        protected override void OnGameMessageReceived(ProcessedInboundMessage message)
        {
            HandleInboundMessage(message);
        }

        /// <summary>
        /// Empty: there is nothing to poll on each update.
        /// </summary>
        protected override void UpdateImpl()
        {
        }
    }
}
