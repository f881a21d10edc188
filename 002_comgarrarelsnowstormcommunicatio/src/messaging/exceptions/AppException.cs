namespace com.garrarel.snowstorm.communication.messaging.exceptions
{
    /// <summary>
    /// An error the server answers a request with. It travels like any message, its type naming the error.
    /// </summary>
    public class AppException
    {
        public string name;
        public string message;
        public string stackMessage;

        public override string ToString()
        {
            return string.Format("{0}: {1}", name ?? GetType().Name, message);
        }
    }
}
