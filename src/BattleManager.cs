/*
 * Runs one battle from request to result. OnStartBattle stores both sides' slot data, creates a
 * BattleRecorder and switches to BattleScene. When that scene reports loaded, VersusRoutine plays
 * the intro and InitBattle spawns, places and starts the ships. While the fight runs, ships report
 * back through ShipDestroyed, GunsDestroyed and LastDamageDone. Losing a main ship, disarming a
 * side's last gunned ship, or a forfeit calls GameOver, which tracks the result, sends
 * BattleEndedEvent, and either asks the server for the reward or sends a zero reward itself.
 * OnBattleReward then fills the result popup and applies rating, currency, experience and level
 * changes; _isGameOver gates Update, Escape and repeated game overs.
 */
using Campaign;
using Data;
using Newtonsoft.Json;
using ShipBuilding.Modules;
using System;
using System.Collections;
using System.Collections.Generic;
using UI;
using UI.Popup;
using UnityEngine;
using Utils.GamesService;
using Zenject;
using Rand = UnityEngine.Random;

public class BattleManager : BehaviourSingleton<BattleManager>
{
    /// <summary>
    /// Stays -1 until the first GameOver and is not reset by InitBattle, so it holds the last
    /// finished match's loser until the next GameOver.
    /// </summary>
    private int _losingSide = -1;

    /// <summary>
    /// Starts as an empty delegate, so InitBattle can invoke it without a null check even when
    /// nobody has subscribed.
    /// </summary>
    public event Action BattleInitialized = () => { };

    /// <summary>
    /// The two battle sides; a ship's side is also its physics layer.
    /// </summary>
    public const int FriendSide = 9;
    public const int EnemySide = 8;

    public string EnemyName { get; private set; } = "default";
    /// <summary>
    /// Cloned once for every ship on both sides, main ships and supports alike; LoadData then turns
    /// each clone into its ship.
    /// </summary>
    [SerializeField] 
    private Ship _shipPrefab;
    [Inject]
    private CampaignService _campaignService;
    [SerializeField]
    private float _battleStartDistanceMultiplier = 10f;
    [SerializeField]
    private float _battleStartSidewayOffset = 25f;
    // No battle runs until InitBattle, so nothing (Escape included) can end one before it starts.
    private bool _isGameOver = true;
    /// <summary>
    /// _enemies and _allies shrink as ships die and are handed to ships as their target lists. The
    /// startup lists keep the spawn order for tracking. _allShips is used for destroying, pausing
    /// and flagging game over.
    /// </summary>
    private List<Ship> _enemies;
    private List<Ship> _allies;
    private List<Ship> _enemiesStartup;
    private List<Ship> _alliesStartup;
    private List<Ship> _allShips;
    private SlotData _playerData;
    private SlotData _enemyData;
    private string _killingBlowName = "None";
    /// <summary>
    /// Chooses the tip shown as dying words when the player loses.
    /// </summary>
    private ModuleCategories _killingModuleCategory = ModuleCategories.Engine;
    private BattleRecorder _recorder;
    /// <summary>
    /// Count of ships per side that had guns when the battle started; GunsDestroyed counts them
    /// down to zero.
    /// </summary>
    private int _gunnedEnemyShips;
    private int _gunnedPlayerShips;
    /// <summary>
    /// Once GameOver receives a reason, LastDamageDone stops overwriting the killing blow name and
    /// category.
    /// </summary>
    private bool _destructionReasonLocked;
    private string _playerShipName;
    private int _rerolls;
    /// <summary>
    /// Player main ship's required level minus the enemy's, e.g. 5 - 3 = 2; it is passed into the
    /// BattleResult.
    /// </summary>
    private int _levelDiff;
    /// <summary>
    /// Blocks a second forfeit popup while one is open; cleared by CancelForfeit and at battle
    /// start.
    /// </summary>
    private bool _forfeitPopupOn;

    //Stats tracking variables
    public float BattleDuration { get; set; }
    /// <summary>
    /// Counts mains and supports together, taken right after spawning, before any losses.
    /// </summary>
    public int OriginalEnemyCount { get; set; }

