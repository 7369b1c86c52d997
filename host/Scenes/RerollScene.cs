using UI.Reroll;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace Host
{
    /// <summary>
    /// Scene data of "RerollScene", the opponent screen: its camera, and the screen object carrying RerollManager with
    /// the reroll (paid, free, for an ad) and fight buttons and the countdown. The manager and the UI/Reroll parts
    /// share the reroll button, its price label and the timer image.
    /// </summary>
    public static class RerollScene
    {
        public static void Build()
        {
            new GameObject("SceneContext").AddComponent<SceneContext>();

            var cameraObject = new GameObject("RerollCamera") { tag = "MainCamera" };
            cameraObject.transform.position = new Vector3(0, 0, -15);
            var camera = cameraObject.AddComponent<Camera>();

            var screen = new GameObject("Reroll");
            screen.AddComponent<Canvas>();
            var animator = screen.AddComponent<Animator>();
            var manager = screen.AddComponent<RerollManager>();
            BattleScene.Set(manager, "m_camera", camera);
            BattleScene.Set(manager, "m_animator", animator);

            var reroll = BattleScene.Child("RerollButton", screen.transform).AddComponent<UI.Reroll.RerollButton>();
            var price = BattleScene.Child("Price", reroll.transform).AddComponent<Text>();
            BattleScene.Set(reroll, "_rerollCostText", price);
            BattleScene.Set(manager, "m_rerollButton", reroll.GetComponent<Button>());
            BattleScene.Set(manager, "m_rerollCostText", price);

            var fight = BattleScene.Child("FightButton", screen.transform).AddComponent<Button>();
            fight.onClick.AddListener(manager.StartBattle);
            BattleScene.Set(manager, "m_fightButton", fight);

            BattleScene.Child("FreeRerollButton", screen.transform).AddComponent<FreeRerollButton>();

            var adButton = BattleScene.Child("RerollForAdButton", screen.transform);
            adButton.AddComponent<Button>();
            adButton.AddComponent<RerollForAdButton>();

            var timer = BattleScene.Child("Timer", screen.transform).AddComponent<RerollTimer>();
            var timerImage = timer.gameObject.AddComponent<Image>();
            BattleScene.Set(timer, "_timerProgressImage", timerImage);
            BattleScene.Set(manager, "m_timerProgressImage", timerImage);
        }
    }
}
