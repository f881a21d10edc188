// Stand-in for the game's server: its settings (ports, data folder, routing answers).
using System;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using System.Text.Json;

namespace ToaServer
{
    /// <summary>
    /// Settings of the server stand-in. Ports of 0 pick a free port. Read from environment variables
    /// (TOA_SERVER_HTTP_PORT, TOA_SERVER_TCP_PORT, TOA_SERVER_DATA, TOA_SERVER_MIN_CLIENT_VERSION, TOA_SERVER_MAINTENANCE,
    /// TOA_SERVER_PLAIN_HTTP, TOA_SERVER_CERT_PATH, TOA_SERVER_PLAYERS, TOA_SERVER_MATCHMAKING_DELAY_MS,
    /// TOA_SERVER_PHOTON_PORT) and command-line arguments (--http-port N, --tcp-port N, --data PATH, --min-client-version V,
    /// --maintenance, --http, --cert-path PATH, --players PATH, --matchmaking-delay MS, --photon-port N).
    /// </summary>
    public class ServerSettings
    {
        public int HttpPort = 8080;
        public int TcpPort = 9000;
        /// <summary>Port of the Photon relay (PhotonRelay); 0 picks a free one (in-process), the console start uses 9001.</summary>
        public int PhotonPort;
        /// <summary>Folder holding settings.json and cdn/.</summary>
        public string DataPath = Path.Combine(AppContext.BaseDirectory, "Data");
        /// <summary>
        /// Folder of the saved accounts (one JSON file each); null means `&lt;DataPath&gt;/players` (beside the built
        /// program by default, never the source tree).
        /// </summary>
        public string PlayersPath;
        /// <summary>Time from StartMatchmaking to the NoOpponentFound notification (the AI match), in ms.</summary>
        public int MatchmakingDelayMs = 1500;
        /// <summary>Host name the routing answer sends the client to.</summary>
        public string GameServerHost = "localhost";
        /// <summary>
        /// The lowest client version the routing answer does not call outdated; null means settings.json's
        /// minimumClientVersion.
        /// </summary>
        public string MinimumClientVersion;
        public bool IsOnMaintenance;
        /// <summary>
        /// The certificate the HTTP port serves https with (it must hold its private key). When null and not
        /// <see cref="PlainHttp" />, Start reuses or makes a self-signed one for localhost (see LocalCertificate).
        /// </summary>
        public X509Certificate2 Certificate;
        /// <summary>Serve plain http instead of https (no certificate).</summary>
        public bool PlainHttp;
        /// <summary>
        /// Where the served certificate's public PEM is written (its made key beside it, `.key`); null means
        /// `&lt;DataPath&gt;/localhost.pem` (a temp folder when that is read-only). A given Certificate is only
        /// written when this is set.
        /// </summary>
        public string CertificatePath;
        /// <summary>Writes one line per connection and request to the console.</summary>
        public bool Verbose;

        /// <summary>Reads the environment, then lets the arguments override it.</summary>
        public static ServerSettings FromEnvironment(string[] args)
        {
            var settings = new ServerSettings();
            settings.HttpPort = IntSetting("TOA_SERVER_HTTP_PORT", settings.HttpPort);
            settings.TcpPort = IntSetting("TOA_SERVER_TCP_PORT", settings.TcpPort);
            settings.DataPath = Environment.GetEnvironmentVariable("TOA_SERVER_DATA") ?? settings.DataPath;
            settings.MinimumClientVersion = NullIfEmpty(Environment.GetEnvironmentVariable("TOA_SERVER_MIN_CLIENT_VERSION"));
            settings.IsOnMaintenance = Environment.GetEnvironmentVariable("TOA_SERVER_MAINTENANCE") == "true";
            settings.PlainHttp = Environment.GetEnvironmentVariable("TOA_SERVER_PLAIN_HTTP") == "true";
            settings.CertificatePath = NullIfEmpty(Environment.GetEnvironmentVariable("TOA_SERVER_CERT_PATH"));
            settings.PlayersPath = NullIfEmpty(Environment.GetEnvironmentVariable("TOA_SERVER_PLAYERS"));
            settings.MatchmakingDelayMs = IntSetting("TOA_SERVER_MATCHMAKING_DELAY_MS", settings.MatchmakingDelayMs);
            settings.PhotonPort = IntSetting("TOA_SERVER_PHOTON_PORT", 9001);
            for (int i = 0; args != null && i < args.Length; i++)
            {
                switch (args[i])
                {
                    case "--http-port": settings.HttpPort = int.Parse(args[++i]); break;
                    case "--tcp-port": settings.TcpPort = int.Parse(args[++i]); break;
                    case "--data": settings.DataPath = args[++i]; break;
                    case "--min-client-version": settings.MinimumClientVersion = args[++i]; break;
                    case "--maintenance": settings.IsOnMaintenance = true; break;
                    case "--http": settings.PlainHttp = true; break;
                    case "--cert-path": settings.CertificatePath = args[++i]; break;
                    case "--players": settings.PlayersPath = args[++i]; break;
                    case "--matchmaking-delay": settings.MatchmakingDelayMs = int.Parse(args[++i]); break;
                    case "--photon-port": settings.PhotonPort = int.Parse(args[++i]); break;
                    default: throw new ArgumentException("Unknown argument '" + args[i] + "'.");
                }
            }
            return settings;
        }

        private static string NullIfEmpty(string value)
        {
            return string.IsNullOrEmpty(value) ? null : value;
        }

        private static int IntSetting(string name, int fallback)
        {
            var value = Environment.GetEnvironmentVariable(name);
            return string.IsNullOrEmpty(value) ? fallback : int.Parse(value);
        }
    }

    /// <summary>
    /// The data folder's settings.json: which census version the server announces, and the lowest client version
    /// the routing answer does not call outdated.
    /// </summary>
    public class DataSettings
    {
        public int Version { get; set; } = 1;
        public string CensusName { get; set; } = "census.json";
        public string MinimumClientVersion { get; set; } = "1.0";

        public static DataSettings Load(string dataPath)
        {
            var file = Path.Combine(dataPath, "settings.json");
            if (!File.Exists(file))
            {
                return new DataSettings();
            }
            var options = new JsonSerializerOptions { PropertyNameCaseInsensitive = true };
            return JsonSerializer.Deserialize<DataSettings>(File.ReadAllText(file), options);
        }
    }
}
