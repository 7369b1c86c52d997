namespace DataTypes
{
    /// <summary>
    /// One battle's report, sent to the server as JSON by CashRewardForBattle; the field names are the wire format.
    /// </summary>
    public class RecordData
    {
        /// <summary>
        /// Both fleets as the battle got them: SlotData JSON.
        /// </summary>
        public string playerShip;
        public string enemyShip;

        public int modulesLost;
        public int modulesKilled;

        /// <summary>
        /// Grid slots covered by the enemy modules destroyed.
        /// </summary>
        public int slotsDestroyed;

        /// <summary>
        /// The enemy fleet's total real cell count at the start.
        /// </summary>
        public int tp;

        /// <summary>
        /// True when the player did not lose.
        /// </summary>
        public bool result;

        /// <summary>
        /// Destruction rate: slotsDestroyed / tp.
        /// </summary>
        public float dr;

        public float playerDPS;
        public float enemyDPS;
        public float playerSpeed;
        public float enemySpeed;
        public long playerMass;
        public long enemyMass;
        public long playerHP;
        public long enemyHP;
    }
}
