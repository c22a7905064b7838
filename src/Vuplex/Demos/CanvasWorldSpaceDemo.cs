using Vuplex.WebView;
using UnityEngine;

namespace Vuplex.Demos {

    // Demonstrates using a CanvasWebViewPrefab in World Space mode to display
    // web content in a Unity UI (UGUI) Canvas whose render mode is set to World Space.
    class CanvasWorldSpaceDemo : MonoBehaviour {

        CanvasWebViewPrefab canvasWebViewPrefab;

        void Awake() {
            Web.SetUserAgent(false);
        }

        async void Start() {
            canvasWebViewPrefab = GameObject.Find("CanvasWebViewPrefab").GetComponent<CanvasWebViewPrefab>();
            await canvasWebViewPrefab.WaitUntilInitialized();
            canvasWebViewPrefab.WebView.UrlChanged += (sender, eventArgs) => {
                Debug.Log("[CanvasWorldSpaceDemo] URL changed: " + eventArgs.Url);
            };
        }
    }
}
