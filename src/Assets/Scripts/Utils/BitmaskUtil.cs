namespace Assets.Scripts.Utils
{
    public static class BitmaskUtil
    {
        /// <summary>
        /// True for a single flag (1, 2, 4...), false for 0 and for combinations.
        /// </summary>
        public static bool OnlyOneBitSet(int mask)
        {
            return mask != 0 && (mask & (mask - 1)) == 0;
        }
    }
}
