using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Data;
using Events;
using Newtonsoft.Json;
using UI;
using UI.Popup;
using UnityEngine;
using Utils.Localization;

/// <summary>
/// The instance, stored in memory, of the player's shipyard. This stores the player's ships during gameplay and communicates
/// with the server for getting and setting. 
/// </summary>
public class Shipyard : BehaviourSingleton<Shipyard>
{
    [Serializable]
    private class ShipyardLocales
    {
        public string errorId = "%ERROR%";
    }

    public const int MaxSlots = 10;

    /// <summary>
    /// One shipyard slot, as the server stores it (these names are the JSON keys): the main ship's JSON (see Ship; ""
    /// for an empty slot), the support ships' JSON, the bought modifications (one bit each), the owner's name and
    /// rating, whether the ship may be traded in, and whether it is a trial ship.
    /// </summary>
    public class SlotData
    {
        public string main = string.Empty;
        public string support = string.Empty;
        public int mods;
        public string playerName;
        public int rating;
        public bool canSell;
        public bool IsTrial;
    }

    [SerializeField]
    private ShipyardLocales locales;

    private readonly List<SlotData> _slotDatas = new List<SlotData>();
    /// <summary>
    /// Values hold absolute expiry times in realtimeSinceStartup seconds, not remaining durations.
    /// </summary>
    private readonly Dictionary<int, float> _timers = new Dictionary<int, float>();
    private readonly Dictionary<int, int> _durabilities = new Dictionary<int, int>();
    /// <summary>
    /// Not readonly, because Load replaces the whole dictionary with what was read from disk.
    /// </summary>
    private Dictionary<int, int> _iterationCounts = new Dictionary<int, int>();

    /// <summary>
    /// Gets the current shipyard slot number on which the player is.
    /// </summary>
    public int CurrentActiveSlot { get; private set; }

    /// <summary>
    /// Statuses telling if the player's ship is fit to battle.
    /// </summary>
    public enum SlotReadyStatus
    {
        Ready,
        NotReady,
        SlotIsEmpty
    }

    /// <summary>
    /// Gets the ship status, telling if the player's ship is fit to battle.
    /// </summary>
    public SlotReadyStatus CurrentShipReadyStatus { get; private set; }

    protected override void Awake()
    {
        base.Awake();
        EventManager.Attach<ShipyardSlotActivated>(OnShipyardSlotActivated);
    }

    /// <summary>
    /// Called when this object becomes enabled (shown). Loads the iteration counters.
    /// </summary>
    private void OnEnable()
    {
        EventManager.Attach<ShipsLoadedEvent>(OnShipsLoaded);
        EventManager.Attach<ShipyardSlotPurchaseEvent>(OnSlotPurchase);
        EventManager.Attach<ShipRepairedEvent>(OnShipRepaired);

        // Iteration counts are loaded on enable and saved on disable, so they persist between
        // sessions in the persistent data folder.
        Load();
    }

    /// <summary>
    /// Called when this object is disabled (hidden). Saves the iteration counters. 
    /// </summary>
    private void OnDisable()
    {
        EventManager.Detach<ShipsLoadedEvent>(OnShipsLoaded);
        EventManager.Detach<ShipyardSlotPurchaseEvent>(OnSlotPurchase);
        EventManager.Detach<ShipRepairedEvent>(OnShipRepaired);

        Save();
    }

    private void OnDestroy()
    {
        EventManager.Detach<ShipyardSlotActivated>(OnShipyardSlotActivated);
    }

    /// <summary>
    /// Save iteration counters to file.
    /// </summary>
    private void Save()
    {
        var json = JsonConvert.SerializeObject(_iterationCounts);
        File.WriteAllText(Application.persistentDataPath + "/iterationCounts.json", json);
    }

    /// <summary>
    /// Load iteration counters from file.
    /// </summary>
    private void Load()
    {
        if (File.Exists(Application.persistentDataPath + "/iterationCounts.json"))
        {
            // The file holds only the iteration-count dictionary; other slot data comes from the
            // server.
            _iterationCounts =
                JsonConvert.DeserializeObject<Dictionary<int, int>>(
                    File.ReadAllText(Application.persistentDataPath + "/iterationCounts.json"));
        }
    } 

