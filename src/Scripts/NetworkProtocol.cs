/// <summary>
/// Numbers the message kinds: each enum value is the int code that opens a TCP or UDP message.
/// </summary>
public static class NetworkProtocol
{
    public static class Datagrams
    {
        public enum TCP { Undefined, ClientDisconnect, ServerConnectionConfirmation, ServerConnection, ServerDisconnection, ServerStartGame }

        public enum UDP { Undefined, PlayerMovement }
    }
}
