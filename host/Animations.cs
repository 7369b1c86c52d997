namespace Host
{
    /// <summary>
    /// Scene data: the animation events that the game's clips would fire (animator state, delay, method).
    /// </summary>
    public static class Animations
    {
        public static void Register()
        {
        }
    }
}