    /// <summary>
    /// Called when the player selects a new shipyard slot. 
    /// </summary>
    /// <param name="e"> The event with the newly selected shipyard slot.</param>
    private void OnShipyardSlotActivated(ShipyardSlotActivated e)
    {
        CurrentActiveSlot = e.Slot;

        // The ready status is worked out once, when the slot is selected; later changes to the
        // ship do not update it.
        Ship ship = ShipyardUI.Instance.GetShip(CurrentActiveSlot);
        if (ship == null)
        {
            CurrentShipReadyStatus = SlotReadyStatus.SlotIsEmpty;
            return;
        }

        CurrentShipReadyStatus = ship.IsBattleReady() ? SlotReadyStatus.Ready : SlotReadyStatus.NotReady;
    }

    /// <summary>
    /// Handles the result of the shipyard slot purchase.
    /// </summary>
    /// <param name="e"> Result of the shipyard slot purchase.</param>
    private void OnSlotPurchase(ShipyardSlotPurchaseEvent e)
    {
        // The currency values and ship reload below run whether or not the purchase succeeded; a
        // failure only adds the error popup.
        if (!e.Success)
        {
            BehaviourSingleton<UI.Popup.PopupManager>.Instance.ShowOkPopup(locales.errorId, e.FailureReason, "OK", null);
        }

        // Update resources
        Singleton<PlayerData>.Instance.HardCurrency = e.NewHardValue;
        Singleton<PlayerData>.Instance.SoftCurrency = e.NewSoftValue;

        // Update hangar
        BehaviourSingleton<PopupManager>.Instance.HideLoadPopup();
        BehaviourSingleton<ServerManager>.Instance.LoadShips();
        BehaviourSingleton<FirstTimeFlow>.Instance.data.OnSlotPurchase?.Invoke();
    }

    /// <summary>
    /// Called when the ships have been loaded from the server. 
    /// </summary>
    /// <param name="e"> The event with the ship data.</param>
    private void OnShipsLoaded(ShipsLoadedEvent e)
    {
        SetShips(e.Ships);
        // The active slot goes back to 0 after every load, because the slot list has just been
        // rebuilt.
        ResetCurrentActiveSlot();
        BehaviourSingleton<Doors>.Instance.CloseAndChangeScene("PlayerMenu", null);
    }

    /// <summary>
    /// Resets the active slot - the one shown in the shipyard - to slot 0.
    /// </summary>
    private void ResetCurrentActiveSlot()
    {
        CurrentActiveSlot = 0;
        // ShipyardUI might not be present in the current scene, so only the stored index is reset
        // then.
        if (ShipyardUI.Instance == null)
        {
            return;
        }

        ShipyardUI.Instance.ResetCurrentShownSlot();
    }

    /// <summary>
    /// Sets the timer and durabilities datastructures, storing in them the repair timer and durability points of the
    /// player's ships.
    /// </summary>
    /// <param name="timers"> Key is the shipyard slot number, and value is the ship repair timer, telling how long until
    /// the repair has finished.</param>
    /// <param name="durabilities"> Key is the shipyard slot number, and value is how many durability points has been
    /// left on the player's ship in that shipyard slot.</param>
    public void SetTimerAndDurabilities(Dictionary<int, float> timers, Dictionary<int, int> durabilities)
    {
        foreach (var timer in timers)
        {
            // Relative times from the server become absolute expiry times against
            // realtimeSinceStartup, a clock that keeps running while the game is paused.
            // A negative timer (unlimited durability) is kept as it is, so GetDurability can still tell.
            _timers[timer.Key] = timer.Value < 0 ? timer.Value : Time.realtimeSinceStartup + timer.Value;
        }

        // Slots not named in the arguments keep their earlier timer and durability values.
        foreach (var d in durabilities)
        {
            _durabilities[d.Key] = d.Value;
        }
    }

