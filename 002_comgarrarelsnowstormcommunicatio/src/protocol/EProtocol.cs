namespace com.garrarel.snowstorm.communication.protocol
{
    /// <summary>
    /// The existing protocols.
    /// </summary>
    public static class EProtocol
    {
        public static readonly Protocol Tcp = new Protocol("tcp");
    }
}
