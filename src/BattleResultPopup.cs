/*
 * Runs the end-of-battle result popup. SetIsMissionResult picks the mission or PvP layout, and
 * SetStats fills labels, colours, music and sprites and caches the rating, experience and
 * soft-currency figures. StartAnimation then runs AnimateRewards, which flashes and counts up
 * those figures, queues league-up and experience popups, sends the replay-finished event and
 * finally lets the escape key act. SetStats reads _isMissionResult to choose the opening
 * animation, so SetIsMissionResult has to run before it. Update keeps the defeat sprite blinking
 * and the share-video icon in step with the recorder, and OkButtonPressed leaves the battle.
 */
using Campaign;
using Campaign.Settings;
using Data;
using DG.Tweening;
using UI;
using UI.Popup;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Utils.ReplayRecord;
using UnityEngine.UI; 
using Zenject;

public class BattleResultPopup : NonPersistentSingleton<BattleResultPopup>
{
    #region serialized variables
    
    /// <summary>
    /// Pressing this key calls OkButtonPressed, but only after isReadyToEscapeWindow is set at the
    /// end of AnimateRewards.
    /// </summary>
    [SerializeField] private KeyCode _escapeWindowKey = KeyCode.Escape;

    [SerializeField] private Color m_defeatBgRayColor;
    [SerializeField] private Color m_defeatFgRayColor;
    [SerializeField] private Color m_victoryBgRayColor;
    [SerializeField] private Color m_victoryFgRayColor;

    [SerializeField] private Sprite m_victoryTopSprite;
    [SerializeField] private Sprite m_defeatTopSprite;
    /// <summary>
    /// Update swaps this sprite in on roughly one frame in a hundred after a defeat.
    /// </summary>
    [SerializeField] private Sprite m_defeatTopSpriteBlink;

    [SerializeField] private Image m_topImage;
    [SerializeField] private Image m_bgRays;
    [SerializeField] private Image m_fgRays;

    [SerializeField] private Image m_leagueProgressFill;
    [SerializeField] private Image m_shareVideonIcon;

    [SerializeField] private Text m_opponentText;
    [SerializeField] private Text m_killingBlowText;
    [SerializeField] private Text m_softAmount;
    [SerializeField] private Text m_okButtonText;
    [SerializeField] private Text m_enemyRatingText;
    [SerializeField] private Text m_playerRatingText;
    [SerializeField] private Text m_tipText;
    [SerializeField] private Text m_leagueProgressPercentageText;

    [SerializeField] private GameObject m_tipPlate;
    [SerializeField] private GameObject _rewardsPanel;

    [SerializeField] private GameObject _missionOpponentPlate;
    [SerializeField] private GameObject _pvpOpponentPlate;
    [SerializeField] private Text _missionOpponentShip;
    [SerializeField] private Text _missionRecommendedLevel;
    [SerializeField] private Button _restartButton;

    [SerializeField] LeagueUp m_leagueUpPopup;

    [SerializeField] ExperienceCounter m_experienceCounter;

    [Inject] private Settings _settings;
    [Inject] private Utils.Localization.Localizer _localizer;
    [Inject] private CampaignService _campaignService;
    [Inject] private BlueprintDatabase _blueprintDatabase;
    #endregion

    #region check variables
    /// <summary>
    /// Set only on the defeat path of SetStats and never cleared here; it drives the blink in
    /// Update.
    /// </summary>
    private bool _wasDefeat;
    /// <summary>
    /// Set by SetStats; until then Update leaves the share-video icon alone.
    /// </summary>
    private bool _isBattleEnd;
    private bool _isMissionResult;
    private int _playerLevel;
    private int _newRating;
    private int _oldRating;
    private long _playerExperience;
    private long _experienceGained;
    private long _softGained;
    #endregion

    /// <summary>
    /// Built in SetStats so that both AnimateRewards and OkButtonPressed send data describing this
    /// battle.
    /// </summary>
    private ReplayRecordController.OnRecordFinishEvent _replayFinishedEvent;

    /// <summary>
    /// Collects league-up and experience popups during AnimateRewards so they are shown as one
    /// queue; SetStats replaces it with a fresh list.
    /// </summary>
    private List<Popup> _popupQueue = new List<Popup>();

    /// <summary>
    /// Static, so it outlives any one popup; it turns true only when AnimateRewards finishes.
    /// </summary>
    public static bool isReadyToEscapeWindow;

    /// <summary>
    /// Stored in PlayerPrefs, so it counts victories between interstitials across sessions.
    /// </summary>
    private int currentTicks
    {
        get => PlayerPrefs.GetInt("ThreeWins");
        set => PlayerPrefs.SetInt("ThreeWins", value);
    }
    #region Unity events

    protected override void Awake()
    {
        base.Awake();
        // Reset because the static flag may still be true from an earlier popup, which would let
        // the escape key exit before the rewards finish.
        isReadyToEscapeWindow = false;
    }

