using System;
using System.Collections.Generic;
using JetBrains.Annotations;
using UnityEngine;

/// <summary>
///     This class provides a framework for managing general game events in the entire game.
/// </summary>
public partial class EventManager
{
    /// <summary>
    /// Each event type has its own static delegate through EventMethodListener&lt;T&gt;, so
    /// listeners are matched on the exact static type T used at Send.
    /// </summary>
    public delegate void EventDelegate<in T>(T e) where T : IEvent;

    [UsedImplicitly]
    private class EventMethodListener<T> where T : IEvent
    {
        public static EventDelegate<T> method;
    }

    /// <summary>
    /// Attaches an <see cref="EventDelegate"/> given an <see cref="IEvent"/> type
    /// </summary>
    /// <param name="method">The <see cref="EventDelegate"/> to attach</param>
    /// <typeparam name="T">The type of event</typeparam>
    public static void Attach<T>(EventDelegate<T> method) where T : IEvent
    {
        // The bus holds a reference to the handler. Listeners must Detach, or destroyed objects
        // stay attached and keep getting calls.
        EventMethodListener<T>.method += method;
    }

    /// <summary>
    /// Detaches an <see cref="EventDelegate"/> from event type <see cref="IEvent"/>
    /// </summary>
    /// <param name="method">Composite delegate to detach</param>
    /// <typeparam name="T">The type of event which is to be detached</typeparam>
    public static void Detach<T>(EventDelegate<T> method) where T : IEvent
    {
        EventMethodListener<T>.method -= method;
    }

    /// <summary>
    /// Sends event to attached listeners
    /// </summary>
    /// <param name="evnt">Event to send</param>
    /// <typeparam name="T">Type of <see cref="IEvent"/></typeparam>
    public static void Send<T>(T evnt) where T : IEvent
    {
        // Handlers are called in attach order on the calling thread. An exception stops the
        // handlers after it.
        if (EventMethodListener<T>.method != null)
            EventMethodListener<T>.method(evnt);
    }

    /// <summary>
    /// Send an event with a delay
    /// </summary>
    /// <param name="evnt">Event to send</param>
    /// <param name="delay">Delayed duration i secs</param>
    /// <typeparam name="T">Type of <see cref="IEvent"/></typeparam>
    public static void SendDelayed<T>(T evnt, float delay) where T : IEvent
    {
        // Each delayed send creates its own GameObject. The timing and sending are left to
        // DelayedEventSender.
        var senderObject = new GameObject("DelayedEventSender");
        var sender = senderObject.AddComponent<DelayedEventSender>();
        sender.evnt = evnt;
        sender.delay = delay;
    }
}

public class BattleEndedEvent : Battle.BattleResult, EventManager.IEvent
{
    public BattleEndedEvent(Battle.BattleResult result)
        : base(result.IsVictory, result.BattleType, result.Duration, result.EnemyCount, result.LevelDifference, result.MissionInfo)
    {
    }

    /// <summary>
    /// The event is itself the result, so this returns the same instance.
    /// </summary>
    public Battle.BattleResult Result { get { return this; } }
}

public class BattleRewardEvent : EventManager.IEvent
{
    public int EnemyRating;

    public long ExperienceGain;

    public int HardFromEmptying;

    public int HardGain;

    public int Rating;

    public int ShipSellHardReward;

    public int SoftGain;

    public bool CanSellShip;

    public bool ShipEmptied;

    public bool SellOk;

    public bool Cheater;

    public bool Error;
}

public class CampaignGroupChanged : EventManager.IEvent
{
    public CampaignGroupChanged(string groupId)
    {
        GroupId = groupId;
    }

    public string GroupId { get; }
}

public class ConfigApplied : EventManager.IEvent
{
}

public class EnemyShipLoaded : EventManager.IEvent
{
    public string EnemyJson;

    public int RerollPrice;
}

public class InvalidSessionEvent : EventManager.IEvent
{
}

public class LeaderboardLoadedEvent : EventManager.IEvent
{
    public List<Data.LeaderBoardItem> Leaderboard;
}

public class LoginCompleted : EventManager.IEvent
{
}

public class SocialLoginEvent : EventManager.IEvent
{
    public bool Canceled;

    public bool Success;
}

public class PurchaseEvent : EventManager.IEvent
{
    public string FailureReason;

    public int HardUsed;

    public int NewHardValue;

    public int NewSoftValue;

    public int SoftUsed;

    public bool Success;
}

public class BundlePurchaseEvent : PurchaseEvent
{
    public string Bundle;

    public bool PlayerCancel;

    public int OldHardValue;

    public int OldSoftValue;
}

public class ShipPurchaseEvent : PurchaseEvent
{
}

public class FFAShipPurchaseEvent : PurchaseEvent
{
}

public class ShipRepairedEvent : PurchaseEvent
{
}

public class ShipSellEvent : PurchaseEvent
{
}

public class ShipUpgradeEvent : PurchaseEvent
{
    public ShipUpgradeEvent(int modIndex)
    {
        ModIndex = modIndex;
    }

    public int ModIndex;
}

public class TechPurchaseEvent : PurchaseEvent
{
}

public class RatingChangedEvent : EventManager.IEvent
{
    public int Rating;
}

public class ShipBuiltEvent : EventManager.IEvent
{
}

public class ShipDestroyedEvent : EventManager.IEvent
{
}

public class ShipLostEvent : EventManager.IEvent
{
}

public class ShipSoldEvent : EventManager.IEvent
{
}

public class ShipUploadCompleteEvent : EventManager.IEvent
{
}

public class ShipsLoadedEvent : EventManager.IEvent
{
    public string[] Ships;
}

public class TimersLoadedEvent : EventManager.IEvent
{
    /// <summary>
    /// Both dictionaries start empty, so listeners can read them without null checks.
    /// </summary>
    public Dictionary<int, int> Durabilities = new Dictionary<int, int>();

    public Dictionary<int, float> Timers = new Dictionary<int, float>();
}

public class UnlockedTechsLoaded : EventManager.IEvent
{
    public List<string> UnlockList;
}
