/*
 * Spawns agents like BoidsController but moves them only through Rigidbody2D.AddForce: each frame
 * a spring pull toward a target, a repulsion term from nearby agents, and a sideways push that
 * makes agents orbit their target. The shared target wanders by Perlin noise over time, and each
 * agent's target adds its own Perlin offset keyed by its list index. As a result, the agents list,
 * agentAnswers and the noise tracks all depend on list order. Optional AnimationCurves in
 * BrainSwarmSettings reshape the center and repulsion forces by distance.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using Firebase.Database;

public class BrainSwarmController : MonoBehaviour {

    public BrainSwarmSettings settings;
    public List<int> agentAnswers;

    private List<Rigidbody2D> agents = new List<Rigidbody2D>();

    private GameObject agentPrefab;
    Vector3 center;

    // Start is called before the first frame update
    void Start()
    {
        CreateAgents();
    }

    void CreateAgents()
    {
        agentPrefab = settings.agentPrefab;
        GameObject newAgent;
        for (int i = 0; i < settings.numBrains; i++)
        {
            newAgent = Instantiate(agentPrefab, settings.spawnArea);
            Vector3 randomLoc =
                new Vector3(Random.Range(0f, settings.spawnArea.rect.width) - (settings.spawnArea.rect.width / 2),
                            Random.Range(0f, settings.spawnArea.rect.height) - (settings.spawnArea.rect.height / 2), 0);
            newAgent.transform.localPosition = randomLoc;
            newAgent.GetComponent<Image>().color = new Color(Random.Range(0f, 1f), Random.Range(0f, 1f), Random.Range(0f, 1f));
            agents.Add(newAgent.GetComponent<Rigidbody2D>());
            // One target index per agent, kept in the same order as agents.
            agentAnswers.Add(Random.Range(0, settings.locations.Count));
        }
    }

    void Update()
    {
        // PerlinNoise returns values of about 0 to 1, so the center wanders within a square from
        // the origin to centerMovementMaxDist on each axis; with 100 that is roughly 0 to 100 on x
        // and y.
        Vector2 pos = settings.centerMovementMaxDist * (new Vector2(Mathf.PerlinNoise(Time.time * (settings.centerMovementRate), 0), Mathf.PerlinNoise(0, Time.time * (settings.centerMovementRate))));
        center = pos;

        foreach (Rigidbody2D agent in agents)
        {
            // add center and repulsion forces
            agent.AddForce(CalcCenterForce(agent));
            agent.AddForce(CalcAvoidForce(agent));
            agent.AddForce(CalcRotationForce(agent));
        }
    }

    Vector3 GetAgentCenter(Rigidbody2D r)
    {
        int index = agents.FindIndex(o => o == r);
        // The agent's index serves as the second noise coordinate, which gives each agent its own
        // wobble track.
        Vector2 pos = settings.individualDist * (new Vector2(Mathf.PerlinNoise(Time.time * (settings.individualMovementRate), index), Mathf.PerlinNoise(index, Time.time * (settings.individualMovementRate))));
        if (settings.breakout)
        {
            return settings.locations[agentAnswers[index]] + (Vector3)pos;
        }
        return center + (Vector3)pos;
    }

    Vector2 CalcCenterForce(Rigidbody2D r)
    {
        Vector2 toTarget = GetAgentCenter(r) - r.transform.localPosition;
        Vector2 forceVector;
        if(settings.useCenterCurve)
        {
            // The curve is sampled at distance times forceCenterRadiusScale and multiplies the
            // linear spring; a distance of 50 with a scale of 0.01 samples the curve at 0.5.
            forceVector = toTarget * (settings.forceCenter) * settings.forceCenter_.Evaluate(toTarget.magnitude * settings.forceCenterRadiusScale);
        }
        else
        {
            forceVector = toTarget * (settings.forceCenter);
        }
        return forceVector;
    }

    Vector2 CalcRotationForce(Rigidbody2D r)
    {
        // get angle for tangential force
        Vector2 toTarget = GetAgentCenter(r) - r.transform.localPosition;
        // Adding pi/2 turns the direction to the target 90 degrees counterclockwise. The magnitude
        // grows with the square root of the distance: a distance of 100 with rotationRate 2 gives
        // 20.
        float angleBetween = Mathf.Atan2(toTarget[1], toTarget[0]);
        // add movement perpendicular, so the agent starts to orbit around the goal
        return Mathf.Sqrt(toTarget.magnitude) * (settings.rotationRate) * new Vector2(Mathf.Cos(angleBetween + (Mathf.PI / 2)), Mathf.Sin(angleBetween + (Mathf.PI / 2)));
    }

    /// <summary>
    /// Each term points along delta, from r toward the neighbour, scaled by forceRepulsion, so the
    /// sign of forceRepulsion sets whether nearby agents are pushed apart or drawn together.
    /// </summary>
    Vector2 CalcAvoidForce(Rigidbody2D r)
    {
        Vector2 repulsionForce = new Vector2();
        foreach (Rigidbody2D agent in agents)
        {
            // add a repulsion force
            Vector2 delta = agent.position - r.position;
            if(agent != r && delta.magnitude < (settings.maxRadiusRepulsion))
            {
                if(settings.useRepulsionCurve)
                {
                    repulsionForce += (settings.forceRepulsion * settings.forceRepulsion_.Evaluate(delta.magnitude * settings.forceRepulsionRadiusScale)) * delta.normalized;
                }
                else
                {
                    // Strength falls off as one over distance: a distance of 2 with forceRepulsion
                    // 10 gives 5.
                    repulsionForce += (1 / delta.magnitude) * settings.forceRepulsion * delta.normalized;
                }
            }
        }
        return repulsionForce;
    }

    /// <summary>
    /// Green, red and blue lines show the center, repulsion and orbit forces, scaled by gizmoScale.
    /// </summary>
    void OnDrawGizmos()
    {
        foreach (Rigidbody2D agent in agents)
        {
            Gizmos.color = Color.green;
            Gizmos.DrawLine(agent.position, agent.position + CalcCenterForce(agent) * settings.gizmoScale);

            Gizmos.color = Color.red;
            Gizmos.DrawLine(agent.position, agent.position + CalcAvoidForce(agent) * settings.gizmoScale);

            Gizmos.color = Color.blue;
            Gizmos.DrawLine(agent.position, agent.position + CalcRotationForce(agent) * settings.gizmoScale);
        }
    }
}
