/*
 * Plays out a free-for-all battle result received from ServerManager as a timed UI sequence, then
 * shows the player's rewards. Enabling the component runs AnimateBattle, which resets the views
 * and polls until the result arrives. It then sorts the fleets so the player's comes first and
 * each fleet's highest-level ship leads, fills the FFAFleetView slots, marks attack targets and
 * reveals destroyed ships in random order. AnimateBattle records the player's kills and losses and
 * finally enables the rewards button. ShowRewards then runs AnimateResults, which reads those
 * lists, removes lost ships from PlayerData, animates the experience counter and only then credits
 * currency and experience.
 */
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

using Utils.Localization;
using Data;

/// <summary>
/// Handles the FFA battle after ship select until the replay and rewards are played.
/// </summary>
public class FFABattle: MonoBehaviour
{
#pragma warning disable
    /// <summary>
    /// Indexed by fleet position after sorting. The flag loop uses entries 0–4 and attack icons use
    /// the attacker's index, so there must be a color for every flag and every fleet.
    /// </summary>
    [SerializeField] private Color[] m_teamColors;

    [SerializeField] private GameObject m_battleUI;
    [SerializeField] private GameObject m_pickTargets;
    [SerializeField] private GameObject m_rewardsUI;

    [SerializeField] private GameObject m_perfectKills;
    [SerializeField] private GameObject m_perfectLosses;

    [SerializeField] private Text m_pickTargetsText;

    // Enemy ship information views
    [SerializeField] private FFAFleetView[] m_fleetViews;
    /// <summary>
    /// Entry 0 is the player's fleet and is never written or cleared here; only entries 1 and up
    /// get an enemy name.
    /// </summary>
    [SerializeField] private Text[] m_fleetNames;


    // Player ship information
    [SerializeField] private RectTransform m_killsContainer;
    [SerializeField] private RectTransform m_lossesContainer;
    /// <summary>
    /// Each container keeps a child named "Flag" across resets; attack icons are added beside it as
    /// further children.
    /// </summary>
    [SerializeField] private RectTransform[] m_fleetIconContainers;
    [SerializeField] private GameObject m_slotTemplate;


    // Results view
    [SerializeField] private GameObject m_hardRewardContainer;
    [SerializeField] private GameObject m_xpRewardContainer;
    [SerializeField] private Text m_hardRewardText;
    [SerializeField] private Button m_rewardsButton;
    [SerializeField] private Button m_seenRewardsButton;


    [SerializeField] private Image m_attackIconTemplate;

    [SerializeField] private UI.ExperienceCounter m_experienceCounter;
    [SerializeField] private UI.Popup.Popup m_levelUpPopup;

    [SerializeField] private FFABattleLocales locales;
    [SerializeField] private FFABattleFormats formats;
#pragma warning restore

    /// <summary>
    /// Filled by AnimateBattle and read by AnimateResults, so the rewards view depends on the
    /// battle animation having gathered them.
    /// </summary>
    private List<string> m_playerLosses = new List<string>();
    private List<string> m_playerKills = new List<string>();

    public void OnEnable()
    {
        // Each enable restarts the whole sequence from Clear and replays whatever result
        // ServerManager currently holds.
        StartCoroutine(AnimateBattle());
    }

    public void OnDisable()
    {
        // Not used
    }

