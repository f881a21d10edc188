/*
 * Adapts the base channel to TCP. Each outbound message is serialized by the codec for its type,
 * wrapped by the frame encoder and queued on a SnowstormTcpClient. Inbound payloads from that
 * client are decoded into frames, deserialized and raised to the base class. Connecting takes two
 * steps: once the socket opens, a handshake is queued, and the caller's callback fires only after
 * the server's reply is accepted or rejected. Connection loss reported by the client is forwarded
 * only while the base state says connected and not disconnecting.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using com.garrarel.snowstorm.communication.application;
using com.garrarel.snowstorm.communication.channel.tcp.config;
using com.garrarel.snowstorm.communication.codec;
using com.garrarel.snowstorm.communication.driver;
using com.garrarel.snowstorm.communication.frame.decoder.tcp;
using com.garrarel.snowstorm.communication.frame.encoder.tcp;
using com.garrarel.snowstorm.communication.processable;
using com.garrarel.snowstorm.communication.protocol;
using allalor.common.log;

namespace com.garrarel.snowstorm.communication.channel.tcp
{
	public class TcpChannel : AbstractChannel
	{
		public readonly TcpChannelConfiguration Configuration;

		protected TcpFrameDecoder frameDecoder;
		protected TcpFrameEncoder frameEncoder;
		protected SnowstormTcpClient tcpClient;

		public TcpChannel(CommunicationDriverBase driver, Application application, AbstractCodec gameMessagesCodec,
		                  TcpChannelConfiguration configuration, bool debug)
			: base(driver, application, gameMessagesCodec, EProtocol.Tcp, configuration, debug)
		{
			Configuration = configuration;

			tcpClient = new SnowstormTcpClient(this);
			tcpClient.OnConnectionLost += tcpClient_OnConnectionLost;
			tcpClient.OnMessageReceived += tcpClient_OnMessageReceived;

			// default to TCP framing...
			frameEncoder = new TcpFrameEncoder();
			frameDecoder = new TcpFrameDecoder();
		}

		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);

			if (disposing)
			{
				tcpClient.OnConnectionLost -= tcpClient_OnConnectionLost;
				tcpClient.OnMessageReceived -= tcpClient_OnMessageReceived;
				tcpClient.Dispose();
				tcpClient = null;
			}
		}

		protected virtual void tcpClient_OnConnectionLost()
		{
			// Nothing is reported during a deliberate disconnect or before the channel counts as
			// connected.
			if (Connected && !Disconnecting)
				RaiseConnectionLost(EConnectionLossCause.IOError);
		}

		protected virtual void tcpClient_OnMessageReceived(byte[] receivedContent)
		{
			ProcessedInboundMessage message;
			try
			{
				message = PrepareMessage(receivedContent);
			}
			catch (TypeLoadException activationException)
			{
				Log.Error("Failed to instantiate inbound message class, reason follows :: {0}",
				          activationException.InnerException.Message);
				throw;
			}
			catch (Exception all)
			{
				// Logs the payload bytes and rethrows, so the exception propagates back into the
				// client's polling tick.
				Log.Error(
					"Failed to deserialize inbound message\n\tCaught exception = {0}\n\tBytes deserialized = '{1}'.",
					all, ByteArrayToString(receivedContent));
				throw;
			}

			RaiseMessageReceived(message);
		}

		private string ByteArrayToString(byte[] bytes)
		{
			if (bytes == null)
			{
				return String.Empty;
			}
			else
			{
				byte[] bytesArray = bytes;
				// For example, the bytes {1, 255} become "1,255", and null gives an empty string.
				string[] bytesOutputArray = bytesArray.Select(b => b.ToString()).ToArray();
				return string.Join(",", bytesOutputArray);
			}
		}

		protected override void ConnectImpl(Action<Exception> completionCallback)
		{
			tcpClient.Connect(RemoteHost, RemotePort,
			                  exception =>
			                  {
				                  if (exception == null)
				                  {
					                  // Declared as null first so that the lambda can refer to
					                  // itself and unsubscribe after its single call.
					                  Action<Exception> tcpHandshakeHandler = null;
					                  tcpHandshakeHandler = tcpHandshakeException =>
					                                        {
						                                        tcpClient.OnTCPHandshakeComplete -= tcpHandshakeHandler;
						                                        // Receives null when the handshake is accepted, or
						                                        // the handshake exception otherwise.
						                                        completionCallback(tcpHandshakeException);
					                                        };
					                  tcpClient.OnTCPHandshakeComplete += tcpHandshakeHandler;
					                  // Queued after the client has cleared its outbound queue, so
					                  // it goes out on the first Connected tick.
					                  tcpClient.Send(PrepareHandshakeMessage());
				                  }
				                  else
				                  {
					                  completionCallback(exception);
				                  }
			                  });
		}

		protected virtual byte[] PrepareHandshakeMessage()
		{
			StringBuilder sb = new StringBuilder();
			// Each line is "Name: value" followed by CRLF, and an empty CRLF line ends the block.
			// The block is sent as raw UTF-8, without the length framing used for later messages.
			sb.AppendFormat("{0}: {1}\r\n", "Token", Driver.Session.AccessToken);
			sb.AppendFormat("{0}: {1}\r\n", "Application", Application.Name);
			sb.AppendFormat("{0}: {1}\r\n", "Version", Application.Version);
			sb.AppendFormat("{0}: {1}\r\n", "Content-Type", GameMessagesCodec.ContentType.HeaderRepresentation);
			sb.Append("\r\n");

			string connectHeaders = sb.ToString();
			return Encoding.UTF8.GetBytes(connectHeaders);
		}

		protected override void DisconnectImpl(Action completionCallback)
		{
			tcpClient.Disconnect();

			// Runs synchronously after the socket is closed, and disconnect errors are not passed
			// on.
			completionCallback();
		}

		protected virtual ProcessedInboundMessage PrepareMessage(byte[] receivedContent)
		{
			// The frame supplies the sequence id, the message type and the content, and the
			// message type selects the codec.
			TcpFrameDecoder.Frame frame = frameDecoder.Decode(receivedContent);
			AbstractCodec codec = GetCodecForMessageType(frame.MessageType);

			object deserialized = codec.Deserialize(frame.MessageContent, this);
			ProcessedInboundMessage result = new ProcessedInboundMessage(this, frame.SequenceId, frame.MessageType, deserialized);
			return result;
		}

		protected byte[] PrepareMessage(ProcessableOutboundMessage message)
		{
			using (MemoryStream ms = new MemoryStream())
			{
				using (BinaryWriter bw = new BinaryWriter(ms))
				{
					AbstractCodec codec = GetCodecForMessageType(message.MessageType);

					byte[] content = codec.Serialize(message, this);
					frameEncoder.EncodeFrame(bw, message, content);
				}

				// This is read after the writer's using block, which flushes the writer first.
				return ms.ToArray();
			}
		}

		protected override void SendMessageImpl(ProcessableOutboundMessage message)
		{
			byte[] result = PrepareMessage(message);
			if (result != null)
			{
				if (result.Length > 0)
				{
					// Only queued here. The client writes it on its next Connected tick.
					tcpClient.Send(result);
				}
				else
				{
					Log.Error("Trying to send empty message.");
				}
			}
			else
			{
				Log.Error("Processing error, result was expected to be a byte[].");
			}
		}
	}
}
