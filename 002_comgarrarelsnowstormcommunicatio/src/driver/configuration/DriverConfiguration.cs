/*
 * Holds driver options fixed at construction; the constructor is protected, so instances are
 * created through subclasses such as UpdateLoopDriverConfiguration and its Builder.
 */
namespace com.garrarel.snowstorm.communication.driver.configuration
{
    public class DriverConfiguration
    {
        public class Builder
        {
            public bool KeepOutgoingMessageStackTraces;
        }
        public readonly bool KeepOutgoingMessageStackTraces;

        protected DriverConfiguration(bool keepOutgoingMessageStackTraces)
        {
            KeepOutgoingMessageStackTraces = keepOutgoingMessageStackTraces;
        }
    }
}
