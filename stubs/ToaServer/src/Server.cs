// Stand-in for the game's server: the server object, startable by `dotnet run` or in-process by tests.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using com.garrarel.snowstorm.communication;
using com.garrarel.snowstorm.communication.messaging.exceptions;
using com.garrarel.snowstorm.core;
using com.garrarel.snowstorm.rpc.messaging;
using allalor.common.typeregistry;

namespace ToaServer
{
    /// <summary>
    /// Thrown by a procedure to answer its request with that AppException (e.g. a UserException).
    /// </summary>
    public class ProcedureException : Exception
    {
        public ProcedureException(AppException reply) : base(reply.message)
        {
            Reply = reply;
        }

        public AppException Reply { get; private set; }
    }

    /// <summary>
    /// The server stand-in on 127.0.0.1: HTTP (routing, /handshake, /cdn files) on one port, the game's TCP protocol
    /// on another. Procedures answer RemoteProcedureRequests by name through <see cref="Handlers" />.
    /// </summary>
    public class Server : IDisposable
    {
        private readonly ConcurrentDictionary<string, Session> sessions = new ConcurrentDictionary<string, Session>();
        private readonly HttpFront http;
        private readonly TcpFront tcp;
        private readonly PhotonRelay photon;

        /// <summary>Procedures by name: (session, parameters) to the result, or an AppException to answer with.</summary>
        public readonly Dictionary<string, Func<Session, List<object>, object>> Handlers = new Dictionary<string, Func<Session, List<object>, object>>();

        public Server(ServerSettings settings)
        {
            Settings = settings;
            http = new HttpFront(this);
            tcp = new TcpFront(this);
            photon = new PhotonRelay(this);
            Game = new ToaServer.Game.GameWorld(this);
            Procedures.Register(this);
        }

        public ServerSettings Settings { get; private set; }

        /// <summary>The game data and the players' state (loaded by Start).</summary>
        public ToaServer.Game.GameWorld Game { get; private set; }

        /// <summary>The data folder's settings.json, read by Start.</summary>
        public DataSettings Data { get; private set; }

        /// <summary>The certificate https is served with (set by Start); null for plain http.</summary>
        public X509Certificate2 Certificate { get; private set; }

        /// <summary>The PEM of the served certificate, for clients to trust (set by Start); null when none was written.</summary>
        public string CertificatePath { get; private set; }

        /// <summary>"https" or "http", as the HTTP port speaks it.</summary>
        public string HttpScheme
        {
            get { return Certificate != null ? "https" : "http"; }
        }

        public int HttpPort
        {
            get { return http.Port; }
        }

        public int TcpPort
        {
            get { return tcp.Port; }
        }

        /// <summary>The Photon relay's port (the players' TOA_PHOTON_PORT).</summary>
        public int PhotonPort
        {
            get { return photon.Port; }
        }

        /// <summary>Base address of the CDN files, as GetVersion announces it.</summary>
        public string CdnPath
        {
            get { return string.Format("{0}://{1}:{2}/cdn", HttpScheme, Settings.GameServerHost, HttpPort); }
        }

        public ICollection<Session> Sessions
        {
            get { return sessions.Values; }
        }

        public void Start()
        {
            CommunicationAssembly.Initialize();
            CoreAssembly.Initialize();
            TypeRegistry.RegisterAssembly(typeof(DataManager).Assembly);
            Data = DataSettings.Load(Settings.DataPath);
            Game.Start();
            SetUpCertificate();
            tcp.Start(Settings.TcpPort);
            http.Start(Settings.HttpPort);
            photon.Start(Settings.PhotonPort);
            Log("Listening: {0}://127.0.0.1:{1}, tcp 127.0.0.1:{2}, photon relay 127.0.0.1:{3}, data '{4}'", HttpScheme, HttpPort, TcpPort, PhotonPort, Settings.DataPath);
            if (CertificatePath != null)
            {
                Log("Certificate: '{0}' (trust it with TOA_TRUSTED_CERT or SSL_CERT_FILE)", CertificatePath);
            }
        }

        /// <summary>No certificate for plain http; else the given one, or the reused or made one for localhost.</summary>
        private void SetUpCertificate()
        {
            if (Settings.PlainHttp)
            {
                return;
            }
            if (Settings.Certificate != null)
            {
                Certificate = Settings.Certificate;
                if (Settings.CertificatePath != null)
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(Settings.CertificatePath)));
                    File.WriteAllText(Settings.CertificatePath, Certificate.ExportCertificatePem() + "\n");
                    CertificatePath = Settings.CertificatePath;
                }
                return;
            }
            var path = Settings.CertificatePath ?? Path.Combine(Settings.DataPath, "localhost.pem");
            Certificate = LocalCertificate.LoadOrCreate(ref path);
            CertificatePath = path;
        }

        public void Stop()
        {
            http.Stop();
            tcp.Stop();
            photon.Stop();
            foreach (var session in sessions.Values)
            {
                session.Disconnect();
            }
        }

        public void Dispose()
        {
            Stop();
        }

        /// <summary>The session of that token, or null.</summary>
        public Session FindSession(string token)
        {
            Session session;
            return token != null && sessions.TryGetValue(token, out session) ? session : null;
        }

        /// <summary>The session of a known token, else a new session with a new random token.</summary>
        internal Session OpenSession(string token)
        {
            var session = FindSession(token);
            if (session != null)
            {
                return session;
            }
            session = new Session(this, Convert.ToHexString(RandomNumberGenerator.GetBytes(16)).ToLowerInvariant());
            sessions[session.Token] = session;
            return session;
        }

        /// <summary>Answers one application message: RemoteProcedureResponse{result} or an AppException.</summary>
        internal object Invoke(Session session, object message)
        {
            var request = message as RemoteProcedureRequest;
            if (request == null)
            {
                return new ServerException { name = "BadRequest", message = "Expected a RemoteProcedureRequest, got " + message };
            }
            Func<Session, List<object>, object> handler;
            if (!Handlers.TryGetValue(request.procedureName ?? string.Empty, out handler))
            {
                Log("RPC {0}: unknown", request.procedureName);
                return new ServerException { name = "UnknownProcedure", message = "Unknown procedure '" + request.procedureName + "'." };
            }
            try
            {
                var result = handler(session, request.parameters ?? new List<object>());
                Log("RPC {0} -> {1}", request.procedureName, result);
                return result as AppException ?? (object)new RemoteProcedureResponse { result = result };
            }
            catch (ProcedureException e)
            {
                Log("RPC {0} refused: {1}", request.procedureName, e.Reply);
                return e.Reply;
            }
            catch (Exception e)
            {
                Log("RPC {0} failed: {1}", request.procedureName, e);
                return new ServerException { name = e.GetType().Name, message = e.Message };
            }
        }

        internal void Log(string format, params object[] args)
        {
            if (Settings.Verbose)
            {
                Console.WriteLine("[ToaServer] " + format, args);
            }
        }
    }
}
