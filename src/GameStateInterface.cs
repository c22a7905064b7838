using System;
using System.Collections.Generic;
using System.Linq;
using Mirror;
using System.Threading.Tasks;
using UnityEngine;

public class GameStateInterface : NetworkBehaviour
{
    //This class represents the global state of the server side of the chat room. It is a singleton object, so there is only one instance of this class per user. 
    //It provides public functions to update the state, and is the only objected that handles state modification.
    //Handles object replication and syncronization across server and clients using Mirror's SyncVars

    //On the server instance of the object, it also runs the authoritative logic of the game state. This includes processing chat, facilitating breakout rooms, and running game logic

    //Singleton components
    public static GameStateInterface instance; //Because this is a singleton object
    public string sessionID; //A session ID so we can record gamestates on the database server

    //SyncVars means that this variable will automatically be shared across the server object and with each client object
    [SyncVar] public int topic; 
    [SyncVar] public string title;
    [SyncVar] public int round;
    [SyncVar] public int secondsLeft;

    //This is the user-facing simulated chat user
    public User systemUser;
    private User chatGPTUser;

    //Global observer watches everything in all rooms
    private User globalObserver;

    //Timer object used for starting/stopping the game rounds on the server. 
    Timer timer;

    //Dictionary used for sharing IDs across server and clients, users can Set/Get user profiles using this dictionary, which is syncronized across all objects 
    [SyncVar] public List<Player> players;
    [SyncVar] public List<int> rooms;
    public readonly SyncDictionary<int, User> userLookup;

    //These are all chatlogs, servers use chatLogHistory, which is the full history, and clients use chatLog which is a duplicate version of the most recent history
    public List<ChatEntry> chatLogHistory;
    public List<ChatEntry> chatLog;

    //Async methods need to call this when they need to add chats, as this collection is checked in the synchronous Update method
    private List<ChatEntry> asyncChats;

    //Server only variable that shares an interface with the remote firebase database
    private DatabaseAccessor database;

    //Initialize the singleton on the instantiation of this object, which is part of the scene from the beginning
    private void Start()
    {

        Debug.Log("GameStateInterface is alive");
       
        instance = this; //singleton

        if (!isServer)
        { //Return if not run by the server

            return;

        } 

        Debug.Log("Start: starting server.");
                                     
        InitVariables();

        database = GameObject.Find("DatabaseAccessor(Clone)").GetComponent<DatabaseAccessor>();
        SetupSystemUser();

        //Declare a new timer and start it when topic and question is posted in the GameManagerGUI
        timer = new Timer(90);
    }

    private void Update()
    {

        if (isServer)
        {

            ExecuteAsyncChats();
            UpdatePlayerList();

            //Update SynVar of round time
            secondsLeft = (int)timer.GetTimeRemaining();

        }

    }

    public GameStateInterface() //Constructor
    {

        title = "Waiting for topic...";
        rooms = new List<int> { 0 };

        //syncdictionaries and syncvar lists need to be specified as such
        userLookup = new SyncDictionary<int, User>();
        chatLogHistory = new List<ChatEntry>();
        chatLog = new List<ChatEntry>();
        asyncChats = new List<ChatEntry>();

        //Each object needs to be initialized by the SyncObject parent class
        InitSyncObject(userLookup);

    } 

    private void InitVariables()
    {

        sessionID = System.DateTime.Now.ToFileTimeUtc().ToString();
        round = 0;
        topic = 0;

    }

    void SetupSystemUser()
    {

        //Create a simulated user for the system

        systemUser = new User("System", Color.black, UserType.System);
        chatGPTUser = new User("ChatGPT 3.5", Color.gray, UserType.System);
        globalObserver = new User("Global Observer", Color.gray, UserType.System);
        
        userLookup.Add(-1000, globalObserver);

    }

    public List<User> GetUserList()
    {

        return userLookup.Values.ToList();

    }

    private void ExecuteAsyncChats()
    {

        List<ChatEntry> pendingChats;

        lock (asyncChats)
        {

            if (asyncChats.Count == 0)
            {

                return;

            }

            pendingChats = asyncChats.ToList();
            asyncChats.Clear();

        }

        foreach (var chat in pendingChats)
        {

            AddChatEntry(chat);

        }

    }

