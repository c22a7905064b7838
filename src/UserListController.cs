/*
 * Keeps a pool of "Username Entry" prefab instances the same size as the visible user list. It
 * writes each display name into an entry and tints the local user's entry differently. It also
 * updates a member count label.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using System.Linq;
using UnityEngine.UI;

public class UserListController : MonoBehaviour
{
    List<GameObject> objectList = new List<GameObject>();

    [Header("Readouts")]
    public List<string> usernames;

    [Header("Settings")]
    public Color yourUserColor;
    public Color otherUserColor;

    [Header("Resources")]
    public TMP_Text userCounter;
    public Transform usernameListContainer;
    GameObject usernamePrefab;

   

    // Start is called before the first frame update
    void Start()
    {
        // The prefab is loaded only here, so SetUsernames needs Start to have run first or it will
        // instantiate nothing usable.
        usernamePrefab = (GameObject)Resources.Load("Username Entry");
    }

    // Update is called once per frame
    void Update()
    {
        
    }

    public void SetUsernames(List<User> userList, User localUser)
    {

        // A non-Standard user gets " (mod)" appended, so moderator "Ann" shows as "Ann (mod)"; a
        // Standard user with no name maps to "" and is dropped next.
        usernames = userList.Select(o => o.username + (o.userType == UserType.Standard ? "" : " (mod)")).ToList();
        usernames.RemoveAll(o => o == "");
        // The same filter is applied to userList so that index i matches usernames[i]; a nameless
        // moderator stays in both as " (mod)".
        userList = userList.Where(o => !string.IsNullOrEmpty(o.username) || o.userType != UserType.Standard).ToList();

        UpdateNumObjects();

        userCounter.text = string.Format("MEMBERS ({0})", usernames.Count);

        for(int i = 0; i < usernames.Count; i ++)
        {
            objectList[i].GetComponentInChildren<TMP_Text>().text = usernames[i];
            // Entries are matched by uniqueID, not name, so two users sharing a name still tint
            // only the local one.
            objectList[i].GetComponentInChildren<Image>().color = userList[i].uniqueID == localUser.uniqueID ? yourUserColor : otherUserColor;
        }
    }

    public void UpdateNumObjects()
    {
        // The pool grows by instantiating under the container and shrinks by destroying from the
        // front, so entries are reused rather than rebuilt each call.
        while(objectList.Count < usernames.Count)
        {
            GameObject go = Instantiate(usernamePrefab, usernameListContainer);
            objectList.Add(go);
        }

        while(objectList.Count > usernames.Count)
        {
            Destroy(objectList[0].gameObject);
            objectList.Remove(objectList[0]);
        }
    }
}
