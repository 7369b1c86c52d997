namespace DataTypes
{
    /// <summary>
    /// The sides of a battle as Ship.Side holds them (also the ships' layers).
    /// </summary>
    public static class Side
    {
        /// <summary>
        /// Equal to BattleManager.FriendSide.
        /// </summary>
        public const int Player = 9;
    }
}
