namespace com.garrarel.snowstorm.communication.messaging.amf
{
    /// <summary>
    /// The server's answer to a request, matched to it by sequence id.
    /// </summary>
    public abstract class AbstractResponse
    {
        public virtual bool IsValid()
        {
            return true;
        }
    }
}
