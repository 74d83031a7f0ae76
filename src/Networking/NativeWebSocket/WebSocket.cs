/*
 * Wraps one ClientWebSocket per instance. Connect opens it and starts a receive loop that
 * reassembles fragments into whole messages, Send writes binary messages one at a time, and Close
 * starts a normal close. Once connected, the receive loop ends every connection by disposing the
 * socket and raising OnClose once with the code it settled on.
 */
using System;
using System.IO;
using System.Net.WebSockets;
using System.Threading;
using System.Threading.Tasks;

namespace EVLETEC.Wonderland.Networking.NativeWebSocket
{
    // A binary WebSocket client over .NET's ClientWebSocket. Connect() completes once the socket is open;
    // the events are raised on the context Connect() was called from (the main thread).
    public class WebSocket : IWebSocket
    {
        public event WebSocketOpenEventHandler OnOpen;
        public event WebSocketMessageEventHandler OnMessage;
        public event WebSocketErrorEventHandler OnError;
        public event WebSocketCloseEventHandler OnClose;

        Uri _uri;
        ClientWebSocket _socket = new ClientWebSocket();
        SemaphoreSlim _sendLock = new SemaphoreSlim(1);
        bool _closing;

        public WebSocket(string url)
        {
            _uri = new Uri(url);
            // A zero interval turns off the client's automatic keep-alive pings.
            _socket.Options.KeepAliveInterval = TimeSpan.Zero;
        }

        public WebSocketState State
        {
            get
            {
                switch (_socket.State)
                {
                    case System.Net.WebSockets.WebSocketState.Connecting: return WebSocketState.Connecting;
                    case System.Net.WebSockets.WebSocketState.Open: return WebSocketState.Open;
                    case System.Net.WebSockets.WebSocketState.CloseSent:
                    case System.Net.WebSockets.WebSocketState.CloseReceived: return WebSocketState.Closing;
                    // None, Closed and Aborted all map to Closed.
                    default: return WebSocketState.Closed;
                }
            }
        }

        public async Task Connect()
        {
            try
            {
                await _socket.ConnectAsync(_uri, CancellationToken.None);
            }
            catch (Exception e)
            {
                // A failed connect reports the error, then closes as Abnormal, and no receive loop
                // is started.
                OnError?.Invoke(e.Message);
                OnClose?.Invoke(WebSocketCloseCode.Abnormal);
                return;
            }
            OnOpen?.Invoke();
            // The loop is started without being awaited, so Connect returns while receiving goes
            // on.
            Receive().WrapErrors();
        }

        async Task Receive()
        {
            var buffer = new byte[8192];
            var code = WebSocketCloseCode.Abnormal;
            try
            {
                while (_socket.State == System.Net.WebSockets.WebSocketState.Open)
                {
                    // Each message gets a new stream, filled from the shared 8192-byte buffer
                    // until the read marked EndOfMessage; a 20000-byte message takes at least
                    // three reads.
                    var message = new MemoryStream();
                    WebSocketReceiveResult result;
                    do
                    {
                        result = await _socket.ReceiveAsync(new ArraySegment<byte>(buffer), CancellationToken.None);
                        message.Write(buffer, 0, result.Count);
                    } while (!result.EndOfMessage);
                    if (result.MessageType == WebSocketMessageType.Close)
                    {
                        // A close frame without a status gives code 0. Non-close messages, text or
                        // binary, are passed on as raw bytes.
                        code = (WebSocketCloseCode)(result.CloseStatus ?? 0);
                        break;
                    }
                    OnMessage?.Invoke(message.ToArray());
                }
            }
            catch (Exception e)
            {
                // An exception after Close set _closing comes from the abort and counts as a
                // normal close; any other exception is reported and keeps Abnormal.
                if (_closing) code = WebSocketCloseCode.Normal;
                else OnError?.Invoke(e.Message);
            }
            _socket.Dispose();
            OnClose?.Invoke(code);
        }

        public async Task Send(byte[] bytes)
        {
            // ClientWebSocket allows only one send in flight, so the semaphore queues concurrent
            // calls.
            await _sendLock.WaitAsync();
            try
            {
                await _socket.SendAsync(new ArraySegment<byte>(bytes), WebSocketMessageType.Binary, true, CancellationToken.None);
            }
            finally
            {
                _sendLock.Release();
            }
        }

        // Sends the close frame, then drops the connection (the answer is not awaited).
        public async Task Close()
        {
            // Repeated calls, or calls when the socket is not open, do nothing.
            if (_closing || _socket.State != System.Net.WebSockets.WebSocketState.Open) return;
            _closing = true;
            try
            {
                await _socket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, string.Empty, CancellationToken.None);
            }
            finally
            {
                // Abort runs even if sending the close frame fails. It ends the pending receive
                // with an exception, which Receive treats as Normal.
                _socket.Abort();
            }
        }
    }
}
