using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Mirror;
using UnityEngine;
using Xunit;

// Tests share the engine, the network and the singletons: one at a time, each from a new scene.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

static class Play
{
    public static GameStateInterface State => GameStateInterface.instance;

    public static string Screen => Engine.Screen();

    public static string[] Rows => UnityEngine.Object.FindObjectsOfType<ChatViewController>().Select(c => c.text.text).ToArray();

    public static void Frames(int n = 1)
    {
        for (int i = 0; i < n; i++)
        {
            Engine.Frame();
        }
    }

    // Builds the scene and runs it past the first connection attempt, 5 s in.
    public static void Scene(string scene = "hyperchat")
    {
        Scenes.Build(scene);
        Frames(310);
    }

    // Types a line as the host does, and lets two frames show it.
    public static void Line(string line)
    {
        Program.Type(line);
        Frames(2);
    }

    public static void Login(string name = "Alice", bool moderator = true)
    {
        Scene();
        if (!moderator)
        {
            Line("<RightShift+M+O+D>");
        }
        Line(name);
    }

    // Another client of the server, logged in as a standard user.
    public static Player Join(string name)
    {
        var player = NetworkServer.ConnectClient().identity.GetComponent<Player>();
        player.CmdSetUser(new User(name, Color.green, UserType.Standard));
        return player;
    }

    public static void Say(Player player, string text)
    {
        var user = State.userLookup[player.connectionToClient.connectionId];
        player.CmdSendChatEntry(new ChatEntry(text, user, user.room));
    }

    // What the action logs.
    public static string Log(Action action)
    {
        var before = Console.Error;
        var log = new StringWriter();
        Console.SetError(log);
        try
        {
            action();
        }
        finally
        {
            Console.SetError(before);
        }
        return log.ToString();
    }

    // Runs frames until the condition holds: awaited replies arrive in later frames.
    public static bool Until(Func<bool> condition)
    {
        var clock = Stopwatch.StartNew();
        while (!condition() && clock.Elapsed.TotalSeconds < 15)
        {
            Frames();
            Thread.Sleep(5);
        }
        return condition();
    }
}
