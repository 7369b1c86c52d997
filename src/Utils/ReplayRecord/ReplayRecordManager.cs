namespace Utils.ReplayRecord
{
    /// <summary>
    /// Video capture of battles. No capture is available on this platform: IsSupported is false, so nothing is ever
    /// recording or recorded and there is nothing to share. The player's choice (Options) is still kept.
    /// </summary>
    public class ReplayRecordManager : Singleton<ReplayRecordManager>
    {
        private bool? m_enabled;

        /// <summary>
        /// The player's choice; until SetEnabled is called, the saved setting.
        /// </summary>
        public bool IsEnabled()
        {
            return m_enabled ?? Data.CustomScriptableObject<Settings>.Instance.RecordingEnabled;
        }

        public void SetEnabled(bool enabled)
        {
            m_enabled = enabled;
        }

        public bool IsSupported()
        {
            return false;
        }

        public bool IsRecording()
        {
            return false;
        }

        public bool IsRecorded()
        {
            return false;
        }

        /// <summary>
        /// Shares the last recording; there never is one here.
        /// </summary>
        public void Share()
        {
            DebugWrapper.Log("ReplayRecord: no recording to share (capture is not supported)");
        }
    }
}
