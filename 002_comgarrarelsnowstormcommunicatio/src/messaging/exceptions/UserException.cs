namespace com.garrarel.snowstorm.communication.messaging.exceptions
{
    /// <summary>
    /// A client error caused by the user's input (a wrong login, a name already taken).
    /// </summary>
    public class UserException : ClientException
    {
    }
}
