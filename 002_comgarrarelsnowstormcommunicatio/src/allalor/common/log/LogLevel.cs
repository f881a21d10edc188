/*
 * Severity levels, lowest first; Log filters messages by this order.
 */
namespace allalor.common.log
{
    public enum LogLevel
    {
        TRACE,
        DEBUG,
        INFO,
        WARN,
        ERROR,
        FATAL
    }
}
