// Stand-in for the Mirror networking library: one process holds the server and its clients, as
// Mirror's host mode does. A call of a Command or an Rpc runs in place; further client connections
// arrive in-process (NetworkServer.ConnectClient) and leave (NetworkConnection.Disconnect).
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Mirror
{
    [AttributeUsage(AttributeTargets.Method)]
    public class CommandAttribute : Attribute
    {
        public bool requiresAuthority = true;
    }

    [AttributeUsage(AttributeTargets.Method)]
    public class ClientRpcAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Method)]
    public class TargetRpcAttribute : Attribute
    {
    }

    /// <summary>
    /// Marks a field and does nothing more here; Mirror's weaver turns SyncVar fields into
    /// properties that send changes to clients.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class SyncVarAttribute : Attribute
    {
    }

    public interface NetworkMessage
    {
    }

    public enum SceneOperation { Normal, LoadAdditive, UnloadAdditive }

    // Server and clients share the one instance, so nothing needs sending.
    public class SyncDictionary<TKey, TValue> : Dictionary<TKey, TValue>
    {
    }

    public class NetworkIdentity : MonoBehaviour
    {
    }

    public class NetworkBehaviour : MonoBehaviour
    {
        /// <summary>
        /// Sync objects are only collected here, whereas Mirror serializes their changes to
        /// clients.
        /// </summary>
        readonly List<object> syncObjects = new List<object>();

        public bool isServer { get; internal set; }
        public bool isLocalPlayer { get; internal set; }
        public NetworkConnectionToClient connectionToClient { get; internal set; }

        protected void InitSyncObject(object syncObject) => syncObjects.Add(syncObject);
    }

    public abstract class NetworkConnection
    {
        public readonly int connectionId;

        protected NetworkConnection(int connectionId) => this.connectionId = connectionId;

        public NetworkIdentity identity { get; internal set; }

        // The server runs its callbacks as a transport's disconnect would; when this is the local
        // client's connection, that client is disconnected too.
        public void Disconnect()
        {
            if (!NetworkServer.connections.Remove(connectionId))
            {
                return;
            }
            try
            {
                NetworkManager.singleton.OnServerDisconnect(this);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
            if (NetworkServer.localConnection == this)
            {
                NetworkServer.localConnection = null;
                NetworkClient.isConnected = false;
                NetworkManager.singleton.OnClientDisconnect();
            }
        }
    }

    public class NetworkConnectionToClient : NetworkConnection
    {
        internal NetworkConnectionToClient(int connectionId) : base(connectionId) { }
    }

    public static class NetworkServer
    {
        static readonly Dictionary<Type, Action<NetworkConnection, object>> handlers = new Dictionary<Type, Action<NetworkConnection, object>>();
        static int nextConnectionId = 1;

        public static bool active { get; internal set; }
        public static NetworkConnectionToClient localConnection { get; internal set; }
        public static readonly Dictionary<int, NetworkConnectionToClient> connections = new Dictionary<int, NetworkConnectionToClient>();

        public static void RegisterHandler<T>(Action<NetworkConnection, T> handler) where T : struct, NetworkMessage =>
            handlers[typeof(T)] = (conn, message) => handler(conn, (T)message);

        internal static void Receive(NetworkConnection conn, object message)
        {
            if (handlers.TryGetValue(message.GetType(), out var handler))
            {
                handler(conn, message);
            }
            else
            {
                Debug.LogError($"No handler for {message.GetType().Name} on the server");
            }
        }

        /// <summary>
        /// Only sets isServer on the object's behaviours. Mirror's Spawn also needs an active
        /// server and a NetworkIdentity, assigns a netId and tells clients to spawn the object.
        /// </summary>
        public static void Spawn(GameObject obj)
        {
            foreach (var b in obj.GetComponentsInChildren<NetworkBehaviour>())
            {
                b.isServer = true;
            }
        }

        /// <summary>
        /// Always returns true here, while Mirror returns false when the player has no
        /// NetworkIdentity or the connection already has a player.
        /// </summary>
        public static bool AddPlayerForConnection(NetworkConnection conn, GameObject player)
        {
            conn.identity = player.GetComponent<NetworkIdentity>();
            foreach (var b in player.GetComponentsInChildren<NetworkBehaviour>())
            {
                b.isServer = true;
                b.connectionToClient = (NetworkConnectionToClient)conn;
                b.isLocalPlayer = conn == localConnection;
            }
            return true;
        }

        internal static NetworkConnectionToClient Connect(int connectionId)
        {
            var conn = new NetworkConnectionToClient(connectionId);
            connections[connectionId] = conn;
            NetworkManager.singleton.OnServerConnect(conn);
            return conn;
        }

        // The client's ready message and its request for a player.
        internal static void AddPlayer(NetworkConnection conn)
        {
            NetworkManager.singleton.OnServerReady(conn);
            NetworkManager.singleton.OnServerAddPlayer(conn);
        }

        // Another client of this process connects, as a transport would bring it (ids 1, 2, ...).
        public static NetworkConnectionToClient ConnectClient()
        {
            var conn = Connect(nextConnectionId++);
            AddPlayer(conn);
            return conn;
        }

        public static void Shutdown()
        {
            active = false;
            localConnection = null;
            connections.Clear();
            handlers.Clear();
            nextConnectionId = 1;
            NetworkClient.isConnected = false;
        }
    }

    public static class Channels
    {
        public const int Reliable = 0;
    }

    public static class NetworkClient
    {
        public static bool isConnected { get; internal set; }

        // The in-process connect completes inside StartClient, so a client is never half-way.
        public static bool isConnecting => false;

        // To the server's handler for T, as from the local connection.
        public static void Send<T>(T message, int channelId = 0) where T : struct, NetworkMessage
        {
            if (!isConnected)
            {
                Debug.LogError("NetworkClient.Send: not connected");
                return;
            }
            NetworkServer.Receive(NetworkServer.localConnection, message);
        }
    }

    public class NetworkManager : MonoBehaviour
    {
        public static NetworkManager singleton { get; internal set; }

        public string networkAddress = "localhost";
        public GameObject playerPrefab;

        /// <summary>
        /// Sets only the active flag before OnStartServer. Mirror's StartServer also starts the
        /// transport listening and spawns the scene's network objects.
        /// </summary>
        public void StartServer()
        {
            NetworkServer.active = true;
            OnStartServer();
        }

        // Connects the local client (id 0) when a server runs in this process; there is nothing
        // else to reach, so otherwise the client stays disconnected.
        public void StartClient()
        {
            if (!NetworkServer.active || NetworkClient.isConnected)
            {
                return;
            }
            NetworkClient.isConnected = true;
            NetworkServer.localConnection = NetworkServer.Connect(0);
            OnStartClient();
            OnClientConnect();
        }

        // No NetworkStartPosition is in these scenes.
        public Transform GetStartPosition() => null;

        public virtual void OnValidate() { }
        public virtual void Awake() => singleton = this;
        public virtual void Start() { }
        public virtual void LateUpdate() { }
        public virtual void OnDestroy() { }
        public virtual void ConfigureHeadlessFrameRate() { }
        public virtual void OnApplicationQuit() { }

        // One scene only: there is no other scene to change to.
        public virtual void ServerChangeScene(string newSceneName) { }
        public virtual void OnServerChangeScene(string newSceneName) { }
        public virtual void OnServerSceneChanged(string sceneName) { }
        public virtual void OnClientChangeScene(string newSceneName, SceneOperation sceneOperation, bool customHandling) { }
        public virtual void OnClientSceneChanged() { }

        public virtual void OnServerConnect(NetworkConnection conn) { }
        public virtual void OnServerReady(NetworkConnection conn) { }
        public virtual void OnServerAddPlayer(NetworkConnection conn) { }

        public virtual void OnServerDisconnect(NetworkConnection conn)
        {
            if (conn.identity != null)
            {
                Destroy(conn.identity.gameObject);
            }
        }

        public virtual void OnServerError(NetworkConnection conn, Exception exception) { }

        // The client is made ready and asks for its player.
        public virtual void OnClientConnect() => NetworkServer.AddPlayer(NetworkServer.localConnection);

        public virtual void OnClientDisconnect() { }
        public virtual void OnClientNotReady() { }
        public virtual void OnClientError(Exception exception) { }
        public virtual void OnStartHost() { }
        public virtual void OnStartServer() { }
        public virtual void OnStartClient() { }
        public virtual void OnStopHost() { }
        public virtual void OnStopServer() { }
        public virtual void OnStopClient() { }
    }
}
