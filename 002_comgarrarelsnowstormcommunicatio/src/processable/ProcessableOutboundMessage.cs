using com.garrarel.snowstorm.communication.frame;
using com.garrarel.snowstorm.communication.messaging.amf;

namespace com.garrarel.snowstorm.communication.processable
{
    /// <summary>
    /// A request ready for a channel: its sequence id and the kind of message it travels as.
    /// </summary>
    public class ProcessableOutboundMessage
    {
        public readonly int SequenceId;
        public readonly AbstractRequest Request;
        public readonly EMessageTypes MessageType;

        public ProcessableOutboundMessage(int sequenceId, AbstractRequest request, EMessageTypes messageType)
        {
            SequenceId = sequenceId;
            Request = request;
            MessageType = messageType;
        }
    }
}
