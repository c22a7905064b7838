// The host's scenes, built in code with the inspector values and UI wiring that Unity would load
// from the scene files and prefabs.
using System;
using System.Collections.Generic;
using Mirror;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Vuplex.Demos;
using Vuplex.WebView;

/// <summary>
/// Each builder creates GameObjects and components in code and sets their fields by hand. Build
/// picks the builder by scene name, and prefab templates are handed to Resources under their names
/// through Prefab.
/// </summary>
public static class Scenes
{
    // Starts a new scene, builds it, and starts the server when the scene has one.
    public static void Build(string scene)
    {
        Engine.Reset();
        // Shutdown clears the server's connections, message handlers, active flag and next
        // connection id, and marks the client disconnected. A scene built after another therefore
        // starts its server from a clean state.
        NetworkServer.Shutdown();
        // An unknown name throws only after Engine.Reset and Shutdown have already run.
        switch (scene)
        {
            case "hyperchat":
                HyperChat();
                break;
            case "loadtest":
                HyperChat();
                new GameObject("LoadTester").AddComponent<LoadTester>();
                break;
            case "brainswarm":
                BrainSwarm();
                break;
            case "boids":
                Boids();
                break;
            case "webview":
                new GameObject("CanvasWebViewPrefab").AddComponent<CanvasWebViewPrefab>();
                new GameObject("WebViewPrefab").AddComponent<WebViewPrefab>();
                var demos = new GameObject("Demos");
                demos.AddComponent<CanvasWebViewDemo>();
                demos.AddComponent<CanvasWorldSpaceDemo>();
                demos.AddComponent<SimpleWebViewDemo>();
                break;
            default:
                throw new ArgumentException("Unknown scene: " + scene);
        }
        // Of these scenes, only HyperChat (used by hyperchat and loadtest) adds a NetworkManager.
        // The server is started only after every object of the scene exists.
        if (NetworkManager.singleton != null)
        {
            NetworkManager.singleton.StartServer();
        }
    }

