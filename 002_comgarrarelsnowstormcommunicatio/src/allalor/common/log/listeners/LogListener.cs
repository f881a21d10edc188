namespace allalor.common.log.listeners
{
    /// <summary>
    /// A sink that <see cref="Log"/> hands each message at or above its level to.
    /// </summary>
    public abstract class LogListener
    {
        public abstract void Write(string message, LogLevel level);
    }
}
