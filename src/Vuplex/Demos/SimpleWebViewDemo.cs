/*
 * Awake sets the user agent. Start then finds the scene object named WebViewPrefab, waits for it
 * to initialize and logs every URL change.
 */
using Vuplex.WebView;
using UnityEngine;

namespace Vuplex.Demos {

    // Demonstrates using a WebViewPrefab.
    class SimpleWebViewDemo : MonoBehaviour {

        WebViewPrefab webViewPrefab;

        void Awake() {
            Web.SetUserAgent(false);
        }

        async void Start() {
            webViewPrefab = GameObject.Find("WebViewPrefab").GetComponent<WebViewPrefab>();
            // WebView is accessed only after this await, because the handler needs the initialized
            // view.
            await webViewPrefab.WaitUntilInitialized();
            webViewPrefab.WebView.UrlChanged += (sender, eventArgs) => {
                Debug.Log("[SimpleWebViewDemo] URL changed: " + eventArgs.Url);
            };
        }
    }
}
