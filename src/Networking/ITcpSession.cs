/*
 * Contract for one TCP session: numbered and keyed, it can be closed or reattached to a new socket
 * client, polled through Update with a callback, written to asynchronously, and converts times to
 * local time.
 */
using EVLETEC.Wonderland;
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace EVLETEC.Wonderland.Networking
{
    public interface ITcpSession
    {
        int UID { get; set; }

        bool ClientClosed { get; }
        bool Closed { get; }
        bool CanReconnect { get; }

        string Key { get; }

        void Reconnect(System.Net.Sockets.TcpClient client);
        void Close();

        void Wait_Read();

        void Update(Action<int, byte[]> callback);

        Task Write(byte[] data);

        float ToLocalTime(float time);

        IPEndPoint GetRemoteEndPoint();
    }
}
