/*
 * An editor window tab that lists every live Cloud, with its networks, its local server and that
 * server's unknown peers, and its client peers grouped by remote address and port, together with
 * their traffic counters. CloudsInitializer runs when the editor loads and installs hooks on Cloud
 * and Peer, so that each new Cloud is added to a static list of weak references. Draw takes a
 * fresh snapshot of that list on each repaint. It then goes from DrawCloud to DrawNetwork for each
 * network and to DrawServers, which calls DrawPeer for each peer it shows.
 */
using UnityEngine;
using UnityEditor;
using System.Collections.Generic;
using System.Linq;
using EVLETEC.Wonderland.Networking;

namespace EVLETEC.Wonderland
{
    public class NetWindowClouds : INetWindowContent
    {
        public string Icon        => "Net_Cloud";
        public string Title       => "Clouds (" + Cloud._EditorGetClouds().Count + ")";
        public bool   IsActive    => true;
        private Texture2D _minIcon = null;
        public Texture2D MinIcon
        {
            get
            {
                // Unity's overloaded == also reports a destroyed texture as null, so the icon is
                // rebuilt if the editor has released it; otherwise it is built once and cached.
                if (_minIcon == null)
                {
                    _minIcon = Style.CreateTabIcon(TextureUtility.GetEmbeddedIcon(Icon));
                }
                return _minIcon;
            }
        }

        // the editor keeps the live clouds (with their stats) for this tab
        private static readonly List<System.WeakReference<Cloud>> _clouds = new List<System.WeakReference<Cloud>>();
        /// <summary>
        /// Unity runs this after every domain reload, so the hooks are installed again each time
        /// scripts recompile.
        /// </summary>
        [InitializeOnLoadMethod]
        public static void CloudsInitializer()
        {
            Peer.__statsInjection = true;
            // All three hooks take the same lock on _clouds, so adding, pruning and snapshotting
            // never overlap.
            Cloud.__instanceInjection = c => { lock (_clouds) _clouds.Add(new System.WeakReference<Cloud>(c)); };
            // This prunes only entries whose Cloud has already been garbage collected; entries
            // whose target is still alive stay in the list.
            Cloud.__destroyInjection = c => { lock (_clouds) _clouds.RemoveAll(w => !w.TryGetTarget(out _)); };
            // The list is copied inside the lock and dead references are filtered out, so callers
            // can iterate the result without holding the lock.
            Cloud._EditorGetClouds_injection = () => { lock (_clouds) return _clouds.Select(w => w.TryGetTarget(out var c) ? c : null).Where(c => c != null).ToList(); };
        }

        public NetWindowClouds()
        {
        }

        public void Open()
        {
        }

        public void Reset()
        {
        }

        public void Draw()
        {
            // The snapshot is taken once per call, so clouds created or collected during this
            // repaint are not picked up until the next one.
            var clouds = Cloud._EditorGetClouds();
            using (new SimpleScope())
            {
                foreach (var cloud in clouds)
                {
                    DrawCloud(cloud);
                }
                GUILayout.FlexibleSpace();
            }
        }

        private void DrawCloud(Cloud cloud)
        {
            using (new SimpleScope())
            {
                // Each cloud's block shows its networks first, each followed by 15 pixels of
                // spacing, and then its server and client peers.
                GUILayout.Label("Networks", EditorStyles.largeLabel);
                foreach (var network in cloud.Networks)
                {
                    DrawNetwork(network);
                    GUILayout.Space(15.0f);
                }

                DrawServers(cloud);
            }
        }

