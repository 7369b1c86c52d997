using System;
using DG.Tweening;
using DG.Tweening.Core;

/// <summary>
///     Extension methods for the DoTween framework
/// </summary>
public static class DOTweenExtensions
{
    /// <summary>
    ///     Kills a tween if it's not null
    /// </summary>
    /// <param name="tween">Target tween</param>
    /// <param name="complete">Boolean to set is kill should be completing or not</param>
    public static void SafeKill(this Tween tween, bool complete = false)
    {
        // Tweens that are already killed or recycled are skipped. Killing them could reach a tween
        // that DOTween has handed to another owner.
        if (tween != null && tween.IsActive())
        {
            tween.Kill(complete);
        }
    }

    /// <summary>
    ///     Method to safe check if the tween is null or if it's not active
    /// </summary>
    /// <param name="tween">Target tween</param>
    /// <returns></returns>
    public static bool IsNullOrInactive(this Tween tween)
    {
        // A killed tween counts as inactive, so this is true after SafeKill.
        return tween == null || !tween.IsActive();
    }

    /// <summary>
    ///     Method to safe check if the tween is null or if it's complete
    /// </summary>
    /// <param name="tween">Target tween</param>
    /// <returns></returns>
    public static bool IsNullOrCompleted(this Tween tween)
    {
        // A tween that was killed before it completed is not null and not complete, so this
        // returns false for it.
        return tween == null || tween.IsComplete();
    }
}