    //Called on the connection of a new client to the server
    public void ConnectUser(NetworkConnection c)
    {

        //Server functions only
        if (!isServer)
        {

            return;

        }

        userLookup.Add(c.connectionId, new User()); //Create a default user for this user

        c.identity.GetComponent<Player>().RpcSetID(c.connectionId); //Have the player set its own connectionID from the server

        //Get all the chat from the chatentrylog as a list, then send all the chat logs
        List<ChatEntry> c_list = GetLastChatEntries(chatLogHistory, 50);
        TargetAddChatList(NetworkServer.connections[c.connectionId], c_list);

    }

    public void DisconnectUser(int connectionID)
    {

        User u = userLookup[connectionID];
        userLookup.Remove(connectionID);
        RpcOnUserDisconnect(u);

    }

    void UpdatePlayerList()
    {

        players = FindObjectsOfType<Player>().ToList();

    }

    //Pushes changes to the server state, as well as propogation to clients
    public void SetUser(int connectionID, User u)
    {

        if (!isServer)
        {

            Debug.Log("Not called from server");

        }

        userLookup[connectionID] = u;

        //Tell the client to update it's view
        NetworkServer.connections[connectionID].identity.GetComponent<Player>().RpcUpdateView();
        RpcOnUserConnect(u);

    }

    //For asynchronous operations that cannot call the AddChatEntry method, which must be executed in the Update loop

    public void AddChatEntryAsync(ChatEntry c)
    {

        if (!isServer)
        {

            return;

        }

        lock (asyncChats)
        {

            asyncChats.Add(c);

        }

    }

    public void AddChatEntry(ChatEntry c)
    {

        //Add a chat entry from the server

        if (!isServer)
        {

            return;

        }

        c.topic = this.topic;
        c.round = this.round;
        c.timestamp = Time.time;

        chatLogHistory.Add(c); //Add to the server chat history log

        //Log in the database
        database.LogNewData();

        RpcAddChatEntry(c); //Push to clients

    }

    public void AddChatEntry(ChatEntry c, int room)
    {

        //Adds a chat entry to the chat log targeted in a specific room

        if (!isServer)
        {

            return;

        }

        ChatEntry c_i = new ChatEntry(c.message, c.user, room); //Copy as a new chat entry object for input

        AddChatEntry(c_i);

        Debug.Log($"Added chat: {c_i}, {c_i.room}, {room}");

    }

    public void AddChatEntry(string s, int connectionID) 
    {

        //Adds a chat entry to the chat log with a string message and a user ID

        if (!isServer)
        {

            return;

        }

        ChatEntry c = new ChatEntry(s, userLookup[connectionID], userLookup[connectionID].room);

        AddChatEntry(c);

    }

    public void UpdateUserRoom(int id, int room)
    {

        Debug.Log($"Updating user room: moving {userLookup[id].username} (id: {id}) to room: {room}");

        var u = userLookup[id];
        u.room = room;
        userLookup[id] = u;

    }

    public void UpdateUserTyping(int id, bool isTyping)
    {

        var u = userLookup[id];
        u.isTyping = isTyping;
        userLookup[id] = u;

    }

    [ClientRpc]
    public void RpcOnUserConnect(User u)
    {

        HyperChatController.instance.OnUserConnect(u);

    }

    [ClientRpc]
    public void RpcOnUserDisconnect(User u)
    {

        HyperChatController.instance.OnUserDisconnect(u);

    }

    [ClientRpc]
    public void RpcAddChatEntry(ChatEntry c)
    {

        //Server calls this to add a chat entry to every client's ChatEntryLogs, which populates their view to display the chat logs

        chatLog.Add(c);

        if (chatLog.Count > 1000)
        {

            chatLog = chatLog.Skip(100).ToList();

        }

    }

    [ClientRpc]
    public void RpcClearChatLog()
    {

        chatLog.Clear();

    }

    [ClientRpc]
    public void RpcLoadIFrame(string url)
    {

        Debug.Log("Loading iframe: " + url);

        IFrameController.instance.LoadIFrame(url);

    }

    [TargetRpc]
    public void TargetAddChatList(NetworkConnection target, List<ChatEntry> c_list)

    {

        //Server calls this to send the recent chat history to a single client, which adds the messages it does not have yet

        Debug.Log($"Adding {c_list.Count} messages to this client's gamestateinterface");
        
        foreach (ChatEntry c in c_list)
        {

            if (!chatLog.Contains(c))
                chatLog.Add(c);

        }

        Debug.Log("Successfully added messages.");

    }

    [Command]
    public void CmdAddRooms(int numRooms)
    {

        for (int i = 0; i < numRooms; i++)
        {

            rooms.Add(rooms.Max() + 1);

        }

    }

