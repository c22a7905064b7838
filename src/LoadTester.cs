/*
 * Floods the server with test chat entries from the local client. Update first waits until the
 * GameStateInterface clone and the local Player exist. After that, each frame sends a burst of
 * random length: the loop stops when a random draw falls below likelihoodToEnd. With
 * likelihoodToEnd at 0.5, a frame sends no message half the time and exactly one a quarter of the
 * time.
 */
using UnityEngine;

public class LoadTester : MonoBehaviour
{
    [Range(0.05f, 1f)]
    public float likelihoodToEnd = 0.5f;
    [Range(1, 5)]
    public int rooms = 1;
    public int numMessagesSubmitted;
    private GameStateInterface gameState;
    private Player player;
    public User user;

    private void Start() {
        user = new User();
        user.AssignUniqueID();
        user.username = "Load Tester + ";
    }

    private void FindGameState() {
        Debug.Log("Searching For GameState");
        // Found by its spawned clone name, so this succeeds only after the server has spawned the
        // object.
        var possibleGS = GameObject.Find("GameStateInterface(Clone)");
        if (possibleGS != null) {
            gameState = possibleGS.GetComponent<GameStateInterface>();
            Debug.Log("Found GameState");
        }
    }

    private void FindPlayer() {
        Debug.Log("Searching For Player");
        var existingPlayers = FindObjectsOfType<Player>();
        foreach (var p in existingPlayers) {
            if (p.isLocalPlayer) {
                player = p;
                // Takes over the local player with the test user and marks it inactive.
                player.user = user;
                player.inactive = true;
                Debug.Log("Found Player");
            }
        }
    }

    private bool GetEnd() {
        return UnityEngine.Random.Range(0f, 1f) < likelihoodToEnd;
    }

    private void SetNewUsername() {
        user.username = "Load Tester + " + numMessagesSubmitted;
    }

    private void SubmitData() {
        for (bool end = GetEnd(); !end; end = GetEnd()) {
            // Each entry goes to a random room from 0 to rooms minus one.
            ChatEntry c = new ChatEntry(string.Format("This is a test: {0} {1}", numMessagesSubmitted, UnityEngine.Random.Range(0f, 1f)), user, UnityEngine.Random.Range(0, rooms));
            Debug.Log("Submitting Data");
            player.CmdSendChatEntry(c);
            numMessagesSubmitted += 1;
        }
    }

    void Update() {
        if (gameState == null) {
            FindGameState();
            return;
        }
        if (player == null) {
            FindPlayer();
            return;
        }
        SubmitData();
    }
}
