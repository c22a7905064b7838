/*
 * One of these components exists per network connection, and it ties a client's chat interface to
 * the server's shared game state. The local instance finds the HyperChatController on the "App"
 * object, registers itself with it, and sends its login through a Messager on the same object.
 * Chat entries, typing state and slash-commands typed on the client become Mirror Commands that
 * run on the server. Each moderator command first checks the server's own user record and then
 * calls GameStateInterface. The server answers through RpcSetID and RpcUpdateView, and the view
 * refresh depends on the id having arrived first.
 */
using UnityEngine;
using Mirror;
using TMPro;


public class Player : NetworkBehaviour
{
    
    /// <summary>
    /// Filled in lazily by FindHyperChat, because the "App" object may not exist yet when this
    /// component starts.
    /// </summary>
    public HyperChatController hyperChat;
    public User user;
    /// <summary>
    /// Only the local player's copy is set, by RpcSetID, and RpcUpdateView uses it as the key into
    /// the user lookup.
    /// </summary>
    public int connectionID; //might be good to have this here. 

    /// <summary>
    /// Obtained only on the local player in Start, or on demand by LoginUser.
    /// </summary>
    private Messager messager;
    
    public bool inactive;
    
    /// <summary>
    /// Remote copies of other players never need a Messager, so only the local player sets one up.
    /// </summary>
    void Start()
    {
        if (!isLocalPlayer)
            return;
        
        SetupMessager();
    }

    /// <summary>
    /// Keeps retrying every frame until the controller is found, so a scene that loads late still
    /// gets connected.
    /// </summary>
    void Update()
    {
        if (hyperChat == null)
            FindHyperChat();
    }

    /// <summary>
    /// If "App" is missing, the lookup throws and the empty catch swallows it, leaving hyperChat
    /// null so Update tries again next frame. If the component itself is missing, hyperChat stays
    /// null without any exception.
    /// </summary>
    void FindHyperChat()
    {
        try
        {
            hyperChat = GameObject.Find("App").GetComponent<HyperChatController>();
            if (isLocalPlayer)
                hyperChat.localPlayer = this;
        }
        catch
        {
        }
    }

    private void SetupMessager()
    {
        messager = GetComponent<Messager>();
    }

    public void LoginUser(User user)
    {
        // Covers a login that arrives before Start has run on this object.
        if (messager == null) SetupMessager();

        messager.SendUserLogin(user);
    }

    /// <summary>
    /// Runs on the server, where the caller's real connection id, not one the client reports,
    /// stores the user.
    /// </summary>
    [Command]
    public void CmdSetUser(User u)
    {
        Debug.Log("Before 1 ");
        GameStateInterface.instance.SetUser(this.connectionToClient.connectionId, u);

        Debug.Log("After 2");
    }

    [Command]
    public void CmdSetUserRoom(int room)
    {
        // Changes the room on the server-side copy of this player's user, not on the shared
        // lookup.
        Debug.Log(string.Format("Cmd Set User Room: {0}, {1}", room, this.user.username));
        
        user.room = room;
    }
    
    [Command]
    public void CmdSendChatEntry(ChatEntry c)
    {
        GameStateInterface.instance.AddChatEntry(c);
    }


    [ClientRpc]
    public void RpcUpdateView()
    {
        if (!isLocalPlayer)
        {
            Debug.Log("Not local");
            return;
        }

        // Needs connectionID from RpcSetID, since before that it is still 0 and would look up the
        // wrong entry.
        this.user = GameStateInterface.instance.userLookup[connectionID];
        hyperChat.RedrawChat();
    }

    [ClientRpc]
    public void RpcSetID(int id)
    {
        if(!isLocalPlayer)
        {
            Debug.Log("Not local");
            return;
        }

        connectionID = id;
    }
    
    /// <summary>
    /// Changes the room locally only, with no Command, and redraws immediately.
    /// </summary>
    public void ChangeRoom(int room)
    {
        Debug.Log(string.Format("Changing user room: {0} to {1}", user.username, room));
        user.room = room;
        hyperChat.RedrawChat();
    }

    