    //Here starts the section of server-only "controller" behavior

    public void ListRooms()
    {

        string chat = $"ROOMS LIST:";

        for (int i = 0; i < rooms.Count; i++)
        {

            int numUsers = GetUserList().Where(o => o.room == rooms[i]).Count();
            int numMessages = chatLogHistory.Where(o => o.room == rooms[i]).Count();
            int numRecentMessages = chatLogHistory.Where(o => o.room == rooms[i] && o.timestamp > Time.time - 60).Count();

            chat += $"\n -> Room {rooms[i]} | {numUsers} users | {numMessages} messages | {numRecentMessages} recent messages";

        }

        ChatEntry c = new ChatEntry(chat, systemUser, 0, true);

        AddChatEntry(c);

    }

    public void Breakout(int numRooms)
    {

        if (numRooms < 1)
        {

            Debug.LogError("Num Rooms allocated is less than 1");
            return;

        }

        //Creates the breakout rooms by switching user's room IDs and updating clients

        //Just work on the server

        List<int> roomIDs = new List<int>();

        rooms.Clear();
        rooms.Add(0);

        //Create new private rooms and messages
        for (int i = 1; i < numRooms + 1; i++)
        {

            roomIDs.Add(i);
            rooms.Add(i);

            AddChatEntry(new ChatEntry($"Welcome to Chat Room {i}", systemUser, i));

            //Add room observer user
            User roomObserver = new User($"Room Observer {i}", Color.yellow, UserType.System);
            roomObserver.room = i;
            userLookup[-1000 - i] = roomObserver;

        }

        Debug.Log($"New rooms: {rooms}");

        //Remove mods from the user lookup
        //Get the key of the users with usertype standard
        List<int> connectedUsers = userLookup.Where(o => o.Value.userType == UserType.Standard).Select(o => o.Key).ToList();
        Debug.Log($"Partitioning connections: {connectedUsers}");

        //Round robin partitioning with new room list
        List<int> roomIDCopy = new List<int>();

        roomIDCopy.AddRange(roomIDs);

        foreach (int connection in connectedUsers)
        {

            int randomRoom = roomIDCopy[UnityEngine.Random.Range(0, roomIDCopy.Count)];

            UpdateUserRoom(connection, randomRoom);
            NetworkServer.connections[connection].identity.GetComponent<Player>().RpcUpdateView();
            roomIDCopy.Remove(randomRoom);

            //Refresh the list to a round robin
            if (roomIDCopy.Count == 0)
            {

                roomIDCopy.AddRange(roomIDs);

            }

        }


        Debug.Log($"Finished Partitioning");

    }

    public void EndBreakout()
    {

        rooms.Clear();
        rooms.Add(0);

        //Reset room IDs and update clients

        foreach (int key in userLookup.Where(o => o.Value.userType != UserType.System).Select(o => o.Key).ToList())
        {

            UpdateUserRoom(key, 0);
            NetworkServer.connections[key].identity.GetComponent<Player>().RpcUpdateView();

        }

        //Remove private room observers
        var roomObservers = userLookup.Where(o => o.Value.userType == UserType.System && o.Value.room != 0).ToList();

        for (int i = 0; i < roomObservers.Count; i++)
        {

            userLookup.Remove(roomObservers[i].Key);

        }

        Debug.Log($"Finished End Breakout");

    }

    public void SendToAllRooms(ChatEntry c)
    {

        foreach (int room in rooms)
        {

            AddChatEntry(c, room);

        }

        Debug.Log("Finished Send all");

    }

    public async void SummarizeTest()
    {

        Debug.Log("Summarizing with test");

        string text = @"The Los Angeles Dodgers won the World Series in 2020. Where was it played?";

        AddChatEntry(new ChatEntry(text, systemUser));

        ChatEntry test = new ChatEntry(await ChatGPTInterface.GetCompletion(text), chatGPTUser);

        AddChatEntry(test);


        Debug.Log("Finished Summarize");
    }

    public string GetChatRoomHistory(int room, int limit = 50)
    {

        var chatForSummary = GetLastChatEntries(chatLogHistory.Where(o => o.room == room && o.user.userType != UserType.System && o.round == this.round && o.topic == this.topic).ToList(), limit);
        string chat = "";

        foreach (var entry in chatForSummary)
        {

            var mod = entry.user.userType == UserType.Moderator ? " (mod)" : "";
            chat += $"{entry.user.username}{mod}: {entry.message}" + "\n";

        }

        return chat;

    } 

