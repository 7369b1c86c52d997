using System;
using System.Collections.Generic;
using EngineStub;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;
using static Host.UiParts;

namespace Host
{
    /// <summary>
    /// Prefab data of the daily activities popup (UI.Popup.DailyActivitiesPopup): its quests, which the popup finds
    /// among its children. Quests 1, 2, 3, 5, 6 and 7 are shown; quest 4 (the FFA one) is switched off; the total
    /// (quest 0) comes last, counts the six shown ones and has no go button. A quest's "ButtonPerfom" goes to do it.
    /// </summary>
    public static class DailyQuestParts
    {
        private static readonly int[] Shown = { 1, 2, 3, 5, 6, 7 };

        /// <summary>Call on the popup prefab (a detached prefab carrying the DailyActivitiesPopup) before it is used.</summary>
        public static void Fill(GameObject popupPrefab)
        {
            var tasks = new List<DailyTask>();
            foreach (var number in Shown)
                tasks.Add(Task(popupPrefab, typeof(DailyTask), number));
            Task(popupPrefab, typeof(DailyTask), 4).gameObject.SetActive(false);
            var total = Task(popupPrefab, typeof(DailyTaskTotal), 0);
            Set(total, "_subTasks", tasks);
            // The total has only its claim button: it has nothing to go and do.
            Object.DestroyImmediate(Get<Button>(total, "_buttonPerfom").gameObject);
            Set(total, "_buttonPerfom", null);
        }

        private static DailyTask Task(GameObject popupPrefab, Type type, int number)
        {
            var task = (DailyTask)Placeholders.Prefab(number == 0 ? "DailyTaskTotal" : "DailyTask" + number, type).GetComponent(type);
            task.transform.SetParent(popupPrefab.transform, false);
            Set(task, "_dailyNumber", number);
            PrefabButtonCall.Add(Get<Button>(task, "_buttonPerfom"), task, nameof(DailyTask.TaskMove));
            return task;
        }
    }
}
