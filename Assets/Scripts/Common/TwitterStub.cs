/*
 * Implements ITwitter with empty methods, so every call has no effect.
 */
namespace Assets.Scripts.Common {
    public class TwitterStub : ITwitter {
        public void SetCallback(ITwitterCallback callback) {
        }

        public void SignIn() {
        }

        public void AuthCallback(string url) {
        }

        public void AuthCancel() {
        }
    }
}