    /// <summary>
    /// Set by GoToBattle or GoToBattleMission from the chosen shipyard slot.
    /// </summary>
    public string OriginalPlayerData { get; private set; }
    public string OriginalSupportData { get; private set; }
    public int BattleSlot { get; private set; }
    public bool IsPracticeMatch { get; private set; }
    /// <summary>
    /// These sell and emptying values are copied from the BattleRewardEvent in OnBattleReward for
    /// other screens to read after the battle.
    /// </summary>
    public bool ShipEmptied { get; set; }
    public bool CanSellLastShip { get; set; }
    public int LastShipSellHardReward { get; private set; }
    public int CanSellSlot { get; private set; }
    public bool NewCanSellShip { get; set; }

    /// <summary>
    /// Paired with OnDisable, so the handlers are attached only while this component is enabled.
    /// </summary>
    private void OnEnable()
    {
        EventManager.Attach<StartBattleEvent>(OnStartBattle);
        EventManager.Attach<BattleRewardEvent>(OnBattleReward);
    }

    private void OnDisable()
    {
        EventManager.Detach<StartBattleEvent>(OnStartBattle);
        EventManager.Detach<BattleRewardEvent>(OnBattleReward);
    }

    /// <summary>
    /// Resets per-battle state and saves both sides' data as JSON in the recorder. The scene
    /// listener is attached before the scene change is requested, and OnSceneLoaded detaches it
    /// again.
    /// </summary>
    private void OnStartBattle(StartBattleEvent e)
    {
        _forfeitPopupOn = false;

        // Update raises this during sudden death, so each battle must start back at 1.
        DamageMultiplier = 1f;
        _destructionReasonLocked = false;
        _playerData = e.PlayerData;
        _enemyData = e.EnemyData;
        _rerolls = e.Rerolls;
        _recorder = new BattleRecorder(JsonConvert.SerializeObject(_playerData),
            JsonConvert.SerializeObject(_enemyData));
        EventManager.Attach<Doors.SceneChangedEvent>(OnSceneLoaded);
        BehaviourSingleton<Doors>.Instance.CloseAndChangeScene("BattleScene", null);

        AdvertisingManager.Instance.PrepareInterstitial();
    }

    private void OnSceneLoaded(Doors.SceneChangedEvent e)
    {
        // Another scene's event is skipped: in the tutorial RerollManager.Start starts the battle
        // before the RerollScene's own event arrives. Detach first, so it runs once.
        if (!e.scene.Equals("BattleScene"))
            return;
        EventManager.Detach<Doors.SceneChangedEvent>(OnSceneLoaded);
        if (e.scene.Equals("BattleScene"))
        {
            DebugWrapper.Log("Start battle versus coroutine");
            StartCoroutine(VersusRoutine());
        }
    }

    /// <summary>
    /// The intro coroutine is awaited in full, so ships are spawned only after the intro ends.
    /// </summary>
    private IEnumerator VersusRoutine()
    {
        var fd = BehaviourSingleton<FirstTimeFlow>.Instance.data;

        if (fd.OnBattleStart != null)
            fd.OnBattleStart();
        
        // A nickname still equal to "default" is shown as "You".
        var playerName = PlayerData.Instance.Nickname.Equals("default") ? "You" : PlayerData.Instance.Nickname;

        EnemyName = _enemyData.playerName;
        PlayerData.Instance.InsertEnemyName(EnemyName);

        var introRoutine = NonPersistentSingleton<BattleIntro>.Instance.Init(
            _enemyData.main,
            _playerData.main,
            EnemyName,
            playerName);

        yield return StartCoroutine(introRoutine);
        InitBattle();
    }

