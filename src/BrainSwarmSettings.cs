/*
 * Inspector-edited parameters for BrainSwarmController's spawning, target pull, repulsion, Perlin
 * jitter and orbit forces.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class BrainSwarmSettings 
{
    [Header("Sim Behavior")]
    public bool breakout = false;
    public List<Vector3> locations;
    public List<string> labels;

    [Header("Force Center Settings")]
    public float forceCenter;
    /// <summary>
    /// Sampled at distance times forceCenterRadiusScale, and only when useCenterCurve is set; its
    /// output multiplies the linear pull.
    /// </summary>
    public AnimationCurve forceCenter_;
    public float forceCenterRadiusScale;
    public bool useCenterCurve = false;

    [Header("Force Repulsion Settings")]
    public float forceRepulsion;
    /// <summary>
    /// Limits which neighbours count, measured in Rigidbody2D position units, whether or not the
    /// curve is used.
    /// </summary>
    public float maxRadiusRepulsion;
    public AnimationCurve forceRepulsion_;
    public float forceRepulsionRadiusScale;
    public bool useRepulsionCurve = false;

    [Header("Jitter Settings")]
    public float centerMovementRate;
    /// <summary>
    /// centerMovementMaxDist and individualDist scale the 0 to 1 Perlin output into distances.
    /// </summary>
    public float centerMovementMaxDist;
    public float individualMovementRate;
    public float individualDist;

    [Header("Rotational Settings")]
    public float rotationRate;

    [Header("Sim Settings")]
    public int numBrains;
    public RectTransform spawnArea;
    public GameObject agentPrefab;

    public float gizmoScale = 1f;
}
