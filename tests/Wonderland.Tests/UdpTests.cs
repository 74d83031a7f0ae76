using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Threading.Tasks;
using EVLETEC.Wonderland.Net;
using EVLETEC.Wonderland.Networking;
using UnityEngine;
using Xunit;
using UdpClient = EVLETEC.Wonderland.Networking.UdpClient;

namespace Wonderland.Tests
{
    // One UDP host of the tests, run in a child process by UdpTests (this assembly is an exe for it):
    // "server" runs a UdpServer that answers code 5 with code 6 (value × 2); "client ADDRESS" runs a UdpClient that
    // discovers on ADDRESS and sends code 5 (21) once connected. Events are printed; the line "stop" stops the
    // server or client, the end of input ends the process.
    public static class UdpHost
    {
        public static int Main(string[] args)
        {
            EngineHost.Play();
            Action stop;
            if (args[0] == "server")
            {
                var server = new UdpServer();
                server.OnConnected += peer =>
                {
                    Console.WriteLine("connected " + peer.Id);
                    peer.AddHandler(5, p => { var v = p.ReadPrimitive<int>(); Console.WriteLine("got " + v); peer.Send(6, v * 2); });
                };
                server.OnDisconnected += peer => Console.WriteLine("disconnected " + peer.Id);
                server.Start();
                stop = server.Stop;
            }
            else
            {
                var client = new UdpClient { BroadcastAddress = IPAddress.Parse(args[1]) };
                client.AddHandler(6, p => Console.WriteLine("reply " + p.ReadPrimitive<int>()));
                client.OnConnected += () => { Console.WriteLine("connected"); client.Send(5, 21); };
                client.OnDisconnected += () => Console.WriteLine("disconnected");
                client.Start();
                stop = client.Stop;
            }
            bool stopping = false;
            // Any input line requests a stop. The end of input ends the thread, and that ends the
            // loop.
            var input = new System.Threading.Thread(() => { while (Console.ReadLine() != null) stopping = true; }) { IsBackground = true };
            input.Start();
            // stop() runs inside the engine loop rather than on the input thread, and the flag is
            // reset so each line stops only once.
            EngineHost.RunUntil(() => { if (stopping) { stopping = false; stop(); } return !input.IsAlive; }, float.MaxValue);
            return 0;
        }
    }

    public class UdpTests : EngineTest
    {
        // Two hosts: network namespaces joined by a veth pair, the server's at 10.231.0.1, the client's at .2; each
        // runs UdpHost in a child process.
        sealed class Hosts : IDisposable
        {
            const string S = "wl-udp-server", C = "wl-udp-client";
            readonly List<Host> _hosts = new List<Host>();

            public Hosts()
            {
                // Removes namespaces left by an earlier run; "netns add" fails if they already
                // exist.
                Dispose();
                foreach (var args in new[] { "netns add " + S, "netns add " + C, $"link add wl-udp-s netns {S} type veth peer name wl-udp-c netns {C}",
                    $"-n {S} addr add 10.231.0.1/24 dev wl-udp-s", $"-n {C} addr add 10.231.0.2/24 dev wl-udp-c", $"-n {S} link set wl-udp-s up", $"-n {C} link set wl-udp-c up" })
                    Assert.Equal(0, Ip(args));
            }

            static int Ip(string args)
            {
                using (var p = Process.Start(new ProcessStartInfo("ip", args) { UseShellExecute = false, RedirectStandardError = true }))
                {
                    // Standard error is read to the end before waiting, so a full pipe cannot
                    // block the child.
                    p.StandardError.ReadToEnd();
                    p.WaitForExit();
                    return p.ExitCode;
                }
            }

            // Starts a server and a client (after ending the hosts before) and waits until the client's packet has its
            // answer. Mono 6.8 now and then never runs the first receive of a host's discovery socket (in about 3 % of
            // starts here: the datagram waits in the socket, Mono's selector has taken it, no thread reads it), so
            // hosts that do not meet are started again, three times at most.
            public (Host, Host) Meet()
            {
                for (int attempt = 1; ; attempt++)
                {
                    foreach (var h in _hosts) h.Kill();
                    var server = Start(S, "server");
                    var client = Start(C, "client 10.231.0.1");
                    // After the third attempt the hosts are returned anyway, so the test's own
                    // assertions fail with the hosts' output.
                    if (EngineHost.RunUntil(() => server.Count("got 21") > 0 && client.Count("reply 42") > 0, 8) || attempt == 3) return (server, client);
                }
            }