    /// <summary>
    /// Matching is a case-insensitive prefix test, so "/Rooms now" also runs /rooms. The first
    /// matching branch wins. Text that matches no keyword is silently ignored.
    /// </summary>
    public void HandleModCommand(string s)
    {
        if (s.ToLower().StartsWith("/rooms"))
        {
            CmdRooms();
            return;
        }

        if (s.ToLower().StartsWith("/breakout"))
        {
            CmdBreakout(s);
            return;
        }

        if (s.ToLower().StartsWith("/endbreakout"))
        {
            CmdEndBreakout();
            return;
        }

        if (s.ToLower().StartsWith("/join"))
        {
            CmdJoin(s);
            return;
        }

        if (s.ToLower().StartsWith("/chatall"))
        {
            CmdChatAll(s);
            return;
        }

        if (s.ToLower().StartsWith("/summarize"))
        {
            CmdSummarize(s);
            return;
        }

        if (s.ToLower().StartsWith("/propagate"))
        {
            CmdPropagate();
            return;
        }

        if (s.ToLower().StartsWith("/newround"))
        {
            CmdNewRound();
            return;
        }

        if (s.ToLower().StartsWith("/newtopic"))
        {
            CmdNewTopic();
            return;
        }

        if (s.ToLower().StartsWith("/newsession"))
        {
            CmdNewSession();
            return;
        }

        if (s.ToLower().StartsWith("/clearchat"))
        {
            CmdClearChat();
            return;
        }

        if (s.ToLower().StartsWith("/move"))
        {
            CmdMoveUser(s);
            return;
        }

        if (s.ToLower().StartsWith("/settimer"))
        {
            CmdSetTimer(s);
            return;
        }

        if (s.ToLower().StartsWith("/setquestion"))
        {
            CmdSetQuestion(s);
            return;
        }

        if (s.ToLower().StartsWith("/iframeload"))
        {          
            CmdLoadIFrame(s);
            return;
        }
    }

    // The server's own record of the calling connection's user decides, not the client.
    bool IsModerator()
    {
        return GameStateInterface.instance.userLookup[this.connectionToClient.connectionId].userType == UserType.Moderator;
    }

    [Command]
    public void CmdSetTyping(bool isTyping)
    {
        GameStateInterface.instance.UpdateUserTyping(this.connectionToClient.connectionId, isTyping);
    }

    [Command]
    void CmdRooms()
    {
        if (!IsModerator()) return;
        GameStateInterface.instance.ListRooms();
    }

    [Command]
    void CmdBreakout(string s)
    {
        if (!IsModerator()) return;
        try
        {
            // Example: "/breakout 4" splits into ["/breakout","4"] and calls Breakout(4). A
            // missing or non-numeric argument throws and ends up in the catch.
            string[] sArr = s.Split(' ');
            int rm = int.Parse(sArr[1]);

            Debug.Log(string.Format("Converted: {0}", rm));

            GameStateInterface.instance.Breakout(rm);
            GameStateInterface.instance.ListRooms();

            Debug.Log(string.Format("Converted: {0}, Added rooms", rm));
        }
        catch
        {
            Debug.Log("Second argument not convertible to int: " + s);
            return;

        }
    }

    [Command]
    void CmdEndBreakout()
    {
        if (!IsModerator()) return;
        GameStateInterface.instance.EndBreakout();
        GameStateInterface.instance.ListRooms();
        
    }

    [Command]
    void CmdJoin(string s)
    {
        if (!IsModerator()) return;
        try
        {
 
            // A room that doesn't exist is only logged; the moderator is still moved into it.
            string[] sArr = s.Split(' ');
            int rm = int.Parse(sArr[1]);

            Debug.Log(string.Format("Attempting to join: {0}", rm));

            if(!GameStateInterface.instance.rooms.Contains(rm))
            {
                Debug.Log("Room doesn't yet exist");
            }

            GameStateInterface.instance.UpdateUserRoom(this.connectionToClient.connectionId, rm);
        }
        catch
        {
            Debug.Log("Not able to join room, or argument not convertible to int: " + s);
            return;

        }
    }

