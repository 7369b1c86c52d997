namespace Advertisement
{
    /// <summary>
    /// One ad network as an assistant drives it: request an ad, then play it; each call reports through its callbacks.
    /// </summary>
    public interface IAdManager
    {
        /// <summary>
        /// Prepares the manager for one ad type; false leaves the network out of the assistant.
        /// </summary>
        bool Init(AdType adType);

        AdManagerType Type { get; }

        AdManagerStatus Status { get; }

        void RequestAd(AdType adType, OnAdSuccess onRequestSuccess = null, OnAdFailure onFailure = null);

        void PlayAd(AdType adType, OnAdSuccess onSuccess = null, OnAdFailure onFailure = null);

        void Rename(string newName);

        void Reset();
    }
}