    void Update()
    {
        if(_wasDefeat)
        {
            // Random.value lies in [0, 1), so the blink sprite appears on about 1% of frames.
            if (Random.value < 0.01f)
                m_topImage.sprite = m_defeatTopSpriteBlink;
            else
                m_topImage.sprite = m_defeatTopSprite;
        }
        if (_isBattleEnd)
        {
            // Recomputed every frame, so the icon follows the recorder's state and replaces the
            // value SetStats gave it. Only won PvP battles with a finished, supported recording
            // show it.
            bool canShow = !_wasDefeat && !_isMissionResult &&
                           ReplayRecordManager.Instance.IsEnabled() &&
                           ReplayRecordManager.Instance.IsRecorded() &&
                           ReplayRecordManager.Instance.IsSupported();
            m_shareVideonIcon.gameObject.SetActive(canShow);
        }

        if(isReadyToEscapeWindow && Input.GetKeyDown(_escapeWindowKey)) OkButtonPressed();
    }

    #endregion

    /// <summary>
    /// The restart button is hidden in both modes. For missions, the enemy ship name comes from
    /// mission settings, then slot data, then the main blueprint, and is localized twice: once for
    /// the name and once for the template.
    /// </summary>
    public void SetIsMissionResult(bool isMissionResult, bool defeated)
    {
        _isMissionResult = isMissionResult;
        _rewardsPanel.SetActive(!isMissionResult);
        _restartButton.gameObject.SetActive(false);

        _missionOpponentPlate.SetActive(isMissionResult);
        _pvpOpponentPlate.SetActive(!isMissionResult);

        if (!isMissionResult) return;

        var missionSettings = _campaignService.GetMissionSettings(_campaignService.LastPlayedCampaign, _campaignService.CurrentMission);
        var slotData = _campaignService.GetSlotData(missionSettings);
        var blueprint = _blueprintDatabase.GetMainBlueprint(slotData);
        _missionOpponentShip.text = _localizer.Convert("%CAMPAIGN_ENEMY_SHIP%", _localizer.Convert(blueprint.bpName));
        _missionRecommendedLevel.text = _localizer.Convert("%CAMPAIGN_RECOMMENDED_LEVEL%", missionSettings.RecommendedLevel);
    }

    public void SetStats(bool victory, string opponentName, string killBlow, int playerLevel, long playerExperience, long experienceGained, int softGained, int playerRating, int newRating, int enemyRating, string tip)
    {
        _replayFinishedEvent = new ReplayRecordController.OnRecordFinishEvent()
        {
            battleResult = victory? "Win" : "Lose",
            opponentName = opponentName,
            playerLevel = playerLevel,
            playerRating = playerRating,
            enemyRating = enemyRating
        };

        _isBattleEnd = true;

        // A new list keeps popups from an earlier result from being shown again.
        _popupQueue = new List<Popup>();

		m_opponentText.text = opponentName;
        _playerLevel = playerLevel;
        _playerExperience = playerExperience;
        _softGained = softGained;
        _experienceGained = experienceGained;
        _newRating = newRating;
        _oldRating = playerRating;

        BehaviourSingleton<Audio.AudioManager>.Instance.StopMusic();
        Audio.AudioManager.Music music = victory ? Audio.AudioManager.Music.BattleVictory : Audio.AudioManager.Music.BattleDefeat;
        BehaviourSingleton<Audio.AudioManager>.Instance.PlayMusic(music, false, false);

        if (victory)
        {
            m_topImage.sprite = m_victoryTopSprite;
            m_bgRays.color = m_victoryBgRayColor;
            m_fgRays.color = m_victoryFgRayColor;
            var texts = Data.CustomScriptableObject<Settings>.Instance.victoryTexts;
            // Random.Range with ints excludes the upper bound, so the index covers the whole
            // array; victoryTexts must not be empty.
            m_okButtonText.text = BehaviourSingleton<Utils.Localization.Localizer>.Instance.Convert(texts[UnityEngine.Random.Range(0, texts.Length)]);
        if (Singleton<PlayerData>.Instance.PlayerLevel >= CustomScriptableObject<Settings>.Instance.InterstitialsMinHeroLevel)
        {
                DebugWrapper.Log("BattleResultADS_ NeedShowInterstitial = " + AdvertisingManager.Instance.NeedShowInterstitial + " currentTicks = " + currentTicks);

                // Example: with InterstitialsWinCount 3, the counter goes 0 and 1 on two wins,
                // then at 2 (>= 2) the ad shows and it resets to 0, so every third qualifying win
                // shows one. When NeedShowInterstitial is false, the counter keeps rising.
                if (AdvertisingManager.Instance.NeedShowInterstitial && currentTicks >= CustomScriptableObject<Settings>.Instance.InterstitialsWinCount - 1)
                {
                    currentTicks = 0;
                    AdvertisingManager.Instance.ShowInterstitial(EndShowInterstitial);
                    DebugWrapper.Log("ADS_NeedShowInterstitial_OK");
                }
                else
                    currentTicks++;
            }
        }
        else
        {
            _wasDefeat = true;
            m_topImage.sprite = m_defeatTopSprite;
            m_bgRays.color = m_defeatBgRayColor;
            m_fgRays.color = m_defeatFgRayColor;
            var texts = Data.CustomScriptableObject<Settings>.Instance.defeatTexts;
            m_okButtonText.text = BehaviourSingleton<Utils.Localization.Localizer>.Instance.Convert(texts[UnityEngine.Random.Range(0, texts.Length)]);
        }

        m_killingBlowText.text = killBlow;

        bool hasTip = !string.IsNullOrEmpty(tip);
        m_tipPlate.gameObject.SetActive(hasTip);
        if (hasTip)
        {
            m_tipText.text = tip;
        }
        // Hidden while a tip is shown, though Update overrides this on the next frame because
        // _isBattleEnd is now true.
        m_shareVideonIcon.gameObject.SetActive(!hasTip && victory);

       
        // The counter only receives values here; its animation starts from AnimateRewards.
        m_experienceCounter.SetStats(experienceGained, _playerExperience, _playerLevel);

        m_enemyRatingText.text = enemyRating.ToString();
        m_playerRatingText.text = _oldRating.ToString();
        // Starts at zero because AnimateRewards parses this text with Convert.ToInt32 as the
        // tween's starting value, so it must hold a plain integer then.
        m_softAmount.text = "0";

        GetComponent<Animator>().Play(_isMissionResult ? "MissionVictoryOpen" : "VictoryOpen");
    }

