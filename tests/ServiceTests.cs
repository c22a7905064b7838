/*
 * Tests the chat features that reach outside services: summaries through a local chat completion
 * server named by OPENAI_BASE_DOMAIN, and chat backups written under a temporary
 * FIREBASE_DATABASE_DIR. WithCompletions restores the environment variable and stops the server
 * even when a test fails.
 */
using System;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;
using static Play;

public class ServiceTests
{
    /// <summary>
    /// The server always listens on port 5056; the base domain chooses whether the app reaches it.
    /// </summary>
    static void WithCompletions(string baseDomain, Action test)
    {
        var server = ChatCompletionServer.Start("http://127.0.0.1:5056/");
        Environment.SetEnvironmentVariable("OPENAI_BASE_DOMAIN", baseDomain);
        try
        {
            test();
        }
        finally
        {
            server.Stop();
            Environment.SetEnvironmentVariable("OPENAI_BASE_DOMAIN", null);
        }
    }

    [Fact]
    public void SummarizeAsksChatGptForModsAndPostsTheReplyInRoomZero() => WithCompletions("http://127.0.0.1:5056/", () =>
    {
        Login();
        Line("one");
        Line("two");
        Line("/summarize 0");
        // Two typed lines, the request shown to mods, and the reply; Until runs frames because the
        // reply arrives later.
        Assert.True(Until(() => Rows.Length == 4));
        Assert.Equal("<b>ChatGPT 3.5:</b> Alice (mod): one | Alice (mod): two", Rows[0]);
        Assert.StartsWith("<b>System:</b> Asked ChatGPT:\nThis is a block of chat dialog", Rows[1]);
        Assert.True(State.chatLog[2].modOnly);
    });

    [Fact]
    public void SummarizeWithoutTheServiceRepliesNotCompleted() => WithCompletions("http://127.0.0.1:5057/", () =>
    {
        Login();
        Line("/summarize 0");
        // Nothing listens on port 5057, so the request fails.
        Assert.True(Until(() => Rows.Length == 2));
        Assert.Equal("<b>ChatGPT 3.5:</b> Not completed", Rows[0]);
    });

    [Fact]
    public void PropagateSendsEachRoomsSummaryIntoTheNextRoomFromItsObserver() => WithCompletions("http://127.0.0.1:5056/", () =>
    {
        Login();
        var players = new[] { Join("Bob"), Join("Carol") };
        Line("/breakout 2");
        foreach (var player in players)
        {
            Say(player, "hello");
        }
        Line("/propagate");
        Assert.True(Until(() => State.chatLog.Count(c => c.user.username.StartsWith("Room Observer")) == 2));
        foreach (var room in new[] { 1, 2 })
        {
            var speaker = State.userLookup.Values.Single(u => u.userType == UserType.Standard && u.room == room);
            var summary = State.chatLog.Single(c => c.user.username == "Room Observer " + room);
            // Room 1's summary goes to room 2 and room 2's to room 1.
            Assert.Equal(room % 2 + 1, summary.room);
            Assert.Equal(speaker.username + ": hello", summary.message);
        }
    });

    [Fact]
    public void ChatIsBackedUp15SecondsAfterNewChatAndAtOnceOnNewSession()
    {
        var folder = Path.Combine(Path.GetTempPath(), "hyperchat-" + Guid.NewGuid());
        Environment.SetEnvironmentVariable("FIREBASE_DATABASE_DIR", folder);
        Login();
        Line("hello");
        var session = State.sessionID;
        var file = Path.Combine(folder, "HyperChat", session, "ChatLog.json");
        // A fresh line is not backed up at once.
        Assert.False(File.Exists(file));
        // The check-in clock is the wall clock: move its last check-in 16 s back.
        GameObject.Find("DatabaseAccessor(Clone)").GetComponent<DatabaseAccessor>().timeToUpload.lastCheckIn -= TimeSpan.FromSeconds(16);
        Frames();
        Assert.Equal("hello", (string)JArray.Parse(File.ReadAllText(file)).Single()["message"]);
        Line("bye");
        Line("/newsession");
        // /newsession writes the file without waiting, then starts a new session with an empty
        // history.
        Assert.Equal(new[] { "hello", "bye" }, JArray.Parse(File.ReadAllText(file)).Select(e => (string)e["message"]));
        Assert.NotEqual(session, State.sessionID);
        Assert.Empty(State.chatLogHistory);
        Directory.Delete(folder, true);
    }
}
