namespace Assets.Scripts.Common {
    /// <summary>
    /// Told by an ITwitter how the sign-in goes.
    /// </summary>
    public interface ITwitterCallback {
        void SetSubmitStatus(bool enabled);

        void OnAuthCancel();

        void OnAuthFailed();
    }
}
