/*
 * Drives the title screen. Start disables submit and gives the user a random ID and colour. The
 * submit button is enabled only while the username text is non-empty. Submitting stores the name,
 * hands the user to the chat controller and hides this screen. A key chord switches the user
 * between Standard and Moderator.
 */
using UnityEngine;
using Mirror;
using UnityEngine.UI;
using TMPro;
using Firebase;
using OpenAI.GPT3.ObjectModels;
using OpenAI.GPT3.Interfaces;
using OpenAI.GPT3.ObjectModels.RequestModels;

public class TitleController : MonoBehaviour
{
    
    public User user;

    [Header("References")]
    public TMP_InputField usernameInput;
    public TMP_Text moderatorCallout;

    public Button submitButton;
    public NetworkManager network;

    public HyperChatController hyperChat;

    public TMP_Text usernameQuestion;

    // Start is called before the first frame update
    void Start()
    {
        submitButton.interactable = false;
        user = new User();
        user.AssignUniqueID();
        // The user starts as Standard, so this first toggle makes them Moderator and shows the
        // callout; the key chord switches them back.
        TriggerMod();
    }

    // Update is called once per frame
    void Update()
    {
        // Right Shift must be pressed this frame while M, O and D are already held; holding them
        // alone does not toggle.
        if (Input.GetKeyDown(KeyCode.RightShift)  && Input.GetKey(KeyCode.M) && Input.GetKey(KeyCode.O) && Input.GetKey(KeyCode.D))
        {
            TriggerMod();
        }
    }

    void TriggerMod()
    {

        if (user.userType == UserType.Standard)
        {
           
            user.userType = UserType.Moderator;
            moderatorCallout.alpha = 1;
        }
        else
        {
            
            user.userType = UserType.Standard;
            moderatorCallout.alpha = 0;
        }


    }

    public void OnUpdateUsername(string username)
    {
        // An empty string keeps submit disabled, so a submitted name always has at least one
        // character.
        if (username.Length > 0)
        {
            submitButton.interactable = true;
        }
        else
        {
            submitButton.interactable = false;
        }

    }

    public void OnSubmitUsername()
    {
        
        usernameQuestion.text = "Welcome, " + usernameInput.text + ".";
        user.username = usernameInput.text;
        // The chat object is activated before Init receives the user, then this title object is
        // deactivated.
        hyperChat.gameObject.SetActive(true);
        hyperChat.Init(user);
        gameObject.SetActive(false);
    }
}