    /// <summary>
    /// Enemy ships are spawned before the player's. Index 0 of each list is always the main ship
    /// because InstantiateShips adds the main before its supports, so both sides must yield at
    /// least one ship.
    /// </summary>
    private void InitBattle()
    {
        BattleDuration = 0f;
        _isGameOver = false;
        _allShips = new List<Ship>();
        _allies = new List<Ship>();
        _enemies = new List<Ship>();
        _enemiesStartup = new List<Ship>();
        _alliesStartup = new List<Ship>();
        InstantiateShips(true, _enemyData);
        InstantiateShips(false, _playerData);

        // The camera frames the two main ships only.
        var ships = new List<Ship> { _allies[0], _enemies[0] };
        NonPersistentSingleton<BattleCameraController>.Instance.SetShips(ships.ToArray());

        _allies[0].transform.position = Vector3.right *100f;
        var myShip = _allies[0];
        var enemyShip = _enemies[0];
        _levelDiff = myShip.requiredLevel - enemyShip.requiredLevel;

        OriginalEnemyCount = _enemies.Count;

        myShip.IsMainPlayer = true;
        // Example: a player grid height of 4 with multiplier 10 puts the player at y = -40, z =
        // -1; an enemy grid height of 5 puts it at y = 50, z = 1, rotated 180 degrees to face the
        // player.
        var myShipOffset = myShip.gridSize.y * _battleStartDistanceMultiplier;
        var enemyShipOffset = enemyShip.gridSize.y * _battleStartDistanceMultiplier;
        myShip.transform.position = new Vector3(Rand.Range(-_battleStartSidewayOffset, _battleStartSidewayOffset), 
            -myShipOffset, -1f);
        enemyShip.transform.position = new Vector3(Rand.Range(-_battleStartSidewayOffset, _battleStartSidewayOffset), 
            enemyShipOffset, 1f);
        enemyShip.transform.rotation = Quaternion.Euler(0f, 0f, 180f);
        
        // Supports copy their mothership's final position and rotation, so this must come after
        // the mains are placed.
        PlaceSupports(myShip, _allies);
        PlaceSupports(enemyShip, _enemies);

        _gunnedEnemyShips = 0;
        _gunnedPlayerShips = 0;

       
        // Per-side totals of DPS, speed, mass and HP go to the recorder as start values; cells are
        // summed for enemies only.
        float enemyDps = 0f;
        float allyDps = 0f;
        float enemySpeed = 0f;
        float allySpeed = 0f;
        long allyMass = 0;
        long enemyMass = 0;
        long allyHp = 0;
        long enemyHp = 0;
        int enemyCells = 0;
        foreach (var ship in _allies)
        {
            // Each ship gets the live opposing list as its targets and starts on its side
            // constant, which is also its physics layer.
            ship.SetEnemies(_enemies);
            ship.StartBattle(FriendSide);
            allyDps += ship.GetDPS();
            allySpeed += ship.GetSpeed();
            allyMass += ship.GetMass();
            allyHp += ship.GetHP();
            if (ship.HasGuns())
                _gunnedPlayerShips++;
        }

        foreach (var ship in _enemies)
        {
            ship.SetEnemies(_allies);
            ship.StartBattle(EnemySide);
            enemyDps += ship.GetDPS();
            enemySpeed += ship.GetSpeed();
            enemyMass += ship.GetMass();
            enemyHp += ship.GetHP();
            enemyCells += ship.GetRealCellCount;
            if (ship.HasGuns())
                _gunnedEnemyShips++;
        }

        // Kept for the TrackBattleEnd analytics call in GameOver.
        _playerShipName = _allies[0].blueprintId;

        _recorder.SetStartValues(allyDps, enemyDps, allySpeed, enemySpeed, allyMass, enemyMass, allyHp, enemyHp, enemyCells);
        // Fired last, once every ship has started.
        BattleInitialized();
    }

    /// <summary>
    /// Index 0 is the mothership and is skipped. Supports line up along x with alternating sides,
    /// mul times 5: offsets 0, +5, -10, +15 for the first four supports.
    /// </summary>
    private void PlaceSupports(Ship mothership, List<Ship> supports)
    {
        int mul = 0;
        var offset = 5f;
        for (int i = 1; i < supports.Count; i++)
        {
            var ship = supports[i];
            var side = mul % 2 == 0 ? -1f : 1f;
            var newOffset = mul * offset * side;
            ship.transform.position = mothership.transform.position + new Vector3(newOffset, 0f, 0f);
            ship.transform.rotation = mothership.transform.rotation;
            mul++;
        }
    }

