/*
 * Estimates the clock offset between the two ends of a TCP stream by running several timestamp
 * round trips. One end calls Server or WebServer and the other end calls Client on the same
 * stream. Each side does TestsNumber exchanges, so both must run the same count in lockstep.
 * Server sends its runtime in milliseconds as a double and Client answers with its own. The server
 * keeps the smaller half of the offset samples, averages them, converts the result to seconds and
 * stores it in Diff. WebServer runs the same exchange but passes each payload through
 * caller-supplied encoder and decoder functions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;

namespace EVLETEC.Wonderland.Networking {
    public class LLClock {
        public const int TestsNumber = 5;
        /// <summary>
        /// Offset in seconds: the server's runtime minus the client's runtime, corrected by half
        /// the round trip. Only Server and WebServer set it.
        /// </summary>
        public float Diff { get; protected set; }

        NetworkStream _stream;

        public LLClock(NetworkStream stream, int nbTests = TestsNumber) {
            _stream = stream;
        }

        public bool Server() {
            try {
                byte[] bytes = new byte[sizeof(double)];
                List<double> diffs = new List<double>();
                for (int i = 0; i < TestsNumber; i++) {
                    double runtime = TimeUtils.GetRuntimeTimestamp().TotalMilliseconds;
                    _stream.Write(UnityBitConverter.GetBytes(runtime), 0, sizeof(double));

                    // A short read of fewer than 8 bytes ends the measurement with false and
                    // leaves Diff unchanged.
                    if (_stream.Read(bytes, 0, sizeof(double)) != sizeof(double))
                        return false;
                    // Each sample is now minus the client's timestamp minus half the round trip
                    // since the send. For example, a send at 1000 ms and a reply of 2000 ms
                    // received at 1010 ms give 1010 - 2000 - 5 = -995 ms.
                    diffs.Add(TimeUtils.GetRuntimeTimestamp().TotalMilliseconds - UnityBitConverter.ToDouble(bytes, 0) - (TimeUtils.GetRuntimeTimestamp().TotalMilliseconds - runtime) * 0.5d);
                }
                // With 5 tests this is 2. The samples are sorted ascending and only the two
                // smallest are averaged; the rest are dropped.
                int c = UnityEngine.Mathf.FloorToInt(TestsNumber / 2f);
                diffs.Sort();
                Diff = (float)(diffs.Take(c).Average() / 1000d);
                return true;
            } catch (Exception e) {
                TcpServer.DebugLogErr("[LLClock] Server call error\n" + e);
            }
            return false;
        }

        public bool WebServer(System.Net.Sockets.TcpClient client, Func<byte[], byte[]> decoder, Func<byte[], byte[]> encoder) {
            try {
                List<double> diffs = new List<double>();
                for (int i = 0; i < TestsNumber; i++) {
                    double runtime = TimeUtils.GetRuntimeTimestamp().TotalMilliseconds;
                    byte[] encoded = encoder(UnityBitConverter.GetBytes(runtime));
                    _stream.Write(encoded, 0, encoded.Length);
                    // Deadline in seconds, five seconds after the send, shared by both wait loops
                    // below. The loops spin without sleeping, and a timeout closes the client and
                    // throws into the catch, which returns false.
                    double time = TimeUtils.GetRuntimeTimestamp().TotalSeconds + 5;
                    while (!_stream.DataAvailable) {
                        if (TimeUtils.GetRuntimeTimestamp().TotalSeconds > time) {
                            if (client != null) {
                                client.GetStream().Close();
                                client.Close();
                            }
                            throw new Exception("Clock timeout");
                        }
                    }
                    // Waits for at least 3 bytes, then reads exactly the bytes available at that
                    // moment and hands them all to the decoder. The decoder's output must be
                    // exactly 8 bytes.
                    while (client.Available < 3) {
                        if (TimeUtils.GetRuntimeTimestamp().TotalSeconds > time) {
                            if (client != null) {
                                client.GetStream().Close();
                                client.Close();
                            }
                            throw new Exception("Clock timeout");
                        }
                    }

                    byte[] bytes = new byte[client.Available];
                    _stream.Read(bytes, 0, bytes.Length);
                    bytes = decoder(bytes);
                    if (bytes.Length != sizeof(double))
                        return false;
                    diffs.Add(TimeUtils.GetRuntimeTimestamp().TotalMilliseconds - UnityBitConverter.ToDouble(bytes, 0) - (TimeUtils.GetRuntimeTimestamp().TotalMilliseconds - runtime) * 0.5d);
                }
                int c = UnityEngine.Mathf.FloorToInt(TestsNumber / 2f);
                diffs.Sort();
                Diff = (float)(diffs.Take(c).Average() / 1000d);
                return true;
            } catch (Exception e) {
                TcpServer.DebugLogErr("[LLClock] WebServer call error\n" + e);
            }
            return false;
        }

        public bool Client() {
            try {
                byte[] bytes = new byte[sizeof(double)];
                for (int i = 0; i < TestsNumber; i++) {
                    // The server's timestamp read here only cues the reply; its value is
                    // discarded, and the reply carries this side's current runtime.
                    if (_stream.Read(bytes, 0, sizeof(double)) != sizeof(double))
                        return false;
                    _stream.Write(UnityBitConverter.GetBytes(TimeUtils.GetRuntimeTimestamp().TotalMilliseconds), 0, sizeof(double));
                }
                return true;
            } catch (Exception e) {
                TcpServer.DebugLogErr("[LLClock] Client call error\n" + e);
            }
            return false;
        }
    }
}
