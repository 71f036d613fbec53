/*
 * Runs an OAuth sign-in in three steps. It requests a token, opens the authorization page, and
 * then converts the verifier that arrives at the app's callback URL into a new token.
 * operationInProgress blocks a repeated SignIn while a step is pending, and tokenReceived records
 * a finished sign-in; together they set the submit status sent to the callback. SignIn uses the
 * callback without a null check, so SetCallback has to come first. AuthCallback relies on token
 * already holding the request token that TokenCallback stored.
 */
using System.Text.RegularExpressions;
using UnityEngine;
using Assets.Scripts.Runtime;

namespace Assets.Scripts.Common {
    public class TwitterAndroid : ITwitter {
        private ITwitterCallback callback;
        private bool operationInProgress;
        private bool tokenReceived;
        private TwitterToken token;

        public void SetCallback(ITwitterCallback callback) {
            this.callback = callback;
            if (this.callback != null) {
                // Submit is enabled only when no step is pending and a token has been received.
                this.callback.SetSubmitStatus(!this.operationInProgress && this.tokenReceived);
            }
        }

        public void SignIn() {
            // Calls made during a pending flow or after a finished sign-in are ignored.
            if (this.operationInProgress || this.tokenReceived) {
                return;
            }
            this.operationInProgress = true;
            this.callback.SetSubmitStatus(false);
            MainModel.Instance.StartCoroutine(OAuthApi.GetRequestToken("YOUR_TWITTER_CONSUMER_KEY", "YOUR_TWITTER_CONSUMER_SECRET", "twitter://auth", TokenCallback));
        }

        public void AuthCallback(string url) {
            Debug.Log("Twitter AuthCallback: " + url);
            // A callback URL that starts with the denied prefix ends the flow as a cancel, not as
            // a failure.
            if (url.StartsWith("twitter://auth?denied")) {
                this.AuthCancel();
                return;
            }
            // Takes the oauth_verifier query value up to the next ampersand; a URL without that
            // value gives an empty string.
            var verifier = Regex.Match(url, "oauth_verifier=([^&]+)").Groups[1].Value;
            // Keeps the request token and its confirmation flag, and puts the verifier in the
            // second slot, which reads back as TokenSecret, before the token is sent for
            // conversion.
            this.token = new TwitterToken(this.token.Token, verifier, this.token.CallbackComfirmed);
            Debug.Log("Verifier: " + this.token.TokenSecret);
            MainModel.Instance.StartCoroutine(OAuthApi.ConvertRequestToken("YOUR_TWITTER_CONSUMER_KEY", "YOUR_TWITTER_CONSUMER_SECRET", this.token, ConvertCallback));
        }

        public void AuthCancel() {
            Debug.Log("Twitter AuthCancel");
            this.operationInProgress = false;
            if (this.callback != null) {
                this.callback.OnAuthCancel();
            }
        }

        private void TokenCallback(bool success, TwitterToken token) {
            // A failed request or an unconfirmed callback ends the flow and reports failure. On
            // success, operationInProgress stays set until ConvertCallback or AuthCancel runs.
            if (!success || !token.CallbackComfirmed) {
                this.operationInProgress = false;
                this.tokenReceived = false;
                if (this.callback != null) {
                    this.callback.OnAuthFailed();
                }
                return;
            }
            this.token = token;
            OAuthApi.OpenAuthorizationPage(token.Token);
        }

        private void ConvertCallback(bool success, TwitterToken response) {
            Debug.Log("Convert: " + success);
            // Either outcome ends the pending step. tokenReceived copies the success flag, and
            // only a success stores the converted token and enables submit.
            this.operationInProgress = false;
            this.tokenReceived = success;
            if (!success) {
                if (this.callback != null) {
                    this.callback.OnAuthFailed();
                }
            }
            else {
                this.token = response;
                if (this.callback != null) {
                    this.callback.SetSubmitStatus(true);
                }
            }
        }
    }
}
