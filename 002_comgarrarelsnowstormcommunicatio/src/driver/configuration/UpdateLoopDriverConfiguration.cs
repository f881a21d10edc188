/*
 * Driver configuration with a maximum update loop time, built through the nested Builder, which
 * extends the base Builder so both fields are set on one object before Build.
 */
using System;

namespace com.garrarel.snowstorm.communication.driver.configuration
{
    public class UpdateLoopDriverConfiguration : DriverConfiguration
    {
        public class Builder : DriverConfiguration.Builder
        {
            public TimeSpan MaximumUpdateLoopTime;

            public UpdateLoopDriverConfiguration Build()
            {
                return new UpdateLoopDriverConfiguration(KeepOutgoingMessageStackTraces, MaximumUpdateLoopTime);
            }
        }
        public readonly TimeSpan MaximumUpdateLoopTime;

        protected UpdateLoopDriverConfiguration(bool keepOutgoingMessageStackTraces, TimeSpan maximumUpdateLoopTime) : base(keepOutgoingMessageStackTraces)
        {
            // Zero or negative spans throw, so a Builder left with the default TimeSpan.Zero fails
            // in Build; TimeSpan.FromMilliseconds(16) passes.
            if(maximumUpdateLoopTime.TotalMilliseconds <= 0)
                throw new ArgumentOutOfRangeException("maximumUpdateLoopTime", "MaximumUpdateLoopTime.TotalMilliseconds needs to be > 0.");
            MaximumUpdateLoopTime = maximumUpdateLoopTime;
        }
    }
}
