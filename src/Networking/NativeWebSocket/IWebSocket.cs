/*
 * Contract for a WebSocket exposing its current state and events for opening, binary messages,
 * errors and closing with a close code.
 */
namespace EVLETEC.Wonderland.Networking.NativeWebSocket
{
    public interface IWebSocket
    {
        event WebSocketOpenEventHandler OnOpen;
        event WebSocketMessageEventHandler OnMessage;
        event WebSocketErrorEventHandler OnError;
        event WebSocketCloseEventHandler OnClose;

        WebSocketState State { get; }
    }
}