    /// <summary>
    /// When the repair of the ship in the slot ends.
    /// </summary>
    /// <param name="slot"> Shipyard slot number.</param>
    /// <returns> The repair's end, in realtimeSinceStartup seconds.</returns>
    public float GetRepairEndTime(int slot)
    {
        // This returns the stored absolute expiry time, or -1 for a slot with no timer, not the
        // seconds left.
        return _timers.ContainsKey(slot) ? _timers[slot] : -1;
    }

    /// <summary>
    /// Get time until ship in the shipyard slot is repaired.
    /// </summary>
    /// <param name="slot"> The shipyard slot number.</param>
    /// <returns> The time until the ship in that shipyard slot is repaired.</returns>
    public float GetTimeToRepair(int slot)
    {
        // Seconds until the repair ends; a negative result means the repair is finished. For a
        // slot with no timer it gives -1 minus the current time.
        return GetRepairEndTime(slot) - Time.realtimeSinceStartup;
    }

    /// <summary>
    /// Set the durability of the player's ship in the shipyard slot.
    /// </summary>
    /// <param name="slot"> Shipyard slot number.</param>
    /// <param name="amount"> Durability amount to set.</param>
    public void SetDurability(int slot, int amount)
    {
        _durabilities[slot] = amount;
    }

    /// <summary>
    /// Get the durability of the player's ship in the shipyard slot.
    /// </summary>
    /// <param name="slot"> Shipyard slot number.</param>
    /// <returns> Ship durability.</returns>
    public int GetDurability(int slot)
    {
        // A slot whose stored timer is below zero counts as having unlimited durability; slots
        // with no recorded durability read as 0.
        if (_timers.ContainsKey(slot) && _timers[slot] < 0)
        {
            return int.MaxValue;
        }

        return _durabilities.ContainsKey(slot) ? _durabilities[slot] : 0;
    }

    /// <summary>
    /// Sets the player's ships from raw JSON data.
    /// </summary>
    /// <param name="ships"> Raw JSON data of the player's ships.</param>
    private void SetShips(ICollection<string> ships)
    {
        _slotDatas.Clear();
        // Each server string is one JSON SlotData, and the list order sets the slot indices.
        _slotDatas.AddRange(ships.Select(JsonConvert.DeserializeObject<SlotData>));
        // The open-slot count comes straight from the number of entries the server returned.
        SlotsOpen = ships.Count;
    }

    /// <summary>
    /// Save ship on server.
    /// </summary>
    /// <param name="i"> Shipyard slot.</param>
    /// <param name="battleReady"> If ship is battle ready.</param>
    private void SaveShipOnServer(int i, bool battleReady)
    {
        // Update player name and save new data to the server.
        _slotDatas[i].playerName = PlayerData.Instance.Nickname;
        // The player name is set just before serialising, so the uploaded copy always has the
        // current nickname.
        var jsonData = JsonConvert.SerializeObject(_slotDatas[i]);
        DebugWrapper.Log($"SlotData: {jsonData}");
        ServerManager.Instance.UploadShip(jsonData, i, battleReady);
    }

    /// <summary>
    /// Sets new json format string for main part of the ship.
    /// </summary>
    /// <param name="data"> Resulting string.</param>
    /// <param name="i"> Index of the ship.</param>
    /// <returns> If string state has changed.</returns>
    public bool SetSlotMain(string data, int i)
    {
        // ShipBuiltEvent is sent only when the value actually changes, so listeners are not told
        // about repeated identical writes.
        if (_slotDatas[i].main == data)
        {
            return false;
        }

        _slotDatas[i].main = data;
        EventManager.Send(new ShipBuiltEvent());
        return true;
    }

    /// <summary>
    /// Sets new json format string for support part of the ship.
    /// </summary>
    /// <param name="data"> Resulting string.</param>
    /// <param name="i"> Index of the ship.</param>
    /// <returns> If string state has changed.</returns>
    public bool SetSlotSupport(string data, int i)
    {
        if (_slotDatas[i].support == data)
        {
            return false;
        }

        _slotDatas[i].support = data;
        EventManager.Send(new ShipBuiltEvent());
        return true;
    }