    static void HyperChat()
    {
        // The stub's AddPlayerForConnection takes the player's NetworkIdentity as the connection's
        // identity, and OnServerDisconnect destroys that object's GameObject, so the Player
        // template needs one.
        var player = Prefab("Player");
        player.AddComponent<NetworkIdentity>();
        player.AddComponent<Player>();
        player.AddComponent<Messager>();
        var gameState = Prefab("GameStateInterface");
        gameState.AddComponent<NetworkIdentity>();
        gameState.AddComponent<GameStateInterface>();
        var database = Prefab("DatabaseAccessor");
        database.AddComponent<NetworkIdentity>();
        database.AddComponent<DatabaseAccessor>();
        // Program.Chat joins the text of every ChatViewController it finds, which is the TMP_Text
        // wired here; the image, text and rect all sit on the entry object itself.
        var entry = Prefab("Chat Entry");
        var entryView = entry.AddComponent<ChatViewController>();
        entryView.userImage = entry.AddComponent<Image>();
        entryView.text = entry.AddComponent<TMP_Text>();
        // The cast expects the object's transform to be a RectTransform; Area makes the same cast.
        entryView.textRect = (RectTransform)entry.transform;
        var username = Prefab("Username Entry");
        username.AddComponent<Image>();
        username.AddComponent<TMP_Text>();

        var manager = new GameObject("NetworkManager").AddComponent<NewNetworkManager>();
        manager.playerPrefab = player;

        var title = new GameObject("Title").AddComponent<TitleController>();
        title.usernameQuestion = Text("Question", title.gameObject, "What is your name?");
        title.moderatorCallout = Text("Moderator", title.gameObject, "Moderator");
        title.usernameInput = Child("Username", title.gameObject).AddComponent<TMP_InputField>();
        title.submitButton = Child("Submit", title.gameObject).AddComponent<Button>();
        title.network = manager;
        // Program.Type writes usernameInput.text, then checks submitButton.interactable before
        // invoking onClick, so these two listeners are the route from typed lines into
        // TitleController.
        title.usernameInput.onValueChanged.AddListener(title.OnUpdateUsername);
        title.submitButton.onClick.AddListener(title.OnSubmitUsername);

        var app = new GameObject("App");
        var chat = app.AddComponent<HyperChatController>();
        title.hyperChat = chat;
        chat.roomName = Text("Room", app);
        chat.round = Text("Round", app);
        chat.topic = Text("Topic", app);
        chat.timer = Text("Timer", app);
        var messages = Child("Messages", app).AddComponent<MessageViewController>();
        messages.content = Area("Content", messages.gameObject, 600, 400);
        messages.pad = 20;
        var members = Child("Members", app).AddComponent<UserListController>();
        members.userCounter = Text("Count", members.gameObject);
        members.usernameListContainer = Child("List", members.gameObject).transform;
        // Your own user is drawn in the same blue, (0.2, 0.6, 1), as userColor in the visualizer
        // settings below.
        members.yourUserColor = new Color(0.2f, 0.6f, 1);
        members.otherUserColor = Color.white;
        chat.inputField = Child("Input", app).AddComponent<TMP_InputField>();
        // MaybeLogTyping is attached to the field that Program.Type fills before pressing Return.
        chat.inputField.onValueChanged.AddListener(chat.MaybeLogTyping);

        var bar = new GameObject("ConnectingBar");
        bar.AddComponent<Animator>();
        bar.AddComponent<ConnectingBarController>().secondsBetweenConnectionAttempts = 5;
        Text("Status", bar);

        var visualizer = new GameObject("Visualizer").AddComponent<GroupVisualizer>();
        // The 200 by 200 spawn rect is a child of the 400 by 300 visualization area, and numBrains
        // is 5 here against 8 in the other swarm scenes.
        var area = Area("Area", visualizer.gameObject, 400, 300);
        visualizer.agentAnswers = new List<int>();
        visualizer.settings = new GroupVisualizerSettings
        {
            locations = Locations(),
            labels = new List<string> { "A", "B", "C" },
            userColor = new Color(0.2f, 0.6f, 1),
            standardColor = Color.gray,
            damping = 2,
            forceCenter = 1,
            forceCenter_ = Curve(1, 1, 300),
            forceCenterRadiusScale = 1,
            forceRepulsion = -200,
            maxRadiusRepulsion = 40,
            forceRepulsion_ = Curve(1, 0, 40),
            forceRepulsionRadiusScale = 1,
            centerMovementRate = 0.1f,
            centerMovementMaxDist = 50,
            individualMovementRate = 0.3f,
            individualDist = 20,
            rotationRate = 1,
            numBrains = 5,
            spawnArea = Area("Spawn", area.gameObject, 200, 200),
            visualizationArea = area,
            agentPrefab = Agent("Agent")
        };

        // Program.Type sends lines to the title or chat field first, so a typed URL reaches web
        // views only in scenes without those controllers.
        var frame = new GameObject("IFrame").AddComponent<IFrameController>();
        frame.viewPrefab = Child("CanvasWebViewPrefab", frame.gameObject).AddComponent<CanvasWebViewPrefab>();
    }

    /// <summary>
    /// The forces match the HyperChat visualizer's, with eight brains, both curve flags on and a
    /// 400 by 300 spawn rect on the canvas itself.
    /// </summary>
    static void BrainSwarm()
    {
        var canvas = new GameObject("Canvas");
        var swarm = canvas.AddComponent<BrainSwarmController>();
        swarm.agentAnswers = new List<int>();
        swarm.settings = new BrainSwarmSettings
        {
            locations = Locations(),
            labels = new List<string> { "A", "B", "C" },
            forceCenter = 1,
            forceCenter_ = Curve(1, 1, 300),
            forceCenterRadiusScale = 1,
            useCenterCurve = true,
            forceRepulsion = -200,
            maxRadiusRepulsion = 40,
            forceRepulsion_ = Curve(1, 0, 40),
            forceRepulsionRadiusScale = 1,
            useRepulsionCurve = true,
            centerMovementRate = 0.1f,
            centerMovementMaxDist = 50,
            individualMovementRate = 0.3f,
            individualDist = 20,
            rotationRate = 1,
            numBrains = 8,
            spawnArea = Area("Spawn", canvas, 400, 300),
            agentPrefab = Agent("Brain")
        };
    }

