/*
 * Keeps the chat entry objects under content in step with a list of entries. RedrawChat grows or
 * shrinks the children to the list's length, fills them with the entries in reverse order, and
 * rebuilds the layout. HyperChatController calls it and sets redrawNextFrame so Update rebuilds
 * the layout once more.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class MessageViewController : MonoBehaviour
{
    public RectTransform content;
    private GameObject chatEntryPrefab;
    private List<ChatEntry> messages = new List<ChatEntry>();
    public bool redrawNextFrame;
    public float pad;

    private void Start() {
        // Loaded in Start, so AddChat and RedrawChat must not run before Start.
        chatEntryPrefab = (GameObject) Resources.Load("Chat Entry");
    }

    // Update is called once per frame
    private void Update() {
        if (redrawNextFrame) {
            ForceRedraw();
            redrawNextFrame = false;
        }
    }

    public void AddChat(ChatEntry c, bool redraw = true) {
        messages.Add(c);
        GameObject e = Instantiate(chatEntryPrefab, content);
        ChatViewController cc = e.GetComponent<ChatViewController>();
        cc.SetChatMessage(c);
        if (redraw) {
            ForceRedraw();
        }
    }

    public void ForceRedraw() {
        LayoutRebuilder.ForceRebuildLayoutImmediate(transform as RectTransform);
    }

    public void ClearChat() {
        foreach (Transform child in content) {
            Destroy(child.gameObject);
        }
    }

    public void RedrawChat(List<ChatEntry> entries) {
        // Adds chats to view port
        ChatEntry blankChatEntry = new ChatEntry();
        blankChatEntry.user = new User();
        // New children start blank and are filled by the loop below.
        int missing = entries.Count - content.childCount;
        for (int i = 0; i < missing; i++) {
            AddChat(blankChatEntry, false);
        }
        // Shortens children
        for (int i = 0; i < content.childCount - entries.Count; i++) {
            Destroy(content.GetChild(content.childCount - 1 - i).gameObject);
        }
        // Children scheduled for destruction this frame are still found, so cs can be longer than
        // entries. The loop below stops at the shorter of the two.
        ChatViewController[] cs = content.GetComponentsInChildren<ChatViewController>();
        for (int i = 0; i < Mathf.Min(cs.Length, entries.Count); i++) {
            try {
                // Child i shows entries[Count - 1 - i]. With 3 entries, the first child shows the
                // last entry.
                cs[i].SetChatMessage(entries[entries.Count - i - 1]);
                cs[i].SetWidth(content.rect.width - pad);
            }
            catch {
                Debug.LogError($"Error: index out of range. But why? {cs.Length} {i} {entries.Count}");
                cs[i].SetWidth(content.rect.width - pad);
            }
        }
        ForceRedraw();
    }
}
