// Stand-in for UnityEngine's legacy networking (Network, NetworkView, [RPC], MasterServer and
// their value types), over TCP on this machine: only loopback addresses are dialled. The server
// relays between clients; reader threads queue what arrives and the main thread handles it at the
// start of each frame (RPCs, instantiations and state wait while isMessageQueueRunning is false).
// MasterServer keeps its host list in files under the temp folder, keyed by ipAddress:port.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;

namespace UnityEngine
{
    /// <summary>
    /// Unity's RPCMode also has buffered modes, OthersBuffered and AllBuffered, that replay calls
    /// to players who join later; this stub has no such modes and buffers nothing.
    /// </summary>
    public enum RPCMode
    {
        Server,
        Others,
        All
    }

    public enum NetworkPeerType
    {
        Disconnected,
        Server,
        Client,
        Connecting
    }

    /// <summary>
    /// The members are numbered in order here, while Unity gives this enum its own non-sequential
    /// values, some of them negative, so the numbers agree only within this stub.
    /// </summary>
    public enum NetworkConnectionError
    {
        NoError,
        InternalDirectConnectFailed,
        EmptyConnectTarget,
        IncorrectParameters,
        CreateSocketOrThreadFailure,
        AlreadyConnectedToAnotherServer,
        ConnectionFailed,
        AlreadyConnectedToServer,
        TooManyConnectedPlayers,
        RSAPublicKeyMismatch,
        ConnectionBanned,
        InvalidPassword,
        NATTargetNotConnected,
        NATTargetConnectionLost,
        NATPunchthroughFailed
    }

    public enum NetworkDisconnection
    {
        LostConnection,
        Disconnected
    }

    public enum MasterServerEvent
    {
        RegistrationFailedGameName,
        RegistrationFailedGameType,
        RegistrationFailedNoServer,
        RegistrationSucceeded,
        HostListReceived
    }

    public enum NetworkReachability
    {
        NotReachable,
        ReachableViaCarrierDataNetwork,
        ReachableViaLocalAreaNetwork
    }

    [AttributeUsage(AttributeTargets.Method)]
    public sealed class RPCAttribute : Attribute
    {
    }

    // A peer: index 0 is the server (and this peer while offline); clients are numbered from 1.
    public struct NetworkPlayer
    {
        /// <summary>
        /// Unity's NetworkPlayer also carries ipAddress, port and externalIP, which this stub does
        /// not have.
        /// </summary>
        readonly int index;
        readonly string id;

        internal NetworkPlayer(int index, string guid)
        {
            this.index = index;
            id = guid;
        }

        internal int Index
        {
            get { return index; }
        }

        public string guid
        {
            get { return id ?? ""; }
        }

        public static bool operator ==(NetworkPlayer a, NetworkPlayer b)
        {
            return a.index == b.index;
        }

        public static bool operator !=(NetworkPlayer a, NetworkPlayer b)
        {
            return a.index != b.index;
        }

        public override bool Equals(object other)
        {
            return other is NetworkPlayer && (NetworkPlayer)other == this;
        }

        public override int GetHashCode()
        {
            return index;
        }

        public override string ToString()
        {
            return index.ToString();
        }
    }

    // value > 0: allocated by the peer `owner`; value < 0: a scene view, owned by the server.
    public struct NetworkViewID
    {
        readonly int value;
        readonly int owner;

        internal NetworkViewID(int value, int owner)
        {
            this.value = value;
            this.owner = owner;
        }

        internal int Value
        {
            get { return value; }
        }

        internal int Owner
        {
            get { return owner; }
        }

        public static NetworkViewID unassigned
        {
            get { return default(NetworkViewID); }
        }

        public static bool operator ==(NetworkViewID a, NetworkViewID b)
        {
            return a.value == b.value && a.owner == b.owner;
        }

        public static bool operator !=(NetworkViewID a, NetworkViewID b)
        {
            return !(a == b);
        }

        public override bool Equals(object other)
        {
            return other is NetworkViewID && (NetworkViewID)other == this;
        }

        public override int GetHashCode()
        {
            return value * 31 + owner;
        }

        public override string ToString()
        {
            return "ViewID " + owner + "/" + value;
        }
    }

    public struct NetworkMessageInfo
    {
        public NetworkPlayer sender { get; private set; }
        public double timestamp { get; private set; }

        internal NetworkMessageInfo(NetworkPlayer sender, double timestamp)
        {
            this.sender = sender;
            this.timestamp = timestamp;
        }
    }

    // The values of one OnSerializeNetworkView call, written in order and read back in order.
    public class BitStream
    {
        internal readonly List<double> values = new List<double>();
        int next;

        internal BitStream(bool isWriting)
        {
            this.isWriting = isWriting;
        }

        public bool isWriting { get; private set; }

        public bool isReading
        {
            get { return !isWriting; }
        }

        /// <summary>
        /// Only int and float can be serialized here, and both travel as doubles; Unity's BitStream
        /// also serializes bool, char, short, Vector3, Quaternion, NetworkPlayer and NetworkViewID.
        /// </summary>
        public void Serialize(ref int value)
        {
            double d = value;
            Serialize(ref d);
            value = (int)d;
        }

