/*
 * Tests the networking layer from the bottom up. The first tests cover packets and batches, class
 * serialization and ids, the packet batcher, the length-framed stream reader and the clock. The
 * next ones cover TcpServer with TcpClient and WebTcpClient, and the last ones cover Clouds, Peers
 * and Dialogs. The socket tests bind loopback ports from FreePort and drive both sides by calling
 * Update inside Until loops, because received messages reach listeners and handlers during those
 * calls. Link and Close are also used by other test classes. Close waits, through Stopped, for the
 * background threads to end; those threads are read by reflection with Field, so that no thread is
 * still running when the next test starts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using EVLETEC.Wonderland;
using EVLETEC.Wonderland.Networking;
using UnityEngine;
using UnityEngine.Networking;
using Xunit;
using TcpClient = EVLETEC.Wonderland.Networking.TcpClient;

namespace Wonderland.Tests
{
    public class NetworkingTests : EngineTest
    {
        /// <summary>
        /// Foo has only public primitive fields. Bar nests a list, a dictionary, a class and Unity
        /// structs. Fixed is a small class with two fields. Mixed adds a const, a private
        /// [SerializeField] field behind a property, an array and a list.
        /// </summary>
        public class Foo { public string a = "x"; public int b = 1; public float C = 2; }
        public class Bar { public List<int> List = new List<int>(); public Dictionary<string, int> Map = new Dictionary<string, int>(); public Foo Foo = new Foo(); public Vector3 V; public Color Color; }
        public class Fixed { public int X; public float Y; }
        public class Mixed { public const int Max = 3; [SerializeField] int hidden; public int[] Array; public List<string> Names; public Fixed Pos; public int Z; public int Hidden { get => hidden; set => hidden = value; } }
        public struct Point { public int X, Y; }

        /// <summary>
        /// Parses space-separated hex pairs. For example, "0A 0B" gives the bytes 10 and 11.
        /// </summary>
        static byte[] Hex(string hex) => hex.Split(' ').Select(h => Convert.ToByte(h, 16)).ToArray();

        internal static int FreePort()
        {
            // Binding to port 0 makes the OS choose a free port. The port is read back and the
            // listener stopped, so the test can bind the port itself.
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            var port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        // Two connected loopback sockets: the one that dialled, then the one accepted.
        static (System.Net.Sockets.TcpClient, System.Net.Sockets.TcpClient) SocketPair()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var dialled = new System.Net.Sockets.TcpClient("127.0.0.1", ((IPEndPoint)listener.LocalEndpoint).Port);
            var accepted = listener.AcceptTcpClient();
            // The listener stops after its single accept. The two accepted sockets stay connected.
            listener.Stop();
            return (dialled, accepted);
        }

        /// <summary>
        /// Reads a non-public field by reflection. If the owner is a Type, the field is a static
        /// field of that type and is read with a null instance. If the field is not found, GetField
        /// returns null and the call throws.
        /// </summary>
        static object Field(object owner, string name) => (owner as Type ?? owner.GetType())
            .GetField(name, BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static).GetValue(owner is Type ? null : owner);

        /// <summary>
        /// False when the field is null, is not a Thread, or holds a thread that has ended.
        /// </summary>
        static bool Alive(object owner, string field) => (Field(owner, field) as Thread)?.IsAlive == true;

        // Waits until the server's accept and read threads and the clients' shared thread have ended.
        static void Stopped(TcpServer server) => Until(() => !Alive(server, "_acceptThread") && !Alive(server, "_wacceptThread")
            && !Alive(server, "_readThread") && !Alive(typeof(TcpClient), "_clientThread"), 10);

        /// <summary>
        /// Each poll updates every given cloud before checking done, so both ends of a link keep
        /// making progress while the test waits.
        /// </summary>
        static void Pump(Func<bool> done, params Cloud[] clouds) => Until(() => { foreach (var c in clouds) c.Update(); return done(); }, 10);

        // Connects a client to a listening server; returns the session UID (from the client's first message).
        static int Connect(TcpServer server, TcpClient client, List<(int, string)> received)
        {
            var connect = client.Connect();
            Until(() => connect.IsCompleted, 10);
            Assert.True(connect.Result);
            client.Send(UnityBitConverter.GetBytes("hello"));
            // The server hands messages to its listener only during Update, so each poll calls
            // Update. The session UID is the first item of the received tuple.
            Until(() => { server.Update(); return received.Count > 0; }, 10);
            return received[0].Item1;
        }

        // A server cloud and a client cloud whose client peer was accepted; remote is its peer on the server side.
        internal static (Cloud, Cloud, Peer, Peer) Link(int port)
        {
            var serverCloud = new Cloud();
            var clientCloud = new Cloud();
            serverCloud.CreatePeer(port);
            Peer remote = null;
            // Every unknown peer is accepted. The last one to connect is kept as remote; Link
            // connects only one.
            serverCloud.OnUnknownPeerConnected += (peer, config) => { remote = peer; peer.Accept(); };
            var client = clientCloud.CreatePeer("127.0.0.1", port);
            // Pumping both clouds lets the server's accept reach the client and complete the task
            // that CreatePeer returned.
            Pump(() => client.IsCompleted, serverCloud, clientCloud);
            Assert.True(client.Result.IsConnected);
            return (serverCloud, clientCloud, client.Result, remote);
        }

        internal static void Close(Cloud serverCloud, Cloud clientCloud)
        {
            // The TcpServer is fetched before closing, so that Stopped can still check its threads
            // after the cloud has closed.
            var server = (TcpServer)Field(serverCloud.Server, "_tcpServer");
            var close = clientCloud.Close();
            var closeServer = serverCloud.Close();
            // The close tasks complete only while both clouds are being updated.
            Pump(() => close.IsCompleted && closeServer.IsCompleted, serverCloud, clientCloud);
            // An exception from either close task fails this check.
            Assert.Null(close.Exception ?? closeServer.Exception);
            Stopped(server);
        }

        [Fact]
        public void PacketsAndBatchesDecodeToTheValuesTheyWereBuiltFrom()
        {
            // CreatePacket writes the code and then each value, and Write appends raw bytes after
            // them. The hex pins the exact layout.
            var packet = Packet.CreatePacket<int, string>(5, 7, "AB").Write(new byte[] { 9, 9 });
            Assert.Equal(Hex("05 00 07 00 00 00 02 00 41 00 42 00 09 09"), packet.Data);
            // The buffer is the packet above with one extra leading byte, and reading starts at
            // the offset given as the last argument.
            var read = new Packet(3, Hex("FF 05 00 07 00 00 00 02 00 41 00 42 00 09 09"), 1);
            Assert.Equal(5, read.Code.Value);
            Assert.Equal(7, read.ReadPrimitive<int>());
            Assert.Equal("AB", read.ReadPrimitive<string>());
            // DataRest returns whatever has not been read yet, here the two raw bytes.
            Assert.Equal(new byte[] { 9, 9 }, read.DataRest);

            var layout = Hex("4D 00 00 00 03 00 02 06 00 00 00 02 05 00 07 00 00 00 07 00 08 00 00 00 03 00 00 00 01 06 00 09");
            var packets = new[] { Packet.CreatePacket<int>(5, 7), Packet.CreatePacket<byte>(6, 9), Packet.CreatePacket<int>(7, 8) };
            // All three packets share network 3, so the batch groups them under one key. 77 is the
            // batch's UID.
            foreach (var p in packets) p.Network = 3;
            Assert.Equal(layout, new Batch(packets.ToList(), 77).Data.ToArray());
            // One extra byte is appended, but reading is limited to the given offset and length,
            // so that byte is not decoded.
            var batch = new Batch(layout.Concat(new byte[] { 0 }).ToArray(), 0, layout.Length);
            Assert.Equal(77u, batch.UID);
            var decoded = batch.Packets[3];
            // Codes come back as 5, 7, 6 and not in the order they were built, so code that reads
            // a batch must not rely on insertion order across codes.
            Assert.Equal(new ushort[] { 5, 7, 6 }, decoded.Select(p => p.Code.Value));
            Assert.Equal(new[] { 7, 8 }, decoded.Take(2).Select(p => p.ReadPrimitive<int>()));
            Assert.Equal(9, decoded[2].ReadPrimitive<byte>());

            // LLPacket puts a four-byte length in front of the payload.
            Assert.Equal(Hex("02 00 00 00 01 02"), new LLPacket(new byte[] { 1, 2 }).Data);
        }

        [Fact]
        public void ClassHeaderSerializesPublicFieldsByName()
        {
            Assert.Equal(Hex("01 00 78 00 01 00 00 00 00 00 00 40"), ClassHeader.GetBytes(new Foo()));
            var foo = new Packet(0, Hex("00 00 01 00 79 00 05 00 00 00 00 00 80 3F"), 0).Read<Foo>();
            Assert.Equal(("y", 5, 1f), (foo.a, foo.b, foo.C));
            Assert.Equal(Hex("02 01 00 00 00 02 00 00 00"), ClassHeader.GetBytes(new List<int> { 1, 2 }));
            Assert.Equal(Hex("01 01 00 61 00 01 01 00 00 00"), ClassHeader.GetBytes(new Dictionary<string, int> { ["a"] = 1 }));
            // For a 251-item list, only the first five header bytes are pinned.
            Assert.Equal(Hex("FD FB 00 00 00"), ClassHeader.GetBytes(Enumerable.Repeat((byte)1, 251).ToList()).Take(5));

            // A 300-item list, a dictionary entry, a nested class, a Vector3 and a Color all
            // round-trip through one packet.
            var bar = new Bar { List = Enumerable.Range(0, 300).ToList(), Map = { ["k"] = 4 }, Foo = { a = "z", b = 2 }, V = new Vector3(1, 2, 3), Color = Color.red };
            var back = Packet.CreatePacket(1, bar).Read<Bar>();
            Assert.Equal(bar.List, back.List);
            Assert.Equal(4, back.Map["k"]);
            Assert.Equal(("z", 2), (back.Foo.a, back.Foo.b));
            Assert.Equal((bar.V, bar.Color), (back.V, back.Color));
            // SerializedField wraps a value with its type. Extract gives back a class, and
            // ExtractPrimitive gives back a primitive.
            var field = new SerializedField(bar.Foo, typeof(Foo)).Extract<Foo>();
            Assert.Equal("z", field.a);
            Assert.Equal(12, new SerializedField(12, typeof(int)).ExtractPrimitive<int>());

            // One packet carries more values than Fixed holds and the other carries fewer. Both
            // reads return null, and the first leaves Seek at 2.
            var tooBig = Packet.CreatePacket<int, float, int>(1, 1, 2, 3);
            Assert.Null(tooBig.Read<Fixed>());
            Assert.Equal(2, tooBig.Seek);
            Assert.Null(Packet.CreatePacket<int>(1, 1).Read<Fixed>());
        }

        [Fact]
        public void ClassHeaderReadsSerializedPrivateFieldsArraysListsNestedClassesAndStructs()
        {
            // Mixed's private field is set through its property, so the round trip shows that
            // [SerializeField] fields are written along with public ones.
            var mixed = new Mixed { Hidden = 4, Array = new[] { 1, 2 }, Names = new List<string> { "a", "bcdefghij" }, Pos = new Fixed { X = 5 }, Z = 6 };
            var back = Packet.CreatePacket(1, mixed).Read<Mixed>();
            Assert.Equal((4, 5, 6), (back.Hidden, back.Pos.X, back.Z));
            Assert.Equal(mixed.Array, back.Array);
            Assert.Equal(mixed.Names, back.Names);
            var point = new Point();
            // A struct is read through ref, into a local the caller owns.
            Packet.CreatePacket(1, new Point { X = 1, Y = 2 }).Read(ref point);
            Assert.Equal((1, 2), (point.X, point.Y));
            // A null string inside a nested class makes CreatePacket throw.
            Assert.ThrowsAny<Exception>(() => Packet.CreatePacket(1, new Bar { Foo = { a = null } })); // not a stack overflow
        }

        [Fact]
        public void IdsWriteTheirSizeAndReadWithTheReceiversSize()
        {
            // 0x010203 takes three bytes with the default size, two with uint16 (the high byte is
            // dropped) and four with uint32.
            Assert.Equal(Hex("03 02 01"), ClassHeader.GetBytes((IGID)new GID(0x010203)));
            Assert.Equal(Hex("03 02"), new GID(0x010203, GID.Type.uint16).GetBytes());
            Assert.Equal(Hex("03 02 01 00"), new GID(0x010203, GID.Type.uint32).GetBytes());
            var gid = new GID(0, GID.Type.uint16);
            // A uint16 GID reads only two of the three bytes present. It returns 2 as the count
            // consumed and ends with the value 0x0203.
            Assert.Equal(2, gid.FromBytes(Hex("03 02 01"), 0));
            Assert.Equal(0x0203u, gid.Value);
            var ids = new GID.DefaultIdGenerator();
            // The default generator hands out 1, 2, 3 in that order, starting from 1.
            Assert.Equal(new uint[] { 1, 2, 3 }, new[] { ids.Take(), ids.Take(), ids.Take() }.Select(g => g.Value));
            // An SGID made from the short -2 writes two bytes.
            Assert.Equal(Hex("FE FF"), ClassHeader.GetBytes((SGID)(short)-2));
            // USGID converts from and to a number, and after a packet round trip it is still found
            // as a dictionary key made from 513.
            var usgid = Packet.CreatePacket<USGID>(1, 513).ReadPrimitive<USGID>();
            Assert.Equal((ushort)513, (ushort)usgid);
            Assert.True(new Dictionary<USGID, int> { [513] = 1 }.ContainsKey(usgid));
        }

        [Fact]
        public void BatcherSendsByPriorityAndWaitsForResponses()
        {
            Play();
            var sent = new List<Batch>();
            var batcher = new PacketsBatcher(sent.Add, 0.3f);
            // With a delay of -1, the packet is not sent on the next Update, as the empty list
            // shows.
            var later = batcher.Push(new Packet(1) { Network = 0 }, -1);
            batcher.Update();
            Assert.Empty(sent);
            var soon = batcher.Push(new Packet(2) { Network = 0 }, 0.5f);
            // This push takes a packet factory and a Network object with id 4, and a delay of 0.
            var now = batcher.Push(() => new Packet(3), new Network(null, 4), 0);
            batcher.Update();
            // The delay-0 push sends everything queued in one batch, including the -1 and 0.5
            // packets. The packets are grouped under networks 0 and 4.
            Assert.Equal(new ushort[] { 1, 2, 3 }, sent.Single().Packets.SelectMany(p => p.Value).Select(p => p.Code.Value).OrderBy(c => c));
            Assert.Equal(new ushort[] { 0, 4 }, sent[0].Packets.Keys.Select(k => k.Value).OrderBy(k => k));

            // 300 more packets are pushed with a delay of 0.2 and the last flag set. They are not
            // sent on this Update, as the single batch still in the list shows.
            for (int i = 0; i < 300; i++) batcher.Push(new Packet(1) { Network = 0 }, 0.2f, true);
            batcher.Update();
            Assert.Single(sent);
            // Setting the response on the sent packet of network 4 completes now with packet 9.
            sent[0].Packets[4][0].HasResponse = true;
            sent[0].Packets[4][0].Response = new Packet(9);
            Until(() => { batcher.Update(); return sent.Count == 3 && now.IsCompleted && later.IsCompleted && soon.IsCompleted; });
            Assert.Equal(9, now.Result.Code.Value);
            // later completes with null because it never got a response.
            Assert.Null(later.Result);
            // The 300 delayed packets go out as two batches of 255 and 45.
            Assert.Equal(new[] { 255, 45 }, sent.Skip(1).Select(b => b.PacketsNumber));
        }

        [Fact]
        public void LLPacketStripsPingsAndKeepsWhatFollowsAFrame()
        {
            var (writer, reader) = SocketPair();
            using (writer)
            using (reader)
            {
                var stream = reader.GetStream();
                // Writes the given bytes, or nothing when bytes is null. It then waits until there
                // are leftover bytes or the socket has data, and reads one message from the
                // leftovers followed by the stream.
                LLPacket.DataAndMore Read(byte[] more, string bytes)
                {
                    if (bytes != null) writer.GetStream().Write(Hex(bytes), 0, Hex(bytes).Length);
                    Until(() => (bytes == null && more.Length > 0) || stream.DataAvailable);
                    return LLPacket.ReadStreamMsg(more, stream);
                }
                var ping = Read(new byte[0], "FF FF FF 7F");
                Assert.True(ping.IsPing);
                Assert.Empty(ping.Data);
                // A ping and two framed messages arrive in one write. The call returns the ping
                // flag and the first message, and keeps the rest in More.
                var two = Read(new byte[0], "FF FF FF 7F 01 00 00 00 0A 02 00 00 00 0B 0C");
                Assert.True(two.IsPing);
                Assert.Equal(Hex("0A"), two.Data);
                // Passing null reads the next message from More alone, without touching the
                // socket.
                var second = Read(two.More, null);
                Assert.Equal(Hex("0B 0C"), second.Data);
                Assert.Empty(second.More);
                var pings = Read(new byte[0], "FF FF FF 7F FF FF FF 7F");
                Assert.True(pings.IsPing && pings.Data.Length == 0);
                var length = Read(new byte[0], "02 00 00 00"); // a lone length is no ping; its message comes later
                Assert.False(length.IsPing);
                Assert.Equal(Hex("0B 0C"), Read(length.More, "0B 0C").Data);
                // When a frame announces more bytes than have arrived, Data is empty and the
                // partial bytes wait in More until the rest comes.
                var part = Read(new byte[0], "03 00 00 00 0A");
                Assert.Empty(part.Data);
                var whole = Read(part.More, "0B 0C 01 00 00 00 0D 01 00");
                Assert.Equal(Hex("0A 0B 0C"), whole.Data);
                var cut = Read(Read(whole.More, null).More, null); // the length after 0D is cut short
                Assert.Equal(Hex("01 00"), cut.More);
                // Once the cut length is completed, the next message is delivered.
                Assert.Equal(Hex("0E"), Read(cut.More, "00 00 0E").Data);
            }
        }

        [Fact]
        public void ClockClientAnswersWithItsOwnTime()
        {
            var (server, client) = SocketPair();
            using (server)
            using (client)
            {
                // Client runs on a task over the accepted socket, so the test can play the server
                // side on this thread.
                var clock = System.Threading.Tasks.Task.Run(() => new LLClock(client.GetStream()).Client());
                var answers = new byte[8 * LLClock.TestsNumber];
                server.GetStream().Write(answers, 0, answers.Length); // a server whose clock reads 0
                // The client answers each of the TestsNumber requests with eight bytes, so the
                // loop reads exactly that many.
                for (int read = 0; read < answers.Length;) read += server.GetStream().Read(answers, read, answers.Length - read);
                Assert.True(clock.Result);
                double now = TimeUtils.GetRuntimeTimestamp().TotalMilliseconds;
                // Each answer is a double timestamp in milliseconds that must fall within the last
                // five seconds.
                for (int i = 0; i < answers.Length; i += 8) Assert.InRange(BitConverter.ToDouble(answers, i), now - 5000, now);
            }
        }

        [Fact]
        public void TcpServerAndClientExchangeMessages()
        {
            Play();
            int port = FreePort();
            var server = new TcpServer(port);
            var received = new List<(int, string)>();
            // Listen returns true when the server starts listening on the port.
            Assert.True(server.Listen((uid, data) => received.Add((uid, UnityBitConverter.ToString(data, 0)))));
            var unhandled = new List<object>();
            UnhandledExceptionEventHandler onUnhandled = (o, e) => unhandled.Add(e.ExceptionObject);
            // An exception escaping a background thread would reach UnhandledException. The
            // handler records any that happen while the reset peer is being handled.
            AppDomain.CurrentDomain.UnhandledException += onUnhandled;
            // A linger option that is on with a zero timeout makes Close send a reset instead of a
            // normal shutdown.
            var reset = new System.Net.Sockets.TcpClient("127.0.0.1", port) { LingerState = new LingerOption(true, 0) };
            reset.GetStream().Write(new byte[] { 1 }, 0, 1);
            reset.Close(); // a peer that resets during the handshake: its socket is closed, nothing is thrown
            var client = new TcpClient("localhost", port);
            var got = new List<string>();
            client.Listen(data => got.Add(UnityBitConverter.ToString(data, 0)));
            int session = Connect(server, client, received);
            Assert.Equal("hello", received[0].Item2);
            Assert.Equal(5f, client.Timeout);
            var loop = Field(typeof(TcpClient), "_clientThread");
            var second = new TcpClient("127.0.0.1", port);
            Assert.True(Done(second.Connect()));
            Assert.Same(loop, Field(typeof(TcpClient), "_clientThread")); // one loop thread reads every client
            second.Close();
            AppDomain.CurrentDomain.UnhandledException -= onUnhandled;
            Assert.Empty(unhandled);
            Assert.True(server.IsClientConnected(session));
            server.Send(session, UnityBitConverter.GetBytes("world"));
            Until(() => { client.Update(); return got.Count == 1; }, 10);
            Assert.Equal("world", got[0]);
            // Both sides keep updating until the client has measured a latency.
            Until(() => { client.Update(); server.Update(); return client.Latency > 0; }, 10);
            client.Close();
            server.Close(session);
            server.Close();
            // After both closes, neither side reports a connection.
            Assert.False(server.IsConnected || client.IsConnected);
            Stopped(server);
        }

        [Fact]
        public void ServerDropsSilentSessionAndClientReconnectsWithItsKey()
        {
            Play();
            int port = FreePort();
            var server = new TcpServer(port);
            var received = new List<(int, string)>();
            server.Listen((uid, data) => received.Add((uid, UnityBitConverter.ToString(data, 0))));
            var client = new TcpClient("127.0.0.1", port);
            int session = Connect(server, client, received);

            client.Debug.Disconnected = true; // the client goes silent: no pings
            // Without pings, the server marks the session disconnected, and the client sees itself
            // as disconnected too.
            Until(() => { client.Update(); server.Update(); return !server.IsClientConnected(session); }, 10);
            Assert.False(client.IsConnected);
            // The dropped session still exists on the server, which is what lets the client resume
            // it with its key.
            Assert.True(server.IsClientExists(session));
            client.Debug.Disconnected = false;
            // Once the pings resume, the client reconnects into the same session.
            Until(() => { client.Update(); server.Update(); return client.IsConnected; }, 10);
            Assert.True(server.IsClientConnected(session));
            Assert.Equal(5f, client.Timeout);
            client.Send(UnityBitConverter.GetBytes("again"));
            Until(() => { client.Update(); server.Update(); return received.Count == 2; }, 10);
            // After the reconnect, the message arrives under the original session UID.
            Assert.Equal((session, "again"), received[1]);

            server.Close(session); // a closed session refuses the key: the client stops for good
            Until(() => { client.Update(); return client.IsStopped; }, 10);
            Assert.False(client.IsConnected);
            server.Close();
            Stopped(server);
        }

        [Fact]
        public void ClosingADroppedClientStopsItsReconnect()
        {
            Play();
            int port = FreePort();
            var server = new TcpServer(port);
            var received = new List<(int, string)>();
            server.Listen((uid, data) => received.Add((uid, UnityBitConverter.ToString(data, 0))));
            var client = new TcpClient("127.0.0.1", port);
            Connect(server, client, received);
            client.Debug.Disconnected = true;
            Until(() => { client.Update(); return !client.IsConnected; }, 10); // dropped: a reconnect is pending
            // Calling Close while a reconnect is pending stops the client at once, without waiting
            // for an Update.
            client.Close();
            Assert.True(client.IsStopped);
            client.Debug.Disconnected = false;
            server.Close();
            Stopped(server);
        }

        [Fact]
        public void WebTcpClientTalksToTheServersWebPort()
        {
            Play();
            int port = FreePort(), wport = FreePort();
            // The second port is for web clients. With -1 as the first port, as in the tests
            // below, the server listens on the web port only.
            var server = new TcpServer(port, wport);
            var received = new List<(int, string)>();
            server.Listen((uid, data) => received.Add((uid, UnityBitConverter.ToString(data, 0))));
            // A client aimed at a port where nobody listens fails its Connect within its short
            // Timeout.
            var refused = new WebTcpClient("127.0.0.1", FreePort()) { Timeout = 0.5f }.Connect();
            Until(() => refused.IsCompleted, 20);
            Assert.False(refused.Result);
            var client = new WebTcpClient("localhost", wport);
            var got = new List<byte[]>();
            client.Listen(got.Add);
            var connect = client.Connect();
            Until(() => connect.IsCompleted, 10);
            Assert.True(connect.Result);
            client.Send(UnityBitConverter.GetBytes("hello"));
            Until(() => { server.Update(); return received.Count == 1; }, 10);
            Assert.Equal("hello", received[0].Item2);
            var big = new string('x', 100);
            server.Send(received[0].Item1, UnityBitConverter.GetBytes("world"));
            server.Send(received[0].Item1, UnityBitConverter.GetBytes(big));
            // The wait ends only when both messages have arrived and a latency has been measured.
            Until(() => { client.Update(); server.Update(); return got.Count == 2 && client.Latency > 0; }, 10);
            Assert.Equal("world", UnityBitConverter.ToString(got[0], 0));
            Assert.Equal(big, UnityBitConverter.ToString(got[1], 0));
            var huge = new string('y', 40000); // over 65535 bytes: 64-bit frame lengths both ways
            client.Send(UnityBitConverter.GetBytes(huge));
            server.Send(received[0].Item1, UnityBitConverter.GetBytes(huge));
            // The large message must arrive in both directions before the wait ends.
            Until(() => { client.Update(); server.Update(); return got.Count == 3 && received.Count == 2; }, 10);
            Assert.Equal((huge, huge), (UnityBitConverter.ToString(got[2], 0), received[1].Item2));
            client.Close();
            server.Close(received[0].Item1);
            server.Close();
            Stopped(server);
        }

        [Fact]
        public void WebClientReconnectsWithItsKey()
        {
            Play();
            int wport = FreePort();
            var server = new TcpServer(-1, wport);
            var received = new List<(int, string)>();
            server.Listen((uid, data) => received.Add((uid, UnityBitConverter.ToString(data, 0))));
            var client = new WebTcpClient("127.0.0.1", wport);
            Assert.True(Done(client.Connect()));
            client.Send(UnityBitConverter.GetBytes("hello"));
            Until(() => { server.Update(); return received.Count == 1; }, 10);
            int session = received[0].Item1;
            Until(() => { server.Update(); return !client.IsConnected; }, 10); // no Update, no pings: the server drops it
            Until(() => { client.Update(); server.Update(); return client.IsConnected; }, 10);
            GC.Collect();
            GC.WaitForPendingFinalizers(); // the handshake's own session is gone, the socket stays
            client.Send(UnityBitConverter.GetBytes("again"));
            Until(() => { client.Update(); server.Update(); return received.Count == 2; }, 10);
            // The message sent after the reconnect is still received under the first session UID.
            Assert.Equal((session, "again"), received[1]);
            client.Close();
            server.Close();
            Stopped(server);
        }

        [Fact]
        public void WebOnlyServerAndWebClientExchangeSeveralMessagesAndClose()
        {
            Play();
            int wport = FreePort();
            var server = new TcpServer(-1, wport);
            var received = new List<(int, string)>();
            server.Listen((uid, data) => received.Add((uid, UnityBitConverter.ToString(data, 0))));
            var client = new WebTcpClient("127.0.0.1", wport);
            var got = new List<string>();
            client.Listen(data => got.Add(UnityBitConverter.ToString(data, 0)));
            Assert.True(Done(client.Connect()));
            var words = Enumerable.Range(0, 20).Select(i => "m" + i).ToArray();
            foreach (var w in words) client.Send(UnityBitConverter.GetBytes(w));
            // Twenty messages go each way under a short wait limit, and order is kept in both
            // directions.
            Until(() => { client.Update(); server.Update(); return received.Count == 20; }, 2);
            int session = received[0].Item1;
            foreach (var w in words) server.Send(session, UnityBitConverter.GetBytes(w));
            Until(() => { client.Update(); server.Update(); return got.Count == 20; }, 2);
            Assert.Equal(words, received.Select(r => r.Item2));
            Assert.Equal(words, got);
            client.Close(); // the session ends: its pings stop, the server's read thread notices
            Until(() => !server.IsClientConnected(session), 10);
            server.Close();
            Stopped(server);
        }

        [Fact]
        public void IdleWebClientDoesNotDelayTcpClient()
        {
            Play();
            int port = FreePort(), wport = FreePort();
            var server = new TcpServer(port, wport);
            var received = new List<(int, string)>();
            server.Listen((uid, data) => received.Add((uid, UnityBitConverter.ToString(data, 0))));
            var web = new WebTcpClient("127.0.0.1", wport);
            Assert.True(Done(web.Connect())); // then idle: never updated, it sends nothing
            var client = new TcpClient("127.0.0.1", port);
            Connect(server, client, received);
            foreach (var w in new[] { "a", "b", "c" }) client.Send(UnityBitConverter.GetBytes(w));
            // The limit is tight. The plain TCP client's four messages must all arrive even though
            // the web client on the same server never updates.
            Until(() => { client.Update(); server.Update(); return received.Count == 4; }, 1);
            Assert.Equal(new[] { "hello", "a", "b", "c" }, received.Select(r => r.Item2));
            client.Close();
            web.Close();
            server.Close();
            Stopped(server);
        }

        [Fact]
        public void CloudsAdmitPeersAnswerRequestsAndBroadcast()
        {
            Play();
            int port = FreePort();
            var serverCloud = new Cloud();
            var clientCloud = new Cloud();
            var server = serverCloud.CreatePeer(port);
            // Both clouds create network 5, and handlers and sends are tied to a network object.
            var serverNet = serverCloud.CreateNetwork(5);
            var clientNet = clientCloud.CreateNetwork(5);
            var configs = new List<string>();
            List<Peer> left = new List<Peer>(), clientLeft = new List<Peer>();
            Peer rejected = null;
            // Each unknown peer's config packet starts with a name. The intruder is rejected with
            // error 3. Every other peer is accepted and given a handler for code 10, which answers
            // with its name followed by the number it received.
            serverCloud.OnUnknownPeerConnected += (peer, config) =>
            {
                var name = config.ReadPrimitive<string>();
                configs.Add(name);
                if (name == "intruder") { peer.Reject(3); rejected = peer; return; }
                peer.Accept();
                peer.AddHandler(10, serverNet, p => p.CreateResponse(name + p.ReadPrimitive<int>()));
            };
            serverCloud.OnPeerDisconnected += left.Add;
            clientCloud.OnPeerDisconnected += clientLeft.Add;
            var peers = new List<System.Threading.Tasks.Task<Peer>>();
            foreach (var n in new[] { "ann", "intruder", "bob" })
            {
                peers.Add(clientCloud.CreatePeer("127.0.0.1", port, n));
                // Peers are created one at a time, and each is pumped until done before the next
                // one starts.
                Pump(() => peers.Last().IsCompleted, serverCloud, clientCloud);
            }
            Assert.Equal(new[] { "ann", "bob", "intruder" }, configs.OrderBy(c => c));
            var ann = peers[0].Result;
            var intruder = peers[1].Result;
            Assert.True(ann.IsConnected && peers[2].Result.IsConnected);
            Assert.False(intruder.IsAccepted);
            Assert.Equal(3, intruder.RejectErr);
            // The rejected peer is not counted among the client cloud's peers.
            Assert.Equal(2, clientCloud.Peers.Count);
            Assert.Equal(2, server.GetUnknowns().Count);

            var answer = ann.Send(Packet.CreatePacket<int>(10, 7), clientNet);
            var second = ann.Send(Packet.CreatePacket<int>(10, 8), clientNet); // same code, same batch
            Pump(() => answer.IsCompleted && second.IsCompleted, serverCloud, clientCloud);
            // Each request gets its own answer, even though both requests went out in one batch.
            Assert.Equal(("ann7", "ann8"), (answer.Result.ReadPrimitive<string>(), second.Result.ReadPrimitive<string>()));

            var got = new List<(string, int)>();
            foreach (var peer in clientCloud.Peers)
                peer.AddHandler(11, clientNet, p => got.Add((peer == ann ? "ann" : "bob", p.ReadPrimitive<int>())));
            // A send from the server peer reaches every accepted client, so each client handler
            // fires exactly once.
            server.Send(Packet.CreatePacket<int>(11, 9), serverNet);
            Pump(() => got.Count == 2, serverCloud, clientCloud);
            Assert.Equal(new[] { ("ann", 9), ("bob", 9) }, got.OrderBy(g => g.Item1));

            var remove = clientCloud.RemovePeer(ann);
            Pump(() => remove.IsCompleted && left.Count == 1, serverCloud, clientCloud);
            // The client cloud saw the intruder leave first and ann second. The server sees ann's
            // removal as one departure.
            Assert.Equal(new[] { intruder, ann }, clientLeft);
            Assert.Single(clientCloud.Peers);
            // The rejected peer is disconnected by hand before the clouds close.
            rejected.Disconnect();
            Close(serverCloud, clientCloud);
        }

        [Fact]
        public void DialogGetsTheNextPacketOfItsCodeOrFails()
        {
            Play();
            var (serverCloud, clientCloud, client, remote) = Link(FreePort());
            var net = serverCloud.DefaultNetwork;
            // The remote answers code 20 with the number it received plus one, sent as a new
            // packet with the same code.
            remote.AddHandler(20, net, p => { remote.Send(Packet.CreatePacket(20, p.ReadPrimitive<int>() + 1), net, 0).WrapErrors(); });
            var errors = new List<NetworkError>();
            var dialog = new Dialog(clientCloud.DefaultNetwork, client, 20) { OnError = errors.Add };
            var reply = dialog.Send(41);
            Pump(() => reply.IsCompleted, serverCloud, clientCloud);
            Assert.Equal(42, reply.Result.ReadPrimitive<int>());

            // A Listen with a 0.2 limit and no incoming packet ends with null and reports Timeout
            // to OnError.
            var silence = dialog.Listen(0.2f);
            Pump(() => silence.IsCompleted, serverCloud, clientCloud);
            Assert.Null(silence.Result);
            Assert.Equal(NetworkError.Timeout, Assert.Single(errors));
            var broken = new Dialog(clientCloud.DefaultNetwork, client, 21) { OnError = errors.Add };
            var waiting = broken.Listen();
            // Break ends a pending Listen with null and reports WrongHost.
            broken.Break();
            Pump(() => waiting.IsCompleted, serverCloud, clientCloud);
            Assert.Null(waiting.Result);
            Assert.Equal(NetworkError.WrongHost, errors[1]);
            Close(serverCloud, clientCloud);
        }

        [Fact]
        public void ARejectedPeerLeftToTheCollectorLeavesOnTheMainThread()
        {
            Play();
            int port = FreePort();
            var serverCloud = new Cloud();
            var clientCloud = new Cloud();
            serverCloud.CreatePeer(port);
            serverCloud.OnUnknownPeerConnected += (peer, config) => peer.Reject();
            var threads = new List<int>();
            serverCloud.OnPeerDisconnected += peer => threads.Add(Thread.CurrentThread.ManagedThreadId);
            var client = clientCloud.CreatePeer("127.0.0.1", port);
            Pump(() => client.IsCompleted, serverCloud, clientCloud);
            // The rejected peer is left for the garbage collector. Even so, its disconnect event
            // must fire on the thread that pumps the cloud, which is the test's own thread.
            Pump(() => { GC.Collect(); GC.WaitForPendingFinalizers(); return threads.Count > 0; }, serverCloud);
            Assert.Equal(Thread.CurrentThread.ManagedThreadId, threads.Single());
            Close(serverCloud, clientCloud);
        }

        [Fact]
        public void OnlyAcceptedPeersLeaveThePeerCount()
        {
            Play();
            // The stats switch is static, so its old value is restored in finally for the other
            // tests.
            var statsOn = Peer.__statsInjection;
            Peer.__statsInjection = true;
            try
            {
                int port = FreePort();
                var serverCloud = new Cloud();
                var clientCloud = new Cloud();
                var server = serverCloud.CreatePeer(port);
                var unknowns = new List<Peer>();
                // Of the three peers, the second is rejected and the other two are accepted.
                serverCloud.OnUnknownPeerConnected += (peer, config) => { unknowns.Add(peer); if (unknowns.Count == 2) peer.Reject(); else peer.Accept(); };
                for (int i = 0; i < 3; i++)
                {
                    var client = clientCloud.CreatePeer("127.0.0.1", port);
                    Pump(() => client.IsCompleted, serverCloud, clientCloud);
                }
                unknowns[1].Disconnect();
                // Only the two accepted peers are counted, also after the rejected one
                // disconnects.
                Assert.Equal(2, server.SocketStats.GetCurrentPeerNumber());
                Close(serverCloud, clientCloud);
            }
            finally { Peer.__statsInjection = statsOn; }
        }

        [Fact]
        public void PeersCountTrafficWhenStatsAreOn()
        {
            Play();
            var statsOn = Peer.__statsInjection;
            Peer.__statsInjection = true;
            try
            {
                var (serverCloud, clientCloud, client, remote) = Link(FreePort());
                remote.AddHandler(1, serverCloud.DefaultNetwork, p => p.CreateResponse(p.ReadPrimitive<int>()));
                var answer = client.Send(Packet.CreatePacket<int>(1, 5), clientCloud.DefaultNetwork);
                Pump(() => answer.IsCompleted, serverCloud, clientCloud);
                var stats = client.SocketStats;
                Assert.Equal((2, 2), (stats.GetTotalOutMessageNumber(), stats.GetTotalInMessageNumber()));
                Assert.Equal(3 + 6, stats.GetTotalOutMessageSize());
                // Each network counts only the request it carried, while the server peer counts
                // two incoming messages, one more than its network.
                Assert.Equal(1, clientCloud.DefaultNetwork.SocketStats.GetTotalOutMessageNumber());
                Assert.Equal(1, serverCloud.DefaultNetwork.SocketStats.GetTotalInMessageNumber());
                Assert.Equal(2, serverCloud.Server.SocketStats.GetTotalInMessageNumber());
                Close(serverCloud, clientCloud);
            }
            finally { Peer.__statsInjection = statsOn; }

            // A standalone SocketStats with a 0.05 interval checks the windowed counts against the
            // totals.
            var window = new SocketStats { Interval = 0.05f };
            window.NewInMessage(10);
            window.NewInMessage(20);
            Assert.Equal((2, 30), (window.GetInMessageNumber(), window.GetInMessageSize()));
            // Once the window has passed, the windowed count drops to 0.
            Until(() => { window.Update(); return window.GetInMessageNumber(0.01f) == 0; });
            // The totals still hold both messages.
            Assert.Equal((2, 30), (window.GetTotalInMessageNumber(), window.GetTotalInMessageSize()));
            // Asking over a span of 10 still counts both messages.
            Assert.Equal(2, window.GetInMessageNumber(10));
            // The in average is 30 over 2 messages, which gives 15. With no out messages, the out
            // average is 0.
            Assert.Equal((15, 0), (window.GetAverageSizePerInMessage(), window.GetAverageSizePerOutMessage()));
        }
    }
}
