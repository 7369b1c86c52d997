namespace Advertisement
{
    /// <summary>
    /// State of one network manager: None, then Preloading while a request runs, Ready or Failed when it answers,
    /// Playing while its ad shows, and Finished after a successful show.
    /// </summary>
    public enum AdManagerStatus
    {
        None,
        Preloading,
        Ready,
        Playing,
        Finished,
        Failed
    }
}
