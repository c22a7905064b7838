/*
 * Holds one chat participant: name, role, room, typing flag, and colour stored as a four-float
 * RGBA array. AssignUniqueID gives a random numeric string ID and a random opaque colour.
 */
using UnityEngine;
using Mirror;

public enum UserType { Standard, Moderator, System }

[System.Serializable]
public class User
{

    public User()
    {

    }

    public User(string username, Color color, UserType userType)
    {
        this.username = username;
        this.userType = userType;
        SetColor(color);
    }

    public string uniqueID;

    [Header("Settings")]
    public string username = "";
    public UserType userType = UserType.Standard;
    public float[] color;

    [Header("Variable Readout")]
    public int room;
    public bool isTyping;

    public void AssignUniqueID()
    {

        // The int overload of Random.Range excludes its maximum, so the ID is any integer from
        // int.MinValue to int.MaxValue minus one, written as decimal text.
        uniqueID = UnityEngine.Random.Range(int.MinValue, int.MaxValue).ToString();

        // The three-argument Color constructor sets alpha to 1, so the random colour is always
        // opaque.
        Color c = new Color(UnityEngine.Random.Range(0f, 1f), UnityEngine.Random.Range(0f, 1f), UnityEngine.Random.Range(0f, 1f));
        SetColor(c);

    }

    public void SetColor(Color c)
    {
        color = new float[] { c.r, c.g, c.b, c.a };
    }

    public Color GetColor()
    {
        // A null array yields black; otherwise the array needs at least four entries, in r, g, b,
        // a order.
        if (color != null)
        {
            return new Color(color[0], color[1], color[2], color[3]);
        }

        return Color.black;
    }

}
