namespace Advertisement
{
    /// <summary>
    /// Ad network behind a manager; None as a priority means any network may win.
    /// </summary>
    public enum AdManagerType
    {
        None,
        Fyber,
        Chartboost,
        Unity
    }
}
