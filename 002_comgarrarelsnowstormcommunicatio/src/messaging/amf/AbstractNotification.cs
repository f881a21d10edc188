namespace com.garrarel.snowstorm.communication.messaging.amf
{
    /// <summary>
    /// A message the server pushes without a request; handed to the listeners of its type.
    /// </summary>
    public abstract class AbstractNotification
    {
    }
}