    /// <summary>
    /// The "blueprint" key in the main ship's JSON selects how many supports to spawn. All supports
    /// load the same support data and get 0 mods; none are spawned when the support string is
    /// empty.
    /// </summary>
    private void InstantiateShips(bool enemySide, SlotData data)
    {
        // TypeNameHandling.None keeps any type names inside the JSON from choosing which types get
        // created.
        var main = JsonConvert.DeserializeObject<Dictionary<string, object>>(data.main, new JsonSerializerSettings
        {
            TypeNameHandling = TypeNameHandling.None
        });
        var numberOfSupports = CustomScriptableObject<BlueprintDatabase>.Instance.GetBlueprint((string)main["blueprint"]).supportShipCount;
        InstantiateShip(data.main, enemySide, false, data.mods);
        if (data.support != "")
        {
            for (int i = 0; i < numberOfSupports; i++)
            {
                InstantiateShip(data.support, enemySide, true, 0);
            }
        }
    }

    /// <summary>
    /// Side and Mods are set before LoadData runs. The ship then joins _allShips, its side's live
    /// list and its side's startup list.
    /// </summary>
    private void InstantiateShip(string dataString, bool enemySide, bool isSupport, int mods)
    {
        var ship = Instantiate(_shipPrefab);
        ship.IsSupport = isSupport;
        ship.Side = enemySide ? EnemySide : FriendSide;
        ship.Mods = mods;
        ship.LoadData(dataString, true);
        _allShips.Add(ship);
        if (enemySide)
        {
            _enemies.Add(ship);
            _enemiesStartup.Add(ship);
        }
        else
        {
            _allies.Add(ship);
            _alliesStartup.Add(ship);
        }
    }

    /// <summary>
    /// The popup's No callback; clearing the flag lets Escape open the popup again.
    /// </summary>
    public void CancelForfeit()
    {
        _forfeitPopupOn = false;
    }

    /// <summary>
    /// The player's side is made the loser, with "Forfeit" as the killing blow and Engine as the
    /// category that picks the tip.
    /// </summary>
    public void Forfeit()
    {
        // A popup confirmed after the match already ended changes nothing.
        if (_isGameOver)
            return;
        _killingBlowName = "Forfeit";
        _killingModuleCategory = ModuleCategories.Engine;
        DebugWrapper.Log("GameOver_Forfeit");
        GameOver(FriendSide);
    }

    /// <summary>
    /// Returns a category only when its count is strictly greater than both others. Ties or
    /// all-zero counts give All; e.g. Energy 3, Missile 3, Ballistic 1 gives All.
    /// </summary>
    private ModuleCategories GetFavoriteWeapon(Ship ship)
    {
        var distribution = ship.GetModuleDistributionData();
        var numEnergy = distribution[ModuleCategories.Energy];
        var numMissile = distribution[ModuleCategories.Missile];
        var numBallistic = distribution[ModuleCategories.Ballistic];

        var favCat = ModuleCategories.All;

        if (numEnergy > numBallistic && numEnergy > numMissile)
        {
            favCat = ModuleCategories.Energy;
        }
        else if (numBallistic > numEnergy && numBallistic > numMissile)
        {
            favCat = ModuleCategories.Ballistic;
        }
        else if (numMissile > numEnergy && numMissile > numBallistic)
        {
            favCat = ModuleCategories.Missile;
        }

        return favCat;
    }

