namespace allalor.common
{
    /// <summary>
    /// Something that is stepped once per update of its owner's loop.
    /// </summary>
    public interface IUpdatable
    {
        void Update();
    }
}
