using EngineStub;

namespace Host
{
    /// <summary>
    /// Scene data: the animation events that the game's clips would fire (animator state, delay, method).
    /// </summary>
    public static class Animations
    {
        public static void Register()
        {
            AnimationEvents.Clear();
            // The loading doors: the clip's end calls back the Doors object.
            AnimationEvents.Add("DoorsClose", 0.5f, "OnClose");
            AnimationEvents.Add("DoorsOpen", 0.5f, "OnOpen");
            // The battle result popup starts counting once its open clip has played.
            AnimationEvents.Add("VictoryOpen", 1f, "StartAnimation");
            AnimationEvents.Add("MissionVictoryOpen", 1f, "StartAnimation");
            // A tutorial popup types its text once its show clip has played.
            AnimationEvents.Add("Show", 0.5f, "AnimateText");
            // An achievement toast shows, holds and hides, then removes itself.
            AnimationEvents.Add("AchievementShow", 3f, "DestroyThis");
        }
    }
}
