/*
 * Redraws the daily tasks when daily progress is refreshed or reset. Each frame it also shows the
 * time left until the next reset. Tasks are gathered from children in Awake, and Start asks
 * Achievements for the daily data.
 */
using Data;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Utils;

namespace UI.Popup
{
	public class DailyActivitiesPopup : Popup
	{
		[SerializeField] Text _timerText;

		private long _resetDailyTimer;
		private long _timerCount;

		[SerializeField]
		System.Collections.Generic.List<DailyTask> _refreshTask;

		private void Awake()
		{
			EventManager.Attach<RefreshDaily>(OnRefreshDaily);
			EventManager.Attach<ResetDaily>(OnResetDaily);
			// OrderBy is stable, so DailyTaskTotal entries move to the end while the other tasks
			// keep their child order.
			_refreshTask = GetComponentsInChildren<DailyTask>().OrderBy(x => x is DailyTaskTotal ? 1 : 0).ToList();
		}

		private void Start()
		{
			BehaviourSingleton<Achievements>.Instance.GetDaily();
		}

		private void OnDestroy()
		{
			EventManager.Detach<RefreshDaily>(OnRefreshDaily);
			EventManager.Detach<ResetDaily>(OnResetDaily);
		}

		/// <summary>
		/// The daily reset cleared the counters and flags, so the tasks are drawn again as for a refresh.
		/// </summary>
		private void OnResetDaily(ResetDaily e)
		{
			OnRefreshDaily(null);
		}

		private void OnRefreshDaily(RefreshDaily e)
		{
			if (_refreshTask != null)
			{
				foreach (DailyTask task in _refreshTask)
				{
					task.ResetUi();
					task.Init();
				}
			}
		}

		private void Update()
		{
			var currentDate = BehaviourSingleton<DailyQuestMonitor>.Instance.GetCurrentDate();
			var resetDateTime = BehaviourSingleton<DailyQuestMonitor>.Instance.GetCurrentResetDateTime();
			
			// From 08:00 on, the target is 08:00 the next day; before that, the monitor's reset
			// time is used. Example: at 21:30 the countdown is 37800 seconds.
			if (currentDate.Hour >= 8)
			{
				var futureResetDateTime = currentDate.AddDays(1);
				var futureReset = new System.DateTime(futureResetDateTime.Year,
					futureResetDateTime.Month,
					futureResetDateTime.Day,
					8,
					0,
					0);
				
				_timerCount = (long) futureReset.Subtract(currentDate).TotalSeconds;
			}
			else
			{
				_timerCount = (long) resetDateTime.Subtract(currentDate).TotalSeconds;
			}
			
			// ServerTime is added here and subtracted again below, so the text shows _timerCount
			// seconds.
			_resetDailyTimer = _timerCount + PlayerData.Instance.ServerTime;

			_timerText.text = Utils.StringUtil.TimeToString(_resetDailyTimer - PlayerData.Instance.ServerTime);
		}
	}
}
