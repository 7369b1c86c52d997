using UnityEngine;

public static class ArrayUtil
{
    /// <summary>
    /// Comparison for sorting raycast hits nearest first.
    /// </summary>
    public static int HitDistanceSort(RaycastHit2D a, RaycastHit2D b)
    {
        return a.distance.CompareTo(b.distance);
    }
}
