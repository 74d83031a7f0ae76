/*
 * Runs a TCP server with a plain listener, a web listener, or both; web traffic passes through
 * each session's Encode and Decode. Listen starts one accept thread per listener plus one read
 * thread. Each accepted socket gets its own background thread for the handshake, which either
 * creates a new session after a clock sync or hands the socket to an existing session found by its
 * key. Sessions sit in a shared list. Handshakes write it under _sessionsLock through In, while
 * the read thread, Update and the UID lookups read it through Out.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace EVLETEC.Wonderland.Networking
{
    public class TcpServer
    {
        /// <summary>
        /// Process-wide counter that gives each server a distinct UID for its thread names; the
        /// first server constructed gets 1.
        /// </summary>
        private static int _uid = 0;

        // ----- SERVER -----
        private TcpListener _server;
        private Thread _acceptThread;
        private Thread _wacceptThread;
        private Thread _readThread;

        private TcpListener _wserver;

        /// <summary>
        /// Both start as no-op delegates so they can be invoked before Listen assigns real ones;
        /// Update passes the receive callback to every session.
        /// </summary>
        private Action<int, byte[]> _callback = (a, b) => { };
        private Action<int> _createSessionCallback = (a) => { };

        /// <summary>
        /// Closed sessions are pruned only when a handshake adds a new session.
        /// </summary>
        private ConcurrentValue<List<ITcpSession>> _sessions = new ConcurrentValue<List<ITcpSession>>();
        private readonly object _sessionsLock = new object();

        private class ThreadInfos
        {
            public bool IsRunning = true;
        }

        //debug
        public static void DebugLogErr(string value)
        {
            Console.Error.WriteLine("/!\\ " + DateTime.Now.ToString() + " | " + value);
        }
        public static void DebugLogWarn(string value)
        {
            Console.WriteLine("[?] " + DateTime.Now.ToString() + " | " + value);
        }
        public static void DebugLog(string value)
        {
            Console.WriteLine(DateTime.Now.ToString() + " | " + value);
        }
        /// <summary>
        /// Writes bytes as decimal numbers with no separator, so {1, 23} prints as "123".
        /// </summary>
        public static void DebugLogBuffer(string value, byte[] buffer)
        {
            if (buffer.Length > 0)
            {
                string ba = "";
                for (int i = 0; i < buffer.Length; ++i)
                    ba += buffer[i];
                DebugLog(value + "\n" + ba);
            }
            else
                DebugLog(value + "\n" + ">> Empty buffer <<");
        }

        // ----- PROPERTIES -----
        public int UID { get; protected set; }

        public int Port { get; protected set; }
        public int WPort { get; protected set; }

        public bool IsConnected { get; protected set; }
        /// <summary>
        /// In seconds; each new session receives it, and it also bounds every wait in the web
        /// handshake.
        /// </summary>
        public float SessionTimeout { get; set; } = 10;

        // ----- CONSTRUCTOR -----
        public TcpServer(int port, int wport = -1)
        {
            _sessions.In = new List<ITcpSession>();
            Port = port;
            WPort = wport;
            // A port of zero or less leaves that listener null, so the default wport of -1 means
            // there is no web listener.
            if (Port > 0)
            {
                _server = new TcpListener(IPAddress.Any, Port);
                _server.Server.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.KeepAlive, true);
            }
            if (WPort > 0)
            {
                _wserver = new TcpListener(IPAddress.Any, WPort);
                _wserver.Server.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.KeepAlive, true);
            }
            UID = ++_uid;
        }

        ~TcpServer()
        {
            Close();
        }

        /// <summary>
        /// Once threads exist, a second call changes nothing and returns the current state.
        /// IsConnected is set before the threads start because the loops run only while it is true.
        /// If a listener fails to start, the exception is swallowed and false is returned.
        /// </summary>
        public bool Listen(Action<int, byte[]> callback, Action<int> createSessionCallback = null)
        {
            if (_acceptThread != null || _wacceptThread != null)
                return IsConnected;
            _callback = callback;
            if (createSessionCallback != null)
            {
                _createSessionCallback = createSessionCallback;
            }
            IsConnected = false;
            try
            {
                if (_server != null)
                    _server.Start();
                if (_wserver != null)
                    _wserver.Start();
                IsConnected = true;
                if (_server != null)
                {
                    _acceptThread = new Thread(() => { AcceptLoop(); });
                    _acceptThread.Name = "EVLETEC.Wl.TcpServer" + UID + ".Accept";
                    _acceptThread.Start();
                }
                if (_wserver != null)
                {
                    _wacceptThread = new Thread(() => { WAcceptLoop(); });
                    _wacceptThread.Name = "EVLETEC.Wl.WebTcpServer" + UID + ".Accept";
                    _wacceptThread.Start();
                }
                _readThread = new Thread(() => { ReadLoop(); });
                _readThread.Name = "EVLETEC.Wl.TcpServer" + UID + ".Read";
                _readThread.Start();
            }
            catch { }
            return IsConnected;
        }

        /// <summary>
        /// Runs on the caller's thread, not on the server's threads, and does nothing before Listen
        /// succeeds or after Close.
        /// </summary>
        public void Update()
        {
            if (IsConnected)
                foreach (var session in _sessions.Out)
                    if (session != null)
                        session.Update(_callback);
        }

        /// <summary>
        /// Clearing IsConnected ends the loops. The threads are aborted only if Listen reached the
        /// read thread, and stopping the listeners makes a blocked accept throw.
        /// </summary>
        public void Close()
        {
            if (!IsConnected) return;
            IsConnected = false;
            if (_readThread != null)
            {
                _acceptThread?.Abort();
                _wacceptThread?.Abort();
                _readThread.Abort();
            }
            if (_server != null)
                _server.Stop();
            if (_wserver != null)
                _wserver.Stop();
        }

        /// <summary>
        /// Returns false without writing when no session has that UID.
        /// </summary>
        public async Task<bool> Send(int uid, Byte[] data)
        {
            var session = _sessions.Out.FirstOrDefault(s => s.UID == uid);
            if (session != null)
            {
                await session.Write(data);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Writes to each session in turn and awaits each write before starting the next.
        /// </summary>
        public async Task Send(Byte[] data)
        {
            foreach (var s in _sessions.Out)
                await s.Write(data);
        }

        /// <summary>
        /// Converts through the session's own clock; an unknown UID returns the time unchanged.
        /// </summary>
        public float ToLocalTime(int uid, float time)
        {
            var session = _sessions.Out.FirstOrDefault(s => s.UID == uid);
            if (session != null)
            {
                return session.ToLocalTime(time);
            }
            return time;
        }

        /// <summary>
        /// Returns false both for an unknown UID and for a session whose client has closed.
        /// </summary>
        public bool IsClientConnected(int uid)
        {
            var session = _sessions.Out.FirstOrDefault(s => s.UID == uid);
            return session != null && session.ClientClosed == false;
        }

        public bool IsClientExists(int uid)
        {
            return _sessions.Out.FirstOrDefault(s => s.UID == uid) != null;
        }

        public void Close(int uid)
        {
            var session = _sessions.Out.FirstOrDefault(s => s.UID == uid);
            if (session != null)
            {
                session.Close();
            }
        }

        public IPEndPoint GetRemoteEndPoint(int uid)
        {
            var session = _sessions.Out.FirstOrDefault(s => s.UID == uid);
            if (session != null)
                return session.GetRemoteEndPoint();
            return null;
        }

        //SERVER THREAD 
        private static void StartHandshake(Action handshake)
        {
            // Each handshake runs on its own background thread, so a slow client does not hold up
            // the accept loop and does not keep the process alive.
            var thread = new Thread(() => handshake());
            thread.IsBackground = true;
            thread.Start();
        }

        private void Wait_Accept()
        {
            System.Net.Sockets.TcpClient accepted;
            try
            {
                // Blocks until a client connects; if the listener is stopped this throws, and the
                // method returns so the loop can recheck IsConnected.
                accepted = _server.AcceptTcpClient();
            }
            catch
            {
                return;
            }
            StartHandshake(() => HandleClient(accepted));
        }

        /// <summary>
        /// The size of the first read decides the request. One byte starts a new session,
        /// SessionKeyMsgLength bytes resume a session by key, and any other non-zero size is
        /// rejected. A zero-byte read returns without a reply.
        /// </summary>
        private void HandleClient(System.Net.Sockets.TcpClient tcp)
        {
            TcpSession session = null;

            try
            {
                var stream = tcp.GetStream();
                var key = new Byte[TcpSession.SessionKeyMsgLength];
                var retsize = stream.Read(key, 0, TcpSession.SessionKeyMsgLength);
                if (retsize == 1)
                {
                    session = new TcpSession(tcp, SessionTimeout);
                    // The client receives its key before the clock sync, so it can later resume
                    // with that key.
                    var keyData = UnityBitConverter.GetBytes(session.Key);
                    stream.Write(keyData, 0, keyData.Length);
                    var clockSync = new LLClock(stream, LLClock.TestsNumber);
                    if (clockSync.Server() == false)
                    {
                        tcp.GetStream().Close();
                        tcp.Close();
                        DebugLogWarn("[TcpServer] Client rejected, bad clock");
                        return;
                    }
                    // A session is listed only after the clock check passes, so rejected clients
                    // never reach the read thread or Update.
                    session.ClientClockDiff = clockSync.Diff;
                    lock (_sessionsLock)
                    {
                        List<ITcpSession> lst = _sessions.In;
                        lst.Add(session);
                        lst.RemoveAll(s => s.Closed);
                        _sessions.In = lst;
                    }
                }
                else if (retsize == TcpSession.SessionKeyMsgLength)
                {
                    // Converts the key bytes back to a string and matches it against every listed
                    // session, including closed ones that have not been pruned yet.
                    var sessionKey = UnityBitConverter.ToString(key, 0);
                    ITcpSession s;
                    lock (_sessionsLock)
                    {
                        var lst = _sessions.In;
                        s = lst.Find(sess => sess.Key == sessionKey);
                    }

                    if (s != null && s.CanReconnect == true)
                    {
                        // Replies 1 and then hands the socket to the matched session. It replies 0
                        // when no session matches or the match cannot reconnect, and in that case
                        // the socket is left open.
                        stream.Write(new Byte[] { 1 }, 0, 1);
                        s.Reconnect(tcp);
                    }
                    else
                        stream.Write(new Byte[] { 0 }, 0, 1);
                }
                else if (retsize != 0)
                {
                    tcp.GetStream().Close();
                    tcp.Close();
                    DebugLogWarn("[TcpServer] Client rejected, bad request (data length : " + retsize + ")");
                }
            }
            catch
            {
                if (tcp != null)
                {
                    if (tcp.Connected) tcp.GetStream().Close();
                    tcp.Close();
                }
            }
        }

        private void Wait_WebAccept()
        {
            System.Net.Sockets.TcpClient accepted;
            try
            {
                accepted = _wserver.AcceptTcpClient();
            }
            catch
            {
                return;
            }
            StartHandshake(() => HandleWebClient(accepted));
        }

        /// <summary>
        /// Uses the same request protocol as HandleClient, but every message goes through the
        /// WebTcpSession's Decode and Encode. Each wait polls every millisecond until at least
        /// three bytes are waiting or SessionTimeout seconds pass; on timeout the socket is closed.
        /// </summary>
        private void HandleWebClient(System.Net.Sockets.TcpClient tcp)
        {
            WebTcpSession session = null;

            try
            {
                var stream = tcp.GetStream();
                float deadline = TimeUtils.GetMilleniumTimestamp().Seconds + SessionTimeout;

                while (!stream.DataAvailable)
                {
                    if (TimeUtils.GetMilleniumTimestamp().Seconds > deadline)
                    {
                        if (tcp != null)
                        {
                            tcp.GetStream().Close();
                            tcp.Close();
                        }
                        return;
                    }
                    Thread.Sleep(1);
                }

                while (tcp.Available < 3)
                {
                    if (TimeUtils.GetMilleniumTimestamp().Seconds > deadline)
                    {
                        if (tcp != null)
                        {
                            tcp.GetStream().Close();
                            tcp.Close();
                        }
                        return;
                    }
                    Thread.Sleep(1);
                }

                // The session is created once the client's opening bytes are waiting; if it comes
                // back already closed, the opening request was refused.
                session = new WebTcpSession(tcp, SessionTimeout);

                if (session.Closed)
                {
                    tcp.GetStream().Close();
                    tcp.Close();
                    DebugLogWarn("[TcpServer] Client rejected, bad initialize request");
                    return;
                }

                // The deadline restarts so the request that follows the opening exchange gets a
                // full SessionTimeout of its own.
                deadline = TimeUtils.GetMilleniumTimestamp().Seconds + SessionTimeout;

                while (!stream.DataAvailable)
                {
                    if (TimeUtils.GetMilleniumTimestamp().Seconds > deadline)
                    {
                        if (tcp != null)
                        {
                            tcp.GetStream().Close();
                            tcp.Close();
                        }
                        DebugLog("[TcpServer] Init sequence terminate: Timeout without stream data");
                        return;
                    }
                    Thread.Sleep(1);
                }

                while (tcp.Available < 3)
                {
                    if (TimeUtils.GetMilleniumTimestamp().Seconds > deadline)
                    {
                        if (tcp != null)
                        {
                            tcp.GetStream().Close();
                            tcp.Close();
                        }
                        DebugLog("[TcpServer] Init sequence terminate: Timeout without client data");
                        return;
                    }
                    Thread.Sleep(1);
                }

                /* == Import data and decode == */
                byte[] data = new Byte[tcp.Available];
                // Reads everything waiting in one call. The branches below test the decoded
                // length, but the rejection message reports the raw read size.
                int retsize = stream.Read(data, 0, data.Length);
                data = session.Decode(data);

                if (data.Length == 1)
                {
                    var send = session.Encode(UnityBitConverter.GetBytes(session.Key));
                    stream.Write(send, 0, send.Length);

                    var clockSync = new LLClock(stream, LLClock.TestsNumber);
                    if (clockSync.WebServer(tcp, session.Decode, session.Encode) == false)
                    {
                        if (tcp != null)
                        {
                            tcp.GetStream().Close();
                            tcp.Close();
                        }
                        DebugLogWarn("[TcpServer] Client rejected, bad clock");
                        return;
                    }
                    session.ClientClockDiff = clockSync.Diff;
                    lock (_sessionsLock)
                    {
                        List<ITcpSession> lst = _sessions.In;
                        lst.Add(session);
                        lst.RemoveAll(s => s.Closed);
                        _sessions.In = lst;
                    }
                }
                else if (data.Length == TcpSession.SessionKeyMsgLength)
                {
                    var sessionKey = UnityBitConverter.ToString(data, 0);
                    ITcpSession s;
                    lock (_sessionsLock)
                    {
                        var lst = _sessions.In;
                        s = lst.Find(sess => sess.Key == sessionKey);
                    }

                    if (s != null && s.CanReconnect == true)
                    {
                        // Writes only the first three bytes of the encoded reply.
                        stream.Write(session.Encode(new Byte[] { 1 }), 0, 3);
                        s.Reconnect(tcp);
                        session.Reconnect(null); // the socket is s's now: the handshake session must not close it
                    }
                    else
                        stream.Write(session.Encode(new Byte[] { 0 }), 0, 3);
                }
                else if (retsize != 0)
                {
                    if (tcp != null)
                    {
                        tcp.GetStream().Close();
                        tcp.Close();
                    }
                    DebugLogWarn("[TcpServer] Client rejected, bad request (data length : " + retsize + ")");
                }
            }
            catch (Exception ex)
            {
                if (tcp != null)
                {
                    if (tcp.Connected) tcp.GetStream().Close();
                    tcp.Close();
                    DebugLogWarn("[TcpServer] Client rejected, unexpected error\n" + ex);
                }
            }
        }

        /// <summary>
        /// Runs until Close clears IsConnected; an exception that escapes an accept ends the
        /// thread.
        /// </summary>
        private void AcceptLoop()
        {
            try
            {
                while (IsConnected)
                    Wait_Accept();
            }
            catch { }
        }

        private void WAcceptLoop()
        {
            try
            {
                while (IsConnected)
                    Wait_WebAccept();
            }
            catch { }
        }

        //CLIENT THREAD
        private void Wait_Read()
        {
            foreach (var s in _sessions.Out)
                if (s != null)
                    s.Wait_Read();
        }

        /// <summary>
        /// Calls every session's Wait_Read in a tight loop on the read thread, swallowing
        /// exceptions so that one failing pass does not stop the loop.
        /// </summary>
        private void ReadLoop()
        {
            while (IsConnected)
            {
                try
                {
                    Wait_Read();
                }
                catch { }
            }
        }
    }
}
