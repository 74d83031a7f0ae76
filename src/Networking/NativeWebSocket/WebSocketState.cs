/*
 * Lifecycle of a WebSocket connection, from Connecting through Open and Closing to Closed.
 */
namespace EVLETEC.Wonderland.Networking.NativeWebSocket
{
    public enum WebSocketState
    {
        Connecting,
        Open,
        Closing,
        Closed
    }
}