    /// <summary>
    /// GameOver has no guard of its own; each caller in this class checks _isGameOver first.
    /// Outside practice it tracks the first startup ships of each side even if they are already
    /// destroyed. A non-null reason sets and locks the killing blow name.
    /// </summary>
    public void GameOver(int losingSide, string reason = null)
    {
        if (IsPracticeMatch == false)
        {
            BehaviourSingleton<TrackerManager>.Instance.PrepareEvent(TrackEventName.TE_BattleArena);

            var playerFirstShip = _alliesStartup[0];
            var favWeapon = GetFavoriteWeapon(playerFirstShip);

            BehaviourSingleton<TrackerManager>.Instance.AddEventAttribute("WeaponsMy", favWeapon.ToString());
            BehaviourSingleton<TrackerManager>.Instance.AddEventAttribute("ShipMy", playerFirstShip.blueprintId);

            var enemyFirstShip = _enemiesStartup[0];
            favWeapon = GetFavoriteWeapon(enemyFirstShip);

            BehaviourSingleton<TrackerManager>.Instance.AddEventAttribute("WeaponsEnemy", favWeapon.ToString());
            BehaviourSingleton<TrackerManager>.Instance.AddEventAttribute("ShipEnemy", enemyFirstShip.blueprintId);

            BehaviourSingleton<TrackerManager>.Instance.AddEventAttribute("Result",
                (losingSide == EnemySide) ? "Win" : "Lose");

            BehaviourSingleton<TrackerManager>.Instance.FlushPreparedEvent();
            BehaviourSingleton<AnalyticsManager>.Instance.TrackBattleEnd(_playerShipName,
                losingSide == EnemySide, _rerolls);
        }
        
        // Get last destroyed ship reason first.
        if (reason != null)
        {
            _killingBlowName = reason;
            _destructionReasonLocked = true;
        }

        // Set before any event goes out, so handlers reacting to the end already see the battle as
        // over.
        _isGameOver = true;
        _losingSide = losingSide;

        Battle.BattleType battleType = Battle.BattleType.Normal;
        if (IsPracticeMatch)
            battleType = Battle.BattleType.Practice;
        var result = new Battle.BattleResult(losingSide == EnemySide, battleType, BattleDuration, 
            OriginalEnemyCount, _levelDiff);
        EventManager.Send(new BattleEndedEvent(result));

        // The rating score is reported only when the enemy side lost.
        if(losingSide == EnemySide)
            GamesServiceManager.Instance.ReportScore("rating", PlayerData.Instance.Rating,
                success => { UnityEngine.Debug.Log("Games Service Score Reported With Result : " + success.ToString());});
        
        _recorder.DetachEventListeners();
        // The win flag is true whenever the losing side is not FriendSide.
        _recorder.GameEnd(  !(losingSide == FriendSide) );
        var replay = _recorder.GetReplay();

        // The server reward path runs only with server enemies, real statistics and no campaign
        // mission. A practice match exits straight away there and sends no reward event. All other
        // cases get an immediate zero-gain reward that keeps the current rating.
        if (BehaviourSingleton<ServerManager>.Instance.UseLocalEnemies == false
            && BehaviourSingleton<FirstTimeFlow>.Instance.fakeStatistics == false 
            && _campaignService.CurrentMission == null)
        {
            if (IsPracticeMatch)
            {
                ExitPractice();
            }
            else
            {
                DebugWrapper.Log("VerifyBattleResultSend");
                BehaviourSingleton<ServerManager>.Instance.CashRewardForBattle(replay);
            }
            
        }
        else
        {
            EventManager.Send(new BattleRewardEvent
            {
                SoftGain = 0,
                HardGain = 0,
                ExperienceGain = 0,
                Rating = PlayerData.Instance.Rating
            });
        }

        // Every ship, destroyed ones included, is flagged as over.
        foreach (var ship in _allShips)
        {
            ship.isGameOver = true;
        }
    }

    /// <summary>
    /// Sudden death: once BattleDuration passes suddenStartTimer, the multiplier grows linearly by
    /// suddenDpsIncrease per second. Example: an increase of 0.1 and 10 s past the timer gives 1 +
    /// 0.1 * 10 = 2.0.
    /// </summary>
    private void Update()
    {
        if (!_isGameOver)
        {
            BattleDuration += Time.deltaTime;
            if (BattleDuration >= CustomScriptableObject<Settings>.Instance.suddenStartTimer)
            {
                DamageMultiplier += CustomScriptableObject<Settings>.Instance.suddenDpsIncrease * Time.deltaTime;
            }

        }
    }

    /// <summary>
    /// Escape, as BackButtonController hands it on: during a running battle it offers the forfeit
    /// popup. Returns true when the key was used.
    /// </summary>
    public bool OnEscapeButton()
    {
            // The popup opens only during a running battle, in BattleScene, after training has
            // finished and with no forfeit popup already open; Yes calls Forfeit and No calls
            // CancelForfeit.
            if (!_isGameOver
                && !_forfeitPopupOn
                && UnityEngine.SceneManagement.SceneManager.GetActiveScene().name == "BattleScene"
                && BehaviourSingleton<FirstTimeFlow>.Instance.GetCurrentState() >= FirstTimeState.TrainingFinished)
            {
                _forfeitPopupOn = true;
                PlayerMenu.SetModalWindowActive(true);
                BehaviourSingleton<PopupManager>.Instance.ShowYesNoPopup("%FORFEIT%", "%FORFEIT_REALLY%", "%YES%", "%NO%",
                    Forfeit, CancelForfeit);
                return true;
            }
            return false;
    }

