// Stand-in for the game's server: registers every game procedure.
namespace ToaServer.Game
{
    /// <summary>The game's requests (survey-server-api.md section 1), each computed from the request and the player's state.</summary>
    public static class GameProcedures
    {
        public static void Register(GameWorld world)
        {
            AccountProcedures.Register(world);
            CollectionProcedures.Register(world);
            EconomyProcedures.Register(world);
            PveProcedures.Register(world);
            PvpProcedures.Register(world);
            CheatProcedures.Register(world);
        }
    }
}