        public void Serialize(ref float value)
        {
            double d = value;
            Serialize(ref d);
            value = (float)d;
        }

        void Serialize(ref double value)
        {
            if (isWriting)
            {
                values.Add(value);
            }
            else if (next < values.Count)
            {
                value = values[next++];
            }
        }
    }

    public class HostData
    {
        public bool useNat;
        public string gameType;
        public string gameName;
        public int connectedPlayers;
        public int playerLimit;
        public string[] ip;
        public int port;
        public bool passwordProtected;
        public string comment;
        public string guid;
    }

    public static class Network
    {
        // Frame kinds on the wire.
        const byte Hello = 1, Welcome = 2, Refuse = 3, Rpc = 4, Spawn = 5, State = 6, Ping = 7, Pong = 8, Bye = 9;
        // Where an RPC goes: handled here, or (sent to the server) to all, to the others, the server only, one player.
        internal const byte ToHere = 0, ToAll = 1, ToOthers = 2, ToServer = 3, ToPlayer = 4;

        // One TCP connection: to a client (on the server) or to the server (on a client).
        sealed class Link
        {
            public TcpClient tcp;
            public Stream stream;
            public NetworkPlayer player;
            public volatile int ping = -1;
            public volatile bool dropped, bye;
            public readonly Stopwatch pingClock = Stopwatch.StartNew();

            public void Send(byte[] frame)
            {
                try
                {
                    lock (this)
                    {
                        stream.Write(frame, 0, frame.Length);
                    }
                }
                catch (Exception)
                {
                }
            }

            public void Close()
            {
                dropped = true;
                try
                {
                    tcp.Close();
                }
                catch (Exception)
                {
                }
            }
        }

        // Something for the main thread: a frame from a link, or a local event.
        sealed class Message
        {
            public Link link;
            public byte kind;
            public BinaryReader data;
            public Action act;
        }

        static int lastViewID;
        static int levelPrefix;
        static int nextPlayer;
        static int maxConn, closedLimit;
        internal static int listenPort;
        static double timeOffset, nextSend, nextPing;
        static TcpListener listener;
        static NetworkPlayer me = new NetworkPlayer(0, MakeGuid());
        static readonly List<Link> links = new List<Link>();
        static readonly Dictionary<int, string> guids = new Dictionary<int, string>();
        static readonly ConcurrentQueue<Message> inbox = new ConcurrentQueue<Message>();
        static readonly HashSet<int> sendingOff = new HashSet<int>();
        static readonly HashSet<long> receivingOff = new HashSet<long>();

        static Network()
        {
            Engine.frameStarted += Pump;
        }

        public static NetworkPeerType peerType { get; private set; }
        public static string incomingPassword { get; set; } = "";
        public static string natFacilitatorIP { get; set; } = "";
        public static int natFacilitatorPort { get; set; }
        public static bool isMessageQueueRunning { get; set; } = true;
        public static float sendRate { get; set; } = 15f;

        public static NetworkPlayer player
        {
            get { return me; }
        }

        // -1 holds the limit at those connected now (a slot that one of them leaves stays open).
        public static int maxConnections
        {
            get { return maxConn; }
            set
            {
                maxConn = value;
                closedLimit = links.Count;
                MasterServer.Update();
            }
        }

        internal static int Limit
        {
            get { return maxConn < 0 ? closedLimit : maxConn; }
        }

        public static bool isServer
        {
            get { return peerType == NetworkPeerType.Server; }
        }

        public static bool isClient
        {
            get { return peerType == NetworkPeerType.Client; }
        }

        public static NetworkPlayer[] connections
        {
            get { return links.Select(l => l.player).ToArray(); }
        }

        // The server's clock on every peer: a client adds the offset measured against the server,
        // and keeps it once disconnected (the clock does not jump; each session starts it over).
        public static double time
        {
            get { return Time.realtimeSinceStartup + timeOffset; }
        }

        public static NetworkViewID AllocateViewID()
        {
            return new NetworkViewID(++lastViewID, me.Index);
        }

        /// <summary>
        /// The spawn reaches only the peers connected at that moment, while Unity buffers network
        /// instantiations so that players who join later receive them too.
        /// </summary>
        public static Object Instantiate(Object prefab, Vector3 position, Quaternion rotation, int group)
        {
            var go = prefab as GameObject ?? (prefab as Component).gameObject;
            var ids = new List<NetworkViewID>();
            foreach (var view in go.GetComponentsInChildren<NetworkView>(true))
            {
                ids.Add(AllocateViewID());
            }
            var clone = Spawned(go, position, rotation, group, ids);
            if (peerType != NetworkPeerType.Disconnected && !sendingOff.Contains(group))
            {
                var w = Frame(Spawn);
                w.Write(go.name);
                Write(w, position);
                Write(w, rotation);
                w.Write(group);
                Write(w, me);
                w.Write(ids.Count);
                ids.ForEach(id => Write(w, id));
                SendAll(Close(w), null);
            }
            return prefab is GameObject ? (Object)clone : clone.GetComponent(prefab.GetType());
        }