            // A client whose server is not there: it waits for an answer to its discovery.
            public Host Alone() => Start(C, "client 10.231.0.1");

            // Whether a UDP socket of the client's host is bound to the port.
            public bool Bound(int port)
            {
                // ss flags: -H drops the header, -u selects UDP, -l selects listening sockets and
                // -n keeps ports numeric. Any remaining line means the port is bound.
                using (var p = Process.Start(new ProcessStartInfo("ip", $"netns exec {C} ss -Huln sport = :{port}") { UseShellExecute = false, RedirectStandardOutput = true }))
                {
                    var bound = p.StandardOutput.ReadToEnd().Trim().Length > 0;
                    p.WaitForExit();
                    return bound;
                }
            }

            Host Start(string ns, string args)
            {
                // CodeBase is a URI, so it is turned into a file path for mono.
                var host = new Host($"netns exec {ns} mono \"{new Uri(typeof(UdpHost).Assembly.CodeBase).LocalPath}\" {args}", _hosts);
                _hosts.Add(host);
                return host;
            }

            public void Dispose()
            {
                foreach (var h in _hosts) h.Kill();
                Ip("netns del " + S);
                Ip("netns del " + C);
            }
        }

        sealed class Host
        {
            readonly Process _process;
            readonly List<string> _lines = new List<string>();
            readonly List<Host> _all;

            public Host(string ipArgs, List<Host> all)
            {
                _all = all;
                _process = new Process { StartInfo = new ProcessStartInfo("ip", ipArgs) { UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true } };
                // Both streams go into one list. The handlers run on other threads, hence the
                // lock.
                _process.OutputDataReceived += (s, e) => { if (e.Data != null) lock (_lines) _lines.Add(e.Data); };
                _process.ErrorDataReceived += (s, e) => { if (e.Data != null) lock (_lines) _lines.Add(e.Data); };
                _process.Start();
                _process.BeginOutputReadLine();
                _process.BeginErrorReadLine();
            }

            public int Count(string line)
            {
                lock (_lines) return _lines.Count(l => l == line);
            }

            // Waits until the host has printed the line count times.
            public void Printed(string line, int count = 1)
            {
                // On timeout, every host's output is shown, since the fault may lie with the other
                // side.
                if (!EngineHost.RunUntil(() => Count(line) >= count, 15))
                    Assert.True(false, $"no \"{line}\" from {_process.StartInfo.Arguments}; the hosts printed:\n" + string.Join("\n", _all.Select(h => { lock (h._lines) return string.Join("\n", h._lines); })));
            }

            public void Stop() => _process.StandardInput.WriteLine("stop");

            public void Kill()
            {
                if (!_process.HasExited) _process.Kill();
                // Waits so the namespace can be deleted without a live process in it.
                _process.WaitForExit();
            }
        }

        [Fact]
        public void ClientFindsTheServerHostExchangesPacketsStaysAliveAndDisconnects()
        {
            using (var hosts = new Hosts())
            {
                var (server, client) = hosts.Meet();
                server.Printed("connected 2");
                server.Printed("got 21");
                client.Printed("connected");
                client.Printed("reply 42");
                System.Threading.Thread.Sleep(3000); // longer than Timeout: the keep-alives hold both sides
                Assert.Equal(0, server.Count("disconnected 2") + client.Count("disconnected"));
                client.Stop();
                client.Printed("disconnected");
                server.Printed("disconnected 2");
            }
        }

        [Fact]
        public void SilentClientIsDroppedAndClientOfASilentServerDisconnects()
        {
            using (var hosts = new Hosts())
            {
                var (server, client) = hosts.Meet();
                // A killed client sends no more keep-alives, so the server has to drop it by
                // timeout.
                client.Kill();
                server.Printed("disconnected 2");
                (server, client) = hosts.Meet();
                server.Stop();
                client.Printed("disconnected");
            }
        }

        [Fact]
        public void StoppedClientReleasesItsPorts()
        {
            using (var hosts = new Hosts())
            {
                var client = hosts.Alone();
                client.Stop();
                client.Printed("disconnected");
                // A client that never met a server must also have released both ports once it is
                // stopped.
                Assert.False(hosts.Bound(9565) || hosts.Bound(9566));
                (_, client) = hosts.Meet();
                client.Stop();
                client.Printed("disconnected");
                // Release after a session may lag behind the "disconnected" line, so the ports are
                // polled.
                Until(() => !hosts.Bound(9565) && !hosts.Bound(9566));
            }
        }

        static bool Bound(int port) => IPGlobalProperties.GetIPGlobalProperties().GetActiveUdpListeners().Any(e => e.Port == port);