    /// <summary>
    /// CreateAgents spreads agents over this 400 by 300 rect, x from -200 to 200 and y from -150 to
    /// 150. With breakout left off, every boid steers to the local origin, shifted 30 units
    /// sideways by centerBias, and the three locations only set the range of agentAnswers, 0..2.
    /// </summary>
    static void Boids()
    {
        var canvas = new GameObject("Canvas");
        var boids = canvas.AddComponent<BoidsController>();
        boids.agentAnswers = new List<int>();
        // The centre pull is distance times 0.05, capped at 3, so the cap is reached from 60 units
        // out. An alignmentRadius of 0.5 compares heading vectors rather than positions: it admits
        // neighbours whose heading differs by less than about 29 degrees.
        boids.settings = new BoidsSettings
        {
            locations = Locations(),
            labels = new List<string> { "A", "B", "C" },
            movementSpeed = 1,
            forwardContribution = 2,
            damping = 10,
            centerBias = 30,
            maxRotation = 5,
            centerForce = 0.05f,
            maxCenterForce = 3,
            separationRate = 0.5f,
            separationRadius = 30,
            alignmentRate = 0.05f,
            alignmentRadius = 0.5f,
            numBrains = 8,
            spawnArea = Area("Spawn", canvas, 400, 300),
            agentPrefab = Agent("Boid")
        };
    }

    static GameObject Prefab(string name)
    {
        var go = new GameObject(name);
        Resources.Add(name, go);
        return go;
    }

    /// <summary>
    /// BoidsController.CreateAgents reads the Image and the Rigidbody2D from each clone. In the
    /// boids scene, the drag of 2 lasts only until the first Update, which sets drag to damping,
    /// 10.
    /// </summary>
    static GameObject Agent(string name)
    {
        var agent = Prefab(name);
        agent.AddComponent<Image>();
        agent.AddComponent<Rigidbody2D>().drag = 2;
        return agent;
    }

    static GameObject Child(string name, GameObject parent)
    {
        var go = new GameObject(name);
        go.transform.SetParent(parent.transform);
        return go;
    }

    static TMP_Text Text(string name, GameObject parent, string text = "")
    {
        var t = Child(name, parent).AddComponent<TMP_Text>();
        t.text = text;
        return t;
    }

    static RectTransform Area(string name, GameObject parent, float width, float height)
    {
        // BoidsController takes its spawn spread from rect.width and rect.height, which in Unity
        // equal sizeDelta while the anchors coincide, as they do by default.
        var area = (RectTransform)Child(name, parent).transform;
        area.sizeDelta = new Vector2(width, height);
        return area;
    }

    /// <summary>
    /// Three targets (left of, right of and above the origin) match the labels A, B and C by index.
    /// Each builder gets a fresh list, so changing one scene's locations leaves the others alone.
    /// </summary>
    static List<Vector3> Locations() => new List<Vector3> { new Vector3(-100, 0, 0), new Vector3(100, 0, 0), new Vector3(0, 100, 0) };

    /// <summary>
    /// A two-key curve from start at time 0 to end at time length: Curve(1, 0, 40) falls from 1 to
    /// 0 over the same 40 units as maxRadiusRepulsion, and Curve(1, 1, 300) stays at 1.
    /// </summary>
    static AnimationCurve Curve(float start, float end, float length) => new AnimationCurve(new Keyframe(0, start), new Keyframe(length, end));
}
