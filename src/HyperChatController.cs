/*
 * Drives the local player's chat screen once Init has been called with a user. Each frame it
 * checks for Enter, sending chat entries or moderator commands through the local Player. It then
 * rebuilds the visible chat, user list, room name, timer, round and topic from the shared
 * GameStateInterface. It also forwards user connect and disconnect events to GroupVisualizer.
 */
using System.Collections.Generic;
using System.Linq;
using Mirror;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class HyperChatController : MonoBehaviour
{

    [Header("Variables")]
    public bool ready;
    /// <summary>
    /// The entries last handed to the message view, compared each frame to skip redraws.
    /// </summary>
    private List<ChatEntry> lastDrawnEntries = new List<ChatEntry>();
    public static HyperChatController instance;

    [Header("References")]
    public TMP_InputField inputField;
    public TMP_Text roomName;
    public TMP_Text timer;
    public TMP_Text round;
    public TMP_Text topic;
    public Player localPlayer;

    private MessageViewController messageViewController;
    private UserListController userListController;
    public User userBackup;
    /// <summary>
    /// Refreshed from GameStateInterface.userLookup by the local player's connection ID before each
    /// submit and redraw, so room and role are current.
    /// </summary>
    public User localUser;

    void Start() {
        instance = this;

        userListController = GetComponentInChildren<UserListController>();
        messageViewController = GetComponentInChildren<MessageViewController>();
    }

    void Update() {
        //Simple, just checks for input and updates display
        if (ready) {
            // Nothing here runs until Init sets ready.
            HandleInput();
            MaybeUpdateDisplay();
        }
    }

    public void Init(User u) {
        Debug.Log($"{localPlayer}, {u}");
        // Registers the user on the server through the player's command, then enables per-frame
        // input and drawing. userBackup keeps the user that was passed in.
        localPlayer.CmdSetUser(u);
        Debug.Log("Connection set: " + u.username);
        ready = true;
        userBackup = u;
    }

    private void SubmitChat() {
        localUser = GameStateInterface.instance.userLookup[localPlayer.connectionID];
        // Text starting with a slash goes to HandleModCommand only for moderators. From anyone
        // else it is sent as ordinary chat.
        if (inputField.text.StartsWith("/") && localUser.userType == UserType.Moderator) {
            localPlayer.HandleModCommand(inputField.text);
        }
        else {
            string s = inputField.text.Trim();
            if (s.Length > 0) {
                // Blank or whitespace-only input is dropped. Kept entries are tagged with the
                // sender's current room.
                ChatEntry c = new ChatEntry(s, localUser, localUser.room, false);
                localPlayer.CmdSendChatEntry(c);
            }
        }
        // The box is cleared and refocused in every case, including dropped input.
        ResetChatBox();
    }

    void ResetChatBox() {
        inputField.text = "";
        inputField.Select();
        inputField.ActivateInputField();
    }

    void HandleInput() {
        // Don't submit on enter key if they're holding shift to submit multi line
        if (Input.GetKeyDown(KeyCode.Return) & inputField.text.Length > 0 && !Input.GetKey(KeyCode.LeftShift)) {
            SubmitChat();
        }
    }

    void MaybeUpdateDisplay() {
        // Both checks guard RedrawChat, which reads the singleton and the player's connection ID.
        if (GameStateInterface.instance != null && localPlayer != null) {
            RedrawChat();
        }
        else {
            Debug.Log("GameStateInterface not found");
        }
    }

    public void MaybeLogTyping(string s) {
        bool isTyping = s.Length > 0;
        // Only a change in typing state reaches the server: one command on the first keystroke and
        // one when the box empties, not one per edit.
        if (isTyping != localPlayer.user.isTyping) {
            localPlayer.user.isTyping = isTyping;
            localPlayer.CmdSetTyping(isTyping);
        }
    }

    public void RedrawChat() {
        // Get data from GameStateInterface
        localUser = GameStateInterface.instance.userLookup[localPlayer.connectionID];
        // Keeps entries for the local user's room and hides mod-only ones from non-moderators. The
        // next line then keeps the last 250.
        List<ChatEntry> chat = GameStateInterface.instance.chatLog.Where(o => o.room == localUser.room && (!o.modOnly || localUser.userType == UserType.Moderator)).ToList();
        chat = GameStateInterface.GetLastChatEntries(chat, 250);

        // Check if redraw is necessary
        if (!chat.SequenceEqual(lastDrawnEntries) || messageViewController.content.childCount != chat.Count || Time.frameCount % 10 == 0) {
            // This is the same list object the typing notice is appended to below, so the stored
            // snapshot includes that notice.
            lastDrawnEntries = chat;
            // Add typing notice for other users in the room
            int usersTyping = GameStateInterface.instance.userLookup.Where(o => o.Value.isTyping && o.Value.room == localUser.room && o.Value.uniqueID != localUser.uniqueID).Select(o => o.Value).ToList().Count;
            if (usersTyping > 0) {
                // For example, 1 gives "1 other person is typing..." and 3 gives "3 other people
                // are typing...".
                string text = $"{usersTyping} other {(usersTyping > 1 ? "people are" : "person is")} typing...";
                // The notice uses a transparent System user and goes only to the view, not into
                // the chat log.
                chat.Add(new ChatEntry(text, new User("", new Color(0, 0, 0, 0), UserType.System), localUser.room));
            }

            messageViewController.RedrawChat(chat);
            // Also makes the view rebuild its layout once more on its next Update.
            messageViewController.redrawNextFrame = true;
        }

        // Send the room's users to the user list controller
        List<User> userList = GameStateInterface.instance.GetUserList().Where(o => o.room == localUser.room).ToList();
        userListController.SetUsernames(userList, localUser);
        // Room 0 is labelled the global room, and other rooms are labelled by number.
        roomName.text = (localUser.room == 0) ? "Global Room" : $"ThinkTank {localUser.room}";
        // Send other data
        timer.text = Timer.FormatTimeAsClock(GameStateInterface.instance.secondsLeft);
        // The timer turns red when fewer than 10 seconds remain.
        if (GameStateInterface.instance.secondsLeft < 10) {
            timer.color = Color.red;
        }
        else {
            timer.color = Color.black;
        }
        // round is zero-based, so it is shown plus one.
        round.text = $"Round: {GameStateInterface.instance.round + 1}";
        topic.text = GameStateInterface.instance.title;
    }

    public void OnUserConnect(User u) {
        // Needs GroupVisualizer.instance, which that component sets in its Start.
        GroupVisualizer.instance.AddAgent(u);
    }

    public void OnUserDisconnect(User u) {
        GroupVisualizer.instance.RemoveAgent(u);
    }
}