    /// <summary>
    /// Gets the number of shipyard slots.
    /// </summary>
    /// <returns> The number of shipyard slots.</returns>
    public int GetNumberOfSlots()
    {
        return _slotDatas.Count;
    }

    /// <summary>
    /// Sets whether the shipyard slot can be sold.
    /// </summary>
    /// <param name="value"> Whether the shipyard slot can be sold.</param>
    /// <param name="slot"> The shipyard slot number.</param>
    public void SetSlotSell(bool value, int slot)
    {
        _slotDatas[slot].canSell = value;
    }

    /// <summary>
    /// Saves the current shipyard slot data on the server.
    /// </summary>
    /// <param name="slot"> The shipyard slot to save.</param>
    /// <param name="battleReady"> If the shipyard slot is battle ready.</param>
    public void SaveSlotOnServer(int slot, bool battleReady)
    {
        SaveShipOnServer(slot, battleReady);
    }

    /// <summary>
    /// Clears the ship in the shipyard slot.
    /// </summary>
    /// <param name="slot"> The shipyard slot number.</param>
    public void ClearSlot(int slot)
    {
        // Clearing a slot keeps its entry and mods but empties both parts, so GetActualShipsCount
        // no longer counts it.
        _slotDatas[slot].main = string.Empty;
        _slotDatas[slot].support = string.Empty;
        EventManager.Send(new ShipSoldEvent());
    }

    /// <summary>
    /// Gets the actual number of ships owned by the player.
    /// </summary>
    /// <returns> The actual number of ships owned by the player.</returns>
    public int GetActualShipsCount()
    {
        return _slotDatas.Count(sd => !string.IsNullOrEmpty(sd.main));
    }

    /// <summary>
    /// Gets the main ship data from JSON for the given shipyard slot.
    /// </summary>
    /// <param name="slot"> The shipyard slot number.</param>
    /// <returns> The ship data from JSON.</returns>
    public string GetMainShipData(int slot)
    {
        // Indices past the end give an empty string instead of throwing; negative indices are not
        // checked.
        return _slotDatas.Count > slot ? _slotDatas[slot].main : string.Empty;
    }

    /// <summary>
    /// Gets the support ship data from JSON for the given shipyard slot.
    /// </summary>
    /// <param name="slot"> The shipyard slot number.</param>
    /// <returns> The ship data from JSON.</returns>
    public string GetSupportShipData(int slot)
    {
        return _slotDatas.Count > slot ? _slotDatas[slot].support : string.Empty;
    }

    /// <summary>
    /// Gets the slot data for the given shipyard slot.
    /// </summary>
    /// <param name="slot"> The shipyard slot number.</param>
    /// <returns> The slot data.</returns>
    public SlotData GetSlotData(int slot)
    {
        return slot < _slotDatas.Count ? _slotDatas[slot] : null;
    }

    /// <summary>
    /// Gets the number of open slots.
    /// </summary>
    public int SlotsOpen { get; private set; }

    /// <summary>
    /// Gets whether all slots are open.
    /// </summary>
    public bool AllSlotsOpen => SlotsOpen >= MaxSlots;

    /// <summary>
    /// Sets the timer for the given shipyard slot.
    /// </summary>
    /// <param name="slot"> The shipyard slot number.</param>
    /// <param name="newTime"> Timer value to set.</param>
    public void SetTimer(int slot, float newTime)
    {
        _timers[slot] = Time.realtimeSinceStartup + newTime;
    }

    /// <summary>
    /// Resets the iteration count for the given shipyard slot.
    /// </summary>
    /// <param name="slot"> The shipyard slot number.</param>
    public void ResetIterationCount(int slot)
    {
        // Resetting leaves slots that have never been counted unchanged, and it does not add an
        // entry for them.
        if (_iterationCounts.ContainsKey(slot))
            _iterationCounts[slot] = 0;
    }

