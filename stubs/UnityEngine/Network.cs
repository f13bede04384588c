// Stand-in for UnityEngine's legacy networking (Network, NetworkView, [RPC], MasterServer and
// their value types). For now it only plays offline: no connection can be made, and an RPC meant
// for this peer runs at once on the scripts of its GameObject.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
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

    // A peer: index 0 is the server (and this peer while offline).
    public struct NetworkPlayer
    {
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

    public struct NetworkViewID
    {
        readonly int value;
        readonly int owner;

        internal NetworkViewID(int value, int owner)
        {
            this.value = value;
            this.owner = owner;
        }

        internal int Owner
        {
            get { return owner; }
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
        public string gameName;
        public int connectedPlayers;
        public int playerLimit;
        public string[] ip;
        public bool passwordProtected;
        public string comment;
        public string guid;
    }

    public static class Network
    {
        static int lastViewID;
        static int levelPrefix;
        static readonly HashSet<int> sendingOff = new HashSet<int>();
        static readonly HashSet<long> receivingOff = new HashSet<long>();

        public static NetworkPeerType peerType { get; private set; }
        public static NetworkPlayer player { get; } = new NetworkPlayer(0, MakeGuid());
        public static string incomingPassword { get; set; } = "";
        public static int maxConnections { get; set; }
        public static string natFacilitatorIP { get; set; } = "";
        public static int natFacilitatorPort { get; set; }
        public static bool isMessageQueueRunning { get; set; } = true;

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
            get { return new NetworkPlayer[0]; }
        }

        public static double time
        {
            get { return Time.realtimeSinceStartup; }
        }

        public static NetworkViewID AllocateViewID()
        {
            return new NetworkViewID(++lastViewID, player.Index);
        }

        // Offline the copy is made here only; each of its views gets a new ID in the given group.
        public static Object Instantiate(Object prefab, Vector3 position, Quaternion rotation, int group)
        {
            var clone = Object.Instantiate(prefab, position, rotation);
            var root = clone as GameObject ?? (clone as Component).gameObject;
            foreach (var view in root.GetComponentsInChildren<NetworkView>(true))
            {
                view.viewID = AllocateViewID();
                view.group = group;
            }
            return clone;
        }

        public static NetworkConnectionError InitializeServer(int connections, int listenPort, bool useNat)
        {
            return Offline("InitializeServer");
        }

        public static NetworkConnectionError Connect(string IP, int remotePort, string password)
        {
            return Offline("Connect");
        }

        public static NetworkConnectionError Connect(HostData hostData)
        {
            return Offline("Connect");
        }

        public static NetworkConnectionError Connect(HostData hostData, string password)
        {
            return Offline("Connect");
        }

        public static void Disconnect(int timeout = 200)
        {
            if (peerType == NetworkPeerType.Disconnected)
            {
                return;
            }
            peerType = NetworkPeerType.Disconnected;
        }

        public static void CloseConnection(NetworkPlayer target, bool sendDisconnectionNotification)
        {
        }

        public static bool HavePublicAddress()
        {
            return false;
        }

        public static void InitializeSecurity()
        {
        }

        public static int GetLastPing(NetworkPlayer player)
        {
            return 0;
        }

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
            long key = ((long)player.Index << 32) | (uint)group;
            if (enabled)
            {
                receivingOff.Remove(key);
            }
            else
            {
                receivingOff.Add(key);
            }
        }

        // No RPC is ever buffered offline, so there is nothing to remove.
        public static void RemoveRPCsInGroup(int group)
        {
        }

        internal static NetworkPlayer PlayerOf(int index)
        {
            return index == player.Index ? player : new NetworkPlayer(index, "");
        }

        static NetworkConnectionError Offline(string call)
        {
            Debug.Log("Network." + call + ": this build plays offline only");
            return NetworkConnectionError.CreateSocketOrThreadFailure;
        }

        static string MakeGuid()
        {
            var bytes = Guid.NewGuid().ToByteArray();
            return BitConverter.ToUInt64(bytes, 0).ToString();
        }
    }

    public class NetworkView : Behaviour
    {
        public NetworkViewID viewID { get; set; }
        public int group { get; set; }

        public NetworkPlayer owner
        {
            get { return Network.PlayerOf(viewID.Owner); }
        }

        public bool isMine
        {
            get { return Network.peerType == NetworkPeerType.Disconnected || viewID.Owner == Network.player.Index; }
        }

        // Offline every mode but Others reaches this peer, which is also its own server.
        public void RPC(string name, RPCMode mode, params object[] args)
        {
            if (mode != RPCMode.Others)
            {
                Receive(name, args, Network.player, Network.time);
            }
        }

        public void RPC(string name, NetworkPlayer target, params object[] args)
        {
            if (target == Network.player)
            {
                Receive(name, args, Network.player, Network.time);
            }
        }

        // Runs the named method on every script of this GameObject that declares it, adding the
        // message info when the method takes one as its last parameter.
        internal void Receive(string name, object[] args, NetworkPlayer sender, double timestamp)
        {
            args = args ?? new object[0];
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

        // The most-derived declaration wins, public or not.
        static MethodInfo FindRPC(Type type, string name, int argCount)
        {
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

    public static class MasterServer
    {
        public static string ipAddress { get; set; } = "";
        public static int port { get; set; }
        public static int updateRate { get; set; }
        public static bool dedicatedServer { get; set; }

        // Offline there is no host to register and no list to fetch.
        public static void RegisterHost(string gameTypeName, string gameName, string comment)
        {
        }

        public static void UnregisterHost()
        {
        }

        public static void RequestHostList(string gameTypeName)
        {
        }

        public static HostData[] PollHostList()
        {
            return new HostData[0];
        }
    }
}
