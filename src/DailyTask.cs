using UnityEngine;
using UnityEngine.UI;


public class DailyTask: MonoBehaviour
{
	[SerializeField]
	private int _dailyNumber;
	[SerializeField]
	private Button _buttonClaim;
    [SerializeField]
    private Button _buttonPerfom;
	[SerializeField]
	private GameObject _completed;
	[SerializeField]
	private Text _counter;
	[SerializeField]
	private Image _progressBar;
	[SerializeField]
	private Text currencyCount1;
	[SerializeField]
	private Text currencyCount2;
	[SerializeField]
	private Button RewardTotal;
	[SerializeField]
	private DailyTask countQuestCompleteLink;
	[SerializeField]
	private Sprite imageSoft, imageHard, imageXP;
	[SerializeField]
	private Image obj1, obj2;
	[SerializeField]
	private Text TextFinalReward;
	public int countQuestComplete;
	

	void Start() {
		Init();
	}


    /// <summary>
    /// Values below one million print as-is; from one million up the value is divided by 1000 and
    /// suffixed "K", so 2,500,000 shows as "2500K".
    /// </summary>
    private string FormatCount(float val)
	{
    	if (val < 1e6)
    	    return val.ToString();
		val /= 1000;
   	  	return val + "K";
    }


    /// <summary>
    /// Fills the reward icons and progress for this quest; number 0 is the summary entry that
    /// counts finished quests instead of tracking its own stat.
    /// </summary>
    public void Init()
	{
		int playerLevel = Singleton<Data.PlayerData>.Instance.PlayerLevel;
		int rewardSoft = Data.CustomScriptableObject<Settings>.Instance
        .DailyQuests.GetDailyQuestsSizeReward(_dailyNumber.ToString(),playerLevel).RewardSoft;
		int rewardHard =  Data.CustomScriptableObject<Settings>.Instance
        .DailyQuests.GetDailyQuestsSizeReward(_dailyNumber.ToString(),playerLevel).RewardHard;
		int rewardXp = Data.CustomScriptableObject<Settings>.Instance
        .DailyQuests.GetDailyQuestsSizeReward(_dailyNumber.ToString(),playerLevel).XP;
		// The first slot shows soft currency if any, otherwise hard; the second shows XP if any,
		// otherwise hard, so a hard-only reward appears in both slots.
		if (rewardSoft != 0)
        {
			currencyCount1.text = FormatCount(rewardSoft);
			obj1.sprite = imageSoft;
        }
        else
        {
			currencyCount1.text = FormatCount(rewardHard);
			obj1.sprite = imageHard;
		}
		if (rewardXp != 0) 
        {
			currencyCount2.text = FormatCount(rewardXp);
			obj2.sprite = imageXP;
        }
		else 
        {
			currencyCount2.text = FormatCount(rewardHard);
			obj2.sprite = imageHard;
		}
		// Each quest number pairs a stat with its own target (12, 5, 3, 1); counter text, fill
		// amount and claim check must use the same target.
		if (_dailyNumber == 1) 
        {
			_counter.text = BehaviourSingleton<Achievements>.Instance.daily20Battles + "/12";
			_progressBar.fillAmount = BehaviourSingleton<Achievements>.Instance.daily20Battles / 12f;
			// An already-claimed flag wins over reaching the target, so a claimed quest never
			// offers Claim again.
			if (BehaviourSingleton<Achievements>.Instance.Get("DailyQuestComplete" + 1) >= 1) 
            {
        		Complete();
    		} 
            else if (BehaviourSingleton<Achievements>.Instance.daily20Battles >= 12) 
            {
				GetRew();
			}
		} 
        else if (_dailyNumber == 2) 
        {
			_counter.text = BehaviourSingleton<Achievements>.Instance.daily10BattlesWin + "/5";
			_progressBar.fillAmount = BehaviourSingleton<Achievements>.Instance.daily10BattlesWin / 5f;
			if (BehaviourSingleton<Achievements>.Instance.Get("DailyQuestComplete" + 2) >= 1) {
        		Complete();
    		} 
            else if (BehaviourSingleton<Achievements>.Instance.daily10BattlesWin >= 5) 
            {
				GetRew();
			}
		} 
        else if (_dailyNumber == 3) 
        {
			_counter.text = BehaviourSingleton<Achievements>.Instance.dailyWins3 + "/3";
			_progressBar.fillAmount = BehaviourSingleton<Achievements>.Instance.dailyWins3 / 3f;
			if (BehaviourSingleton<Achievements>.Instance.Get("DailyQuestComplete" + 3) >= 1) 
            {
        		Complete();
    		} 
            else if (BehaviourSingleton<Achievements>.Instance.dailyWins3 >= 3) 
            {
				GetRew();
			}
		}
        else if (_dailyNumber == 5)
        {
			_counter.text = BehaviourSingleton<Achievements>.Instance.dailyLosing + "/1";
			_progressBar.fillAmount = BehaviourSingleton<Achievements>.Instance.dailyLosing / 1f;
			if (BehaviourSingleton<Achievements>.Instance.Get("DailyQuestComplete" + 5) >= 1) 
            {
        		Complete();
    		} 
            else if (BehaviourSingleton<Achievements>.Instance.dailyLosing >= 1) 
            {
				GetRew();
			}
		}
        else if (_dailyNumber == 6)
        {
			_counter.text = BehaviourSingleton<Achievements>.Instance.dailyClaimRewardsFriends + "/1";
			_progressBar.fillAmount = BehaviourSingleton<Achievements>.Instance.dailyClaimRewardsFriends / 1f;
			if (BehaviourSingleton<Achievements>.Instance.Get("DailyQuestComplete" + 6) >= 1) {
        		Complete();
    		} 
            else if (BehaviourSingleton<Achievements>.Instance.dailyClaimRewardsFriends >= 1) 
            {
				GetRew();
			}
		}
        else if (_dailyNumber == 7)
        {
			_counter.text = BehaviourSingleton<Achievements>.Instance.dailyFreePurchases + "/1";
			_progressBar.fillAmount = BehaviourSingleton<Achievements>.Instance.dailyFreePurchases / 1f;
			if (BehaviourSingleton<Achievements>.Instance.Get("DailyQuestComplete" + 7) >= 1) 
            {
        		Complete();
    		} 
            else if (BehaviourSingleton<Achievements>.Instance.dailyFreePurchases >= 1) 
            {
				GetRew();
			}
		}
        else if (_dailyNumber == 0)
        {
			// Only the summary entry reaches this branch; its counter comes from Update.
			UpdateFinalDaily();
		}
	}


