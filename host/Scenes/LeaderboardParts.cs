using UnityEngine;
using UnityEngine.UI;

namespace Host
{
    /// <summary>
    /// Scene data of the leaderboard list (PlayerMenu scene): its league header template (a "Text" label and an
    /// "Icon" image) and league end template. The list builds itself on LeaderboardLoadedEvent, or on Setup().
    /// </summary>
    public static class LeaderboardParts
    {
        public static Leaderboard Build(Transform parent)
        {
            var board = BattleScene.Child("Leaderboard", parent).AddComponent<Leaderboard>();
            var header = FfaParts.Template("LeagueTemplate", board.transform);
            BattleScene.Child("Text", header.transform).AddComponent<Text>();
            BattleScene.Child("Icon", header.transform).AddComponent<Image>();
            BattleScene.Set(board, "m_leagueTemplate", header);
            BattleScene.Set(board, "m_leagueEnd", FfaParts.Template("LeagueEnd", board.transform));
            return board;
        }
    }
}
