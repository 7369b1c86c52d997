using EngineStub;

namespace Host
{
    /// <summary>
    /// Scene data: the builders of the game's scenes, in build order. Each holds only what the code cannot run without:
    /// the root objects, array sizes and the few values a job needs.
    /// </summary>
    public static class Scenes
    {
        /// <summary>Registers the builders; returns the scene loaded at start (none yet).</summary>
        public static string Register()
        {
            return null;
        }
    }
}