        static GameObject Spawned(GameObject prefab, Vector3 position, Quaternion rotation, int group, List<NetworkViewID> ids)
        {
            var clone = (GameObject)Object.Instantiate(prefab, position, rotation);
            var views = clone.GetComponentsInChildren<NetworkView>(true);
            for (int i = 0; i < views.Length && i < ids.Count; i++)
            {
                views[i].viewID = ids[i];
                views[i].group = group;
            }
            return clone;
        }

        /// <summary>
        /// useNat is ignored here, as are natFacilitatorIP and natFacilitatorPort, and no NAT
        /// punchthrough is ever tried, unlike Unity.
        /// </summary>
        public static NetworkConnectionError InitializeServer(int connections, int listenPort_, bool useNat)
        {
            if (peerType != NetworkPeerType.Disconnected)
            {
                return NetworkConnectionError.AlreadyConnectedToServer;
            }
            try
            {
                // The server listens only on the loopback address, so no other machine can
                // connect, while Unity's server accepts connections from the network.
                listener = new TcpListener(IPAddress.Loopback, listenPort_);
                listener.Start();
            }
            catch (Exception e)
            {
                Debug.LogError("Network.InitializeServer: " + e.Message);
                listener = null;
                return NetworkConnectionError.CreateSocketOrThreadFailure;
            }
            maxConn = connections;
            nextPlayer = 1;
            // The clocks start over with each session (the frame clock may have been reset since the last).
            timeOffset = nextSend = nextPing = 0;
            me = new NetworkPlayer(0, me.guid);
            peerType = NetworkPeerType.Server;
            listenPort = listenPort_;
            var server = listener;
            Background(() =>
            {
                while (true)
                {
                    TcpClient tcp;
                    try
                    {
                        tcp = server.AcceptTcpClient();
                    }
                    catch (Exception)
                    {
                        return;
                    }
                    Background(() => Admit(server, tcp));
                }
            });
            Post(() => Broadcast("OnServerInitialized", null));
            return NetworkConnectionError.NoError;
        }

        // Server side of a new connection: the password and the room are checked before it counts.
        static void Admit(TcpListener server, TcpClient tcp)
        {
            tcp.NoDelay = true;
            var link = new Link { tcp = tcp, stream = tcp.GetStream() };
            try
            {
                var hello = ReadFrame(link.stream);
                if (hello.ReadByte() != Hello)
                {
                    throw new IOException();
                }
                var password = hello.ReadString();
                var guid = hello.ReadString();
                NetworkConnectionError error = NetworkConnectionError.NoError;
                lock (links)
                {
                    if (listener != server)
                    {
                        error = NetworkConnectionError.ConnectionFailed;
                    }
                    else if (password != (incomingPassword ?? ""))
                    {
                        error = NetworkConnectionError.InvalidPassword;
                    }
                    else if (links.Count >= Limit)
                    {
                        error = NetworkConnectionError.TooManyConnectedPlayers;
                    }
                    else
                    {
                        link.player = new NetworkPlayer(nextPlayer++, guid);
                    }
                }
                if (error != NetworkConnectionError.NoError)
                {
                    var refuse = Frame(Refuse);
                    refuse.Write((int)error);
                    link.Send(Close(refuse));
                    link.Close();
                    return;
                }
                var welcome = Frame(Welcome);
                Write(welcome, link.player);
                Write(welcome, me);
                welcome.Write(time);
                // Counted at once, so the room's limit holds for the next one already.
                lock (links)
                {
                    links.Add(link);
                }
                link.Send(Close(welcome));
                Post(() =>
                {
                    guids[link.player.Index] = link.player.guid;
                    MasterServer.Update();
                    Broadcast("OnPlayerConnected", link.player);
                });
            }
            catch (Exception)
            {
                link.Close();
                return;
            }
            Read(link);
        }

        public static NetworkConnectionError Connect(string IP, int remotePort, string password)
        {
            if (string.IsNullOrEmpty(IP))
            {
                return NetworkConnectionError.EmptyConnectTarget;
            }
            if (peerType != NetworkPeerType.Disconnected)
            {
                return peerType == NetworkPeerType.Server ? NetworkConnectionError.AlreadyConnectedToServer : NetworkConnectionError.AlreadyConnectedToAnotherServer;
            }
            IPAddress address;
            if (IP == "localhost")
            {
                address = IPAddress.Loopback;
            }
            else if (!IPAddress.TryParse(IP, out address) || remotePort <= 0 || remotePort > 65535)
            {
                return NetworkConnectionError.IncorrectParameters;
            }
            peerType = NetworkPeerType.Connecting;
            timeOffset = nextSend = nextPing = 0;
            Background(() =>
            {
                var link = new Link { tcp = new TcpClient() };
                try
                {
                    // Only this machine is ever dialled.
                    if (!IPAddress.IsLoopback(address) || !link.tcp.ConnectAsync(address, remotePort).Wait(3000))
                    {
                        throw new IOException();
                    }
                    link.tcp.NoDelay = true;
                    link.stream = link.tcp.GetStream();
                    var hello = Frame(Hello);
                    hello.Write(password ?? "");
                    hello.Write(me.guid);
                    link.Send(Close(hello));
                    var reply = ReadFrame(link.stream);
                    if (reply.ReadByte() == Refuse)
                    {
                        var error = (NetworkConnectionError)reply.ReadInt32();
                        link.Close();
                        Post(() => Failed(error));
                        return;
                    }
                    var self = ReadPlayer(reply);
                    link.player = ReadPlayer(reply);
                    double serverTime = reply.ReadDouble();
                    Post(() =>
                    {
                        if (peerType != NetworkPeerType.Connecting)
                        {
                            link.Close();
                            return;
                        }
                        me = self;
                        guids[link.player.Index] = link.player.guid;
                        timeOffset = serverTime - Time.realtimeSinceStartup;
                        lock (links)
                        {
                            links.Add(link);
                        }
                        peerType = NetworkPeerType.Client;
                        Broadcast("OnConnectedToServer", null);
                    });
                }
                catch (Exception)
                {
                    link.Close();
                    Post(() => Failed(NetworkConnectionError.ConnectionFailed));
                    return;
                }
                Read(link);
            });
            return NetworkConnectionError.NoError;
        }

