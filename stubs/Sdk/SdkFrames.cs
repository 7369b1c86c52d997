// Helper for the SDK stand-ins (ads, Facebook, VK): runs an SDK's answer on a later frame of the engine stand-in, as the real SDKs answer asynchronously.
using System;
using System.Collections.Generic;
using EngineStub;

namespace SdkStub
{
    internal static class SdkFrames
    {
        private class Entry
        {
            public int Frame;
            public Action Action;
        }

        private static readonly List<Entry> s_pending = new List<Entry>();

        static SdkFrames()
        {
            World.Ticking += RunPending;
            World.Resetting += () => s_pending.Clear();
        }

        /// <summary>Runs the action on the frame loop, no earlier than the next frame.</summary>
        public static void Later(Action action)
        {
            s_pending.Add(new Entry { Frame = World.FrameCount, Action = action });
        }

        private static void RunPending()
        {
            var due = s_pending.FindAll(e => e.Frame < World.FrameCount);
            foreach (var entry in due)
            {
                s_pending.Remove(entry);
                World.Guard(entry.Action);
            }
        }
    }
}
