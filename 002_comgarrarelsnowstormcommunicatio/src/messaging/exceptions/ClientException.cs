namespace com.garrarel.snowstorm.communication.messaging.exceptions
{
    /// <summary>
    /// The request was refused because of what the client asked.
    /// </summary>
    public class ClientException : AppException
    {
    }
}
