using com.garrarel.snowstorm.communication.channel;
using com.garrarel.snowstorm.communication.frame;

namespace com.garrarel.snowstorm.communication.processable
{
    /// <summary>
    /// A message read and decoded by a channel: the sequence id it answers and the decoded object.
    /// </summary>
    public class ProcessedInboundMessage
    {
        public readonly AbstractChannel Channel;
        public readonly int SequenceId;
        public readonly EMessageTypes MessageType;
        public readonly object ReceivedData;

        public ProcessedInboundMessage(AbstractChannel channel, int sequenceId, EMessageTypes messageType, object receivedData)
        {
            Channel = channel;
            SequenceId = sequenceId;
            MessageType = messageType;
            ReceivedData = receivedData;
        }
    }
}
