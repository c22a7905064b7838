using System;

namespace Vuplex.WebView {

    /// <summary>
    /// Event data provided the `AuthRequested` event.
    /// </summary>
    public class AuthRequestedEventArgs : EventArgs {

        /// <summary>
        /// The authentication request's host.
        /// </summary>
        public readonly string Host;

        /// <summary>
        /// Cancels the authentication request.
        /// </summary>
        public void Cancel() {
            _cancelCallback();
        }

        /// <summary>
        /// Supplies a username and password for the authentication request.
        /// </summary>
        /// <param name="username">Username.</param>
        /// <param name="password">Password.</param>
        public void Continue(string username, string password) {
            _continueCallback(username, password);
        }

        public AuthRequestedEventArgs(string host, Action<string, string> continueCallback, Action cancelCallback) {
            Host = host;
            _continueCallback = continueCallback;
            _cancelCallback = cancelCallback;
        }

        Action _cancelCallback;
        Action<string, string> _continueCallback;
    }
}