        private void DrawServers(Cloud cloud)
        {
            // The local server section is drawn only if the cloud has a server. Its unknown peers
            // are indented 30 pixels beneath it.
            if (cloud.Server != null)
            {
                GUILayout.Label("Local Server", EditorStyles.largeLabel);
                DrawPeer(cloud.Server);

                using (new GUILayout.HorizontalScope())
                {
                    GUILayout.Space(30.0f);
                    using (new GUILayout.VerticalScope())
                    {
                        var serverUnks = cloud.Server.GetUnknowns();
                        foreach (var unk in serverUnks)
                        {
                            GUILayout.Space(5.0f);
                            DrawPeer(unk);
                        }
                    }
                }
            }

            // Client peers are grouped by the string "Address:Port". For example, two client peers
            // that both report A:7777 produce one VServer whose Peers list holds both of them.
            // Peers that are not clients are skipped.
            var servers = new Dictionary<string, VServer>();
            foreach (var peer in cloud.Peers)
            {
                if (!peer.IsClient) continue;
                string key = peer.Address + ":" + peer.Port;
                if (!servers.ContainsKey(key))
                {
                    servers[key] = new VServer() { Address = peer.Address, Port = peer.Port };
                }
                servers[key].Peers.Add(peer);
            }

            // The "Clients" heading is drawn once, above the first group only. If no peer is a
            // client, it is not drawn at all.
            bool firstServer = true;
            foreach (var srv in servers)
            {
                GUILayout.Space(10.0f);
                if (firstServer)
                {
                    GUILayout.Space(5.0f);
                    GUILayout.Label("Clients", EditorStyles.largeLabel);
                    firstServer = false;
                }

                var server = srv.Value;
                using (new SimpleScope(GUILayout.Width(500.0f)))
                {
                    using (new GUILayout.HorizontalScope())
                    {
                        GUILayout.Label(TextureUtility.GetEmbeddedIcon("Net_ServerOnline"));
                        GUILayout.Space(10.0f);
                        using (new GUILayout.VerticalScope())
                        {
                            using (new GUILayout.HorizontalScope())
                            {
                                using (new GUILayout.VerticalScope())
                                {
                                    GUILayout.Label(server.Address + ":" + server.Port, EditorStyles.boldLabel);
                                    // Each figure is a sum over every peer in the group, divided
                                    // by 1000 and shown with three decimals. For example, totals
                                    // of 1200 and 1300 sum to 2500, which is shown as "2.500".
                                    GUILayout.Label("Tot : " + (server.Peers.Sum(p => p.SocketStats.GetTotalOutMessageSize()) / 1000.0f).ToString("0.000") + " kb / " + (server.Peers.Sum(p => p.SocketStats.GetTotalInMessageSize()) / 1000.0f).ToString("0.000") + " kb");
                                    GUILayout.Label("iSz : " + (server.Peers.Sum(p => p.SocketStats.GetOutMessageSize(-1.0f)) / 1000.0f).ToString("0.000") + " kb/s");
                                    GUILayout.Label("oSz : " + (server.Peers.Sum(p => p.SocketStats.GetInMessageSize(-1.0f)) / 1000.0f).ToString("0.000") + " kb/s");
                                }
                                GUILayout.FlexibleSpace();
                                using (new GUILayout.VerticalScope())
                                {
                                    // The two blank labels push the rate lines in this column
                                    // down, so that they line up with the third and fourth lines
                                    // of the left column.
                                    GUILayout.Label(" ");
                                    GUILayout.Label(" ");
                                    GUILayout.Label("iNb : " + server.Peers.Sum(p => p.SocketStats.GetOutMessageNumber(-1.0f)) + " /s");
                                    GUILayout.Label("oNb : " + server.Peers.Sum(p => p.SocketStats.GetInMessageNumber(-1.0f)) + " /s");
                                }
                            }
                        }
                        GUILayout.FlexibleSpace();
                    }
                }
                // The individual peers of the group are listed beneath its summary box, indented
                // 30 pixels.
                using (new GUILayout.HorizontalScope())
                {
                    GUILayout.Space(30.0f);
                    using (new GUILayout.VerticalScope())
                    {
                        foreach (var peer in server.Peers)
                        {
                            GUILayout.Space(5.0f);
                            DrawPeer(peer);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// VServer is a grouping record that holds only this window's per-address view. Peers
        /// starts empty and is filled by DrawServers.
        /// </summary>
        private class VServer
        {
            public string      Address;
            public int         Port;
            public List<Peer>  Peers = new List<Peer>();
        }

        public void DrawNetwork(Network network)
        {
            // Each network is drawn as a fixed 300-pixel-wide box with an icon next to its ID and
            // its counters.
            using (new SimpleScope(GUILayout.Width(300.0f)))
            {
                using (new GUILayout.HorizontalScope())
                {
                    GUILayout.Label(TextureUtility.GetEmbeddedIcon("Net_Network"));
                    GUILayout.Space(5.0f);
                    using (new GUILayout.VerticalScope())
                    {
                        GUILayout.Label("ID : " + network.ID.Value);
                        // When SocketStats is null, each counter line is drawn as an empty label
                        // instead of being skipped, so the box keeps the same number of rows.
                        GUILayout.Label(network.SocketStats == null ? "" : "Tot : " + (network.SocketStats.GetTotalInMessageSize() / 1000.0f).ToString("0.000") + " kb / " + (network.SocketStats.GetTotalOutMessageSize() / 1000.0f).ToString("0.000") + " kb");
                        using (new GUILayout.HorizontalScope())
                        {
                            using (new GUILayout.VerticalScope())
                            {
                                GUILayout.Label(network.SocketStats == null ? "" : "iSz : " + (network.SocketStats.GetInMessageSize(-1.0f) / 1000.0f).ToString("0.000") + " kb/s");
                                GUILayout.Label(network.SocketStats == null ? "" : "oSz : " + (network.SocketStats.GetOutMessageSize(-1.0f) / 1000.0f).ToString("0.000") + " kb/s");
                            }
                            GUILayout.FlexibleSpace();
                            using (new GUILayout.VerticalScope())
                            {
                                GUILayout.Label(network.SocketStats == null ? "" : "iNb : " + network.SocketStats.GetInMessageNumber(-1.0f) + " /s");
                                GUILayout.Label(network.SocketStats == null ? "" : "oNb : " + network.SocketStats.GetOutMessageNumber(-1.0f) + " /s");
                            }
                        }
                    }
                }
            }
        }

        public void DrawPeer(Peer peer)
        {
            using (new SimpleScope(GUILayout.Width(500.0f)))
            {
                using (new GUILayout.HorizontalScope())
                {
                    // The icon is picked in order: IsServer is checked first, then IsUnknown. A
                    // peer that is neither gets the local client icon.
                    GUILayout.Label(TextureUtility.GetEmbeddedIcon("Net_" + (peer.IsServer ? "ServerLocal" : (peer.IsUnknown ? "ClientUnk" : "ClientLocal"))));
                    GUILayout.Space(10.0f);
                    using (new GUILayout.VerticalScope())
                    {
                        using (new GUILayout.HorizontalScope())
                        {
                            using (new GUILayout.VerticalScope())
                            {
                                // A null address is shown as "localhost" and a port of 0 as
                                // "virtual". For example, a peer with a null address and port 0
                                // reads "localhost:virtual".
                                GUILayout.Label((peer.Address != null ? peer.Address : "localhost") + ":" + (peer.Port == 0 ? "virtual" : peer.Port.ToString()), EditorStyles.boldLabel);
                                GUILayout.Label("Tot : " + (peer.SocketStats.GetTotalInMessageSize() / 1000.0f).ToString("0.000") + " kb / " + (peer.SocketStats.GetTotalOutMessageSize() / 1000.0f).ToString("0.000") + " kb");
                                GUILayout.Label("iSz : " + (peer.SocketStats.GetInMessageSize(-1.0f) / 1000.0f).ToString("0.000") + " kb/s");
                                GUILayout.Label("oSz : " + (peer.SocketStats.GetOutMessageSize(-1.0f) / 1000.0f).ToString("0.000") + " kb/s");
                            }
                            GUILayout.FlexibleSpace();
                            using (new GUILayout.VerticalScope())
                            {
                                // IsLoading takes precedence over IsConnected, so a peer that is
                                // loading reads "Loading" whatever its connection state.
                                GUILayout.Label(peer.IsLoading ? "Loading" : (peer.IsConnected ? "Connected" : "Disconnected"), EditorStyles.boldLabel);
                                GUILayout.Label("Clock : " + peer.ToLocalTime(0.0f) + " s");
                                GUILayout.Label("iNb : " + peer.SocketStats.GetInMessageNumber(-1.0f) + " /s");
                                GUILayout.Label("oNb : " + peer.SocketStats.GetOutMessageNumber(-1.0f) + " /s");
                            }
                        }
                    }
                    GUILayout.FlexibleSpace();
                }
            }
        }
    }
}
