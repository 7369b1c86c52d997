using Campaigns.UI;
using UnityEngine;
using UnityEngine.UI;
using Zenject;
using static Host.UiParts;

namespace Host
{
    /// <summary>
    /// Scene data of "PrepareMission", the mission preparation screen: its camera, and the screen carrying
    /// MissionPrepareMenu with a ship prefab and the Fight and Abort buttons. The sliders, texts and the shop button
    /// are placeholders.
    /// </summary>
    public static class PrepareMissionScene
    {
        public static void Build()
        {
            new GameObject("SceneContext").AddComponent<SceneContext>();

            var cameraObject = new GameObject("MissionCamera") { tag = "MainCamera" };
            cameraObject.transform.position = new Vector3(0, 0, -15);
            var camera = cameraObject.AddComponent<Camera>();

            var screen = new GameObject("MissionPrepareMenu");
            screen.AddComponent<Canvas>();
            var menu = screen.AddComponent<MissionPrepareMenu>();
            Set(menu, "_camera", camera);
            Set(menu, "_shipPrefab", ShipParts.Prefab());

            var fight = Child<Button>("FightButton", screen.transform);
            fight.onClick.AddListener(menu.StartBattle);
            Set(menu, "_fightButton", fight);
            Child<Button>("AbortButton", screen.transform).onClick.AddListener(menu.AbortMission);
        }
    }
}
