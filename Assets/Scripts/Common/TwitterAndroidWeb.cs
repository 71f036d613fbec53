/*
 * Starts a web-based sign-in whose callback address is a site form carrying a URL-encoded message.
 * After a successful token request it only opens the authorization page, and a failed request is
 * only logged. SetCallback, AuthCallback and AuthCancel do nothing.
 */
using Assets.Scripts.Runtime;
using UnityEngine;

namespace Assets.Scripts.Common {
    public class TwitterAndroidWeb : ITwitter {
        public void SetCallback(ITwitterCallback callback) {
        }

        public void SignIn() {
            var callback = "https://game-site.example/TwitterForm.aspx?msg=" + OAuthApi.UrlEncode("Check this addictive game out: http://bit.ly/1Cu2UiW #puzzle #game #androidgames");
            MainModel.Instance.StartCoroutine(OAuthApi.GetRequestToken("YOUR_TWITTER_CONSUMER_KEY", "YOUR_TWITTER_CONSUMER_SECRET", callback, TokenCallback));
        }

        public void AuthCallback(string url) {
        }

        public void AuthCancel() {
        }

        private void TokenCallback(bool success, TwitterToken response) {
            Debug.Log("TokenCallback: " + success);
            if (success) {
                OAuthApi.OpenAuthorizationPage(response.Token);
            }
        }
    }
}
