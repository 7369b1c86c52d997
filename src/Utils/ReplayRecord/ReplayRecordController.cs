namespace Utils.ReplayRecord
{
    /// <summary>
    /// Holds the event that describes a finished battle for a recording; the result popup sends it when its rewards
    /// have played.
    /// </summary>
    public class ReplayRecordController
    {
        public class OnRecordFinishEvent : EventManager.IEvent
        {
            /// <summary>
            /// "Win" or "Lose".
            /// </summary>
            public string battleResult;

            /// <summary>
            /// The opponent's name.
            /// </summary>
            public string opponentName;

            /// <summary>
            /// Player level, player rating and enemy rating.
            /// </summary>
            public int playerLevel;
            public int playerRating;
            public int enemyRating;
        }
    }
}
