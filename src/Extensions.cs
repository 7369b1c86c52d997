/*
 * Clones lazily through ICloneable, so each enumeration produces fresh copies.
 */
using System.Collections.Generic;
using System.Linq;

public static class Extensions
{
    public static IEnumerable<T> Clone<T>(this IEnumerable<T> collection) where T : System.ICloneable
    {
        return collection.Select(item => (T)item.Clone());
    }
}
