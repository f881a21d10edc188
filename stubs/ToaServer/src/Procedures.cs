// Stand-in for the game's server: the procedures it answers.
using System.Collections.Generic;
using com.garrarel.snowstorm.core.module.versioning.messaging;

namespace ToaServer
{
    /// <summary>
    /// The game's remote procedures, added to <see cref="Server.Handlers" /> by name.
    /// </summary>
    public static class Procedures
    {
        public static void Register(Server server)
        {
            server.Handlers["GetVersion"] = GetVersion;
            Game.GameProcedures.Register(server.Game);
        }

        /// <summary>Census version and CDN address; cacheLockState 2 = Unlocked, so the client loads at once.</summary>
        private static object GetVersion(Session session, List<object> parameters)
        {
            var server = session.Server;
            return new VersionData { cacheLockState = 2, cdnPath = server.CdnPath, version = server.Data.Version, censusName = server.Data.CensusName };
        }
    }
}
