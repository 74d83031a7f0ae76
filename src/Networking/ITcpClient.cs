/*
 * Contract for a TCP client with asynchronous connect, reconnect and send, callback-based
 * receiving, a per-frame Update hook, latency, reconnect delay and timeout values, connection
 * state and a debug view.
 */
using System;
using System.Threading.Tasks;

namespace EVLETEC.Wonderland.Networking
{
    public interface ITcpClient
    {
        int UID { get; }
        string Address { get; }
        int Port { get; }
        float RecoDelay { get; }
        float Timeout { get; set; }

        bool IsConnected { get; }
        bool IsStopped { get; }

        float Latency { get; }

        Task<bool> Connect();
        Task<bool> Reconnect();

        void Listen(Action<byte[]> callback);

        Task<bool> Send(byte[] data);

        void Update();

        void Close();
        
        TcpClient.DebugClient Debug { get; }
    }
}