    [Command]
    void CmdChatAll(string s)
    {
        if (!IsModerator()) return;
        try
        {
    
            // Strips the 9 characters of "/chatall " so that "/chatall hello" sends "hello". Input
            // shorter than 9 characters throws and is caught.
            string msg = s.Remove(0, 9);

            Debug.Log("Attempting to send to all: " + msg);

            // The zero and false arguments are passed as they stand, and the sender is the
            // server's record of this connection.
            ChatEntry c = new ChatEntry(msg, GameStateInterface.instance.userLookup[this.connectionToClient.connectionId], 0, false);

            GameStateInterface.instance.SendToAllRooms(c);
        }
        catch
        {
            Debug.Log("Not able to join room, or argument not convertible to int: " + s);
            return;

        }
    }


    /// <summary>
    /// For testing purposes, send request to the Chat GPT API
    /// </summary>
    [Command]
    void CmdSummarizeTest()
    {
        if (!IsModerator()) return;
        GameStateInterface.instance.SummarizeTest();
    }

    [Command]
    void CmdSummarize(string s)
    {
        if (!IsModerator()) return;
        try
        {
            string[] sArr = s.Split(' ');
            int rm = int.Parse(sArr[1]);

            Debug.Log(string.Format("Attempting to summarize: {0}", rm));

            GameStateInterface.instance.SummarizeRoom(rm);
          
        }
        catch
        {
            Debug.Log("Not able to summarize room, or argument not convertible to int: " + s);
            return;

        }
    }

    [Command]
    void CmdPropagate()
    {
        if (!IsModerator()) return;
        GameStateInterface.instance.Propagate();
    }

    [Command]
    void CmdNewRound()
    {
        if (!IsModerator()) return;
        GameStateInterface.instance.IncrementRound();
    }

    [Command]
    void CmdNewTopic()
    {
        if (!IsModerator()) return;
        GameStateInterface.instance.IncrementTopic();
    }


    [Command]
    void CmdNewSession()
    {
        if (!IsModerator()) return;
        GameStateInterface.instance.ResetServer();
    }

    [Command]
    void CmdClearChat()
    {
        if (!IsModerator()) return;
        GameStateInterface.instance.ClearClientHistory();
    }

    [Command]
    void CmdMoveUser(string s) 
    {
        if (!IsModerator()) return;
        try
        {
            // Example: "/move alice 3" gives username "alice" and room 3. With fewer than three
            // parts, the indexing throws and the catch handles it.
            string[] sArr = s.Split(' ');
            string username = sArr[1];
            int rm = int.Parse(sArr[2]);

            Debug.Log(string.Format("Attempting to send {0} to room {1}", username, rm));

            GameStateInterface.instance.MoveUser(username, rm);
        }
        catch
        {
            Debug.Log("Not able to summarize room, or argument not convertible to int: " + s);
            return;

        }
    }


    [Command]
    void CmdSetQuestion(string s)
    {
        if (!IsModerator()) return;
        if (s.IndexOf(' ') < 0)
        {
            Debug.Log("No question given: " + s);
            return;
        }
        // The substring starts at the first space, so the title keeps that leading space:
        // "/setquestion Why?" yields " Why?".
        string q = s.Substring(s.IndexOf(' '));
        GameStateInterface.instance.SetQuestionTitle(q);
        Debug.Log("Set Question Title: " + q);
    }

    [Command]
    void CmdSetTimer(string s)
    {
        if (!IsModerator()) return;
        try
        {
            string[] sArr = s.Split(' ');
            // The value is logged as seconds and passed on unchanged, and a non-numeric value is
            // caught.
            int t = int.Parse(sArr[1]);

            Debug.Log(string.Format("Attempting to set timer to {0} seconds", t));

            GameStateInterface.instance.SetTimer(t);
        }
        catch
        {
            Debug.Log("Not able to summarize room, or argument not convertible to int: " + s);
            return;

        }

    }


    [Command]
    void CmdLoadIFrame(string s){
        if (!IsModerator()) return;
        if (s.IndexOf(' ') < 0)
        {
            Debug.Log("No URL given: " + s);
            return;
        }
        
        // Unlike the question title, the URL is trimmed, so "/iframeload  x" yields "x".
        string url = s.Substring(s.IndexOf(' ')).Trim();
        GameStateInterface.instance.LoadIFrame(url);
        Debug.Log("Loaded Iframe: " + url);
        
    }



}