    /// <summary>
    /// Animate the fleets, their attacks and the destruction of the lost ships in random order.
    /// </summary>
    private IEnumerator AnimateBattle()
    {
        // Removes lists and icons left from an earlier run before anything new is spawned.
        Clear();
        m_rewardsButton.interactable = false;
        m_pickTargets.gameObject.SetActive(true);
        m_battleUI.gameObject.SetActive(true);
        m_rewardsUI.gameObject.SetActive(false);

        // Set the team colors for the flags.
        for(int i = 0; i < 5; i++)
        {
            // The loop is fixed at five flags, so m_fleetIconContainers and m_teamColors each need
            // at least five entries.
            Image img = m_fleetIconContainers[i].Find("Flag").GetComponent<Image>();
            img.color = m_teamColors[i];
        }

        // Shown while the loop below polls once per frame until the server result flag is set.
        m_pickTargetsText.text = BehaviourSingleton<Localizer>.Instance.Convert(locales.ffaPreBattleId);

        // Wait for server to response with battle results.
        while(!ServerManager.Instance.FfaBattleResultsReceived)
            yield return null;

        yield return new WaitForSeconds(0.5f);

        // Sort the fleets so the player comes first and the commander leads each fleet.
        ServerManager.FFADataTorlevik data = ServerManager.Instance.FfaBattleResultData;

        // PlayerFirstSort only moves the fleet whose nickname matches the player to index 0.
        // List.Sort is not stable, so the other fleets may change order. Everything below assumes
        // index 0 is the player.
        data.replay.Sort(PlayerFirstSort);

        foreach (ServerManager.FFADataTorlevik.FFAReplayTorlevik replay in data.replay)
        {
            // Sorts by descending blueprint required level, so slot 0 holds the highest-level
            // ship.
            replay.ships.Sort(CommanderFirstSort);
        }

        // The player's fleet gets icons but no name label, which is why Clear leaves name 0
        // untouched.
        SetFleetData(0, data.replay[0], false);
        m_pickTargetsText.text = BehaviourSingleton<Localizer>.Instance.Convert(locales.ffaPreBattleOpponentId);

        for (int i = 1; i < data.replay.Count; i++)
        {
            yield return new WaitForSeconds(Random.Range(1.0f, 2.0f));
            // The counter excludes the player's fleet; with four fleets it reads 1/3, then 2/3,
            // then 3/3.
            m_pickTargetsText.text = BehaviourSingleton<Localizer>.Instance.Convert(locales.ffaPreBattleOpponentId) + "\n" + i + "/" + (data.replay.Count-1);
            SetFleetData(i, data.replay[i], true);
        }

        // Start calculating the battle.
        yield return new WaitForSeconds(1.0f);

        m_pickTargets.gameObject.SetActive(true);
        m_pickTargetsText.text = BehaviourSingleton<Localizer>.Instance.Convert(locales.ffaMessageWaitId);

        yield return new WaitForSeconds(2.0f);
        m_pickTargetsText.text = BehaviourSingleton<Localizer>.Instance.Convert(locales.ffaMessageChooseId);
        yield return new WaitForSeconds(2.0f);

        m_pickTargets.gameObject.SetActive(false);
        yield return new WaitForSeconds(1.5f);

        // Attack visualization
        int index = 0;
        // Takes one step per fleet, 0.6 s apart. The attacker's index picks the icon color, so an
        // icon on a defender shows who targets it.
        while(index < data.replay.Count)
        {
            ServerManager.FFADataTorlevik.FFAReplayTorlevik attacker = data.replay[index];

            for(int i = 0; i < data.replay.Count; i++)
            {
                ServerManager.FFADataTorlevik.FFAReplayTorlevik defender = data.replay[i];
            
                // The icon goes to the first fleet whose nickname equals the attacker's target. If
                // no fleet matches, that attacker places no icon.
                if(defender.nickname.Equals(attacker.target))
                {
                    Image icon = Instantiate<Image>(m_attackIconTemplate);
                    icon.gameObject.SetActive(true);
                    icon.color = m_teamColors[index];
                    icon.transform.SetParent(m_fleetIconContainers[i], false);
                    break;
                }
            }

            index++;
            yield return new WaitForSeconds(0.6f);
        }

        yield return new WaitForSeconds(1.5f);

        m_pickTargets.gameObject.SetActive(true);
        m_pickTargetsText.text = BehaviourSingleton<Localizer>.Instance.Convert(locales.ffaMessageLockedId);

        Color fontColor = m_pickTargetsText.color;
        // Flashes the text to white and back over one second; WaitForCompletion holds the
        // coroutine until each tween ends.
        yield return m_pickTargetsText.DOColor(new Color(1, 1, 1), 0.5f).Play().WaitForCompletion();
        yield return m_pickTargetsText.DOColor(fontColor, 0.5f).Play().WaitForCompletion();

        yield return new WaitForSeconds(1.5f);

        m_pickTargetsText.text = BehaviourSingleton<Localizer>.Instance.Convert(locales.ffaMessageEngageId);
        yield return new WaitForSeconds(2.0f);

        m_pickTargets.gameObject.SetActive(false);
        yield return new WaitForSeconds(1.5f);

        // Kills come straight from the result data; losses are instead collected below from the
        // dead ships in fleet 0.
        m_playerKills = data.destroyedByPlayer;

        // Visualize destruction.
        List<ShipDestroyedEvent> events = new List<ShipDestroyedEvent>();

        for(int i = 0; i < data.replay.Count; i++)
        {
            for(int j = 0; j < data.replay[i].ships.Count; j++)
            {
                ServerManager.FFADataTorlevik.FFAShips ship = data.replay[i].ships[j];

                // Every dead ship in every fleet becomes an event. Its fleet index and slot match
                // the view positions set by SetFleetData, because both come from the same sorted
                // lists.
                if (!ship.alive)
                {
                    if (i == 0)
                    {
                        m_playerLosses.Add(ship.ship);
                    }
					
                    ShipDestroyedEvent evnt = new ShipDestroyedEvent();
                    evnt.fleetIndex = i;
                    evnt.slot = j;
                    events.Add(evnt);
                }
            }
        }
        
        while(events.Count > 0)
        {
            // Integer Random.Range excludes the upper bound, so with three events the pick is 0, 1
            // or 2. Removing the pick each pass shows every event exactly once, in random order.
            ShipDestroyedEvent evnt = events[Random.Range(0, events.Count)];
            m_fleetViews[evnt.fleetIndex].ShowDestroyedIcon(evnt.slot);
            // ShipDestroyedEvent is a class, so Remove matches this instance by reference, and two
            // events with equal fields are removed separately.
            events.Remove(evnt);

            yield return new WaitForSeconds(Random.Range(0.2f, 0.4f));
        }

        yield return new WaitForSeconds(1.0f);
        m_pickTargets.gameObject.SetActive(true);
        m_pickTargetsText.text = BehaviourSingleton<Localizer>.Instance.Convert(locales.ffaMessageBattleOverId);

        yield return new WaitForSeconds(3.0f);
        m_pickTargets.gameObject.SetActive(false);
        // The rewards become reachable only here, after both kill and loss lists are complete.
        m_rewardsButton.interactable = true;
    }