        static void Sent(Task send) => Until(() => send.IsCompleted);

        [Fact]
        public void SimpleUdpSendsAndListensToBytesAndStrings()
        {
            // Binding port 0 lets the system choose a free port; it is released before Listen
            // takes it.
            var probe = new System.Net.Sockets.UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
            int port = ((IPEndPoint)probe.Client.LocalEndPoint).Port;
            probe.Close();
            var got = new List<string>();
            var bytes = SimpleUdp.Listen(port, (byte[] b, IPEndPoint from) => { lock (got) got.Add(string.Join(",", b)); });
            Until(() => Bound(port));
            // The empty datagram is never reported: only the second send reaches the handler.
            Sent(SimpleUdp.Send(new byte[0], "127.0.0.1", port));
            Sent(SimpleUdp.Send(new byte[] { 1, 2, 3 }, "127.0.0.1", port));
            Until(() => got.Count == 1);
            bytes.Stop(); // the port is free at once
            Until(() => !Bound(port));
            // no address: the loop binds 127.0.0.1; strings are ASCII
            var text = SimpleUdp.Listen(port, (string s, IPEndPoint from) => { lock (got) got.Add(s); }, null);
            Until(() => Bound(port));
            Sent(SimpleUdp.Send("hello", new IPEndPoint(IPAddress.Loopback, port)));
            Until(() => got.Count == 2);
            text.Stop();
            Until(() => !Bound(port));
            Assert.Equal(new[] { "1,2,3", "hello" }, got);
        }

        /// <summary>
        /// Values are compared to 3 decimal places.
        /// </summary>
        static void Is(float expected, float actual) => Assert.Equal(expected, actual, 3);

        [Fact]
        public void SynchedFloatProjectsByPingSlipsAndSmooths()
        {
            var f = new SynchedFloat();
            EngineHost.Frame(0.5f);
            f.InitValue(10);
            f.HandleDirection(2); // + 2 × ping (0 + deltaTime 0.5)
            Is(11, f.CurrentValue);
            Is(12, f.NextValue);
            EngineHost.Frame(0.5f);
            f.Update(0.1f); // ping 0.6, slipped speed 0.4 over 0.5 s, display halfway (AccLerp)
            Is(11.2f, f.CurrentValue);
            // The display is halfway from 10 to 11.2.
            Is(10.6f, f.Value);
            // NextMove is 2 × ping 0.6.
            Is(1.2f, f.NextMove);
            f.HandlePosition(12.2f); // error 1, taken back by Slip × deltaTime a frame
            EngineHost.Frame(0.5f);
            f.Update(0.1f); // speed 0.72: 11.2 + 0.36 + 0.1
            Is(11.66f, f.CurrentValue);
            // The display is again halfway: 10.6 + (11.66 − 10.6) / 2.
            Is(11.13f, f.Value);
            f.HandleDirection(0); // takes back 2 × ping (0.6 + 0.5)
            Is(9.46f, f.CurrentValue);
            EngineHost.Frame(0.5f);
            f.Update(0.1f); // speed 0.576, error 0.9 × 0.1; display by DecLerp
            Is(9.838f, f.CurrentValue);
            Is(11.09124f, f.Value);
        }

        [Fact]
        public void SynchedVector2FollowsBothAxesTeleportsAndCollides()
        {
            var v = new SynchedVector2(new Vector2(1, 1));
            EngineHost.Frame(0.5f);
            v.HandleDirection(new Vector2(-2, 0));
            Is(90, v.Angle);
            // Projected x is 1 − 2 × ping 0.5 = 0, and NextMove is −2 × 0.5.
            Is(0, v.CurrentValue.x);
            Is(-1, v.NextMove.x);
            v.AddValue(new Vector2(0, 3));
            Assert.False(v.ApplyCollisions(new Vector2(0, 4))); // added distance 3 shrinks to 2.4
            Assert.True(v.ApplyCollisions(new Vector2(0, 8))); // 4 away > 1 + 2.4
            // A position this far off is taken at once rather than slipped.
            v.HandlePosition(new Vector2(0, 9), 0.5f);
            Is(9, v.Value.y);
            // A small error of 0.2 on x is slipped over frames, while y keeps the 9 it jumped to.
            v.HandlePosition(new Vector2(0.2f, 9), 0.5f);
            EngineHost.Frame(0.5f);
            v.Update(0.1f);
            Is(-0.18f, v.CurrentValue.x);
            Is(-0.09f, v.Value.x);
            Is(9, v.CurrentValue.y);
        }
    }
}
