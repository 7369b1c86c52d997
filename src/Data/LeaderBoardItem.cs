/*
 * One leaderboard entry: its rank, rating and name, as plain fields.
 */
namespace Data
{
	public class LeaderBoardItem
	{
		public int rank;
		public int rating;
		public string name;
	}
}