        static void Failed(NetworkConnectionError error)
        {
            if (peerType == NetworkPeerType.Connecting)
            {
                peerType = NetworkPeerType.Disconnected;
                Broadcast("OnFailedToConnect", error);
            }
        }

        public static NetworkConnectionError Connect(HostData hostData)
        {
            return Connect(hostData, "");
        }

        public static NetworkConnectionError Connect(HostData hostData, string password)
        {
            if (hostData == null || hostData.ip == null || hostData.ip.Length == 0)
            {
                return NetworkConnectionError.EmptyConnectTarget;
            }
            return Connect(hostData.ip[0], hostData.port, password);
        }

        // Ends this peer's session; OnDisconnectedFromServer follows on the next frame (on the server too).
        public static void Disconnect(int timeout = 200)
        {
            // timeout is never read: the goodbye frames are written and the sockets closed at
            // once, while Unity waits up to that many milliseconds for the disconnect
            // notifications to go out.
            if (peerType == NetworkPeerType.Disconnected)
            {
                return;
            }
            bool wasConnected = peerType != NetworkPeerType.Connecting;
            lock (links)
            {
                foreach (var link in links)
                {
                    link.Send(Close(Frame(Bye)));
                    link.Close();
                }
                links.Clear();
            }
            if (listener != null)
            {
                listener.Stop();
                listener = null;
            }
            MasterServer.UnregisterHost();
            peerType = NetworkPeerType.Disconnected;
            if (wasConnected)
            {
                Post(() => Broadcast("OnDisconnectedFromServer", NetworkDisconnection.Disconnected));
            }
        }

        // The server drops a client (OnPlayerDisconnected follows); a client closing the server's connection disconnects.
        public static void CloseConnection(NetworkPlayer target, bool sendDisconnectionNotification)
        {
            if (isClient)
            {
                if (target.Index == 0)
                {
                    Disconnect();
                }
                return;
            }
            var link = Find(target);
            if (link == null)
            {
                return;
            }
            if (sendDisconnectionNotification)
            {
                link.Send(Close(Frame(Bye)));
            }
            Lost(link, NetworkDisconnection.Disconnected);
        }

        static void Lost(Link link, NetworkDisconnection how)
        {
            lock (links)
            {
                if (!links.Remove(link))
                {
                    return;
                }
            }
            link.Close();
            if (isServer)
            {
                MasterServer.Update();
                Broadcast("OnPlayerDisconnected", link.player);
            }
            else
            {
                peerType = NetworkPeerType.Disconnected;
                Broadcast("OnDisconnectedFromServer", how);
            }
        }

        /// <summary>
        /// This always returns false, while Unity checks whether this machine has a public IP
        /// address.
        /// </summary>
        public static bool HavePublicAddress()
        {
            return false;
        }

        /// <summary>
        /// This does nothing here, while Unity turns on its RSA-based security layer for the
        /// connections that follow.
        /// </summary>
        public static void InitializeSecurity()
        {
        }

        // The round trip of the last ping on that connection, in milliseconds; -1 before the first.
        public static int GetLastPing(NetworkPlayer player)
        {
            var link = Find(player);
            return link == null ? -1 : link.ping;
        }

        /// <summary>
        /// The prefix is stored here but never read, while Unity adds it to view IDs so that
        /// messages from a different level are dropped.
        /// </summary>
        public static void SetLevelPrefix(int prefix)
        {
            levelPrefix = prefix;
        }

        public static void SetSendingEnabled(int group, bool enabled)
        {
            if (enabled)
            {
                sendingOff.Remove(group);
            }
            else
            {
                sendingOff.Add(group);
            }
        }

        public static void SetReceivingEnabled(NetworkPlayer player, int group, bool enabled)
        {
            if (enabled)
            {
                receivingOff.Remove(Key(player, group));
            }
            else
            {
                receivingOff.Add(Key(player, group));
            }
        }

        // Nothing is buffered for late joiners, so there is nothing to remove.
        public static void RemoveRPCsInGroup(int group)
        {
        }

        internal static NetworkPlayer PlayerOf(int index)
        {
            if (index == me.Index)
            {
                return me;
            }
            string guid;
            guids.TryGetValue(index, out guid);
            return new NetworkPlayer(index, guid);
        }

        static long Key(NetworkPlayer player, int group)
        {
            return ((long)player.Index << 32) | (uint)group;
        }

