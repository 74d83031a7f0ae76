/*
 * Delegate signatures for WebSocket events: open takes nothing, message gets raw bytes, error a
 * text message, close a WebSocketCloseCode.
 */
namespace EVLETEC.Wonderland.Networking.NativeWebSocket
{
    public delegate void WebSocketOpenEventHandler();
    public delegate void WebSocketMessageEventHandler(byte[] data);
    public delegate void WebSocketErrorEventHandler(string errorMsg);
    public delegate void WebSocketCloseEventHandler(WebSocketCloseCode closeCode);
}
