/*
 * Runs one TCP connection on a System.Timers.Timer that ticks every ConnectionPollRate
 * milliseconds and acts on ConnectionState. In Connect it opens the socket once. In Connected it
 * first writes queued outbound bytes, then reads what has arrived. Incoming bytes go to the
 * handshake reader until the server's reply is complete, and after that to the message reader,
 * whose finished payloads are raised through OnMessageReceived. Send only queues bytes, so all
 * socket I/O runs on timer threads. A failed liveness poll or an I/O error stops the timer and
 * raises OnConnectionLost, which returns the state to NoOp so Connect can run again.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using System.Timers;
using com.garrarel.snowstorm.communication.channel.tcp.exception;
using com.garrarel.snowstorm.communication.channel.tcp.readers;
using allalor.common.log;
using Timer = System.Timers.Timer;

namespace com.garrarel.snowstorm.communication.channel.tcp
{
	public class SnowstormTcpClient
	{
		/// <summary>
		/// Reused for every read, so a single Read call takes at most this many bytes from the
		/// socket.
		/// </summary>
		private readonly byte[] _inboundBuffer = new byte[InboundSocketReadChunkSize];
		private Timer _backgroundWorker;
		private readonly TcpChannel _channel;
		private TCPHandshakeReader _handshakeReader;
		/// <summary>
		/// This is NoOp both before the first connect and after the worker stops, and that is what
		/// lets Connect run again.
		/// </summary>
		private EConnectionState _connectionState = EConnectionState.NoOp;

		// Avoids connection-related operations running concurrent to connecting operation.
		private volatile bool _isConnecting;
		/// <summary>
		/// Decides which reader gets inbound bytes. It is cleared on connection loss and on
		/// disconnect, so each new connection starts with a handshake.
		/// </summary>
		private bool _isHandshaken;
		private TCPMessageReader _messageReader;
		/// <summary>
		/// It has its own lock because Send runs on caller threads while the timer thread drains
		/// the queue.
		/// </summary>
		private Queue<byte[]> _outboundQueue;
		private TcpClient _tcpClient;
		private NetworkStream _tcpStream;

		public SnowstormTcpClient(TcpChannel channel)
		{
			_channel = channel;
			_handshakeReader = new TCPHandshakeReader();
			_messageReader = new TCPMessageReader();
			_outboundQueue = new Queue<byte[]>();
		}

		public EConnectionState ConnectionState
		{
			get { return _connectionState; }
			private set
			{
				_connectionState = value;
				Log.Trace("Set connection state to '{0}'", _connectionState);
			}
		}

		public string RemoteHost { get; private set; }
		public int RemotePort { get; private set; }

		public event Action OnConnectionLost;
		public event Action<byte[]> OnMessageReceived;
		public event Action<Exception> OnTCPHandshakeComplete;

		~SnowstormTcpClient()
		{
			Dispose();
		}

		public void Dispose()
		{
			// Exceptions from the disconnect are ignored, so the readers are still released when
			// no connection was ever opened.
			GC.SuppressFinalize(this);

			try
			{
				DisconnectInternal();
			}
			catch (Exception)
			{
			}

			_tcpClient = null;
			_outboundQueue = null;

			if (_handshakeReader != null)
			{
				_handshakeReader.Dispose();
				_handshakeReader = null;
			}

			if (_messageReader != null)
			{
				_messageReader.Dispose();
				_messageReader = null;
			}
		}

		/// <summary>Starts the background worker for connecting to a Snowstorm communication server.</summary>
		public void Connect(string remoteHost, int remotePort, Action<Exception> completionCallback)
		{
			// Connect is only allowed from NoOp, so the same instance can reconnect after a loss
			// or a disconnect.
			if (ConnectionState != EConnectionState.NoOp)
			{
				throw new InvalidOperationException(String.Format("Already connected or connecting ({0}).",
				                                                  ConnectionState));
			}
			Log.Debug("Initiating TCP connection to '{0}:{1}'.", remoteHost, remotePort);

			// Avoids other methods to be messing with connection state... we can't use locks/mutexes here, as the ConnectionStateConnect
			// state executes in a different thread.
			_isConnecting = true;
			RemoteHost = remoteHost;
			RemotePort = remotePort;
			ConnectionState = EConnectionState.Connect;

			// Invoked once from the timer thread when the socket attempt ends, with null on
			// success.
			_connectionCallback = completionCallback;

			StartBackgroundWorker();
		}

		private void StartBackgroundWorker()
		{
			if (_backgroundWorker != null)
			{
				throw new InvalidOperationException("Background thread already running.");
			}

			_backgroundWorker = new Timer(_channel.Configuration.ConnectionPollRate);
			_backgroundWorker.Elapsed += BackgroundWorkerRunner;
			_backgroundWorker.Start();

			Log.Trace("Background worker started.");
		}

		private void BackgroundWorkerRunner(object sender, EventArgs args)
		{
			// A tick that was already queued when the timer stopped can still arrive, and this
			// check turns it into a no-op.
			if (!((Timer)sender).Enabled)
			{
				Log.Trace("Background worker disabled, skipping.");
				return;
			}

			switch (ConnectionState)
			{
				case EConnectionState.Connect:
					StateConnect();
					break;

				case EConnectionState.Connected:
					StateConnected();
					break;

				case EConnectionState.NoOp:
					break;
			}
		}

		private void StateConnect()
		{
			// The state leaves Connect before the blocking connect starts, so ticks that arrive
			// meanwhile fall through as NoOp instead of starting a second attempt.
			ConnectionState = EConnectionState.NoOp;

			// A Disconnect that ran between Connect and this first tick cleared the flag, which
			// cancels the attempt.
			if (!_isConnecting)
			{
				return;
			}

			Exception connectionException = null;
			try
			{
				_tcpClient = new TcpClient();
				// The configured WriteTimeout, in milliseconds, bounds both blocking reads and
				// blocking writes.
				_tcpClient.ReceiveTimeout = _tcpClient.SendTimeout = _channel.Configuration.WriteTimeout;
				_tcpClient.Connect(RemoteHost, RemotePort);

				_tcpStream = _tcpClient.GetStream();

				_handshakeReader.Reset();
				_messageReader.Reset();

				// The queue is cleared before the callback runs in finally, so a handshake queued
				// by that callback is kept.
				lock (_outboundQueue)
				{
					_outboundQueue.Clear();
				}

				ConnectionState = EConnectionState.Connected;
			}
			catch (Exception e)
			{
				connectionException = e;
				// Stopping the timer also resets the state to NoOp, which allows another Connect.
				StopBackgroundWorker();
				_tcpClient.Close();
			}
			finally
			{
				if (_connectionCallback != null)
				{
					_connectionCallback(connectionException);
					_connectionCallback = null;
				}

				_isConnecting = false;
			}
		}

		private Action<Exception> _connectionCallback;

		private void StateConnected()
		{
			// Serializes ticks, because a timer tick can start while the previous one is still
			// running.
			lock (this)
			{
				try
				{
					// Checks liveness with a short Socket.Poll before doing any I/O.
					bool isConnected = _tcpClient.Client.IsConnected(ConnectionValidationPollTime);

					if (isConnected)
					{
						try
						{
							SendPendingMessages();
							ReadAvailableData();
						}
						catch (TCPHandshakeException tcpHandshakeException)
						{
							// A rejected or malformed handshake reply ends the connection and is
							// passed to the handshake listener, which completes the pending
							// connect with it.
							StopBackgroundWorker();
							_tcpClient.Close();

							if (OnTCPHandshakeComplete != null)
							{
								OnTCPHandshakeComplete(tcpHandshakeException);
							}
						}
						catch (SocketException socketException)
						{
							// Socket errors are only logged. The timer keeps running, and the next
							// tick polls liveness again.
							Log.Error("Failed to read/write from socket. Exception ='{0}', message = '{1}'.",
							          socketException, socketException.Message);
						}
						catch (Exception e)
						{
							// End of stream or an I/O failure counts as a lost connection. Any
							// other exception, including one thrown by a message handler, goes to
							// the outer catch, which logs it and rethrows it.
							if (e is EndOfStreamException || e is IOException)
							{
								RaiseConnectionLost();
							}
							else
							{
								throw;
							}
						}
					}
					else
					{
						RaiseConnectionLost();
					}
				}
				catch (Exception e)
				{
					Log.Error(
						"Caught exception in ThreadPool Thread while processing TCP messages for channel '{0}'. See error on next line.\r\n'{1}'",
						_channel, e);
					throw;
				}
			}
		}

		protected void RaiseConnectionLost()
		{
			// Polling stops before the handlers are notified, so they see NoOp and may call
			// Connect again.
			StopBackgroundWorker();
			_tcpClient.Close();

			_isHandshaken = false;

			if (OnConnectionLost != null) OnConnectionLost();
		}

		private void StopBackgroundWorker()
		{
			if (_backgroundWorker != null)
			{
				ConnectionState = EConnectionState.NoOp;
				_backgroundWorker.Elapsed -= BackgroundWorkerRunner;
				_backgroundWorker.Stop();
				_backgroundWorker.Dispose();
				_backgroundWorker = null;
			}
		}

		private void SendPendingMessages()
		{
			Queue<byte[]> messages;
			lock (_outboundQueue)
			{
				// The queue is copied under the lock and written outside it, so Send is not
				// blocked by a slow network write.
				messages = new Queue<byte[]>(_outboundQueue);
				_outboundQueue.Clear();
			}
			if (messages.Count > 0)
			{
				using (MemoryStream stream = new MemoryStream())
				{
					using (BinaryWriter binaryWriter = new BinaryWriter(stream))
					{
						while (messages.Count > 0)
						{
							byte[] message = messages.Dequeue();
							// BinaryWriter.Write(byte[]) writes the raw bytes without a length
							// prefix, so queued messages go out back to back in one write. Each
							// message already carries its own framing.
							binaryWriter.Write(message);
						}
					}
					// This is read after the writer's using block, which flushes the writer.
					// MemoryStream.ToArray still works on a closed stream.
					byte[] written = stream.ToArray();
					if (written.Length > 0)
					{
						_tcpStream.Write(written, 0, written.Length);
					}
				}
			}
		}

		private void ReadAvailableData()
		{
			using (MemoryStream membuffer = new MemoryStream())
			{
				// Loops until the socket has nothing buffered. A partial message survives between
				// ticks inside the readers, not in this local buffer.
				while (_tcpStream != null && _tcpStream.DataAvailable)
				{
					int bytesRead = _tcpStream.Read(_inboundBuffer, 0, _inboundBuffer.Length);

					if (bytesRead > 0)
					{
						membuffer.Write(_inboundBuffer, 0, bytesRead);
						// Rewinds to the start of the chunk that was just appended, so the readers
						// consume exactly the new bytes.
						membuffer.Position -= bytesRead;
						if (!_isHandshaken)
						{
							ReadHandshake(membuffer);
						}

						// Checked again so that bytes following the handshake reply in the same
						// chunk go to the message reader, which continues from where the handshake
						// reader stopped.
						if (_isHandshaken)
						{
							ReadMessages(membuffer);
						}
						Array.Clear(_inboundBuffer, 0, bytesRead);
					}
				}
			}
		}

		/// <summary>
		/// Only enqueues. The bytes are written on the next Connected tick, unless a connect or a
		/// disconnect clears the queue first.
		/// </summary>
		public void Send(byte[] message)
		{
			lock (_outboundQueue)
			{
				_outboundQueue.Enqueue(message);
			}
		}

		public void Disconnect()
		{
			bool success;
			Exception failureCause;
			// Socket exceptions are captured here and then discarded, so the caller never sees
			// them.
			DisconnectInternal(out success, out failureCause);
		}

		private void DisconnectInternal(out bool success, out Exception failureCause)
		{
			try
			{
				DisconnectInternal();
				success = true;
				failureCause = null;
			}
			catch (SocketException socketException)
			{
				success = false;
				failureCause = socketException;
			}
		}

		private void DisconnectInternal()
		{
			// Clearing this cancels a connect whose tick has not run yet.
			_isConnecting = false;

			StopBackgroundWorker();

			_tcpClient.Close();
			_tcpStream.Close();
			_tcpStream = null;

			_isHandshaken = false;

			lock (_outboundQueue)
			{
				_outboundQueue.Clear();
			}
		}

		private void ReadHandshake(MemoryStream stream)
		{
			// Returns true once the blank line ending the reply has been read. A status other than
			// 200 in the first three characters, or a malformed reply, throws instead.
			bool done = _handshakeReader.ReadFromStream(stream);

			if (done)
			{
				_isHandshaken = true;
				_handshakeReader.Reset();

				if (OnTCPHandshakeComplete != null)
				{
					OnTCPHandshakeComplete(null);
				}
			}
		}

		private void ReadMessages(MemoryStream stream)
		{
			// Turns every complete length-prefixed frame in the stream into an entry in
			// ParsedMessages. A partial frame stays buffered inside the reader.
			_messageReader.ReadFromStream(stream);

			if (OnMessageReceived != null)
			{
				Queue<byte[]> messages = _messageReader.ParsedMessages;
				while (messages.Count > 0)
				{
					byte[] message = messages.Dequeue();
					OnMessageReceived(message);
				}
			}
			else
			{
				// Without a handler, the parsed messages stay queued in the reader and only a
				// warning is logged.
				Log.Warning(
					"No OnMessageReceived handler registered. The following bytes were discarded.\r\n'{0}'",
					_messageReader.ParsedMessages);
			}
		}

		public enum EConnectionState
		{
			// Manager doesn't need to act in this state.
			NoOp,

			// Manager needs to connect to a Snowstorm communication server.
			Connect,

			// Manager should read/write for this to stay connected. Connection validation to be performed. 
			Connected
		}

		/// <summary>
		/// Passed to Socket.Poll, so the unit is microseconds.
		/// </summary>
		private const int ConnectionValidationPollTime = 100;
		private const int InboundSocketReadChunkSize = 4096;
	}
}
