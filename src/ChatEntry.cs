/*
 * Serializable chat message record holding the text, the sender, and room, round and topic
 * numbers, with a constructor that fills text, sender, room and the mod-only flag.
 */
using System;


[System.Serializable]
public class ChatEntry
{
    public string message = "";
    public User user;
    public bool modOnly = true;

    public int room;
    public int round;
    public int topic;
    public float timestamp;

    public ChatEntry()
    {
    }

    /// <summary>
    /// The modOnly parameter defaults to false, while the field defaults to true, so the empty
    /// constructor yields a mod-only entry and this one does not.
    /// </summary>
    public ChatEntry(string message, User user, int room = 0, bool modOnly = false)
    {
        this.message = message;
        this.user = user;
        this.room = room;
        this.modOnly = modOnly;
    }
}
