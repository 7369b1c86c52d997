/*
 * Random-pick helpers for lists that share one Random instance unless the caller passes its own.
 * On an empty list they return default(TValue) instead of throwing.
 */
using System;
using System.Collections.Generic;

public static class ListExtensions
{
    private static readonly Random SystemRandom = new Random();

    public static TValue GetRandomItem<TValue>(this IList<TValue> list)
    {
        return list.GetRandomItem(SystemRandom);
    }

    public static TValue GetRandomItem<TValue>(this IList<TValue> list, Random random)
    {
        if (list.Count > 0)
        {
            // Next's upper bound is exclusive, so the index runs from 0 to Count-1.
            return list[random.Next(0, list.Count)];
        }

        return default(TValue);
    }

    public static TValue RemoveRandomItem<TValue>(this IList<TValue> list)
    {
        return list.RemoveRandomItem(SystemRandom);
    }

    public static TValue RemoveRandomItem<TValue>(this IList<TValue> list, Random random)
    {
        if (list.Count > 0)
        {
            var item = list[random.Next(0, list.Count)];

            // Remove deletes the first element equal to the pick, so with duplicates an earlier
            // copy may go; the returned value is equal either way.
            list.Remove(item);

            return item;
        }

        return default(TValue);
    }

    public static List<TValue> GetFirstElements<TValue>(this List<TValue> list, int amount)
    {
        // Math.Min clamps the count: asking for 10 from 4 items returns all 4.
        return list.GetRange(0, Math.Min(amount, list.Count));
    }
}
