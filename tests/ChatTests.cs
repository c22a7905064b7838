/*
 * Drives the hyperchat scene through Play's helpers: each test builds a fresh scene, types lines
 * as the local host, connects extra server clients with Join, runs frames, and then checks the
 * screen text, the chat rows and the shared GameStateInterface state. Login makes Alice a
 * moderator unless told otherwise, and a moderator's slash lines act as commands.
 */
using System.Linq;
using Mirror;
using UnityEngine;
using Xunit;
using static Play;

public class ChatTests
{
    [Fact]
    public void ConnectsAfterTheFirstWaitAndAfterADropReconnectsAndResendsTheUser()
    {
        Scenes.Build("hyperchat");
        // Seventy frames end inside the wait before the first connection; 70 + 240 = 310 frames is
        // the point Play.Scene runs to, by which the connection is up.
        Frames(70);
        Assert.Contains("You've been disconnected!\nTrying to reconnect in 4 seconds...", Screen);
        Frames(240);
        Assert.Contains("Reconnected Successsfully!", Screen);
        Assert.True(GameObject.Find("ConnectingBar").GetComponent<Animator>().GetBool("Connected"));
        Line("Alice");
        NetworkServer.localConnection.Disconnect();
        Frames();
        Assert.Contains("You've been disconnected!", Screen);
        // Dropping the host's own connection clears user 0 at once; 30 frames later the reconnect
        // has sent the stored name again.
        Assert.False(State.userLookup.ContainsKey(0));
        Frames(30);
        Assert.Contains("Reconnected Successsfully!", Screen);
        Assert.Equal("Alice", State.userLookup[0].username);
    }

    [Fact]
    public void TitleSubmitsOnlyANameAndTheChordTogglesModerator()
    {
        Scene();
        var title = Object.FindObjectsOfType<TitleController>().Single();
        Line("");
        Assert.False(title.submitButton.interactable);
        Assert.Contains("Moderator", Screen);
        // The chord toggles moderator: the first press clears the marker and the second restores
        // it, so Alice logs in as a moderator.
        Line("<RightShift+M+O+D>");
        Assert.DoesNotContain("Moderator", Screen);
        Line("<RightShift+M+O+D>");
        Line("Alice");
        Assert.Equal("Welcome, Alice.", title.usernameQuestion.text);
        Assert.False(title.gameObject.activeSelf);
        Assert.Contains("Alice (mod)", Screen);
    }

    [Fact]
    public void ChatShowsSentLinesButNotBlankOnesUnderTheRoomHeader()
    {
        Login();
        Line("hello");
        Line("   ");
        // The line of spaces added no row.
        Assert.Equal(new[] { "<b>Alice:</b> hello" }, Rows);
        Assert.Contains("Global Room\nRound: 1\nWaiting for topic...\n1:2", Screen);
        Line("/settimer 5");
        // After /settimer 5 the clock reads 0:0 and one digit, with the [#FF0000] colour tag.
        Assert.Matches(@"\n0:0\d \[#FF0000\]\n", Screen);
    }

    [Fact]
    public void ModOnlyEntriesShowToModsAloneAndEntriesOnlyInTheirRoom()
    {
        Login(moderator: false);
        State.ListRooms();
        // The first entry is for room 1 and the second takes the default room; only the second
        // reaches Alice in room 0, and the ListRooms output is not shown to a standard user.
        State.AddChatEntry(new ChatEntry("elsewhere", State.systemUser, 1));
        State.AddChatEntry(new ChatEntry("here", State.systemUser));
        Frames(2);
        Assert.Equal(new[] { "<b>System:</b> here" }, Rows);
        Line("/rooms");
        Assert.Equal("<b>Alice:</b> /rooms", Rows[0]);
    }

    [Fact]
    public void MembersListTheRoomsUsersWithTheLocalRowInItsColour()
    {
        // A client that came first and is still on its title screen has no name: its row is left out.
        Scenes.Build("hyperchat");
        NetworkServer.ConnectClient();
        Frames(310);
        Line("Alice");
        Join("Bob");
        Frames(2);
        // The built-in Global Observer, Alice in the #3399FF local colour and Bob in #FFFFFF; the
        // nameless client adds no row.
        Assert.Contains("MEMBERS (3)\nGlobal Observer (mod) [image #FFFFFF]\nAlice (mod) [image #3399FF]\nBob [image #FFFFFF]\n", Screen);
    }

    [Fact]
    public void TypingNoticeCountsTheOtherUsersTyping()
    {
        Login();
        var bob = Join("Bob");
        var carol = Join("Carol");
        bob.CmdSetTyping(true);
        Frames(10);
        Assert.Equal("1 other person is typing...", Rows[0]);
        carol.CmdSetTyping(true);
        Frames(2);
        Assert.Equal("2 other people are typing...", Rows[0]);
        bob.CmdSetTyping(false);
        carol.CmdSetTyping(false);
        // Text in the local input field marks user 0 as typing, but the notice counts only other
        // users, so no row appears.
        HyperChatController.instance.inputField.text = "hel";
        Frames(2);
        Assert.True(State.userLookup[0].isTyping);
        Assert.Empty(Rows);
    }