    /// <summary>
    /// Receives the reward either from the server path or from GameOver's zero-gain event. Cheater
    /// overrides Error, which overrides the killing blow, as the shown reason. A tip is shown only
    /// when the player lost.
    /// </summary>
    private void OnBattleReward(BattleRewardEvent e)
    {
        BehaviourSingleton<PopupManager>.Instance.CloseAllClosable();
        string deathReason = _killingBlowName;
        if (e.Error)
        {
            deathReason = "Error";
        }
        if (e.Cheater)
        {
            deathReason = "Cheater";
        }

        var dyingWords = _losingSide == FriendSide ? NonPersistentSingleton<TipManager>.Instance.GetTip(_killingModuleCategory) : string.Empty;
        
        var fd = BehaviourSingleton<FirstTimeFlow>.Instance.data;

        var missionResult = _campaignService.CurrentMission != null;
        
        NonPersistentSingleton<BattleResultPopup>.Instance.SetIsMissionResult(missionResult, _losingSide == FriendSide);
        
        // The popup is given the level, experience and rating from before this battle; PlayerData
        // is updated only further down.
        if (fd.fakeBattleResults)
        {
            NonPersistentSingleton<BattleResultPopup>.Instance.SetStats(!(_losingSide == FriendSide), EnemyName, deathReason,
            PlayerData.Instance.PlayerLevel, PlayerData.Instance.PlayerExperience, fd.battleExpGain, fd.battleSoftGain, 
            PlayerData.Instance.Rating, e.Rating, e.EnemyRating, dyingWords);
            BehaviourSingleton<FirstTimeFlow>.Instance.fakeHard += fd.battleHardGain;
            BehaviourSingleton<FirstTimeFlow>.Instance.fakeSoft += fd.battleSoftGain;
        }
        else
        {
            if (missionResult)
            {
                // Only the non-fake path completes the mission, passing true when the enemy lost.
                _campaignService.CompleteMission(_losingSide == EnemySide);
            }
            NonPersistentSingleton<BattleResultPopup>.Instance.SetStats(!(_losingSide == FriendSide), EnemyName, deathReason,
            PlayerData.Instance.PlayerLevel, PlayerData.Instance.PlayerExperience, e.ExperienceGain, e.SoftGain, 
            PlayerData.Instance.Rating, e.Rating, e.EnemyRating, dyingWords);
        }

        // RatingChangedEvent is sent before PlayerData.Rating is overwritten, so handlers can
        // still read the old rating there.
        var newRating = (e.Rating != PlayerData.Instance.Rating);
        if (newRating)
        {
            EventManager.Send(new RatingChangedEvent {Rating = e.Rating});
            PlayerData.Instance.Rating = e.Rating;
        }

        // Currency from the event is added on both paths, fake results included.
        PlayerData.Instance.SoftCurrency += e.SoftGain;
        PlayerData.Instance.HardCurrency += e.HardGain;
        var currentTotal = PlayerData.Instance.PlayerExperience + e.ExperienceGain;
        if(fd.fakeBattleResults)
            currentTotal = PlayerData.Instance.PlayerExperience + fd.battleExpGain;
        // At most one level is gained per battle. Example: 80 XP plus a 30 gain against a
        // requirement of 100 gives a level-up with 10 XP carried over.
        var req = CustomScriptableObject<Settings>.Instance.GetXPRequirementForLevel(PlayerData.Instance.PlayerLevel + 1);
        var levelup = currentTotal >= req;

        if (levelup)
        {
            if (fd.fakeBattleResults)
            {
                BehaviourSingleton<FirstTimeFlow>.Instance.fakeLevel++;
                BehaviourSingleton<FirstTimeFlow>.Instance.fakeExperience = 0;
            }
            else
            {
                PlayerData.Instance.PlayerLevel++;
                PlayerData.Instance.PlayerExperience = currentTotal - req;
                BehaviourSingleton<AnalyticsManager>.Instance.TrackLevelUp();

                if (PlayerData.Instance.PlayerLevel == 9)
                    BehaviourSingleton<TrackerManager>.Instance.SendEvent(TrackEventName.TE_LevelUp_9);
                else if (PlayerData.Instance.PlayerLevel == 16)
                    BehaviourSingleton<TrackerManager>.Instance.SendEvent(TrackEventName.TE_LevelUp_16);
                    
                GamesServiceManager.Instance.ReportScore("level", PlayerData.Instance.PlayerLevel, 
                    result => { UnityEngine.Debug.Log("Games Service Score Reported With Result : " + result.ToString());});
            }
            // On any level-up the popup's OK button is disabled.
            NonPersistentSingleton<BattleResultPopup>.Instance.DisableOkButton();
        }
        else
        {
            if (fd.fakeBattleResults)
            {
                BehaviourSingleton<FirstTimeFlow>.Instance.fakeExperience += fd.battleExpGain;
            }
            else
            {
                PlayerData.Instance.PlayerExperience += e.ExperienceGain;
            }
        }

        // All sell and emptying state is tied to BattleSlot, the slot the battle was fought from.
        CanSellSlot = BattleSlot;
        CanSellLastShip = e.CanSellShip;
        NewCanSellShip = e.SellOk;
        if (NewCanSellShip)
        {
            BehaviourSingleton<Shipyard>.Instance.SetSlotSell(true, BattleSlot);
        }

        LastShipSellHardReward = e.ShipSellHardReward;
        ShipEmptySlot = BattleSlot;
        ShipEmptied = e.ShipEmptied;
        ShipEmptyHard = e.HardFromEmptying;
    }


