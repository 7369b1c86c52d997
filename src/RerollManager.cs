/*
 * Runs the pre-battle opponent screen: it fetches an opponent from the server, shows its ship, its
 * weapon and defence mix bars and a fitted camera, then counts down to an automatic battle start.
 * Start either sends a StartBattleEvent at once against the first-time flow's scripted opponent,
 * or asks for the first opponent through Reroll(true). Each Reroll attaches OnEnemyShipLoaded for
 * one EnemyShipLoaded event and asks ServerManager to fetch; the handler or OnError detaches it
 * again. StartBattle sends its event at most once, whether the Fight button or the countdown calls
 * it.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;
using DG.Tweening;
using Newtonsoft.Json;

public class RerollManager : NonPersistentSingleton<RerollManager>
{
    [SerializeField] private Ship m_shipPrefab;
    [SerializeField] private Image m_timerProgressImage;

    [SerializeField] private Slider m_ballistic;
    [SerializeField] private Slider m_missile;
    [SerializeField] private Slider m_laser;
    [SerializeField] private Slider m_armor;
    [SerializeField] private Slider m_shield;

    /// <summary>
    /// Seconds the screen waits before StartBattle runs by itself, and the divisor for the timer
    /// image's fill.
    /// </summary>
    [SerializeField] private float m_countDownAmount = 5;
    [SerializeField] private Text m_rerollCostText;
    [SerializeField] private Text m_enemyNameText;
    [SerializeField] private Text m_enemyClassText;

    [SerializeField] private GameObject m_loadingGraphic;

    [SerializeField] private Animator m_animator;

    [SerializeField] private Button m_rerollButton;
    [SerializeField] private Button m_fightButton;
    [SerializeField] private Button m_shopButton;

    [SerializeField] private Camera m_camera;

    /// <summary>
    /// Player slot and fetched opponent passed on in StartBattleEvent; m_enemyData stays null until
    /// the first opponent loads.
    /// </summary>
    private Shipyard.SlotData m_playerData;
    private Shipyard.SlotData m_enemyData;
    private float m_countDownTime;
    private int m_rerollPrice;
    private int m_battleSlot;
    /// <summary>
    /// While true, Update runs down m_countDownTime; it is false while a fetch is pending.
    /// </summary>
    private bool m_countingDown;
    private Ship m_ship;

    private bool m_isPracticeMatch;

    /// <summary>
    /// Latch that lets StartBattle send its event only once.
    /// </summary>
    private bool m_canStartBattle = true;

    /// <summary>
    /// Rerolls made after the first fetch, sent with StartBattleEvent.
    /// </summary>
    private int m_rerolls = 0;

    /// <summary>
    /// Raised when a reroll starts fetching a new opponent; the reroll timer stops and refills.
    /// </summary>
    public event Action RerollStarted = () => { };

    public float CountDownAmount
    {
        get { return m_countDownAmount; }
    }

    private void Start()
    {
        m_rerolls = 0;
        m_shopButton.interactable = false;
        m_battleSlot = BattleManager.Instance.BattleSlot;
        m_isPracticeMatch = BattleManager.Instance.IsPracticeMatch;

        // Before the first-time flow reaches StartingBattle, no opponent is fetched and a battle
        // starts at once against the ship JSON FirstTimeFlow supplies; otherwise Reroll(true)
        // fetches the first opponent without a price check or a count.
        if (FirstTimeFlow.Instance.GetCurrentState() < FirstTimeState.StartingBattle)
        {
            EventManager.Send(new StartBattleEvent()
            {
                PlayerData = Shipyard.Instance.GetSlotData(m_battleSlot),
                EnemyData = JsonConvert.DeserializeObject<Shipyard.SlotData>(FirstTimeFlow.Instance.GetBattleShip())
            });
        }
        else
            Reroll(true);
    }

    private void OnEnemyShipLoaded(EnemyShipLoaded e)
    {
        // Detaches itself first, so each attach made by Reroll yields exactly one handled load.
        EventManager.Detach<EnemyShipLoaded>(OnEnemyShipLoaded);
        m_countingDown = true;
        m_loadingGraphic.SetActive(false);

        int slot = BattleManager.Instance.BattleSlot;
        m_playerData = Shipyard.Instance.GetSlotData(slot);
        m_enemyData = JsonConvert.DeserializeObject<Shipyard.SlotData>(e.EnemyJson);

        m_rerollPrice = e.RerollPrice;

        m_rerollCostText.text = e.RerollPrice.ToString();

        // The enemy's main ship JSON names its blueprint, whose supportShipCount is how many
        // copies of the support ship are added into the mix bars.
        Dictionary<string, object> shipObj = JsonConvert.DeserializeObject<Dictionary<string, object>>(m_enemyData.main);
        Data.Blueprint blueprint =
            Data.CustomScriptableObject<Data.BlueprintDatabase>.Instance.GetBlueprint((string) shipObj["blueprint"]);
        int support = blueprint.supportShipCount;

        // The shown opponent ship, kept in m_ship until the next reroll destroys it.
        m_ship = Instantiate(m_shipPrefab);
        m_ship.Mods = m_enemyData.mods;
        m_ship.LoadData(m_enemyData.main, true, true);
        m_enemyNameText.text = m_enemyData.playerName;
        m_enemyClassText.text = m_ship.GetName();

        m_ship.transform.localPosition = new Vector3(0, 0f, 0);
        m_ship.transform.localRotation = Quaternion.Euler(0, 0, 180f);
        m_ship.isBeingBuilt = false;
        m_ship.HideGrid(true);
        m_ship.LoadGraphics();

        // All five categories must be present, since a missing key makes the Dictionary indexer
        // throw.
        Dictionary<ModuleCategories, int> data = m_ship.GetModuleDistributionData();
        int energyTotal = data[ModuleCategories.Energy];
        int missileTotal = data[ModuleCategories.Missile];
        int ballisticTotal = data[ModuleCategories.Ballistic];
        int shieldTotal = data[ModuleCategories.Shield];
        int armorTotal = data[ModuleCategories.Armor];

        // A support ship is built only to read its module counts, which are multiplied by the
        // support count before it is destroyed: with 2 supports each holding 3 missile modules,
        // missileTotal gains 6.
        if (!string.IsNullOrEmpty(m_enemyData.support) && support > 0)
        {
            Ship supportShip = Instantiate(m_shipPrefab);
            supportShip.Mods = 0;
            supportShip.LoadData(m_enemyData.support, true);
            Dictionary<ModuleCategories, int> suppDat = supportShip.GetModuleDistributionData();
            energyTotal += suppDat[ModuleCategories.Energy] * support;
            missileTotal += suppDat[ModuleCategories.Missile] * support;
            ballisticTotal += suppDat[ModuleCategories.Ballistic] * support;
            shieldTotal += suppDat[ModuleCategories.Shield] * support;
            armorTotal += suppDat[ModuleCategories.Armor] * support;

            Destroy(supportShip.gameObject);
        }

        // A float total makes each share a fraction: counts ballistic 4, missile 2, energy 2,
        // armor 1 and shield 1 give total 10, so ballistic 0.4, laser 0.2 and shield 5 * 1 / 10 =
        // 0.5.
        float total = energyTotal + missileTotal + ballisticTotal + shieldTotal + armorTotal;

        float ballisticR = ballisticTotal / total;
        float laserR = energyTotal / total;
        float missileR = missileTotal / total;
        float armorR = armorTotal / total;
        float shieldR = (5 * shieldTotal / total); //Shield take 5th of the Bar

        m_ballistic.value = ballisticR;
        m_missile.value = missileR;
        m_laser.value = laserR;
        m_armor.value = armorR;
        m_shield.value = shieldR;

        // Practice matches get no wait: from 0 the next Update drops below zero and starts the
        // battle.
        m_countDownTime = m_isPracticeMatch ? 0f : m_countDownAmount;
        m_countingDown = true;

        // Update overrides the reroll button every frame with its currency check.
        m_rerollButton.interactable = true;
        m_fightButton.interactable = true;
        m_animator.Play("RerollIconsPopup");

        float gridSizeX = m_ship.gridSize.x;
        float gridSizeY = m_ship.gridSize.y;

        // The grid width divided by the aspect ratio is compared with the grid height, and the
        // larger times 1.2 becomes the orthographic size, tweened over half a second: a 10 by 6
        // grid on a 16:9 screen gives 5.625 against 6, so size 7.2.
        float aspectRatio = (float) Screen.width / Screen.height;
        float horizontalFOV = gridSizeX / aspectRatio;
        float verticalFOV = gridSizeY;
        float desiredFov = (horizontalFOV > verticalFOV ? horizontalFOV : verticalFOV) * 1.2f;

        float desiredCameraY = m_ship.gridSize.y;

        // The camera sits 15 units back on z and a third of the grid height below the origin.
        m_camera.transform.position = new Vector3(0f, -desiredCameraY / 3, -15.0f);

        m_camera.DOOrthoSize(desiredFov, 0.5f).Play();

        if (!m_isPracticeMatch)
            UI.Doors.Instance.Open();
    }

    private void Update()
    {
        // The fill runs from 1 to 0 with the countdown; at zero the battle starts and this object
        // is destroyed, ending further updates.
        if (m_countingDown)
        {
            m_countDownTime -= Time.deltaTime;
            m_timerProgressImage.fillAmount = m_countDownTime / m_countDownAmount;

            if (m_countDownTime <= 0)
            {
                StartBattle();
                Destroy(this.gameObject);
            }
        }

        // The reroll button is live only while an opponent is shown and hard currency covers the
        // price.
        if (m_ship != null)
        {
            m_rerollButton.interactable = Data.PlayerData.Instance.HardCurrency >= m_rerollPrice;
        }
        else
        {
            m_rerollButton.interactable = false;
        }
    }

    public void StartBattle()
    {
        // Whichever of the Fight button and the countdown calls first sends the event; the flag
        // then stays cleared for good.
        if (m_canStartBattle)
        {
            EventManager.Send(new StartBattleEvent()
            {
                EnemyData = m_enemyData,
                PlayerData = m_playerData,
                Rerolls = m_rerolls,
            });
        }

        m_canStartBattle = false;
    }

    /// <summary>
    /// forAd: paid by a watched video; free: paid by a chest's free opponent change. Neither checks the price.
    /// </summary>
    internal void Reroll(bool isFirst = false, bool forAd = false, bool free = false)
    {
        // A paid reroll the player can't afford does nothing at all.
        if (Data.PlayerData.Instance.HardCurrency >= m_rerollPrice || isFirst || forAd || free)
        {
            // The first fetch does not count toward the rerolls sent with the battle.
            if (!isFirst)
                m_rerolls++;

            m_countingDown = false;
            DebugWrapper.Log("Entering battle with slot " + m_battleSlot);
            RerollStarted();
            // Attached before FetchBattle so a load event sent during that call still reaches the
            // handler; OnEnemyShipLoaded or OnError removes it again.
            EventManager.Attach<EnemyShipLoaded>(OnEnemyShipLoaded);
            ServerManager.Instance.FetchBattle(m_battleSlot, m_isPracticeMatch, !isFirst, OnError, forAd, free);
            // Refills the timer, so if the fetch fails and OnError resumes counting, the countdown
            // restarts from full.
            m_countDownTime = m_countDownAmount;

            // A reroll removes the shown ship and hides its icons; only a price-checked reroll is
            // tracked as spent currency.
            if (!isFirst)
            {
                if (m_ship != null)
                    Destroy(m_ship.gameObject);
                m_ship = null;
                m_animator.Play("RerollIconsHide");
                if (!forAd && !free)
                    BehaviourSingleton<AnalyticsManager>.Instance.TrackCurrencyUse("Reroll", m_rerollPrice, 0, null);
            }

            // Both buttons stay off until a new opponent arrives or OnError turns Fight back on.
            m_rerollButton.interactable = false;
            m_fightButton.interactable = false;

            m_loadingGraphic.SetActive(true);
        }
    }

    private void OnError(string result)
    {
        // Drops the handler attached by Reroll. After a failed reroll the last opponent stays, with
        // Fight and its countdown; with no opponent yet, the player goes back to the slot.
        EventManager.Detach<EnemyShipLoaded>(OnEnemyShipLoaded);
        m_loadingGraphic.SetActive(false);
        if (m_enemyData != null)
        {
            m_fightButton.interactable = true;
            m_countingDown = true;
        }
        else
            UI.Doors.Instance.CloseChangeAndOpenSlot("PlayerMenu", m_battleSlot);
    }
}
