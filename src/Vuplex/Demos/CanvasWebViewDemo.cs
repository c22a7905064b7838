using Vuplex.WebView;
using UnityEngine;

namespace Vuplex.Demos {

    // Demonstrates using a CanvasWebViewPrefab in Overlay mode to display
    // web content in a Unity UI (UGUI) Canvas whose render mode is set to Overlay.
    class CanvasWebViewDemo : MonoBehaviour {

        CanvasWebViewPrefab canvasWebViewPrefab;

        async void Start() {
            canvasWebViewPrefab = GameObject.Find("CanvasWebViewPrefab").GetComponent<CanvasWebViewPrefab>();
            await canvasWebViewPrefab.WaitUntilInitialized();
            canvasWebViewPrefab.WebView.UrlChanged += (sender, eventArgs) => {
                Debug.Log("[CanvasWebViewDemo] URL changed: " + eventArgs.Url);
            };
        }
    }
}