        static Link Find(NetworkPlayer player)
        {
            lock (links)
            {
                return links.FirstOrDefault(l => l.player == player);
            }
        }

        // ---- sending ----

        internal static void SendRPC(NetworkView view, string name, byte route, NetworkPlayer target, object[] args)
        {
            if (sendingOff.Contains(view.group))
            {
                return;
            }
            var frame = RpcFrame(view.viewID, name, me, time, route, target, args);
            if (isClient)
            {
                SendAll(frame, null);
            }
            else if (route == ToPlayer)
            {
                var link = Find(target);
                if (link != null)
                {
                    link.Send(frame);
                }
            }
            else if (route != ToServer)
            {
                SendAll(frame, null);
            }
        }

        static byte[] RpcFrame(NetworkViewID id, string name, NetworkPlayer sender, double stamp, byte route, NetworkPlayer target, object[] args)
        {
            var w = Frame(Rpc);
            Write(w, id);
            w.Write(name);
            Write(w, sender);
            w.Write(stamp);
            w.Write(route);
            Write(w, target);
            w.Write(args.Length);
            foreach (var arg in args)
            {
                WriteArg(w, arg);
            }
            return Close(w);
        }

        static void SendAll(byte[] frame, Link except)
        {
            Link[] all;
            lock (links)
            {
                all = links.ToArray();
            }
            foreach (var link in all)
            {
                if (link != except)
                {
                    link.Send(frame);
                }
            }
        }

        static BinaryWriter Frame(byte kind)
        {
            var w = new BinaryWriter(new MemoryStream());
            w.Write(0);
            w.Write(kind);
            return w;
        }

        static byte[] Close(BinaryWriter w)
        {
            var bytes = ((MemoryStream)w.BaseStream).ToArray();
            BitConverter.TryWriteBytes(new Span<byte>(bytes, 0, 4), bytes.Length - 4);
            return bytes;
        }

        static void Write(BinaryWriter w, Vector3 v)
        {
            w.Write(v.x);
            w.Write(v.y);
            w.Write(v.z);
        }

        static void Write(BinaryWriter w, Quaternion q)
        {
            w.Write(q.x);
            w.Write(q.y);
            w.Write(q.z);
            w.Write(q.w);
        }

        static void Write(BinaryWriter w, NetworkPlayer p)
        {
            w.Write(p.Index);
            w.Write(p.guid);
        }

        static void Write(BinaryWriter w, NetworkViewID id)
        {
            w.Write(id.Value);
            w.Write(id.Owner);
        }

        // The argument types an RPC can carry, each with its tag.
        static void WriteArg(BinaryWriter w, object arg)
        {
            switch (arg)
            {
                case int i: w.Write((byte)0); w.Write(i); break;
                case float f: w.Write((byte)1); w.Write(f); break;
                case string s: w.Write((byte)2); w.Write(s); break;
                case Vector3 v: w.Write((byte)3); Write(w, v); break;
                case Quaternion q: w.Write((byte)4); Write(w, q); break;
                case NetworkViewID id: w.Write((byte)5); Write(w, id); break;
                case NetworkPlayer p: w.Write((byte)6); Write(w, p); break;
                default: throw new ArgumentException("RPC argument of type " + (arg == null ? "null" : arg.GetType().Name) + " cannot be sent");
            }
        }

        static object ReadArg(BinaryReader r)
        {
            switch (r.ReadByte())
            {
                case 0: return r.ReadInt32();
                case 1: return r.ReadSingle();
                case 2: return r.ReadString();
                case 3: return ReadVector(r);
                case 4: return new Quaternion(r.ReadSingle(), r.ReadSingle(), r.ReadSingle(), r.ReadSingle());
                case 5: return ReadViewID(r);
                default: return ReadPlayer(r);
            }
        }

        static Vector3 ReadVector(BinaryReader r)
        {
            return new Vector3(r.ReadSingle(), r.ReadSingle(), r.ReadSingle());
        }

        static NetworkPlayer ReadPlayer(BinaryReader r)
        {
            return new NetworkPlayer(r.ReadInt32(), r.ReadString());
        }

        static NetworkViewID ReadViewID(BinaryReader r)
        {
            return new NetworkViewID(r.ReadInt32(), r.ReadInt32());
        }

        // ---- receiving ----

        static BinaryReader ReadFrame(Stream stream)
        {
            var head = ReadExactly(stream, 4);
            return new BinaryReader(new MemoryStream(ReadExactly(stream, BitConverter.ToInt32(head, 0))));
        }

        static byte[] ReadExactly(Stream stream, int count)
        {
            var bytes = new byte[count];
            stream.ReadExactly(bytes, 0, count);
            return bytes;
        }

