using System.Collections.Concurrent;
using System.Diagnostics;
using com.garrarel.snowstorm.communication.channel;
using com.garrarel.snowstorm.communication.driver.configuration;
using com.garrarel.snowstorm.communication.processable;

namespace com.garrarel.snowstorm.communication.driver
{
    /// <summary>
    /// A driver whose inbound messages are handled on the thread that calls <see cref="CommunicationDriverBase.Update" />
    /// (the game's main loop), for at most the configured time per update; the rest wait for the next one.
    /// </summary>
    public class UpdateLoopCommunicationDriver : CommunicationDriverBase
    {
        private readonly ConcurrentQueue<ProcessedInboundMessage> inboundMessages = new ConcurrentQueue<ProcessedInboundMessage>();
        private readonly UpdateLoopDriverConfiguration configuration;

        public UpdateLoopCommunicationDriver(UpdateLoopDriverConfiguration configuration) : base(configuration)
        {
            this.configuration = configuration;
        }

        protected override void OnMessageReadyToBeSent(ProcessableOutboundMessage message, AbstractChannel channel)
        {
            SendMessageToChannel(message, channel);
        }

        protected override void OnGameMessageReceived(ProcessedInboundMessage message)
        {
            inboundMessages.Enqueue(message);
        }

        protected override void UpdateImpl()
        {
            var watch = Stopwatch.StartNew();
            ProcessedInboundMessage message;
            while(watch.Elapsed < configuration.MaximumUpdateLoopTime && inboundMessages.TryDequeue(out message))
            {
                HandleInboundMessage(message);
            }
        }
    }
}
