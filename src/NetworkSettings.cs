/*
 * Picks the server address for the chosen deployment context in Awake and exposes it through a
 * static instance.
 */
using UnityEngine;

public enum NetworkContext { WhiteLabel, Prod, Demo }

public class NetworkSettings : MonoBehaviour
{
    [Header("Settings")]
    public NetworkContext context;

    public static NetworkSettings instance { get; private set; }
    public string ip;

    public void Awake() {
        instance = this;
        // A context matching none of these leaves ip as set in the inspector. WhiteLabel and Prod
        // use the same address.
        if (context == NetworkContext.WhiteLabel) {
            ip = "203.0.113.10";
        }
        else if (context == NetworkContext.Prod) {
            ip = "203.0.113.10";
        }
        else if (context == NetworkContext.Demo) {
            ip = "203.0.113.11";
        }
    }
}