        // A link's reader thread: pings are answered here, the rest goes to the main thread.
        static void Read(Link link)
        {
            try
            {
                while (true)
                {
                    var r = ReadFrame(link.stream);
                    byte kind = r.ReadByte();
                    if (kind == Ping)
                    {
                        var pong = Frame(Pong);
                        pong.Write(r.ReadInt64());
                        pong.Write(time);
                        link.Send(Close(pong));
                    }
                    else if (kind == Pong)
                    {
                        long sent = r.ReadInt64();
                        double remote = r.ReadDouble();
                        int ms = (int)(link.pingClock.ElapsedMilliseconds - sent);
                        link.ping = ms;
                        if (link.player.Index == 0)
                        {
                            Post(() => timeOffset = remote + ms / 2000.0 - Time.realtimeSinceStartup);
                        }
                    }
                    else if (kind == Bye)
                    {
                        link.bye = true;
                    }
                    else
                    {
                        inbox.Enqueue(new Message { link = link, kind = kind, data = r });
                    }
                }
            }
            catch (Exception)
            {
            }
            if (!link.dropped)
            {
                inbox.Enqueue(new Message { link = link, act = () => Lost(link, link.bye ? NetworkDisconnection.Disconnected : NetworkDisconnection.LostConnection) });
            }
        }

        static void Post(Action act)
        {
            inbox.Enqueue(new Message { act = act });
        }

        static void Background(ThreadStart work)
        {
            new Thread(work) { IsBackground = true }.Start();
        }

