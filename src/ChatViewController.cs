/*
 * Renders one ChatEntry as a user-colored image plus rich text, with the username in bold when it
 * is present, and lets its owner set the text width.
 */
using UnityEngine;
using System.Collections.Concurrent;
using UnityEngine.UI;
using TMPro;

public class ChatViewController : MonoBehaviour
{

    public Image userImage;
    public TMP_Text text;
    public RectTransform textRect;

    private ChatEntry chat;

    public void SetChatMessage(ChatEntry c)
    {
        this.chat = c;
        userImage.color = chat.user.GetColor();
        if (chat.user.username == "")
        {
            text.text = chat.message;
        }
        else
        {
            text.text = "<b>" + chat.user.username + ":</b> " + chat.message;
        }
        // Rebuilding the layout right away means any size read after this call already reflects
        // the new text.
        LayoutRebuilder.ForceRebuildLayoutImmediate(transform as RectTransform);
    }

    public void SetWidth(float f)
    {
        textRect.sizeDelta = new Vector2(f, textRect.sizeDelta.y);
    }
}
