namespace Assets.Scripts.Common {
    /// <summary>
    /// A way to sign in to Twitter; AuthCallback and AuthCancel take the answer of the
    /// authorization page.
    /// </summary>
    public interface ITwitter {
        void SetCallback(ITwitterCallback callback);

        void SignIn();

        void AuthCallback(string url);

        void AuthCancel();
    }
}
