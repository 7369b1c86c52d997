/*
 * Shows the daily task list and a countdown to the next 08:00 reset. It listens for RefreshDaily
 * and ResetDaily events and rebuilds each task in _refreshTask. Every frame it recomputes the
 * seconds left from the server-based clock in DailyQuestMonitor.
 */
using System;
using System.Collections.Generic;
using DailyTasks;
using UI.Popup;
using UnityEngine;
using UnityEngine.UI;

public class DailyActivitiesPopup : Popup
{
    [SerializeField]
    private Text _timerText;
    private long _resetDailyTimer;
    public long timerCount;
    
    public List<DailyTask> _refreshTask;

    private void Awake()
    {
        // Attached in Awake and detached in OnDestroy, so the popup still gets events while
        // disabled once it has woken.
        EventManager.Attach<RefreshDaily>(RefreshDaily);
        EventManager.Attach<ResetDaily>(ResetDaily);
    }

    private void OnDestroy()
    {
        EventManager.Detach<RefreshDaily>(RefreshDaily);
        EventManager.Detach<ResetDaily>(ResetDaily);
    }
    public void RefreshDaily(RefreshDaily e)
    {
        // A null list is skipped; otherwise every task clears before any task re-inits.
        _refreshTask?.ForEach(x => x.ResetUI());
        _refreshTask?.ForEach(x => x.Init());
    }
    
    public void ResetDaily(ResetDaily e)
    {
        // ResetUI runs on every task before Init, so the shared count of completed quests starts from zero.
        _refreshTask?.ForEach(x => x.ResetUI());
        _refreshTask?.ForEach(x => x.Init());
    }
    
    void Start()
    {
        Achievements.Instance.GetDaily();
    }
    
    void Update()
    {
        var currentDataTime = BehaviourSingleton<DailyQuestMonitor>.Instance.GetCurrentDate();
        var resetDataTime = BehaviourSingleton<DailyQuestMonitor>.Instance.GetCurrentResetDateTime();
        // From 08:00 onward today's reset has passed, so the target is tomorrow at 08:00, which is
        // 81000 seconds away at 09:30; at 07:00 the target is today's 08:00, 3600 seconds away.
        if (currentDataTime.Hour >= 8)
        {
            var tomorrow = currentDataTime.AddDays(1);
            var resetTomorrow = new DateTime(tomorrow.Year, tomorrow.Month, tomorrow.Day, 8, 0 , 0);
            TimeSpan span = resetTomorrow.Subtract(currentDataTime);
            timerCount = (long)span.TotalSeconds;
        }
        else
        {
            TimeSpan span = resetDataTime.Subtract(currentDataTime);
            timerCount = (long)span.TotalSeconds;
        }

        _resetDailyTimer = timerCount + Data.Singleton<Data.PlayerData>.Instance.ServerTime;
        _timerText.text = Utils.StringUtil.TimeToString(_resetDailyTimer - Data.Singleton<Data.PlayerData>.Instance.ServerTime);
    }
}
