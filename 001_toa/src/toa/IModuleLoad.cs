namespace toa
{
    /// <summary>
    /// A module that loads the player's data after login. DataManager.Load calls Load on each one
    /// and waits until every IsLoaded answers true.
    /// </summary>
    public interface IModuleLoad
    {
        bool IsLoaded();

        void Load();
    }
}