    /// <summary>
    /// The interstitial callback only logs whether it succeeded.
    /// </summary>
    private void EndShowInterstitial(bool result)
    {
        DebugWrapper.Log(result? "ADS_ShowInterstitial_END_+" : "ADS_ShowInterstitial_END_-");
    }

    /// <summary>
    /// Start animating the XP gained
    /// </summary>
    public void StartAnimation()
    {
        // Depends on values cached by SetStats, so it must be called after it.
        StartCoroutine(AnimateRewards());
    }

    private void SetSoftAmount(int value)
    {
        m_softAmount.text = TextNumberDotDivider.Convert(value.ToString());
    }

	private IEnumerator AnimateRewards()
	{
        // A drop flashes red with no pause; a gain flashes white and waits 0.3 s before the new
        // rating is written.
        if(_newRating < _oldRating)
        {
            FlashText(m_playerRatingText, Color.red);
        }
        else if(_newRating > _oldRating)
        {
            FlashText(m_playerRatingText, Color.white);
            yield return new WaitForSeconds(0.3f);
        }
        m_playerRatingText.text = _newRating.ToString();
        
		if (_experienceGained > 0)
		{
			FlashText(m_experienceCounter.experienceAmount, Color.white);
            m_experienceCounter.Animate();
         
            
			yield return new WaitForSeconds (0.3f);
		}
		
		if (_softGained > 0)
        { 
		    FlashText(m_softAmount, Color.white);
            // Tweens from the parsed label value to _softGained over 0.5 s and rewrites the label
            // each step. SetTarget ties the tween to the label so OnDisable can kill it.
            DOVirtual.Float(System.Convert.ToInt32(m_softAmount.text), _softGained, .5f, value => SetSoftAmount((int)value)).SetTarget(m_softAmount).Play();

			yield return new WaitForSeconds (0.3f);
		}

		// Play league up animation if player made it
		if (_newRating > _oldRating)
		{
			// Comparing league indices, not ratings, means a gain inside the same league queues no
			// popup.
			int newIndex = Singleton<PlayerData>.Instance.GetLeagueIndexForRating(_newRating);
			int currentIndex = Singleton<PlayerData>.Instance.GetLeagueIndexForRating(_oldRating);
			if (newIndex > currentIndex)
			{
                LeagueData newLeague = Singleton<PlayerData>.Instance.GetLeagueForRating(_newRating);

                // The achievement unlocks on any promotion, but analytics and the LeagueUp popup
                // also need the rating to reach GetMaxRating.
                BehaviourSingleton<Achievements>.Instance.UnlockLeagueAchi(newLeague.achievementName);
                if (_newRating >= BehaviourSingleton<Achievements>.Instance.GetMaxRating())
                {
                    BehaviourSingleton<AnalyticsManager>.Instance.TrackLeagueIncrease(newLeague.name);
    				LeagueUp leagueUp = Instantiate (m_leagueUpPopup);
                    leagueUp.gameObject.SetActive(false);
                    // The logo is picked with newIndex, so the leagueLogos order must match the
                    // league indices.
                    leagueUp.EnterLeague(BehaviourSingleton<Utils.Localization.Localizer>.Instance.Convert(newLeague.name), Resources.Load<Sprite>("LeagueLogos/" + Data.CustomScriptableObject<Settings>.Instance.leagueLogos[newIndex]), newLeague);
                    _popupQueue.Add(leagueUp);
                }
               
				DebugWrapper.Log ("showing league popup!!");
			}
		    else
		    {
                DebugWrapper.Log("new index " + newIndex + " old: " + currentIndex);
		    }
		}
		else
		{
            DebugWrapper.Log("new rating: " + _newRating + " old: "+ _oldRating);
		}
        m_playerRatingText.text = _newRating.ToString();
		
		LeagueData league = Singleton<PlayerData>.Instance.GetLeagueForRating(_newRating);
		LeagueData nextLeague = Singleton<PlayerData>.Instance.GetNextLeague(league);
		// A null next league means the rating is in the last league, and the progress text and
		// fill are left unchanged.
		if (nextLeague != null)
		{
			// This is progress from the new rating's league minimum toward the next league's
			// minimum. For example, minimums of 1000 and 1500 with a new rating of 1250 give 0.5,
			// shown as "50%".
			float leagueAmount = (_newRating - league.minRating) / ((float)nextLeague.minRating - league.minRating);
			m_leagueProgressPercentageText.text = Mathf.FloorToInt((leagueAmount * 100)) + "%";
			m_leagueProgressFill.DOFillAmount(leagueAmount, .5f).Play();
		}

        if (_experienceGained > 0)
        {
            while (!m_experienceCounter.isDone) yield return null;
            _popupQueue.AddRange(m_experienceCounter.popupQueue);
        }

        if (_popupQueue.Count > 0)
        {
            // OnPopupQueueClosed re-enables the OK button when the queue is done.
            BehaviourSingleton<PopupManager>.Instance.ShowPopupQueue(_popupQueue, OnPopupQueueClosed);
        }
        if (_replayFinishedEvent != null)
        {
            EventManager.Send(_replayFinishedEvent);
        }

        // The escape key works only from here on, after every reward step has run.
        isReadyToEscapeWindow = true;

        DebugWrapper.Log("finished here!");
        yield return null;
    }