    /// <summary>
    /// Total reward is claimable only when all six quests are counted as complete and the total
    /// flag is still unset.
    /// </summary>
    public void UpdateFinalDaily()
    {
        if (countQuestComplete == 6 && BehaviourSingleton<Achievements>.Instance.Get("DailyQuestComplete" + 0) >= 1) 
        {
            RewardTotal.interactable = false;
            TextFinalReward.gameObject.SetActive(false);
			_completed.SetActive(true);
        } 
        else if (BehaviourSingleton<Achievements>.Instance.Get("DailyQuestComplete" + 0) < 1 && countQuestComplete == 6) 
        {
            RewardTotal.interactable = true;
            TextFinalReward.gameObject.SetActive(true);
			_completed.SetActive(false);
        }
        else
        {
            RewardTotal.interactable = false;
           	TextFinalReward.gameObject.SetActive(true);
			_completed.SetActive(false);
        }
    }


	public void ResetUI()
	{
		if (_completed != null) _completed.SetActive(false);
		if (_buttonClaim != null) _buttonClaim.gameObject.SetActive(false);
		if (_buttonPerfom != null) _buttonPerfom.gameObject.SetActive(true);
        // Zeroes the shared count on the summary entry; call before the entries re-run Init, or
        // Complete would add onto the old total.
        if (countQuestCompleteLink != null) countQuestCompleteLink.countQuestComplete=0;
	}


