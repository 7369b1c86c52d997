/*
 * Distinguishes a normal battle from a practice battle.
 */
namespace Battle
{
	public enum BattleType
	{
		Normal,
		Practice
	}
}
