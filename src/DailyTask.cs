/*
 * Drives one daily-quest row in the quest list: on Start it shows the quest's two reward icons and
 * amounts, draws progress from the Achievements counters, and puts the row into the perform, claim
 * or completed state. Quest numbers 1, 2, 3, 5, 6 and 7 each read their own counter against a
 * fixed target. Claiming hides the claim button, asks ServerManager for the reward, stores the
 * "DailyQuestComplete" flag in Achievements, uploads it and then notifies the linked
 * DailyTaskTotal. TaskMove sends the player to the screen where the quest can be progressed.
 */
using UnityEngine;
using UnityEngine.UI;


public class DailyTask: MonoBehaviour
{
	/// <summary>
	/// Quest number; it picks the reward row from the settings, the counter and target used in
	/// Init, the completion flag key and the TaskMove destination.
	/// </summary>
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
	/// <summary>
	/// First reward slot: soft currency if the quest gives any, otherwise hard currency; the icon
	/// goes into obj1.
	/// </summary>
	[SerializeField]
	private Text currencyCount1;
	/// <summary>
	/// Second reward slot: XP if the quest gives any, otherwise hard currency; the icon goes into
	/// obj2.
	/// </summary>
	[SerializeField]
	private Text currencyCount2;
	[SerializeField]
	private Sprite imageSoft, imageHard, imageXP;
	[SerializeField]
	private Image obj1, obj2;

	/// <summary>
	/// Stays null unless SetTaskTotal is called; TakeReward checks for null before notifying.
	/// </summary>
	private DailyTaskTotal _taskTotal;

	protected Button ButtonClaim => _buttonClaim;
	protected GameObject Completed => _completed;
	protected Text Counter => _counter;
	protected Image ProgressBar => _progressBar;
	protected int DailyNumber => _dailyNumber;

	/// <summary>
	/// True once today's reward of this quest is claimed.
	/// </summary>
	public bool IsCompleted => BehaviourSingleton<Achievements>.Instance.Get("DailyQuestComplete" + _dailyNumber) >= 1;

	/// <summary>
	/// The total entry that counts this quest; it is told when this quest's reward is claimed.
	/// </summary>
	public void SetTaskTotal(DailyTaskTotal taskTotal)
	{
		_taskTotal = taskTotal;
	}

	void Start() {
		Init();
	}


    /// <summary>
    /// Values below one million are printed in full; larger ones are divided by 1000 and given a
    /// "K" suffix, so 2,500,000 becomes "2500K".
    /// </summary>
    private string FormatCount(float val)
	{
    	if (val < 1e6)
    	    return val.ToString();
		val /= 1000;
   	  	return val + "K";
    }


    /// <summary>
    /// Fills the reward icons and progress for this quest; number 0 is the total entry
    /// (DailyTaskTotal), which draws its own progress.
    /// </summary>
    public virtual void Init()
	{
		// Rewards depend on both the quest number and the current player level, so this row is
		// read fresh on each Init.
		int playerLevel = Singleton<Data.PlayerData>.Instance.PlayerLevel;
		int rewardSoft = Data.CustomScriptableObject<Settings>.Instance
        .DailyQuests.GetDailyQuestsSizeReward(_dailyNumber.ToString(),playerLevel).RewardSoft;
		int rewardHard =  Data.CustomScriptableObject<Settings>.Instance
        .DailyQuests.GetDailyQuestsSizeReward(_dailyNumber.ToString(),playerLevel).RewardHard;
		int rewardXp = Data.CustomScriptableObject<Settings>.Instance
        .DailyQuests.GetDailyQuestsSizeReward(_dailyNumber.ToString(),playerLevel).XP;
		// If a quest gives both soft and hard currency, only the soft amount is shown here; if it
		// gives neither soft currency nor XP, the hard amount fills both slots.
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
		// Each branch shows "count/target" and a fill ratio; with daily20Battles at 6 the text is
		// "6/12" and the fill is 0.5. A stored completion flag wins over the counter; a counter at
		// or past its target only enables claiming; below target the buttons are left as they are.
		// Numbers 0 and 4 draw no progress here.
		if (_dailyNumber == 1) 
        {
			_counter.text = BehaviourSingleton<Achievements>.Instance.daily20Battles + "/12";
			_progressBar.fillAmount = BehaviourSingleton<Achievements>.Instance.daily20Battles / 12f;
			if (BehaviourSingleton<Achievements>.Instance.Get("DailyQuestComplete" + 1) >= 1) 
            {
        		Complete();
    		} 
            else if (BehaviourSingleton<Achievements>.Instance.daily20Battles >= 12) 
            {
				ShowClaim();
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
				ShowClaim();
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
				ShowClaim();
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
				ShowClaim();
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
				ShowClaim();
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
				ShowClaim();
			}
		}
	}


	/// <summary>
	/// Puts the row back into its unclaimed look; each reference is null-checked.
	/// </summary>
	public virtual void ResetUi()
	{
		if (_completed != null) _completed.SetActive(false);
		if (_buttonClaim != null) _buttonClaim.gameObject.SetActive(false);
		if (_buttonPerfom != null) _buttonPerfom.gameObject.SetActive(true);
	}

	/// <summary>
	/// Unlike ResetUi, ShowClaim and Complete assume both buttons are assigned.
	/// </summary>
	void ShowClaim() 
	{
		_buttonPerfom.gameObject.SetActive(false);
		_buttonClaim.gameObject.SetActive(true);
	}

	void Complete() 
	{
		_buttonPerfom.gameObject.SetActive(false);
		_buttonClaim.gameObject.SetActive(false);
		_completed.SetActive(true);
	}

    /// <summary>
    /// Runs before Start, so the bar shows full and the completed mark is hidden until Init has
    /// read the real progress.
    /// </summary>
    protected virtual void Awake()
    {
		_progressBar.fillAmount = 1;
		if (_completed != null) _completed.SetActive(false);
		// The claim handler is protected, so the button is wired here rather than in the scene.
		if (_buttonClaim != null) _buttonClaim.onClick.AddListener(TakeReward);
	}

	/// <summary>
	/// The local flag is set and uploaded straight after the server request, without waiting for a
	/// reply from it.
	/// </summary>
	protected virtual void TakeReward()
	{
		_buttonClaim.gameObject.SetActive(false);
		_completed.SetActive(true);
		BehaviourSingleton<ServerManager>.Instance.GetRewardDailyQuest( _dailyNumber.ToString());
		BehaviourSingleton<Achievements>.Instance.Set("DailyQuestComplete" + _dailyNumber, 1);
		BehaviourSingleton<Achievements>.Instance.UploadFile();
		// Told after the flag is set, so the total counts this quest as completed.
		if (_taskTotal != null) _taskTotal.OnTakeReward();
	}

	/// <summary>
	/// Quests 1, 2, 3 and 5 only highlight the battle button; 4 opens free-for-all, 6 the friends
	/// list and 7 the shop. Other numbers do nothing.
	/// </summary>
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
			// The monitor flag is true only while the two navigation calls below run, and is
			// cleared before the highlight.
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