	/// <summary>
	/// The summary entry redraws every frame because other entries change its count from their own
	/// Init and TakeReward.
	/// </summary>
	void Update() 
	{
		if (_dailyNumber == 0) 
		{
			_counter.text = countQuestComplete +"/6";
			_progressBar.fillAmount = countQuestComplete / 6f;
		}
	}

	void GetRew() 
	{
		_buttonPerfom.gameObject.SetActive(false);
		_buttonClaim.gameObject.SetActive(true);
	}

	void Complete() 
	{
		_buttonPerfom.gameObject.SetActive(false);
		_buttonClaim.gameObject.SetActive(false);
		_completed.SetActive(true);
		// Counts toward the summary entry, so Init must run once per reset or quests get counted
		// twice.
		countQuestCompleteLink.countQuestComplete+=1;
	}

    void Awake()
    {
		countQuestComplete = 0;
		// Starts full until Init sets the real progress.
		_progressBar.fillAmount = 1;
		if  (RewardTotal != null) RewardTotal.interactable = false;
		if (_completed != null) _completed.SetActive(false);
	}

	public void TakeReward()
	{
		_buttonClaim.gameObject.SetActive(false);
		_completed.SetActive(true);
		BehaviourSingleton<ServerManager>.Instance.GetRewardDailyQuest( _dailyNumber.ToString());
		// Count before asking the summary entry to refresh so it can see the sixth completion.
		countQuestCompleteLink.countQuestComplete+=1;
		// Persisting the flag makes later Init calls show Complete instead of Claim.
		BehaviourSingleton<Achievements>.Instance.Set("DailyQuestComplete" + _dailyNumber, 1);
		BehaviourSingleton<Achievements>.Instance.UploadFile();
		countQuestCompleteLink.UpdateFinalDaily();
	}


	public void TakeRewardTotal() 
	{
		if (RewardTotal != null) 
		{
            RewardTotal.interactable = false;
            TextFinalReward.gameObject.SetActive(false);
			_completed.SetActive(true);
        }		
		// The server call and flag still run when RewardTotal is unassigned.
		BehaviourSingleton<ServerManager>.Instance.GetRewardDailyQuest( _dailyNumber.ToString());
		BehaviourSingleton<Achievements>.Instance.Set("DailyQuestComplete" + _dailyNumber, 1);
		BehaviourSingleton<Achievements>.Instance.UploadFile();
	}

	public void TaskMove()
    {
		if (_dailyNumber == 1 || _dailyNumber == 2 || _dailyNumber == 3 || _dailyNumber == 5)
			NonPersistentSingleton<FTFHighlighter>.Instance.HighlightBattleButtonDQ();
		else if (_dailyNumber == 4)
        {
			NonPersistentSingleton<UI.PlayerMenu>.Instance.GoToFFA();
			NonPersistentSingleton<FTFHighlighter>.Instance.GoToFFADQ();
		}
		else if (_dailyNumber == 6)
        {
			// The flag is raised only around the friends navigation so DailyQuestMonitor sees it
			// during that call alone.
			BehaviourSingleton<DailyQuestMonitor>.Instance._flagGoToFrend = true;
			NonPersistentSingleton<UI.PlayerMenu>.Instance.GoToSocial();
			NonPersistentSingleton<SocialNavigation>.Instance.GoToFriends();
			BehaviourSingleton<DailyQuestMonitor>.Instance._flagGoToFrend = false;
			NonPersistentSingleton<FTFHighlighter>.Instance.GoToSocial();
		}
		else if (_dailyNumber == 7)
		{
			NonPersistentSingleton<UI.PlayerMenu>.Instance.GoToShopFromDaily();
		}

	}




}
