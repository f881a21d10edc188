namespace com.garrarel.snowstorm.communication.messaging.exceptions
{
    /// <summary>
    /// The server failed while handling the request.
    /// </summary>
    public class ServerException : AppException
    {
    }
}
