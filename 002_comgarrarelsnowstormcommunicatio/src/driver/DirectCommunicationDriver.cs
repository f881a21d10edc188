/*
 * Simplest concrete driver: it hands each outgoing message straight to its channel on the calling
 * thread and passes each inbound game message straight to the base class's inbound handler, with
 * no extra update work.
 */
using com.garrarel.snowstorm.communication.driver.configuration;
using com.garrarel.snowstorm.communication.messaging.amf;
using com.garrarel.snowstorm.communication.channel;
using com.garrarel.snowstorm.communication.processable;
using com.garrarel.snowstorm.communication.session;
using allalor.common;

namespace com.garrarel.snowstorm.communication.driver
{
    public class DirectCommunicationDriver : CommunicationDriverBase
    {
        public DirectCommunicationDriver(DriverConfiguration config) : base(config)
        {
            
        }

        /// <summary>
        /// Empty because this driver defers nothing; Update still drains calls queued with
        /// QueueToUpdateLoop before calling this.
        /// </summary>
        protected override void UpdateImpl()
        {
        }

        protected override void OnMessageReadyToBeSent(ProcessableOutboundMessage message, AbstractChannel channel)
        {
            SendMessageToChannel(message, channel);
        }

        protected override void OnGameMessageReceived(ProcessedInboundMessage message)
        {
            HandleInboundMessage(message);
        }
    }
}
