namespace com.garrarel.snowstorm.communication.messaging.amf
{
    /// <summary>
    /// A message sent to the server. Its public fields are what travels.
    /// </summary>
    public abstract class AbstractRequest
    {
        public virtual bool IsValid()
        {
            return true;
        }
    }
}
