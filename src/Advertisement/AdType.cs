namespace Advertisement
{
    /// <summary>
    /// Kind of ad an assistant serves. Watch is shown through Unity Ads' rewarded placement.
    /// </summary>
    public enum AdType
    {
        RewardedVideo,
        Interstitial,
        OfferWall,
        Watch
    }
}