    private static void FlashText(Text text, Color color)
	{
		// Two yoyo loops of 0.5 s each go out to the target colour and scale and back, so the text
		// ends where it started.
		text.DOColor(color, .5f).SetEase(Ease.InBack).SetLoops(2, LoopType.Yoyo).Play();
		text.transform.DOScale(new Vector3 (1.1f, 1.1f, 1f), .5f).SetEase(Ease.InBack).SetLoops(2, LoopType.Yoyo).Play();
	}

	/// <summary>
	/// Ok button event
	/// </summary>
	public void OkButtonPressed()
	{
        // If the recorder is still running, the finished event is sent here as well.
        if (ReplayRecordManager.Instance.IsRecording())
        {
            EventManager.Send(_replayFinishedEvent);
        }
        BehaviourSingleton<Doors>.Instance.Close();

        var data = BehaviourSingleton<FirstTimeFlow>.Instance.data;
        // The first-time-flow callback runs first; when specialBattleEnd is set, ExitBattle is
        // skipped.
        data.OnBattleEnd?.Invoke();
        
        if (data.specialBattleEnd) return;
        BehaviourSingleton<BattleManager>.Instance.ExitBattle(true);
    }

    public void ShareVideoPressed()
	{
        // Sharing needs the recorder to be both enabled and holding a recording; otherwise the
        // press does nothing.
        if (ReplayRecordManager.Instance.IsEnabled())
        {
            if (ReplayRecordManager.Instance.IsRecorded())
            {
                ReplayRecordManager.Instance.Share();
            }
        }
	}

    /// <summary>
    /// Restart button event
    /// </summary>
    public void RestartButtonPressed()
    {
        BehaviourSingleton<BattleManager>.Instance.RestartBattle();
    }

    internal void DisableOkButton()
	{
		// The OK button is taken to be the Button on the label's parent; the null check covers a
		// missing label reference.
		if (m_okButtonText != null)
		{
			m_okButtonText.transform.parent.GetComponent<Button>().interactable = false;
		}
	}

	/// <summary>
	/// Passed to ShowPopupQueue, so the OK button becomes usable again once every queued popup has
	/// closed.
	/// </summary>
	private void OnPopupQueueClosed()
	{
		if (m_okButtonText != null)
		{
			m_okButtonText.transform.parent.GetComponent<Button>().interactable = true;
		}
	}

	void OnDisable()
	{
		// Make sure that the soft amount counter tween is killed.
		DOTween.Kill(m_softAmount, false);
	}
}
