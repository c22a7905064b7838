/*
 * Watches the Mirror client connection each frame, drives an Animator's Connected flag and a
 * status label, and restarts the client on a timer after a disconnect. Timer measures elapsed time
 * from the Time.time at which it was built. On reconnect, if HyperChatController was ready and had
 * a saved user, that user is passed back to Init on a later frame, once localPlayer exists.
 */
using UnityEngine;
using Mirror;

/// <summary>
/// Uses scaled game time, so it follows Time.timeScale.
/// </summary>
public class Timer
{
    float startTime;
    float numSeconds;

    public Timer(float _seconds)
    {
        startTime = Time.time;
        numSeconds = _seconds;
    }

    public float GetTimeElapsed()
    {
        return Time.time - startTime;
    }

    public float GetTimeRemaining()
    {
        return Mathf.Max(0, numSeconds - GetTimeElapsed());
    }

    public float GetPercentComplete()
    {
        // Not clamped, so the result passes 1 once the time runs out.
        return GetTimeElapsed() / numSeconds;
    }

    public bool IsFinished()
    {
        return GetTimeElapsed() > numSeconds;
    }

    /// <summary>
    /// For example, 125 seconds formats as "2:05".
    /// </summary>
    public static string FormatTimeAsClock(int tSeconds)
    {
        int minutes = tSeconds / 60;
        int seconds = tSeconds % 60;
        string secondsString = (seconds < 10) ? string.Format("0{0}", seconds) : string.Format("{0}", seconds);

        return string.Format("{0}:{1}", minutes, secondsString);
    }


}

public class ConnectingBarController : MonoBehaviour
{

    public float secondsBetweenConnectionAttempts;

    [SerializeField]
    private Timer timeToReconnect;

    [SerializeField]
    private bool connected;

    private Animator animator;
    private TMPro.TMP_Text statusText;
    private HyperChatController hyperChat;

    private bool setUserNextFrame = false;

    // Start is called before the first frame update
    void Start()
    {
        animator = GetComponent<Animator>();
        statusText = GetComponentInChildren<TMPro.TMP_Text>();
        // Only consulted while disconnected, so this first timer matters only if the client starts
        // out unconnected.
        timeToReconnect = new Timer(5f);
        // Requires a scene object named "App" that carries a HyperChatController.
        hyperChat = GameObject.Find("App").GetComponent<HyperChatController>();
    }

    // Update is called once per frame
    void Update()
    {
        MaybeSetUser();
        UpdateConnectionStatus();

        if (!connected && timeToReconnect != null)
        {
            MaybeReconnect();
        }

        UpdateStatusText();
    }

    void MaybeSetUser()
    {
        if(setUserNextFrame && hyperChat != null && hyperChat.localPlayer != null)
        {
            hyperChat.Init(hyperChat.userBackup);
            setUserNextFrame = false;
        }
    }


    bool IsConnectedToServer()
    {
        return NetworkClient.isConnected;
    }

    bool IsConnectingToServer()
    {
        return NetworkClient.isConnecting;
    }

    void UpdateConnectionStatus()
    {
        // Returning here keeps connect and disconnect handling from both running in the same
        // frame.
        if (IsConnectedToServer() && !connected)
        {
            OnConnect();

            return;
        }

        if(!IsConnectedToServer() && connected)
        {
            OnDisconnect();
        }
    }

    void OnConnect()
    {
        Debug.Log("Spawning Scene Objects in Connection Status Controller");

        connected = true;
        animator.SetBool("Connected", connected);

        // Sets a flag rather than calling Init directly, so MaybeSetUser can wait until
        // localPlayer exists.
        if(hyperChat.ready && hyperChat.userBackup != null)
        {
            setUserNextFrame = true;
        }
    }

    void OnDisconnect()
    {
        connected = false;
        animator.SetBool("Connected", connected);

        // The first retry waits only a quarter second; later retries use
        // secondsBetweenConnectionAttempts.
        timeToReconnect = new Timer(0.25f);
    }

    void MaybeReconnect()
    {
        // Skips StartClient while an attempt is already in progress.
        if(timeToReconnect.IsFinished() && !IsConnectingToServer())
        {
            // connect again
            timeToReconnect = new Timer(secondsBetweenConnectionAttempts);
            Reconnect();
        }
    }

    void Reconnect()
    {
        NetworkManager.singleton.StartClient();
    }

    void UpdateStatusText()
    {
        if (connected)
        {
            statusText.text = "Reconnected Successsfully!";
        }
        else if (IsConnectingToServer())
        {
            statusText.text = "Reconnecting...";
        }
        else if(timeToReconnect != null) {
            // Scales the remaining fraction of the current timer by
            // secondsBetweenConnectionAttempts: with 10 seconds between attempts and a timer 50%
            // done, it shows 5.
            statusText.text = string.Format("You've been disconnected!\nTrying to reconnect in {0} seconds...", Mathf.Ceil((1 - timeToReconnect.GetPercentComplete()) * secondsBetweenConnectionAttempts));
        }
    }
}