        // The main thread's part, at the start of each frame.
        static void Pump()
        {
            Message m;
            while (inbox.TryPeek(out m))
            {
                if (m.act == null && !isMessageQueueRunning)
                {
                    break;
                }
                inbox.TryDequeue(out m);
                if (m.link != null && m.link.dropped)
                {
                    continue;
                }
                if (m.act != null)
                {
                    m.act();
                    continue;
                }
                try
                {
                    Handle(m.link, m.kind, m.data);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
            if (peerType == NetworkPeerType.Server || peerType == NetworkPeerType.Client)
            {
                if (Time.realtimeSinceStartup >= nextPing)
                {
                    nextPing = Time.realtimeSinceStartup + 1.0;
                    lock (links)
                    {
                        foreach (var link in links)
                        {
                            var w = Frame(Ping);
                            w.Write(link.pingClock.ElapsedMilliseconds);
                            link.Send(Close(w));
                        }
                    }
                }
                if (Time.realtimeSinceStartup >= nextSend && isMessageQueueRunning)
                {
                    nextSend = Time.realtimeSinceStartup + 1.0 / Math.Max(1f, sendRate);
                    SendStates();
                }
            }
        }

        static void Handle(Link link, byte kind, BinaryReader r)
        {
            if (kind == Rpc)
            {
                var id = ReadViewID(r);
                var name = r.ReadString();
                var sender = ReadPlayer(r);
                double stamp = r.ReadDouble();
                byte route = r.ReadByte();
                var target = ReadPlayer(r);
                var args = new object[r.ReadInt32()];
                for (int i = 0; i < args.Length; i++)
                {
                    args[i] = ReadArg(r);
                }
                if (isServer && route != ToHere)
                {
                    var relay = RpcFrame(id, name, sender, stamp, ToHere, target, args);
                    if (route == ToAll || route == ToOthers)
                    {
                        SendAll(relay, link);
                    }
                    else if (route == ToPlayer && target.Index != 0)
                    {
                        var to = Find(target);
                        if (to != null)
                        {
                            to.Send(relay);
                        }
                        return;
                    }
                }
                Remember(sender);
                var view = ViewOf(id);
                if (view == null)
                {
                    Debug.LogWarning("Could not find the NetworkView " + id + " for the RPC " + name);
                }
                else if (!receivingOff.Contains(Key(sender, view.group)))
                {
                    view.Receive(name, args, sender, stamp);
                }
            }
            else if (kind == Spawn)
            {
                var prefabName = r.ReadString();
                var pos = ReadVector(r);
                var rot = new Quaternion(r.ReadSingle(), r.ReadSingle(), r.ReadSingle(), r.ReadSingle());
                int group = r.ReadInt32();
                var sender = ReadPlayer(r);
                var ids = new List<NetworkViewID>();
                for (int n = r.ReadInt32(); n > 0; n--)
                {
                    ids.Add(ReadViewID(r));
                }
                if (isServer)
                {
                    SendAll(Relay(r), link);
                }
                Remember(sender);
                if (receivingOff.Contains(Key(sender, group)))
                {
                    return;
                }
                // A receiving peer clones the last inactive GameObject of that name that
                // Engine.AllObjects yields, so the prefab must exist there; in Unity the prefab
                // only has to be in the project.
                var prefab = Engine.AllObjects().LastOrDefault(g => g.name == prefabName && !g.activeInHierarchy);
                if (prefab == null)
                {
                    Debug.LogError("Network.Instantiate: no prefab named " + prefabName);
                    return;
                }
                Spawned(prefab, pos, rot, group, ids);
            }
            else if (kind == State)
            {
                var id = ReadViewID(r);
                var sender = ReadPlayer(r);
                double stamp = r.ReadDouble();
                var stream = new BitStream(false);
                for (int n = r.ReadInt32(); n > 0; n--)
                {
                    stream.values.Add(r.ReadDouble());
                }
                if (isServer)
                {
                    SendAll(Relay(r), link);
                }
                var view = ViewOf(id);
                if (view != null && !receivingOff.Contains(Key(sender, view.group)))
                {
                    view.Serialize(stream, new NetworkMessageInfo(Remember(sender), stamp));
                }
            }
        }

        static byte[] Relay(BinaryReader r)
        {
            var frame = ((MemoryStream)r.BaseStream).ToArray();
            var relay = new byte[frame.Length + 4];
            BitConverter.TryWriteBytes(new Span<byte>(relay, 0, 4), frame.Length);
            frame.CopyTo(relay, 4);
            return relay;
        }

        static NetworkPlayer Remember(NetworkPlayer p)
        {
            if (p.Index != me.Index)
            {
                guids[p.Index] = p.guid;
            }
            return p;
        }

        static IEnumerable<NetworkView> Views()
        {
            foreach (var g in Engine.AllObjects())
            {
                foreach (var view in g.GetComponents<NetworkView>())
                {
                    yield return view;
                }
            }
        }

        static NetworkView ViewOf(NetworkViewID id)
        {
            return Views().FirstOrDefault(v => v.viewID == id);
        }

        // OnSerializeNetworkView of the views this peer owns, at the send rate, to every other peer.
        static void SendStates()
        {
            foreach (var view in Views().ToArray())
            {
                if (!view.enabled || !view.isMine || sendingOff.Contains(view.group) || !view.gameObject.activeInHierarchy)
                {
                    continue;
                }
                var stream = new BitStream(true);
                view.Serialize(stream, new NetworkMessageInfo(me, time));
                if (stream.values.Count == 0)
                {
                    continue;
                }
                var w = Frame(State);
                Write(w, view.viewID);
                Write(w, me);
                w.Write(time);
                w.Write(stream.values.Count);
                stream.values.ForEach(w.Write);
                SendAll(Close(w), null);
            }
        }

        // Sends a message to every live script (as Unity does with the network callbacks).
        internal static void Broadcast(string message, object arg)
        {
            foreach (var g in Engine.AllObjects().ToArray())
            {
                foreach (var mb in g.GetComponents<MonoBehaviour>())
                {
                    if (mb.live)
                    {
                        Engine.Call(mb, message, arg);
                    }
                }
            }
        }

        internal static void Post(MasterServerEvent e)
        {
            Post(() => Broadcast("OnMasterServerEvent", e));
        }

        static string MakeGuid()
        {
            var bytes = Guid.NewGuid().ToByteArray();
            return BitConverter.ToUInt64(bytes, 0).ToString();
        }
    }

    public class NetworkView : Behaviour
    {
        NetworkViewID id;
        bool assigned;

        // A view given no ID (one placed in a scene) is known by its place in the hierarchy, the same on every peer.
        public NetworkViewID viewID
        {
            get { return assigned ? id : SceneID(); }
            set
            {
                id = value;
                assigned = true;
            }
        }

        public int group { get; set; }

        public NetworkPlayer owner
        {
            get { return Network.PlayerOf(viewID.Owner); }
        }

        public bool isMine
        {
            get { return Network.peerType == NetworkPeerType.Disconnected || viewID.Owner == Network.player.Index; }
        }

        static bool online
        {
            get { return Network.isServer || Network.isClient; }
        }

        // Offline every mode but Others reaches this peer, which is also its own server.
        public void RPC(string name, RPCMode mode, params object[] args)
        {
            args = args ?? new object[0];
            bool here = mode == RPCMode.All || mode == RPCMode.Server && !Network.isClient;
            if (online && !(mode == RPCMode.Server && Network.isServer))
            {
                Network.SendRPC(this, name, mode == RPCMode.All ? Network.ToAll : mode == RPCMode.Others ? Network.ToOthers : Network.ToServer, default(NetworkPlayer), args);
            }
            if (here)
            {
                Receive(name, args, Network.player, Network.time);
            }
        }

        public void RPC(string name, NetworkPlayer target, params object[] args)
        {
            args = args ?? new object[0];
            if (target == Network.player)
            {
                Receive(name, args, Network.player, Network.time);
            }
            else if (online)
            {
                Network.SendRPC(this, name, Network.ToPlayer, target, args);
            }
        }

        // Runs the named method on every script of this GameObject that declares it, adding the
        // message info when the method takes one as its last parameter.
        internal void Receive(string name, object[] args, NetworkPlayer sender, double timestamp)
        {
            bool found = false;
            foreach (var script in GetComponents<MonoBehaviour>())
            {
                var method = FindRPC(script.GetType(), name, args.Length);
                if (method == null)
                {
                    continue;
                }
                found = true;
                var call = args;
                if (method.GetParameters().Length > args.Length)
                {
                    call = new object[args.Length + 1];
                    args.CopyTo(call, 0);
                    call[args.Length] = new NetworkMessageInfo(sender, timestamp);
                }
                method.Invoke(script, BindingFlags.DoNotWrapExceptions, null, call, null);
            }
            if (!found)
            {
                Debug.LogError("RPC call failed because the function '" + name + "' does not exist in any script attached to '" + gameObject.name + "'");
            }
        }

        // OnSerializeNetworkView of every script of this GameObject, in order, on one stream.
        internal void Serialize(BitStream stream, NetworkMessageInfo info)
        {
            // Every script of the GameObject is called on each send here, while Unity calls
            // OnSerializeNetworkView only on the component the view observes, and only when its
            // state synchronization is switched on.
            foreach (var script in GetComponents<MonoBehaviour>())
            {
                var method = FindRPC(script.GetType(), "OnSerializeNetworkView", 1);
                if (method != null && method.GetParameters()[0].ParameterType == typeof(BitStream))
                {
                    method.Invoke(script, BindingFlags.DoNotWrapExceptions, null, new object[] { stream, info }, null);
                }
            }
        }

        NetworkViewID SceneID()
        {
            var path = "#" + System.Array.IndexOf(GetComponents<NetworkView>(), this);
            for (var t = transform; t != null; t = t.parentTr)
            {
                path = "/" + t.name + (t.parentTr != null ? "#" + t.parentTr.children.IndexOf(t) : "") + path;
            }
            uint h = 2166136261;
            foreach (char c in path)
            {
                h = (h ^ c) * 16777619;
            }
            return new NetworkViewID((int)(h | 0x80000000), 0);
        }

        // The most-derived declaration wins, public or not.
        static MethodInfo FindRPC(Type type, string name, int argCount)
        {
            // No [RPC] attribute is needed here, because any method with the right name and
            // parameter count qualifies, while Unity only calls methods marked with that
            // attribute.
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            for (; type != null && type != typeof(MonoBehaviour); type = type.BaseType)
            {
                foreach (var method in type.GetMethods(flags))
                {
                    if (method.Name != name)
                    {
                        continue;
                    }
                    var ps = method.GetParameters();
                    if (ps.Length == argCount || ps.Length == argCount + 1 && ps[argCount].ParameterType == typeof(NetworkMessageInfo))
                    {
                        return method;
                    }
                }
            }
            return null;
        }
    }

    // The master server as files: one a registered host, in a folder named after ipAddress:port.
    public static class MasterServer
    {
        static string registered, type, name, note;
        static HostData[] hosts = new HostData[0];

        /// <summary>
        /// ipAddress and port only name the folder here, and no server is contacted; updateRate is
        /// never read, while Unity uses it to pace updates of the host's entry.
        /// </summary>
        public static string ipAddress { get; set; } = "";
        public static int port { get; set; }
        public static int updateRate { get; set; }
        public static bool dedicatedServer { get; set; }

        static string folder
        {
            get
            {
                var key = string.Concat((ipAddress + "_" + port).Select(c => char.IsLetterOrDigit(c) ? c : '_'));
                return Path.Combine(Path.GetTempPath(), "masterserver", key);
            }
        }

        public static void RegisterHost(string gameTypeName, string gameName, string comment)
        {
            if (!Network.isServer)
            {
                Network.Post(MasterServerEvent.RegistrationFailedNoServer);
                return;
            }
            if (string.IsNullOrEmpty(gameTypeName) || string.IsNullOrEmpty(gameName))
            {
                Network.Post(string.IsNullOrEmpty(gameTypeName) ? MasterServerEvent.RegistrationFailedGameType : MasterServerEvent.RegistrationFailedGameName);
                return;
            }
            type = gameTypeName;
            name = gameName;
            note = comment ?? "";
            registered = Path.Combine(folder, Network.player.guid + ".host");
            Update();
            Network.Post(MasterServerEvent.RegistrationSucceeded);
        }

        // Rewrites this host's entry (players, limit) while it is registered.
        internal static void Update()
        {
            if (registered == null || !Network.isServer)
            {
                return;
            }
            int connected = Network.connections.Length;
            // dedicatedServer is never read, so the server always counts in the player number and
            // the limit, while Unity leaves a dedicated server out of the player count.
            var lines = new[]
            {
                type, name, note, Network.listenPort.ToString(), (connected + 1).ToString(),
                (Network.Limit + 1).ToString(),
                (Network.incomingPassword ?? "") != "" ? "1" : "0", Environment.ProcessId.ToString()
            };
            Directory.CreateDirectory(Path.GetDirectoryName(registered));
            File.WriteAllLines(registered + ".new", lines);
            File.Move(registered + ".new", registered, true);
        }

        public static void UnregisterHost()
        {
            if (registered != null)
            {
                File.Delete(registered);
                registered = null;
            }
        }

        // The list is read at once; OnMasterServerEvent(HostListReceived) follows on the next frame.
        public static void RequestHostList(string gameTypeName)
        {
            var list = new List<HostData>();
            if (Directory.Exists(folder))
            {
                foreach (var file in Directory.GetFiles(folder, "*.host"))
                {
                    try
                    {
                        var l = File.ReadAllLines(file);
                        if (!Alive(int.Parse(l[7])))
                        {
                            File.Delete(file);
                            continue;
                        }
                        if (l[0] == gameTypeName)
                        {
                            list.Add(new HostData
                            {
                                gameType = l[0], gameName = l[1], comment = l[2], ip = new[] { "127.0.0.1" }, port = int.Parse(l[3]),
                                connectedPlayers = int.Parse(l[4]), playerLimit = int.Parse(l[5]), passwordProtected = l[6] == "1",
                                guid = Path.GetFileNameWithoutExtension(file)
                            });
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            hosts = list.ToArray();
            Network.Post(MasterServerEvent.HostListReceived);
        }

        static bool Alive(int pid)
        {
            try
            {
                return !Process.GetProcessById(pid).HasExited;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public static HostData[] PollHostList()
        {
            return hosts;
        }

        public static void ClearHostList()
        {
            hosts = new HostData[0];
        }
    }
}
