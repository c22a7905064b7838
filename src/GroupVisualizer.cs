/*
 * Runs a small 2D force simulation that moves one UI image per user around a visualization area.
 * Agents are rebuilt in a batch when init is set, or added and removed one at a time through
 * AddAgent and RemoveAgent. Each frame ApplyForces pushes every Rigidbody2D toward a drifting
 * target, applies a force from each nearby neighbour, and adds a force at right angles to the
 * target. agents and agentAnswers are parallel lists: index i in each describes the same agent,
 * and GetAgentCenter relies on this to pick a breakout location.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using UnityEngine.UI;
using System;

/// <summary>
/// Parameters tuned in the inspector. Each curve is sampled at distance times its radius scale, so
/// the scale sets how far along the curve a given distance lands.
/// </summary>
[Serializable]
public class GroupVisualizerSettings {
    [Header("Sim Behavior")]
    public bool breakout;
    /// <summary>
    /// AddAgent draws each agent's index into this list uniformly from 0 to Count minus one.
    /// </summary>
    public List<Vector3> locations;
    public List<string> labels;
    [SerializeField]
    public Color userColor, standardColor;

    [Header("Rigidbody Settings")]
    public float damping;

    [Header("Force Center Settings")]
    public float forceCenter;
    public AnimationCurve forceCenter_;
    public float forceCenterRadiusScale;
    public bool useCenterCurve;

    [Header("Force Repulsion Settings")]
    public float forceRepulsion;
    public float maxRadiusRepulsion;
    public AnimationCurve forceRepulsion_;
    public float forceRepulsionRadiusScale;
    public bool useRepulsionCurve;

    [Header("Jitter Settings")]
    public float centerMovementRate;
    /// <summary>
    /// Scales Perlin noise output, which runs from 0 to 1, so the shared center wanders from the
    /// origin up to this value on each axis.
    /// </summary>
    public float centerMovementMaxDist;
    public float individualMovementRate;
    public float individualDist;

    [Header("Rotational Settings")]
    public float rotationRate;

    [Header("Sim Settings")]
    public int numBrains;
    public RectTransform spawnArea;
    public RectTransform visualizationArea;
    public GameObject agentPrefab;
    public float gizmoScale = 1f;
}

/// <summary>
/// Links a spawned rigidbody to the user it represents.
/// </summary>
public class Agent {
    public Rigidbody2D rb;
    public User user;
    public int answer;
}

public class GroupVisualizer : MonoBehaviour {
    public bool init;
    /// <summary>
    /// Set in Start so HyperChatController can add and remove agents when users connect and
    /// disconnect.
    /// </summary>
    public static GroupVisualizer instance;
    public GroupVisualizerSettings settings;
    /// <summary>
    /// Parallel to agents by index. Each value selects the breakout location for the agent at the
    /// same position.
    /// </summary>
    public List<int> agentAnswers;

    // References/Visuals
    private GameObject agentPrefab;
    private List<Agent> agents = new List<Agent>();

    // States/Runtime Variables
    private Vector3 center;

    void Start() {
        instance = this;

        agentPrefab = settings.agentPrefab;
    }

    void Update() {
        // init acts as a one-shot trigger. It is cleared before the rebuild, so the rebuild runs
        // once per set.
        if (init) {
            init = false;
            ClearAgents();
            CreateAgents();
        }
        ApplyForces();
    }

    void ClearAgents() {
        foreach (Agent a in agents) {
            Destroy(a.rb.gameObject);
        }
        agents.Clear();
        // Cleared together with agents to keep the two lists aligned.
        agentAnswers.Clear();
    }

    void CreateAgents() {
        for (int i = 0; i < settings.numBrains; i++) {
            // Slots after the first get generated users named by their index. Slot 0 uses the
            // controller's local user, which AddAgent colours with userColor.
            User fakeUser = new User($"U: {i}", Color.white, UserType.Standard);
            if (i == 0) {
                fakeUser = HyperChatController.instance.localUser;
            }
            AddAgent(fakeUser);
        }
    }

    public void RemoveAgent(User u) {
        // First throws if no agent has this user's ID. The index is read before removing from
        // agents, so the matching answer comes out of the parallel list.
        Agent agent = agents.Where(o => o.user.uniqueID == u.uniqueID).First();
        Destroy(agent.rb.gameObject);
        agentAnswers.RemoveAt(agents.IndexOf(agent));
        agents.Remove(agent);
    }

    public void AddAgent(User u) {
        agentPrefab = settings.agentPrefab;
        // Parented to the visualization area, so the localPosition set below is relative to it.
        GameObject agent = GameObject.Instantiate(agentPrefab, settings.visualizationArea);
        // Place agent
        Vector3 position = settings.spawnArea.localPosition + new Vector3(
            UnityEngine.Random.Range(0f, settings.spawnArea.rect.width) - settings.spawnArea.rect.width / 2,
            UnityEngine.Random.Range(0f, settings.spawnArea.rect.height) - settings.spawnArea.rect.height / 2,
            0
        );
        // The position is a uniform random point inside the spawn rect, offset from its centre by
        // up to half its width and half its height.
        agent.transform.localPosition = position;
        // Edit color
        agent.GetComponent<Image>().color = HyperChatController.instance.localUser.uniqueID == u.uniqueID ? settings.userColor : settings.standardColor;
        // Create Agent and add to list
        Rigidbody2D rb = agent.GetComponent<Rigidbody2D>();
        // Drag is also reassigned every frame in ApplyForces, so inspector changes reach bodies
        // that already exist.
        rb.drag = settings.damping;
        Agent newAgent = new Agent();
        newAgent.user = u;
        newAgent.rb = rb;
        newAgent.answer = 0;
        agents.Add(newAgent);
        // Appended together with the agent so both lists keep the same indexes.
        agentAnswers.Add(UnityEngine.Random.Range(0, settings.locations.Count));
    }

    void ApplyForces() {
        // Each axis samples noise along one coordinate with the other fixed at 0. This gives
        // independent x and y drift between 0 and centerMovementMaxDist.
        center = settings.centerMovementMaxDist * new Vector2(
            Mathf.PerlinNoise(Time.time * settings.centerMovementRate, 0),
            Mathf.PerlinNoise(0, Time.time * settings.centerMovementRate)
        );

        // AddForce accumulates the three forces, and the physics step applies them.
        foreach (var agent in agents.Select(o => o.rb)) {
            agent.AddForce(CalcCenterForce(agent));
            agent.AddForce(CalcAvoidForce(agent));
            agent.AddForce(CalcRotationForce(agent));
            agent.drag = settings.damping;
        }
    }

    Vector3 GetAgentCenter(Rigidbody2D r) {
        // A linear search finds the agent's index. The index also seeds the noise: for i = 3, x
        // samples at (t·rate, 3) and y at (3, t·rate), so each agent jitters differently.
        int i = agents.FindIndex(o => o.rb == r);
        Vector3 individualNoise = settings.individualDist * new Vector2(
                Mathf.PerlinNoise(Time.time * settings.individualMovementRate, i),
                Mathf.PerlinNoise(i, Time.time * settings.individualMovementRate));
        if (settings.breakout) {
            return settings.locations[agentAnswers[i]] + individualNoise;
        }
        else {
            return center + individualNoise;
        }
    }

    Vector2 CalcCenterForce(Rigidbody2D r) {
        // The force is the offset vector scaled by the curve. For example, an offset of length 4
        // with a radius scale of 0.5 samples the curve at 2.
        Vector2 direction = GetAgentCenter(r) - r.transform.localPosition;
        return direction * settings.forceCenter * settings.forceCenter_.Evaluate(direction.magnitude * settings.forceCenterRadiusScale);
    }

    Vector2 CalcRotationForce(Rigidbody2D r) {
        Vector2 direction = GetAgentCenter(r) - r.transform.localPosition;
        // Adding PI/2 to the offset's angle gives a direction at right angles to the line toward
        // the target. Strength grows with the square root of distance, so a distance of 9 gives 3
        // times rotationRate.
        float angle = Mathf.Atan2(direction[1], direction[0]);
        return Mathf.Sqrt(direction.magnitude) * settings.rotationRate * new Vector2(
            Mathf.Cos(angle + Mathf.PI / 2),
            Mathf.Sin(angle + Mathf.PI / 2));
    }

    /// <summary>
    /// Each term points from r toward a neighbour, so the sign of forceRepulsion times the curve
    /// value decides whether neighbours attract or repel. Only pairs closer than maxRadiusRepulsion
    /// count, and r itself is skipped.
    /// </summary>
    Vector2 CalcAvoidForce(Rigidbody2D r) {
        Vector2 force = new Vector2();
        foreach (Rigidbody2D a in agents.Select(o => o.rb)) {
            Vector2 direction = a.position - r.position;
            if (a != r && direction.magnitude < settings.maxRadiusRepulsion) {
                force +=
                    settings.forceRepulsion *
                    settings.forceRepulsion_.Evaluate(direction.magnitude * settings.forceRepulsionRadiusScale) *
                    direction.normalized;
            }
        }
        return force;
    }

    void OnDrawGizmos() {
        // Green, red and blue lines show the center, avoidance and rotation forces, scaled by
        // gizmoScale. They are recomputed here, not read from the last physics step.
        foreach (var agent in agents.Select(o => o.rb)) {
            Gizmos.color = Color.green;
            Gizmos.DrawLine(agent.position, agent.position + CalcCenterForce(agent) * settings.gizmoScale);
            Gizmos.color = Color.red;
            Gizmos.DrawLine(agent.position, agent.position + CalcAvoidForce(agent) * settings.gizmoScale);
            Gizmos.color = Color.blue;
            Gizmos.DrawLine(agent.position, agent.position + CalcRotationForce(agent) * settings.gizmoScale);
        }
    }
}