    /// <summary>
    /// Called from GameOver for practice matches. The return to PlayerMenu at BattleSlot waits
    /// until timers have loaded.
    /// </summary>
    public void ExitPractice()
    {
        DestroyShips();
        EventManager.Attach<TimersLoadedEvent>(TimersAfterPractice);
        BehaviourSingleton<ServerManager>.Instance.FetchTimers();
    }

    /// <summary>
    /// Also aborts any campaign mission. With loadTimers false the ships are destroyed but no scene
    /// change is requested.
    /// </summary>
    public void ExitBattle(bool loadTimers=true)
    {
        DestroyShips();
        _campaignService.AbortMission();

        if (loadTimers)
        {
            EventManager.Attach<TimersLoadedEvent>(OnTimersLoaded);
            BehaviourSingleton<ServerManager>.Instance.FetchTimers();
        }
        
    }

    public void TimersAfterPractice(TimersLoadedEvent e)
    {
        // Detaching first means only one timer load leads back to the menu.
        EventManager.Detach<TimersLoadedEvent>(TimersAfterPractice);

        BehaviourSingleton<Doors>.Instance.CloseChangeAndOpenSlot("PlayerMenu", BattleSlot);
    }

    private void OnTimersLoaded(TimersLoadedEvent e)
    {
        EventManager.Detach<TimersLoadedEvent>(OnTimersLoaded);
        BehaviourSingleton<Doors>.Instance.CloseAndChangeScene("PlayerMenu", null);
    }

    /// <summary>
    /// Unity reports destroyed objects as equal to null, so ships already destroyed are skipped.
    /// </summary>
    private void DestroyShips()
    {
        foreach (var ship in _allShips)
            if (ship != null)
                Destroy(ship.gameObject);
    }

    /// <summary>
    /// Reuses BattleSlot and takes the mission path when a campaign mission is current, otherwise
    /// the normal path.
    /// </summary>
    public void RestartBattle()
    {
        DestroyShips();
        if (_campaignService.CurrentMission != null)
        {
            GoToBattleMission(BattleSlot);
        }
        else
        {
            GoToBattle(BattleSlot);
        }
    }

    /// <summary>
    /// True only after a GameOver that named EnemySide as the loser.
    /// </summary>
    public bool PlayerWonLastMatch => _losingSide == EnemySide;

    public int ShipEmptySlot { get; private set; }

    public int ShipEmptyHard { get; private set; }

    public float DamageMultiplier { get; private set; }

