/*
 * Thin wrappers for one-shot UDP sends and background UDP listening. Send resolves the address,
 * turns text into ASCII bytes, and sends one datagram from a fresh socket on a thread-pool task,
 * polling for completion with WaitUntil. Listen creates a UdpLoop, which immediately binds and
 * starts receiving on a background task. The loop hands each non-empty datagram to either a byte
 * callback or an ASCII-string callback until Stop is called.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using UnityEngine;

namespace EVLETEC.Wonderland.Networking {
    public static class SimpleUdp {
        public static UdpLoop Listen(int port, Action<byte[], IPEndPoint> callback) {
            return new UdpLoop(port, callback, IPAddress.Any);
        }

        public static UdpLoop Listen(int port, Action<byte[], IPEndPoint> callback, IPAddress IPAddress) {
            return new UdpLoop(port, callback, IPAddress);
        }

        public static UdpLoop Listen(int port, Action<string, IPEndPoint> callback) {
            return new UdpLoop(port, callback, IPAddress.Any);
        }

        public static UdpLoop Listen(int port, Action<string, IPEndPoint> callback, IPAddress IPAddress) {
            return new UdpLoop(port, callback, IPAddress);
        }

        public static async Task Send(byte[] msg, string address, int port, int timeout = 2000) {
            // IPAddress.Parse accepts only literal IP addresses, not host names, and throws on
            // anything else.
            await Send(msg, new IPEndPoint(IPAddress.Parse(address), port), timeout);
        }

        public static async Task Send(string msg, string address, int port, int timeout = 2000) {
            await Send(msg, new IPEndPoint(IPAddress.Parse(address), port), timeout);
        }

        public static async Task Send(string msg, IPEndPoint remote, int timeout = 2000) {
            await Send(Encoding.ASCII.GetBytes(msg), remote, timeout);
        }

        public static async Task Send(byte[] msg, IPEndPoint remote, int timeout = 2000) {
            Task task = Task.Run(() => {
                // Creates a new socket for each call. SendTimeout is in milliseconds, and the
                // blocking SendTo runs off the calling thread.
                Socket sock = new Socket(remote.AddressFamily, SocketType.Dgram, ProtocolType.Udp);
                sock.SendTimeout = timeout;
                sock.SendTo(msg, remote);
                sock.Close();
            });
            // IsCompleted is also true when the task faulted, so the wait ends without rethrowing
            // an exception from the send.
            await new WaitUntil(() => task.IsCompleted);
        }

        public class UdpLoop {
            private int _port;
            private IPAddress _ipaddress;
            private Action<byte[], IPEndPoint> _callback;
            private Action<string, IPEndPoint> _stringCallback;
            public bool Running => _running;
            private bool _running = true;
            private System.Net.Sockets.UdpClient _udp;

            public UdpLoop(int port, Action<byte[], IPEndPoint> callback, IPAddress IPAddress) {
                _ipaddress = IPAddress;
                _port = port;
                _callback = callback;
                // Receiving starts right away on a thread-pool task, so callbacks run off the
                // caller's thread.
                Task.Run(ReceiveMsgLoop);
            }
            public UdpLoop(int port, Action<string, IPEndPoint> callback, IPAddress IPAddress) {
                _ipaddress = IPAddress;
                _port = port;
                _stringCallback = callback;
                Task.Run(ReceiveMsgLoop);
            }

            public void Stop() {
                _running = false;
                _udp?.Close(); // ends the receive that waits for a datagram
            }

            private async Task ReceiveMsgLoop() {
                System.Net.Sockets.UdpClient udp = _udp = new System.Net.Sockets.UdpClient();
                // A null address binds to loopback, so only local senders reach the socket; the
                // Listen overloads without an address pass Any instead.
                udp.Client.Bind(new IPEndPoint(_ipaddress ?? IPAddress.Loopback, _port));
                udp.EnableBroadcast = true;
                // The loop ends only after _running is false and the pending receive completes, or
                // fails once Stop closes the socket.
                while (this != null && _running) {
                    UdpReceiveResult result = await udp.ReceiveAsync();
                    // Empty datagrams are dropped. The byte callback takes precedence when it is
                    // set; otherwise the string callback gets the bytes decoded as ASCII.
                    if (result.Buffer != null && result.Buffer.Length > 0) {
                        if (_callback != null)
                            _callback(result.Buffer, result.RemoteEndPoint);
                        else
                            _stringCallback(Encoding.ASCII.GetString(result.Buffer), result.RemoteEndPoint);
                    }
                }
                udp.Close();
            }
        }
    }
}
