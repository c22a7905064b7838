/*
 * Spawns UI agents with Rigidbody2D bodies at random points inside a RectTransform and steers them
 * each frame by adding three forces to their velocity: a capped pull toward a target point, a push
 * away from close neighbours, and a pull toward the mean velocity of agents facing a similar way.
 * Each agent also turns toward its velocity at a capped rate and gets a push along its own up and
 * right axes. The agents and agentAnswers lists are filled in the same order, so an agent's list
 * index picks its target from settings.locations when breakout is on; otherwise all agents share
 * the center field. OnDrawGizmos recomputes the same forces to draw them.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using Firebase.Database;

/// <summary>
/// Inspector-edited tuning values read by BoidsController every frame; the Range attributes hold
/// the three rate fields between 0 and 1 in the editor.
/// </summary>
[System.Serializable]
public class BoidsSettings
{
    [Header("Sim Behavior")]
    public bool breakout = false;
    /// <summary>
    /// Acts as a one-shot trigger: Update reassigns every target index and then sets this back to
    /// false.
    /// </summary>
    public bool randomizeLocations = false;
    /// <summary>
    /// Target points in the spawn area's local space, since GetAgentCenter compares them with each
    /// agent's transform.localPosition; agentAnswers stores indexes into this list.
    /// </summary>
    public List<Vector3> locations;
    public List<string> labels;

    [Header("Movement Settings")]
    public float movementSpeed;
    /// <summary>
    /// forwardContribution and turnBias scale a per-frame push along the agent's up and right axes,
    /// so agents keep moving even when the steering forces cancel.
    /// </summary>
    public float forwardContribution = 0f;
    public float turnBias = 0f;
    public float damping = 0.0f;
    /// <summary>
    /// Distance by which each agent's target is shifted sideways, perpendicular to the line from
    /// the target to the agent, which bends the pull into circling.
    /// </summary>
    public float centerBias;
    /// <summary>
    /// Largest turn in degrees applied to an agent in one frame.
    /// </summary>
    public float maxRotation;

    [Header("Force Center Settings")]
    [Range(0, 1)]
    public float centerForce;
    /// <summary>
    /// Caps the center pull's magnitude before it is multiplied by movementSpeed.
    /// </summary>
    public float maxCenterForce;

    [Header("Force Separation Settings")]
    [Range(0, 1)]
    public float separationRate;
    public float separationRadius;

    [Header("Force Alignment Settings")]
    [Range(0, 1)]
    public float alignmentRate;
    /// <summary>
    /// Compared with the distance between two agents' unit up vectors, not their positions, so
    /// useful values lie from 0 (same facing) to 2 (opposite facing).
    /// </summary>
    public float alignmentRadius;

    [Header("Sim Settings")]
    public int numBrains;
    public RectTransform spawnArea;
    public GameObject agentPrefab;

    public float gizmoScale = 1f;
}

public class BoidsController : MonoBehaviour {

    public BoidsSettings settings;
    /// <summary>
    /// One index into settings.locations per agent, kept in the same order as agents.
    /// </summary>
    public List<int> agentAnswers;

    private List<Rigidbody2D> agents = new List<Rigidbody2D>();

    private GameObject agentPrefab;
    Vector3 center;

    // Start is called before the first frame update
    void Start()
    {
        CreateAgents();
    }

    /// <summary>
    /// Agents are parented to spawnArea and placed within a rect-sized box around its local origin;
    /// a 400-wide area gives x between -200 and 200.
    /// </summary>
    void CreateAgents()
    {
        agentPrefab = settings.agentPrefab;

        for (int i = 0; i < settings.numBrains; i++)
        {
            GameObject newAgent = Instantiate(agentPrefab, settings.spawnArea);
            Vector3 randomLoc =
                new Vector3(Random.Range(0f, settings.spawnArea.rect.width) - (settings.spawnArea.rect.width / 2),
                            Random.Range(0f, settings.spawnArea.rect.height) - (settings.spawnArea.rect.height / 2), 0);
            newAgent.transform.localPosition = randomLoc;
            newAgent.GetComponent<Image>().color = new Color(Random.Range(0f, 1f), Random.Range(0f, 1f), Random.Range(0f, 1f));
            Rigidbody2D newRigidbody = newAgent.GetComponent<Rigidbody2D>();
            // The int overload excludes the upper bound, so start angles are whole degrees from 0
            // to 359.
            newRigidbody.SetRotation(Random.Range(0, 360));
            agents.Add(newRigidbody);
            agentAnswers.Add(Random.Range(0, settings.locations.Count));
        }
    }

    /// <summary>
    /// Regenerates numBrains indexes, so it assumes numBrains still equals the number of agents
    /// created in Start.
    /// </summary>
    void RandomizeLocations()
    {
        agentAnswers.Clear();
        for (int i = 0; i < settings.numBrains; i++)
        {
            agentAnswers.Add(Random.Range(0, settings.locations.Count));
        }
    }

    // Update is called once per frame
    void Update()
    {
        // Forces are added per frame without Time.deltaTime, so the settings act as per-frame
        // amounts.
        foreach (Rigidbody2D agent in agents)
        {
            Vector2 forceToAdd = CalcCenterForce(agent);
            forceToAdd += CalcSeparationForce(agent);
            forceToAdd += CalcAlignmentForce(agent);

            // add force to agent
            agent.velocity += forceToAdd * settings.movementSpeed;
            agent.drag = settings.damping;
            // Atan2 gives the velocity heading from the +x axis; subtracting 90 matches
            // Rigidbody2D rotation, where 0 faces up. DeltaAngle returns the signed shortest turn:
            // rotation 10 with velocity pointing left gives a target of 90 and a difference of 80,
            // which a maxRotation of 5 clamps to 5.
            float rotationDif = Mathf.DeltaAngle(agent.rotation, Mathf.Atan2(agent.velocity.y, agent.velocity.x) * Mathf.Rad2Deg - 90);
            agent.rotation += Mathf.Clamp(rotationDif, -settings.maxRotation, settings.maxRotation);

            // add travel factor to force
            Vector2 forwardForce =
                (agent.transform.up * settings.forwardContribution) +
                (agent.transform.right * settings.turnBias);
            agent.velocity += forwardForce * settings.movementSpeed;
        }

        if(settings.randomizeLocations)
        {
            RandomizeLocations();
            settings.randomizeLocations = false;
        }
    }

    /// <summary>
    /// FindIndex scans the list, so each call costs time linear in the agent count. The target is
    /// offset by centerBias along the direction from target to agent rotated 90 degrees
    /// counterclockwise: an agent at (10,0) with target (0,0) gets the target (0, centerBias). An
    /// agent exactly on its target has a zero direction, Atan2(0,0) is 0, and the offset is again
    /// (0, centerBias).
    /// </summary>
    Vector3 GetAgentCenter(Rigidbody2D r)
    {
        int index = agents.FindIndex(o => o == r);
        Vector2 agentCenter;
        if (settings.breakout)
        {
            agentCenter = settings.locations[agentAnswers[index]];
        }
        else
        {
            agentCenter = center;
        }

        Vector2 direction = (Vector2)r.transform.localPosition - agentCenter;

        direction = direction.normalized;

        float angleBetween = Mathf.Atan2(direction.y, direction.x) + Mathf.PI / 2;
        agentCenter += new Vector2(Mathf.Cos(angleBetween), Mathf.Sin(angleBetween)) * settings.centerBias;

        return agentCenter;
    }

    Vector2 CalcCenterForce(Rigidbody2D r)
    {
        // For example, a gap of (30,40) with centerForce 0.5 gives (15,20), magnitude 25; with
        // maxCenterForce 10 the result is (0.6,0.8)×10 = (6,8).
        Vector2 centerForce = (Vector2)(GetAgentCenter(r) - r.transform.localPosition) * settings.centerForce;

        float mag = Mathf.Min(settings.maxCenterForce, centerForce.magnitude);

        return (centerForce.normalized * mag);
    }

    /// <summary>
    /// Sums unit vectors toward every other agent within separationRadius and negates the total, so
    /// each close neighbour pushes equally hard whatever its distance. An agent at the same
    /// position gives a zero vector and adds nothing.
    /// </summary>
    Vector2 CalcSeparationForce(Rigidbody2D r)
    {
        Vector2 separationForce = new Vector2();
        foreach (Rigidbody2D agent in agents)
        {
            // add a repulsion force
            Vector2 delta = agent.position - r.position;
            if (agent != r)
            {
                if (delta.magnitude < settings.separationRadius)
                {
                    separationForce += (delta.normalized);
                }
            }
        }
        return -separationForce * settings.separationRate;
    }

    /// <summary>
    /// Averages the velocities of agents whose facing differs by less than alignmentRadius and
    /// steers toward that mean. For example, neighbours moving at (2,0) and (0,2) give a mean of
    /// (1,1); with its own velocity (0,0) and a rate of 0.5, the result is (0.5,0.5).
    /// </summary>
    Vector2 CalcAlignmentForce(Rigidbody2D r)
    {
        Vector2 alignmentForce = new Vector2();
        int numAgents = 0;
        foreach (Rigidbody2D agent in agents)
        {
            Vector2 delta = agent.transform.up - r.transform.up;
            if (agent != r)
            {
                if (delta.magnitude < settings.alignmentRadius)
                {
                    alignmentForce += agent.velocity;
                    numAgents += 1;
                }
            }
        }
        // With no qualifying neighbours this returns zero and avoids dividing by numAgents.
        if (numAgents == 0)
        {
            return Vector2.zero;
        }
        return ((alignmentForce / numAgents) - r.velocity) * settings.alignmentRate;
    }

    // get a vector2 point in the direction from the rotation / Z roation angle
    Vector2 VFwdFromRotation(float rotation)
    {
        rotation += 90f;
        return new Vector2(Mathf.Cos(rotation * Mathf.Deg2Rad), Mathf.Sin(rotation * Mathf.Deg2Rad));
    }

    /// <summary>
    /// The agents list is only filled in Start, so nothing is drawn until play begins.
    /// </summary>
    void OnDrawGizmos()
    {
        foreach (Rigidbody2D agent in agents)
        {
            // white ray shows the angle the agent is headed
            Gizmos.color = Color.white;
            Gizmos.DrawLine(agent.position, agent.position + (Vector2)agent.transform.up * settings.gizmoScale);

            // green line shows center force;
            Gizmos.color = Color.green;
            Gizmos.DrawLine(agent.position, agent.position + CalcCenterForce(agent) * settings.gizmoScale);
            // Places the target marker by adding spawnArea's world position to the local target
            // point.
            Gizmos.DrawSphere(settings.spawnArea.transform.position + GetAgentCenter(agent), 5);

            // red line shows alignment force
            Gizmos.color = Color.red;
            Gizmos.DrawLine(agent.position, agent.position + CalcAlignmentForce(agent) * settings.gizmoScale);
            Gizmos.color = new Vector4(1, 0, 0, 0.1f);
            Gizmos.DrawSphere(agent.position, settings.alignmentRadius);

            // blue line shows separation force
            Gizmos.color = Color.blue;
            Gizmos.DrawLine(agent.position, agent.position + CalcSeparationForce(agent) * settings.gizmoScale);
            Gizmos.color = new Vector4(0, 0, 1, 0.1f);
            Gizmos.DrawSphere(agent.position, settings.separationRadius);
        }
    }
}
