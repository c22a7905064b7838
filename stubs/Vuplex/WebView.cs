// Stand-in for Vuplex 3D WebView: a web view records the URL it loads and raises UrlChanged; no
// page is fetched or drawn.
using System;
using System.Threading.Tasks;
using UnityEngine;

namespace Vuplex.WebView
{
    public interface IWebView
    {
        string Url { get; }
        event EventHandler<UrlChangedEventArgs> UrlChanged;
        void LoadUrl(string url);
    }

    public class UrlChangedEventArgs : EventArgs
    {
        public readonly string Url;

        public UrlChangedEventArgs(string url) => Url = url;
    }

    class RecordingWebView : IWebView
    {
        public string Url { get; private set; }
        public event EventHandler<UrlChangedEventArgs> UrlChanged;

        public void LoadUrl(string url)
        {
            Url = url;
            UrlChanged?.Invoke(this, new UrlChangedEventArgs(url));
        }
    }

    public class WebViewPrefab : MonoBehaviour
    {
        public IWebView WebView { get; } = new RecordingWebView();

        // The view is ready as soon as it exists.
        public Task WaitUntilInitialized() => Task.CompletedTask;
    }

    public class CanvasWebViewPrefab : WebViewPrefab
    {
    }

    public static class Web
    {
        // No page is requested, so no user agent is sent.
        public static void SetUserAgent(bool mobile) { }
    }
}
