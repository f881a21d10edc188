// The start: the player's settings (where its Resources and data live, which server it talks to).
using System;
using System.Collections.Generic;
using System.IO;

namespace ToaPlayer
{
    /// <summary>
    /// Settings of the player, read from the environment and the command line:
    /// TOA_RESOURCES_PATH / --resources PATH (default: the Resources folder beside the program),
    /// TOA_DATA_PATH / --data PATH (persistentDataPath; default: the "data" folder beside the program),
    /// TOA_TRUSTED_CERT / --trust PEM (the server stand-in's certificate, trusted by WWW),
    /// TOA_ROUTING_URL / --routing URL (default https://localhost:&lt;TOA_SERVER_HTTP_PORT or 8080&gt;/),
    /// TOA_OFFLINE=true / --offline (the network is marked unreachable), TOA_LOG=all|warnings|errors|none,
    /// TOA_PHOTON_HOST (127.0.0.1) and TOA_PHOTON_PORT (default TOA_SERVER_PHOTON_PORT or 9001): the Photon relay.
    /// </summary>
    public class PlayerSettings
    {
        public string ResourcesPath = Path.Combine(AppContext.BaseDirectory, "Resources");
        public string DataPath = Path.Combine(AppContext.BaseDirectory, "data");
        /// <summary>PEM of a certificate WWW trusts as an extra root; null keeps the default validation.</summary>
        public string TrustedCertificatePath;
        /// <summary>The routing service the game asks for its server (it answers the game server's address).</summary>
        public string RoutingUrl = "https://localhost:8080/";
        /// <summary>The first scene, under Resources/Scenes.</summary>
        public string FirstScene = "Start";
        /// <summary>Seconds of game time per frame.</summary>
        public float FrameTime = 1f / 30f;
        /// <summary>Frames keep pace with the clock (the network answers in real time).</summary>
        public bool RealTime = true;
        public bool Offline;
        /// <summary>The Photon relay (PvP between players); a port of 0 means none: a room is this player's alone.</summary>
        public string PhotonHost = "127.0.0.1";
        public int PhotonPort;
        /// <summary>all, warnings, errors or none (to stderr).</summary>
        public string Log = "errors";

        /// <summary>Values the scene descriptions may use as ${NAME}.</summary>
        public Dictionary<string, string> SceneValues()
        {
            return new Dictionary<string, string>
            {
                { "TOA_ROUTING_URL", RoutingUrl },
                { "TOA_SERVER_HOST", new Uri(RoutingUrl).Host },
            };
        }

        public static PlayerSettings FromEnvironment(string[] args)
        {
            var settings = new PlayerSettings();
            settings.ResourcesPath = Setting("TOA_RESOURCES_PATH") ?? settings.ResourcesPath;
            settings.DataPath = Setting("TOA_DATA_PATH") ?? settings.DataPath;
            settings.TrustedCertificatePath = Setting("TOA_TRUSTED_CERT");
            string port = Setting("TOA_SERVER_HTTP_PORT") ?? "8080";
            settings.RoutingUrl = Setting("TOA_ROUTING_URL") ?? "https://localhost:" + port + "/";
            settings.Offline = Setting("TOA_OFFLINE") == "true";
            settings.Log = Setting("TOA_LOG") ?? settings.Log;
            settings.PhotonHost = Setting("TOA_PHOTON_HOST") ?? settings.PhotonHost;
            settings.PhotonPort = int.Parse(Setting("TOA_PHOTON_PORT") ?? Setting("TOA_SERVER_PHOTON_PORT") ?? "9001");
            for (int i = 0; args != null && i < args.Length; i++)
            {
                switch (args[i])
                {
                    case "--resources": settings.ResourcesPath = args[++i]; break;
                    case "--data": settings.DataPath = args[++i]; break;
                    case "--trust": settings.TrustedCertificatePath = args[++i]; break;
                    case "--routing": settings.RoutingUrl = args[++i]; break;
                    case "--offline": settings.Offline = true; break;
                    case "--log": settings.Log = args[++i]; break;
                    default: throw new ArgumentException("Unknown argument '" + args[i] + "'.");
                }
            }
            return settings;
        }

        private static string Setting(string name)
        {
            string value = Environment.GetEnvironmentVariable(name);
            return string.IsNullOrEmpty(value) ? null : value;
        }
    }
}
