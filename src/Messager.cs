using UnityEngine;
using Mirror;

public class Messager : MonoBehaviour {
    public struct ChatEntryMessage : NetworkMessage {
        public User user;
        public ChatEntry chatEntry;
    }

    public struct UserLoginMessage : NetworkMessage {
        public User user;
    }

    /// <summary>
    /// Sends a message to the server with the attached user information.
    /// </summary>
    /// <param name="u">User to identify connection.</param>
    public void SendUserLogin(User u) {
        UserLoginMessage msg = new UserLoginMessage() {
            user = u
        };
        // The reliable channel, so the message arrives in order and is not dropped.
        NetworkClient.Send(msg, Channels.Reliable);
        Debug.Log($"UserLogin sent: {msg}");
    }

    /// <summary>
    /// Sends a message to the server with the attached user and chat entry.
    /// Server will map provided user to its connection, but provided user is used for labeling chat entry.
    /// </summary>
    /// <param name="u">User to label chat entry.</param>
    /// <param name="c">Entry to send to server.</param>
    public void SendUserLogin(User u, ChatEntry c) {
        ChatEntryMessage msg = new ChatEntryMessage() {
            user = u,
            chatEntry = c
        };
        NetworkClient.Send(msg, Channels.Reliable);
        Debug.Log($"Chat Message sent: {msg}");
    }
}
