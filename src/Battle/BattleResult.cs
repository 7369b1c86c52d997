/*
 * The outcome of one finished battle. Values are set only by the constructor. MissionInfo is a
 * struct, so it defaults to an empty value when the caller passes none.
 */
namespace Battle
{
	public class BattleResult
	{
		public BattleResult (
			bool isVictory,
			BattleType battleType, 
			float duration, 
			int enemyCount, 
			int levelDifference,
			Campaign.MissionInfo missionInfo = new Campaign.MissionInfo ())
		{
			IsVictory = isVictory;
			BattleType = battleType;
			Duration = duration;
			EnemyCount = enemyCount;
			LevelDifference = levelDifference;
			MissionInfo = missionInfo;
		}

		public bool IsVictory { get; private set; }

		public BattleType BattleType { get; private set; }

		public float Duration { get; private set; }

		public int EnemyCount { get; private set; }

		public int LevelDifference { get; private set; }

		public Campaign.MissionInfo MissionInfo { get; private set; }
	}
}
