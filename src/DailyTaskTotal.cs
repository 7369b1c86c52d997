/*
 * Shows progress toward a final daily reward: it counts how many of its sub-quests report
 * completed and shows that count out of six as text and a progress bar. It unlocks a claim button
 * only when all six are done. Awake trims the sub-quest list and registers this object with each
 * sub-quest. Init, ResetUi and OnTakeReward all redraw through UpdateFinalDaily. TakeReward
 * recounts, locks the card and reports the claim to the server and to Achievements.
 */
using Data;
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;
using System.Linq;

public class DailyTaskTotal : DailyTask
{
    [SerializeField] private Text _textFinalReward;
    [SerializeField] private List<DailyTask> _subTasks;

    private int _completedCount;

    protected override void Awake()
    {
        base.Awake();

        // Only sub-quests that are active and enabled at Awake are kept, so if fewer than six
        // remain the count can never reach six.
        _subTasks = _subTasks.Where(x => x.isActiveAndEnabled).ToList();

        foreach (var task in _subTasks)
        {
            task.SetTaskTotal(this);
        }
    }
    
    private void UpdateCounter()
    {
        _completedCount = _subTasks.Count(x => x.IsCompleted);
    }

    protected override void TakeReward()
    {
        UpdateCounter();
        // The button is made non-interactable first, so a second call in the same state does
        // nothing.
        if (_completedCount == 6 && ButtonClaim.interactable)
        {
            ButtonClaim.interactable = false;
            _textFinalReward.gameObject.SetActive(false);
            Completed.SetActive(true);
            BehaviourSingleton<ServerManager>.Instance.GetRewardDailyQuest(DailyNumber.ToString(), null);
            // Kept like a quest's own flag (DailyTask.TakeReward), so the popup shows the total as taken next time.
            BehaviourSingleton<Achievements>.Instance.Set("DailyQuestComplete" + DailyNumber, 1);
            BehaviourSingleton<Achievements>.Instance.UploadFile();
        }
    }
    
    public override void ResetUi()
    {
        base.ResetUi();
        UpdateFinalDaily();
    }
    
    public override void Init()
    {
        base.Init();
        UpdateFinalDaily();
    }

    private void UpdateFinalDaily()
    {
        UpdateCounter();
        ButtonClaim.gameObject.SetActive(true);
        Counter.text = $"{_completedCount}/6";
        // For example, 3 completed quests give 3 / 6 = 0.5.
        ProgressBar.fillAmount = _completedCount > 0 ? (float)_completedCount / 6 : 0f;

        if (_completedCount != 6)
        {
            ButtonClaim.interactable = false;
            _textFinalReward.gameObject.SetActive(true);
            Completed.SetActive(false);
        }
        else
        {
            // All six are done and the flag is already stored, so the card shows as claimed rather
            // than claimable.
            if (BehaviourSingleton<Achievements>.Instance.Get("DailyQuestComplete0") >= 1)
            {
                ButtonClaim.interactable = false;
                _textFinalReward.gameObject.SetActive(false);
                Completed.SetActive(true);
            }
            else
            {
                ButtonClaim.interactable = true;
                _textFinalReward.gameObject.SetActive(true);
                Completed.SetActive(false);
            }            
        }
    }

    public void OnTakeReward()
    {
        // Unity's overloaded equality treats a destroyed component as null, so a call that arrives
        // after destruction returns without touching the UI.
        if (this == null) return;
        UpdateFinalDaily();
    }
}
