/*
 * Tracks when daily quests last reset and starts a new reset once 08:00 of the server-derived day
 * has passed. The reset time is stored as a "resetDayQuest" string in the Achievements daily data
 * and mirrored in resetQuestDT. Update compares the two every frame. ResetDaily stamps the new
 * time, reports unfinished quests, clears and saves the achievements and broadcasts ResetDaily.
 * CompleteDaily fills every daily counter and broadcasts RefreshDaily.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Data;
using Data.Reward;
using UI.Popup;
using UnityEngine;
using Newtonsoft.Json;

public class DailyQuestMonitor : BehaviourSingleton<DailyQuestMonitor>
{
    public TimeoutPopup m_levelUpPopup;
    public BlueprintUnlockPopup m_blueprintUnlockPopupPrefab;
    public DateTime resetQuestDT;
    public bool _flagGoToFrend = false;
    

    void Start()
    {
        // With no stored stamp, ResetDaily writes one first so that the Parse below has a value.
        if (string.IsNullOrEmpty(Achievements.Instance.GetDailyQuestData("resetDayQuest")))
            ResetDaily();

        // The stamp is written with the "G" format and read back with DateTime.Parse, both using
        // the current culture.
        resetQuestDT = DateTime.Parse(Achievements.Instance.GetDailyQuestData("resetDayQuest"));
    }

    void OnEnable()
    {
        EventManager.Attach<Achievements.AchievementsLoadedEvent>(OnAchievementsLoaded);
    }

    void OnDisable()
    {
        EventManager.Detach<Achievements.AchievementsLoadedEvent>(OnAchievementsLoaded);
    }

    // The login replaces the device's achievements with the server's copy, so the stamp is read again.
    void OnAchievementsLoaded(Achievements.AchievementsLoadedEvent e)
    {
        // Reruns Start against the newly loaded data.
        Start();
    }
    
    void Update()
    {
        // Fires when a reset time has passed since the last reset: today's 08:00 once it is past, else
        // yesterday's. For example, last reset 07:59 and now 08:01, or two days ago at 10:00 and now 00:57.
        var lastResetTime = GetCurrentResetDateTime();
        if (GetCurrentDate() <= lastResetTime)
            lastResetTime = lastResetTime.AddDays(-1);
        if (resetQuestDT < lastResetTime)
            ResetDaily();
    }

    public void ResetDaily()
    {
        // Stamped before the reset, so the file saved and uploaded below carries the new time.
        Achievements.Instance.AddDailyQuestData("resetDayQuest", GetCurrentDate().ToString("G"));
        // Runs before Achievements.ResetDaily so that the report reflects the day that is ending.
        TrackerManager.Instance.SendEvent(TrackEventName.TE_DailyFail, "FailedTasks", string.Join(",", GetUncompletedQuests()));
        
        Achievements.Instance.ResetDaily();
        Achievements.Instance.SaveFile();
        Achievements.Instance.UploadFile();
        Achievements.Instance.GetDaily();
        EventManager.Send(new ResetDaily());

        // The new stamp is the current time, which lies after the last reset time, so Update stops
        // calling ResetDaily.
        resetQuestDT = DateTime.Parse(Achievements.Instance.GetDailyQuestData("resetDayQuest"));
    }
    
    public void CompleteDaily()
    {
        for (int i = 1; i <= 7; i++)
        {
            Achievements.Instance.Set("DailyQuestComplete" + i, 1);
        }
        Achievements.Instance.Set("Daily20Battles", 20);
        Achievements.Instance.Set("Daily10BattlesWin", 10);
        Achievements.Instance.Set("dailyWins3", 3);
        Achievements.Instance.Set("dailyLosing", 1);
        Achievements.Instance.Set("daily2BattleFlotillas", 2);
        Achievements.Instance.Set("dailyClaimRewardsFriends", 1);
        Achievements.Instance.Set("dailyFreePurchases", 3);
        
        RefreshDaily();
    }
    
    public void RefreshDaily()
    {
        EventManager.Send(new RefreshDaily());
    }
    
    public DateTime GetCurrentDate()
    {
        // The ticks of 00:00:01 in year 1 equal one second, so ServerTime is read as seconds since
        // the Unix epoch in UTC: 86400 gives midnight at the start of the epoch's second day.
        return new DateTime(new DateTime(1, 1, 1, 0, 0, 1).Ticks * Singleton<PlayerData>.Instance.ServerTime + new DateTime(1970, 1, 1).Ticks, DateTimeKind.Utc);
    }
    
    public DateTime GetCurrentResetDateTime()
    {
        var currentDate = GetCurrentDate();
        // Keeps the date and sets the time to 08:00, so before 08:00 this value lies ahead of
        // GetCurrentDate.
        return new DateTime(currentDate.Year, currentDate.Month, currentDate.Day, 8, 0 , 0);
    }

    string[] GetUncompletedQuests()
    {
        var failedDaily = new List<string>();
        for (int i = 0; i <= 7; i++)
        {
            if (Achievements.Instance.Get("DailyQuestComplete" + i) != 1)
            {
                failedDaily.Add(i.ToString());
            }
        }

        return failedDaily.ToArray();
    }
}
