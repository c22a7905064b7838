/*
 * Checks the scenes other than chat by counting and moving their Rigidbody2D agents, plus a few
 * small units: the web view demos' URL logging, the settings IP chosen by context, the auth
 * callbacks and the timer's clock format. Movement tests set target locations and then run enough
 * frames for every agent to settle.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Vuplex.WebView;
using Xunit;
using static Play;

public class SceneTests
{
    static Rigidbody2D[] Bodies => UnityEngine.Object.FindObjectsOfType<Rigidbody2D>();

    /// <summary>
    /// True when the body's local position lies within 80 units of the point.
    /// </summary>
    static bool Near(Rigidbody2D body, float x, float y) => ((Vector2)body.transform.localPosition - new Vector2(x, y)).magnitude < 80;

    [Fact]
    public void VisualizerGivesEachUserAMovingAgentAndDropsItWhenTheyLeave()
    {
        Login();
        var bob = Join("Bob");
        var settings = GroupVisualizer.instance.settings;
        // The local user's agent takes the user colour and Bob's the standard colour.
        Assert.Equal(new[] { settings.userColor, settings.standardColor }, Bodies.Select(b => b.GetComponent<Image>().color));
        var start = Bodies[0].position;
        Frames(30);
        Assert.NotEqual(start, Bodies[0].position);
        bob.connectionToClient.Disconnect();
        Frames();
        Assert.Single(Bodies);
    }

    [Fact]
    public void VisualizerInitRebuildsPlaceholderAgentsAndBreakoutSendsThemToTheirLocations()
    {
        Login();
        var visualizer = GroupVisualizer.instance;
        visualizer.init = true;
        Frames();
        // Setting init rebuilds the agents as five placeholders.
        Assert.Equal(5, Bodies.Length);
        // All three locations are the same point, so every agent ends near it whichever location
        // it is given.
        visualizer.settings.locations = Enumerable.Repeat(new Vector3(300, 0, 0), 3).ToList();
        visualizer.settings.breakout = true;
        Frames(900);
        Assert.All(Bodies, b => Assert.True(Near(b, 300, 0)));
    }

    [Fact]
    public void LoadTesterSendsBurstsOfTestEntriesAsItsOwnUser()
    {
        Scene("loadtest");
        Frames(60);
        Assert.True(State.chatLogHistory.Count > 10);
        Assert.All(State.chatLogHistory, c =>
        {
            Assert.StartsWith("This is a test: ", c.message);
            Assert.Equal("Load Tester + ", c.user.username);
            Assert.Equal(0, c.room);
        });
    }

    [Fact]
    public void BrainSwarmSpawnsItsAgentsInTheAreaAndBreakoutDrawsThemToTheirLocations()
    {
        Scenes.Build("brainswarm");
        Frames();
        Assert.Equal(8, Bodies.Length);
        // Eight agents start inside a 200 by 150 half-size area around the origin.
        Assert.All(Bodies, b => Assert.True(Math.Abs(b.position.x) < 201 && Math.Abs(b.position.y) < 151));
        var swarm = UnityEngine.Object.FindObjectsOfType<BrainSwarmController>().Single();
        swarm.settings.locations = Enumerable.Repeat(new Vector3(300, 0, 0), 3).ToList();
        swarm.settings.breakout = true;
        Frames(900);
        Assert.All(Bodies, b => Assert.True(Near(b, 300, 0)));
    }

    [Fact]
    public void BoidsMoveAndTurnByAtMostMaxRotationAFrame()
    {
        Scenes.Build("boids");
        Frames();
        var start = Bodies.Select(b => b.position).ToArray();
        for (int i = 0; i < 120; i++)
        {
            var before = Bodies.Select(b => b.rotation).ToArray();
            Frames();
            // Each frame's turn stays within five degrees, with a small float tolerance.
            Assert.All(Bodies.Select((b, j) => b.rotation - before[j]), turn => Assert.InRange(turn, -5.001f, 5.001f));
        }
        Assert.All(Bodies.Select((b, j) => (b.position - start[j]).magnitude), moved => Assert.True(moved > 1));
        // Heading 0 from 350 is a short turn up through 360, not the long way down.
        var boid = Bodies[0];
        boid.rotation = 350;
        // A velocity straight up asks for heading 0, so the capped five-degree step gives 355.
        boid.velocity = new Vector2(0, 10000);
        Frames();
        Assert.Equal(355, boid.rotation, 0.01f);
    }

    [Fact]
    public void EachWebViewDemoLogsTheUrlItsViewLoads()
    {
        Scenes.Build("webview");
        Frames();
        var log = Log(() => Program.Type("https://example.org/"));
        foreach (var demo in new[] { "CanvasWebViewDemo", "CanvasWorldSpaceDemo", "SimpleWebViewDemo" })
        {
            Assert.Contains($"[{demo}] URL changed: https://example.org/", log);
        }
    }

    [Theory]
    [InlineData(NetworkContext.WhiteLabel, "203.0.113.10")]
    [InlineData(NetworkContext.Demo, "203.0.113.11")]
    public void NetworkSettingsPicksTheIpByContext(NetworkContext context, string ip)
    {
        Engine.Reset();
        var go = new GameObject("Settings");
        // Adding the component to an inactive object defers its Awake until activation, so context
        // is set before the instance chooses its IP.
        go.SetActive(false);
        go.AddComponent<NetworkSettings>().context = context;
        go.SetActive(true);
        Assert.Equal(ip, NetworkSettings.instance.ip);
    }

    [Fact]
    public void AuthRequestedEventArgsCallsItsContinueAndCancelCallbacks()
    {
        string credentials = null;
        bool cancelled = false;
        var args = new AuthRequestedEventArgs("example.org", (user, password) => credentials = user + ":" + password, () => cancelled = true);
        args.Continue("ann", "secret");
        args.Cancel();
        Assert.Equal("ann:secret", credentials);
        Assert.True(cancelled);
    }

    [Theory]
    [InlineData(125, "2:05")]
    [InlineData(59, "0:59")]
    public void TimerFormatsSecondsAsAClock(int seconds, string clock) => Assert.Equal(clock, Timer.FormatTimeAsClock(seconds));
}