    public static List<ChatEntry> GetLastChatEntries(List<ChatEntry> chatEntries, int limit)
    {


        return chatEntries.Skip(Mathf.Max(0, chatEntries.Count() - limit)).ToList();

    }
    public async void SummarizeRoom(int room)
    {

        Debug.Log($"Summarizing room: {room}");

        string chat = GetChatRoomHistory(room, 50); //Take the most recent chat entries
        string prompt = "This is a block of chat dialog in which a moderator labeled (mod) asks a question to a group of participants. Please summarize the main points raised in the dialog. Also, please identify the response that had the greatest level of support among chat participants. And finally, identify which participants supported that point and which participants expressed conflicting views: \n";

        prompt += chat;

        AddChatEntry(new ChatEntry("Asked ChatGPT:\n" + prompt, systemUser, 0, true));

        string result = await ChatGPTInterface.GetCompletion(prompt);

        AddChatEntry(new ChatEntry(result, chatGPTUser));

        Debug.Log("Finished Summarize");

    }

    public async void Propagate()
    {

        Debug.Log("Propagating summaries from each room to the next:");

        List<Task> tasks = new List<Task>();


        foreach (int room in rooms)
        {
            //Skip the observer room
            if (room == 0)
            {

                continue;

            }

            int receiverRoom = (room % rooms.Max()) + 1;

            tasks.Add(PropagateRoomSummary(room, receiverRoom));

        }

        //Wait for all tasks to complete
        await Task.WhenAll(tasks);

        Debug.Log("All Propagations completed");

    }

    async Task PropagateRoomSummary(int room, int receiverRoom)
    {

        string chat = GetChatRoomHistory(room, 50);

        string prompt = "You are a chat summarizer. You will be provided a block of chat dialog in which a moderator labeled (mod) asks a question to a group of participants. Please summarize the main points raised in the dialog. Also, please identify the response that had the greatest level of support among chat participants. And finally, identify which participants supported that point and which participants expressed conflicting views: \n" ;

        prompt += chat;

        AddChatEntryAsync(new ChatEntry("Asked ChatGPT:\n" + prompt, systemUser, 0, true));

        string result = await ChatGPTInterface.GetCompletion(prompt);

        AddChatEntryAsync(new ChatEntry($"Received from ChatGPT:\n" + result, systemUser, 0, true));

        string prompt2 = $"Please summarize the following text in the fewest words possible and express it in the first person as if you observed this group. Avoid discussing individual participants by name. Please start your response with 'I observed group {room} discussing ...'\n";

        prompt2 += result;

        AddChatEntryAsync(new ChatEntry("Asking ChatGPT:\n" + prompt2, systemUser, 0, true));

        string result2 = await ChatGPTInterface.GetCompletion(prompt2);

        User recipientObserver = userLookup.First(o => o.Key == -1000 - room).Value;

        AddChatEntryAsync(new ChatEntry(result2, recipientObserver, receiverRoom));

        AddChatEntryAsync(new ChatEntry($"Received from ChatGPT:\n" + result2, chatGPTUser, 0, true));

        Debug.Log("Finished Summarize");

    }

    public void IncrementTopic()
    {

        Debug.Log("Incrementing Topic");
        topic += 1;

    }

    public void IncrementRound()
    {

        Debug.Log("Incrementing Round");
        round += 1;

    }

    public void ResetServer()
    {

        Debug.Log("Resetting Server");
        database.UploadGameState(chatLogHistory.ToList(), sessionID);
        ClearServerHistory();
        ClearClientHistory();
        EndBreakout();
        InitVariables();

    }

    public void ClearServerHistory()
    {

        chatLogHistory.Clear();

    }

    public void ClearClientHistory()
    {

        RpcClearChatLog();

    }
    public void MoveUser(string username, int room)
    {

        //Identify the targeted user
        try {

            var connectionId = userLookup.Where(o => o.Value.username == username).Select(o => o.Key).First();
            UpdateUserRoom(connectionId, room);

        }
        catch {

            Debug.Log("User not found: " + username);
        
        }

    }

    public void SetTimer(int time)
    {

        timer = new Timer(time);

    }

    //Synch the question
    public void SetQuestionTitle(string topic)
    {

        title = topic;

    }

    public void LoadIFrame(string s)
    {

        Debug.Log("Loading iframe: "+s);
        
        RpcLoadIFrame(s);

    }
}