    /// <summary>
    /// Increases the iteration count for the given shipyard slot.
    /// </summary>
    /// <param name="slot"> The shipyard slot number.</param>
    /// <returns> The resulting iteration count.</returns>
    public int AddIterationCount(int slot)
    {
        if (!_iterationCounts.ContainsKey(slot))
        {
            _iterationCounts.Add(slot, 0);
        }

        // The first call for a slot returns 1.
        return ++_iterationCounts[slot];
    }

    /// <summary>
    /// Whether the slot's ship may be traded in: the server allowed it, and it is no trial ship.
    /// </summary>
    public bool CanSell(int slot)
    {
        var data = GetSlotData(slot);
        return data != null && !string.IsNullOrEmpty(data.main) && data.canSell && !data.IsTrial;
    }

    /// <summary>
    /// Seconds until the ship in the active slot is repaired; zero or less when it is ready.
    /// </summary>
    public float GetTimeToRepairCurrent()
    {
        return GetTimeToRepair(CurrentActiveSlot);
    }

    /// <summary>
    /// The instant-repair price of the slot's ship in hard currency: the blueprint's repair cost for the share of its
    /// repair time still ahead, rounded up (repairTime is in minutes); 0 when nothing is to repair.
    /// </summary>
    public int GetRepairCost(int slot)
    {
        var time = GetTimeToRepair(slot);
        var blueprint = CustomScriptableObject<BlueprintDatabase>.Instance.GetMainBlueprint(GetSlotData(slot));
        if (time <= 0 || blueprint == null || blueprint.repairTime <= 0)
        {
            return 0;
        }

        return Mathf.CeilToInt(blueprint.repairCost * (time / (blueprint.repairTime * 60f)));
    }

    /// <summary>
    /// Repairs the ship in the active slot at once for hard currency; a player who can't pay gets the
    /// not-enough-hard popup instead.
    /// </summary>
    public void RepairCurrentShip()
    {
        var slot = CurrentActiveSlot;
        if (GetTimeToRepair(slot) <= 0)
        {
            return;
        }

        if (GetRepairCost(slot) > PlayerData.Instance.HardCurrency)
        {
            BehaviourSingleton<PopupManager>.Instance.ShowNotEnoughHard();
            return;
        }

        BehaviourSingleton<PopupManager>.Instance.ShowLoadPopup();
        ServerManager.Instance.RepairShip(slot);
    }

    /// <summary>
    /// Repairs the ship in the active slot at once without a price: with one of a chest's free repairs (useChest), or
    /// after a rewarded video.
    /// </summary>
    public void RepairShipWithoutPrice(bool useChest)
    {
        BehaviourSingleton<PopupManager>.Instance.ShowLoadPopup();
        ServerManager.Instance.RepairShipWithoutPrice(CurrentActiveSlot, useChest);
    }

    /// <summary>
    /// The server's answer to a repair: the new currency values on success (the timers come with it), an error popup
    /// otherwise.
    /// </summary>
    private void OnShipRepaired(ShipRepairedEvent e)
    {
        BehaviourSingleton<PopupManager>.Instance.HideLoadPopup();
        if (!e.Success)
        {
            BehaviourSingleton<PopupManager>.Instance.ShowOkPopup(locales.errorId, e.FailureReason, "OK", null);
            return;
        }

        PlayerData.Instance.HardCurrency = e.NewHardValue;
        PlayerData.Instance.SoftCurrency = e.NewSoftValue;
    }

    /// <summary>
    /// The slot holding the player's best ship, the one of the highest required level; the first slot when no slot
    /// holds a ship.
    /// </summary>
    public SlotData GetTopShip()
    {
        var database = CustomScriptableObject<BlueprintDatabase>.Instance;
        SlotData top = null;
        var topLevel = -1;
        foreach (var slotData in _slotDatas)
        {
            var blueprint = database.GetMainBlueprint(slotData);
            if (blueprint != null && blueprint.requiredLevel > topLevel)
            {
                top = slotData;
                topLevel = blueprint.requiredLevel;
            }
        }

        return top ?? _slotDatas.FirstOrDefault();
    }

    internal int GetMods(int i)
    {
        return _slotDatas[i].mods;
    }

    internal void SetMods(int i, int mask)
    {
        _slotDatas[i].mods = mask;
    }
}
