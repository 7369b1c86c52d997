using Campaign;
using Campaigns.UI;
using EngineStub;
using UnityEngine;
using UnityEngine.UI;
using static Host.UiParts;

namespace Host
{
    /// <summary>
    /// Scene data of the campaign tab (PlayerMenu scene): the parts of a CampaignsMenu that placeholders cannot make.
    /// The sector content needs its layout group, and the sector prefab a layout element, a scroll rect around its
    /// grid, its lock's text on the lock and the six hex prefabs (a SimpleHex with its image; the mission hex also has
    /// a label). "BackButton" leads back to the yard.
    /// </summary>
    public static class CampaignParts
    {
        /// <summary>Call from the scene builder on the CampaignsMenu it creates, before the builder returns.</summary>
        public static void Fill(CampaignsMenu menu)
        {
            var view = Child("SectorsView", menu.transform);
            var content = Child<HorizontalLayoutGroup>("SectorsContent", view.transform);
            Set(menu, "_sectorsView", view.GetComponent<RectTransform>());
            Set(menu, "_sectorsContent", content.GetComponent<RectTransform>());
            Set(menu, "_campaignSectorPrefab", SectorPrefab());
            Child<Button>("BackButton", menu.transform).onClick.AddListener(menu.GoBackToYard);
            // The page bubble of the shown sector is white, the others grey.
            var bubbles = Child<UI.Controls.PageBubbles>("PageBubbles", menu.transform);
            Set(bubbles, "_activeColor", Color.white);
            Set(bubbles, "_inactiveColor", Color.grey);
            Set(menu, "_pageBubbles", bubbles);
        }

        private static GameObject SectorPrefab()
        {
            var sector = Placeholders.Prefab("CampaignSector", typeof(CampaignGroupPanel));
            sector.AddComponent<LayoutElement>();
            var panel = sector.GetComponent<CampaignGroupPanel>();
            // The grid scrolls inside the sector.
            var scroll = Child<ScrollRect>("Scroll", sector.transform);
            Get<RectTransform>(panel, "_grid").SetParent(scroll.transform, false);
            Get<Text>(panel, "_lockText").transform.SetParent(Get<GameObject>(panel, "_lock").transform, false);
            Set(panel, "_hexPrefab", HexPrefab("Hex", false));
            Set(panel, "_missionHexPrefab", HexPrefab("MissionHex", true));
            Set(panel, "_hexConnectorPrefab", HexPrefab("Connector", false));
            Set(panel, "_hexConnectorLockPrefab", HexPrefab("ConnectorLock", false));
            Set(panel, "_hexCornerPrefab", HexPrefab("Corner", false));
            Set(panel, "_hexCornerLockPrefab", HexPrefab("CornerLock", false));
            return sector;
        }

        private static GameObject HexPrefab(string name, bool withLabel)
        {
            var hex = Placeholders.Prefab(name, typeof(SimpleHex));
            // The colour of a mission hex the player can start.
            Set(hex.GetComponent<SimpleHex>(), "_availableStateColor", new Color(0.4f, 1f, 0.4f, 1f));
            if (withLabel)
                Child<Text>("Index", hex.transform);
            return hex;
        }
    }
}
