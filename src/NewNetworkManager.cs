/*
 * Extends Mirror's NetworkManager to build the server-side shared objects and route client
 * messages into them. OnStartServer creates or reuses the GameStateInterface, spawns the
 * DatabaseAccessor, and then registers the login and chat handlers that write into the game state.
 * Player add and disconnect callbacks pass connection IDs to the game state, and many other
 * overrides only call the base or do nothing.
 */
using UnityEngine;
using Mirror;

public class NewNetworkManager : NetworkManager {
    public GameStateInterface gameState;
    public DatabaseAccessor database;

    public override void OnValidate() {
        base.OnValidate();
    }

    public override void Awake() {
        base.Awake();
        // Set after base.Awake, so it replaces whatever address the component was configured with.
        networkAddress = "localhost";
    }

    public override void Start() {
        base.Start();
    }

    public override void LateUpdate() {
        base.LateUpdate();
        // Logs a heartbeat once every 10000 frames.
        if (Time.frameCount % 10000 == 0) {
            Debug.Log($"NewNetworkManager is working, {(int)Time.fixedTime} seconds in, {Time.frameCount} frames");
        }
    }

    public override void OnDestroy() {
        base.OnDestroy();
    }

    public override void ConfigureHeadlessFrameRate() {
        base.ConfigureHeadlessFrameRate();
    }

    public override void OnApplicationQuit() {
        base.OnApplicationQuit();
    }

    public override void ServerChangeScene(string newSceneName) {
        base.ServerChangeScene(newSceneName);
    }

    /// <summary>
    /// This override, like the other empty ones here, does not call the base implementation.
    /// </summary>
    public override void OnServerChangeScene(string newSceneName) {
    }

    public override void OnServerSceneChanged(string sceneName) {
    }

    public override void OnClientChangeScene(string newSceneName, SceneOperation sceneOperation, bool customHandling) {
    }

    public override void OnClientSceneChanged() {
        base.OnClientSceneChanged();
    }

    /// <summary>
    /// Only logs, without calling the base implementation.
    /// </summary>
    public override void OnServerConnect(NetworkConnection conn) {
        Debug.Log($"New connection to server detected: ID={conn.connectionId}");
    }

    public override void OnServerReady(NetworkConnection conn) {
        base.OnServerReady(conn);
        Debug.Log($"Client called READY: ID={conn.connectionId}");
    }

    public override void OnServerAddPlayer(NetworkConnection conn) {
        Transform startPos = GetStartPosition();
        // Falls back to the prefab's own transform when no start position is available.
        GameObject player = startPos != null ? Instantiate(playerPrefab, startPos.position, startPos.rotation) : Instantiate(playerPrefab);
        player.name = $"{playerPrefab.name} [connId={conn.connectionId}]";
        // The player object is attached to the connection before the game state hears about it.
        NetworkServer.AddPlayerForConnection(conn, player);
        Debug.Log($"New player connected to Server: ID={conn.connectionId}");
        gameState.ConnectUser(conn);
    }

    public override void OnServerDisconnect(NetworkConnection conn) {
        Debug.Log($"Disconnecting player from Server: ID={conn.connectionId}");
        // The base call removes the connection's player first. The game state is then updated by
        // connection ID.
        base.OnServerDisconnect(conn);
        Debug.Log($"Player disconnected from Server: ID={conn.connectionId}");
        gameState.DisconnectUser(conn.connectionId);
    }

    public override void OnServerError(NetworkConnection conn, System.Exception exception) {
        Debug.Log($"Transport exception detected: " +
            $"\n Connection details: ID={conn.connectionId} " +
            $"\n\n Exception details: " +
            $"\n message: {exception.Message}, " +
            $"\n source: {exception.Source}, " +
            $"\n data: {exception.Data}, " +
            $"\n trace: {exception.StackTrace}");
    }

    public override void OnClientConnect() {
        base.OnClientConnect();
    }

    public override void OnClientDisconnect() {
        base.OnClientDisconnect();
    }

    public override void OnClientNotReady() {
    }

    public override void OnClientError(System.Exception exception) {
        Debug.Log(exception);
    }

    public override void OnStartHost() {
    }

    public override void OnStartServer() {
        // The handlers read gameState when messages arrive, so the game state is created before
        // they are registered.
        CreateGameStateInterface();
        InitializeDatabaseAccessor();
        RegisterHandlers();
    }

    public override void OnStartClient() {
    }

    public override void OnStopHost() {
    }

    public override void OnStopServer() {
    }

    public override void OnStopClient() {
    }

    private void InitializeDatabaseAccessor() {
        GameObject dbGo = (GameObject)Resources.Load("DatabaseAccessor");
        database = Instantiate(dbGo).GetComponent<DatabaseAccessor>();
        // Spawned on the network before Init runs.
        NetworkServer.Spawn(database.gameObject);
        Debug.Log($"Initializing Database Accessor: {database}");
        database.Init();
    }

    private void CreateGameStateInterface() {
        // An existing clone is reused instead of spawning a second one.
        if (GameObject.Find("GameStateInterface(Clone)") != null) {
            Debug.Log("GameStateInterface already created.");
            gameState = GameObject.Find("GameStateInterface(Clone)").GetComponent<GameStateInterface>();
            return;
        }
        GameObject gsiGo = (GameObject)Resources.Load("GameStateInterface");
        gameState = Instantiate(gsiGo).GetComponent<GameStateInterface>();
        NetworkServer.Spawn(gameState.gameObject);
        Debug.Log($"Created New Game State Interface: {gameState}");
    }

    void RegisterHandlers() {
        // Login messages bind the sent user to the sender's connection ID.
        NetworkServer.RegisterHandler<Messager.UserLoginMessage>((conn, msg) => gameState.SetUser(conn.connectionId, msg.user));
        NetworkServer.RegisterHandler<Messager.ChatEntryMessage>((conn, msg) => {
            // The entry's user is replaced with the message's user field before the entry is
            // stored.
            msg.chatEntry.user = msg.user;
            gameState.AddChatEntry(msg.chatEntry);
        });
        Debug.Log("Registered Message Handlers on Server");
    }
}