    private void Clear()
    {
        m_playerKills = new List<string>();
        m_playerLosses = new List<string>();

        // Starts at 1 because entry 0 is never set.
        for (int i = 1; i < m_fleetNames.Length; i++)
        {
            m_fleetNames[i].text = "";
        }

        foreach (FFAFleetView view in m_fleetViews)
        {
            view.Clear();
        }

        foreach (RectTransform container in m_fleetIconContainers)
        {
            foreach (Transform child in container)
            {
                // "Flag" children are kept so AnimateBattle's team colors have an image to tint;
                // Unity's Destroy takes effect at the end of the frame.
                if(!child.name.Equals("Flag"))
                    Destroy(child.gameObject);
            }
        }

        foreach (Transform child in m_killsContainer)
            Destroy(child.gameObject);

        foreach (Transform child in m_lossesContainer)
            Destroy(child.gameObject);
    }

    /// <summary>
    /// Expects AnimateBattle to have finished, which the rewards button's interactable state
    /// enforces.
    /// </summary>
    public void ShowRewards()
    {
        m_pickTargets.gameObject.SetActive(false);
        m_battleUI.gameObject.SetActive(false);
        m_rewardsUI.gameObject.SetActive(true);
        StartCoroutine(AnimateResults());
    }

    /// <summary>
    /// Animate showing player kills and losses as well as the hard and xp reward.
    /// Additional rewards are perfect win or perfect loss.
    /// </summary>
    private IEnumerator AnimateResults()
    {
        m_perfectKills.gameObject.SetActive(false);
        m_perfectLosses.gameObject.SetActive(false);
        m_seenRewardsButton.interactable = false;
        m_hardRewardContainer.SetActive(false);
        m_xpRewardContainer.SetActive(false);

        foreach (string kill in m_playerKills)
        {
            GameObject slot = Instantiate(m_slotTemplate);
            slot.transform.Find("Icon").GetComponent<Image>().sprite = BlueprintDatabase.Instance.GetBlueprint(kill).icon;
            slot.transform.SetParent(m_killsContainer, false);
            slot.gameObject.SetActive(true);
            yield return new WaitForSeconds(0.3f);
        }

        yield return new WaitForSeconds(0.5f);

        // The perfect-kills badge appears only when exactly nine kills are listed.
        if (m_playerKills.Count == 9)
        {
            m_perfectKills.gameObject.SetActive(true);
            yield return new WaitForSeconds(1.5f);
        }

        foreach (string loss in m_playerLosses)
        {
            GameObject slot = Instantiate(m_slotTemplate);
            slot.transform.Find("Icon").GetComponent<Image>().sprite = BlueprintDatabase.Instance.GetBlueprint(loss).icon;
            slot.transform.SetParent(m_lossesContainer, false);
            slot.gameObject.SetActive(true);
			
            // Remove the ship that was lost the ship select window on main menu.
            PlayerData.Instance.FfaShips.Remove(loss);
            yield return new WaitForSeconds(0.3f);
        }

        yield return new WaitForSeconds(0.5f);

        // The perfect-losses badge appears only when the player lost no ships.
        if (m_playerLosses.Count == 0)
        {
            m_perfectLosses.gameObject.SetActive(true);
            yield return new WaitForSeconds(1.5f);
        }

        ServerManager.FFADataTorlevik data = ServerManager.Instance.FfaBattleResultData;

        m_hardRewardText.text = data.hardReward.ToString();

        m_hardRewardContainer.SetActive(true);
        m_xpRewardContainer.SetActive(true);

        // Counter for the xp gained with a level counter.
        m_experienceCounter.SetStats(data.xpReward, PlayerData.Instance.PlayerExperience, PlayerData.Instance.PlayerLevel);
        // The counter gets the xp reward plus the player's experience and level as they stand
        // before AddExperience below, so it animates from the pre-reward state.
        m_experienceCounter.Animate();

        while (!m_experienceCounter.isDone)
            yield return null;

        // Level-up popups collected by the counter are shown only if any were queued.
        if (m_experienceCounter.popupQueue.Count > 0)
            BehaviourSingleton<UI.Popup.PopupManager>.Instance.ShowPopupQueue(m_experienceCounter.popupQueue, null);

        // Currency and experience are credited only after the counter reports done.
        PlayerData.Instance.HardCurrency+= data.hardReward;
        PlayerData.Instance.AddExperience(data.xpReward);

        yield return new WaitForSeconds(0.5f);

        //Let the player go back to the FFA window.
        m_seenRewardsButton.interactable = true;
        UI.PlayerMenu.SetFFAWindowActive(true);
    }


