using UnityEngine;
using Vuplex.WebView;

public class IFrameController : MonoBehaviour
{
    public static IFrameController instance;

    public CanvasWebViewPrefab viewPrefab;

    void Awake()
    {
    }

    // Start is called before the first frame update
    void Start()
    {
        // Set in Start rather than Awake, so callers from another object's Awake still see null.
        instance = this;
    }

    // Update is called once per frame
    void Update()
    {

    }

    public void LoadIFrame(string s)
    {
        viewPrefab.WebView.LoadUrl(s);
    }
}