    [Fact]
    public void ALaterClientGetsTheLast50EntriesOfTheHistory()
    {
        Login();
        var bob = Join("Bob");
        for (int i = 0; i < 60; i++)
        {
            Say(bob, "m" + i);
        }
        Line("/clearchat");
        Assert.Empty(State.chatLog);
        Join("Carol");
        // /clearchat emptied the shown log but not the history a new client receives: Carol gets
        // the newest 50 of 60, m10 to m59.
        Assert.Equal(Enumerable.Range(10, 50).Select(i => "m" + i), State.chatLog.Select(c => c.message));
    }

    [Fact]
    public void AUserWhoLeavesIsRemovedFromTheMembers()
    {
        Login();
        var bob = Join("Bob");
        Frames(2);
        Assert.Contains("Bob", Screen);
        bob.connectionToClient.Disconnect();
        Frames(2);
        Assert.DoesNotContain("Bob", Screen);
        Assert.Contains("MEMBERS (2)", Screen);
    }

    [Fact]
    public void BreakoutSpreadsStandardUsersWithAnObserverEachAndEndBreakoutGathersThem()
    {
        Login();
        var standard = new[] { "Bob", "Carol", "Dan", "Eve" }.Select(Join).Select(p => State.userLookup[p.connectionToClient.connectionId]).ToList();
        // Splits the four standard users two per room while the moderator stays in room 0; each
        // breakout room gets an observer keyed by minus 1000 minus the room number, so room 2's is
        // -1002.
        Line("/breakout 2");
        Assert.Equal(new[] { 0, 1, 2 }, State.rooms);
        Assert.Equal(2, standard.Count(u => u.room == 1));
        Assert.Equal(2, standard.Count(u => u.room == 2));
        Assert.Equal(0, State.userLookup[0].room);
        Assert.Equal(2, State.userLookup[-1002].room);
        Assert.StartsWith("<b>System:</b> ROOMS LIST:\n -> Room 0 | 2 users", Rows[0]);
        Line("/breakout 3");
        Assert.Equal(new[] { 0, 1, 2, 3 }, State.rooms);
        Assert.Equal(3, State.userLookup[-1003].room);
        Line("/join 1");
        Assert.Contains("ThinkTank 1", Screen);
        Assert.Contains("<b>System:</b> Welcome to Chat Room 1", Rows);
        // Returns every user to room 0 and removes the breakout observers.
        Line("/endbreakout");
        Assert.All(State.userLookup.Values, u => Assert.Equal(0, u.room));
        Assert.False(State.userLookup.ContainsKey(-1001));
    }

    [Fact]
    public void ModCommandsChangeTheSharedStateForEveryClient()
    {
        Login();
        Join("Bob").HandleModCommand("/newround");
        // A standard user's /newround leaves the round at 0.
        Assert.Equal(0, State.round);
        Line("/breakout 2");
        Line("/move Bob 3");
        Assert.Equal(3, State.userLookup[1].room);
        Line("/chatall hi all");
        Assert.Equal(new[] { 0, 1, 2 }, State.chatLog.Where(c => c.message == "hi all").Select(c => c.room));
        Line("/newround");
        Line("/newtopic");
        // The header shows the round plus one: round 1 after Alice's /newround reads Round: 2,
        // then the question.
        Line("/setquestion Why?");
        Assert.Contains("Round: 2\n Why?\n", Screen);
        Assert.Equal(1, State.topic);
        Line("/iframeload https://example.org/");
        Assert.Equal("https://example.org/", IFrameController.instance.viewPrefab.WebView.Url);
        Line("/clearchat");
        Assert.Empty(Rows);
    }

    [Fact]
    public void ABadArgumentIsLoggedAndChangesNothing()
    {
        Login();
        Join("Bob");
        var log = Log(() =>
        {
            foreach (var line in new[] { "/breakout two", "/join x", "/move Bob", "/move Nobody 2", "/settimer soon", "/summarize" })
            {
                Line(line);
            }
        });
        Assert.Contains("Second argument not convertible to int: /breakout two", log);
        Assert.Contains("User not found: Nobody", log);
        Assert.Equal(new[] { 0 }, State.rooms);
        Assert.All(State.userLookup.Values, u => Assert.Equal(0, u.room));
        // A timer reset by "/settimer soon" would have left at most a few seconds.
        Assert.True(State.secondsLeft > 80);
        Assert.Empty(State.chatLog);
    }

    [Fact]
    public void LoginMessageSetsTheSendingConnectionsUser()
    {
        Scene();
        HyperChatController.instance.localPlayer.LoginUser(new User("Carol", Color.red, UserType.Standard));
        Frames(2);
        Assert.Equal("Carol", State.userLookup[0].username);
        Assert.Contains("MEMBERS (2)", Screen);
        Assert.Contains("\nCarol [image #3399FF]\n", Screen);
    }

    [Fact]
    public void ChatEntryMessageAddsTheEntryUnderTheGivenUser()
    {
        Login();
        var messager = HyperChatController.instance.localPlayer.GetComponent<Messager>();
        // The entry's own user is Alice, yet the row shows Zed, the user sent with the message.
        messager.SendUserLogin(new User("Zed", Color.red, UserType.Standard), new ChatEntry("from afar", State.userLookup[0]));
        Frames(2);
        Assert.Equal(new[] { "<b>Zed:</b> from afar" }, Rows);
    }
}