    /// <summary>
    /// Returns -1 when x has the higher required level, giving descending order for List.Sort.
    /// Equal levels return 0, and their order is not guaranteed.
    /// </summary>
    private int CommanderFirstSort(ServerManager.FFADataTorlevik.FFAShips x, ServerManager.FFADataTorlevik.FFAShips y)
    {
        int xLevel = BlueprintDatabase.Instance.GetBlueprint(x.ship).requiredLevel;
        int yLevel = BlueprintDatabase.Instance.GetBlueprint(y.ship).requiredLevel;

        if (xLevel > yLevel)
            return -1;
        else if (xLevel < yLevel)
            return 1;
        else
            return 0;

    }

    /// <summary>
    /// A fleet whose nickname equals the player's sorts before the other one; two non-player fleets
    /// compare as equal.
    /// </summary>
    private int PlayerFirstSort(ServerManager.FFADataTorlevik.FFAReplayTorlevik x, ServerManager.FFADataTorlevik.FFAReplayTorlevik y)
    {
        if (x.nickname.Equals(PlayerData.Instance.Nickname))
            return -1;
        else if (y.nickname.Equals(PlayerData.Instance.Nickname))
            return 1;
        else
           return 0;
    }

    /// <summary>
    /// Sets the fleet's name and all of its slot icons.
    /// </summary>
    private void SetFleetData(int fleetIndex, ServerManager.FFADataTorlevik.FFAReplayTorlevik replay, bool setName=true)
    {
        // This is false only for the player's fleet.
        if (setName)
        {
            m_fleetNames[fleetIndex].text = string.Format(formats.ffaEnemyFleetFormat, replay.nickname, BehaviourSingleton<Localizer>.Instance.Convert(locales.ffaEnemyFleetId));
        }
		
        int index = 0;
        // Slot numbers follow list order, so the fleet view needs a slot icon for every ship in
        // the replay.
        foreach (ServerManager.FFADataTorlevik.FFAShips ship in replay.ships)
        {
            Blueprint blueprint = BlueprintDatabase.Instance.GetBlueprint(ship.ship);
            m_fleetViews[fleetIndex].SetSlotIcon(index, blueprint.icon);
            index++;
        }
    }

    /// <summary>
    /// One pending destroyed-icon reveal, addressing a fleet view by index and a slot within it.
    /// </summary>
    private class ShipDestroyedEvent
    {
        public int fleetIndex;
        public int slot;
    }

    /// <summary>
    /// Serializable so the inspector can override these localization keys, which are passed to
    /// Localizer.Convert.
    /// </summary>
    [System.Serializable]
    private class FFABattleLocales
    {
        public string ffaPreBattleId = "%FFA_PRE_BATTLE%";
        public string ffaPreBattleOpponentId = "%FFA_PRE_BATTLE_OPPONENT%";
        public string ffaMessageWaitId = "%FFA_MESSAGE_WAIT%";
        public string ffaMessageChooseId = "%FFA_MESSAGE_CHOOSE%";
        public string ffaMessageLockedId = "%FFA_MESSAGE_LOCKED%";
        public string ffaMessageEngageId = "%FFA_MESSAGE_ENGAGE%";
        public string ffaMessageBattleOverId = "%FFA_MESSAGE_BATTLE_OVER%";
        public string ffaEnemyFleetId = "%FFA_ENEMY_FLEET%";
    }

    [System.Serializable]
    private class FFABattleFormats
    {
        /// <summary>
        /// {0} is the fleet's nickname and {1} the localized enemy-fleet text.
        /// </summary>
        public string ffaEnemyFleetFormat = "{0} {1}";
    }
}