    /// <summary>
    /// The ship is removed from whichever live list holds it, and every survivor's target list is
    /// reset. Only a main ship ends the battle, with its own side losing, and the current killing
    /// blow passed as the locked reason.
    /// </summary>
    public void ShipDestroyed(Ship ship)
    {
        if (ship.Side == EnemySide)
        {
            EventManager.Send(new ShipDestroyedEvent());
        }
        else if (ship.Side == FriendSide)
        {
            EventManager.Send(new ShipLostEvent());
        }

        _enemies.Remove(ship);
        _allies.Remove(ship);
        foreach (var en in _enemies)
        {
            en.SetEnemies(_allies);
        }

        foreach (var en in _allies)
        {
            en.SetEnemies(_enemies);
        }

        if (!ship.IsSupport && !_isGameOver)
        {
            DebugWrapper.Log("GameOver_ShipDestroyed");
            GameOver(ship.Side, _killingBlowName);
        }
    }

    /// <summary>
    /// Each call takes one ship off its side's gunned count. Example: with 2 gunned enemy ships,
    /// the second call reaches 0 and the enemy side loses. Any side other than EnemySide is counted
    /// as the player's.
    /// </summary>
    public void GunsDestroyed(Ship ship)
    {
        if (_isGameOver)
            return;
        if (ship.Side == EnemySide)
        {
            _gunnedEnemyShips--;
            if (_gunnedEnemyShips == 0)
            {
                DebugWrapper.Log("GameOver_GunsDestroyedEnemy");
                // GameOver runs before the explosions, so _isGameOver is already set if they lead
                // to ShipDestroyed calls.
                GameOver(EnemySide, "Guns destroyed");
                foreach (var en in _enemies)
                {
                    en.ImminentExplode();
                }
            }
        }
        else
        {
            _gunnedPlayerShips--;
            if (_gunnedPlayerShips == 0)
            {
                DebugWrapper.Log("GameOver_GunsDestroyedPlayer");
                GameOver(FriendSide, "Guns destroyed");
                foreach (var en in _allies)
                {
                    en.ImminentExplode();
                }
            }
        }
    }

    /// <summary>
    /// Only records the slot and its original data and opens RerollScene; the battle itself starts
    /// when a StartBattleEvent reaches OnStartBattle.
    /// </summary>
    public void GoToBattle(int slot, bool isPractice = false)
    {
        IsPracticeMatch = isPractice;
        BattleSlot = slot;

        OriginalPlayerData = NonPersistentSingleton<ShipyardUI>.Instance.GetShip(slot).GetOriginalData();
        var support = NonPersistentSingleton<ShipyardUI>.Instance.GetSupport(slot);
        if (support != null)
            OriginalSupportData = BehaviourSingleton<Shipyard>.Instance.GetSupportShipData(slot);

        BehaviourSingleton<Doors>.Instance.CloseAndChangeScene("RerollScene", null);
    }

    /// <summary>
    /// Same as GoToBattle, but opens the PrepareMission scene instead.
    /// </summary>
    public void GoToBattleMission(int slot, bool isPractice = false)
    {
        IsPracticeMatch = isPractice;
        BattleSlot = slot;

        OriginalPlayerData = NonPersistentSingleton<ShipyardUI>.Instance.GetShip(slot).GetOriginalData();
        var support = NonPersistentSingleton<ShipyardUI>.Instance.GetSupport(slot);
        if (support != null)
            OriginalSupportData = BehaviourSingleton<Shipyard>.Instance.GetSupportShipData(slot);

        BehaviourSingleton<Doors>.Instance.CloseAndChangeScene("PrepareMission", null);
    }

    /// <summary>
    /// Records the most recent damaging module as the killing blow until GameOver locks the reason.
    /// </summary>
    internal void LastDamageDone(Module module)
    {
        if (!_destructionReasonLocked)
        {
            _killingModuleCategory = module.category;
            _killingBlowName = module.moduleName;
        }
    }

    /// <summary>
    /// Each ship is stopped before it is disabled; ContinueBattle undoes this in reverse order,
    /// enabling each ship before restarting it.
    /// </summary>
    public void PauseBattle()
    {
        foreach (var ship in _allShips)
        {
            ship.StopShip();
            ship.enabled = false;
        }
    }

    public void ContinueBattle()
    {
        foreach (var ship in _allShips)
        {
            ship.enabled = true;
            ship.RestartShip();
        }
    }
}
