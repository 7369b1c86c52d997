/*
 * While open, reads the active slot's remaining repair time each frame. It closes as soon as that
 * time reaches zero. Otherwise it shows the time as hh:mm:ss and a repair cost prorated by the
 * remaining time. Repair asks the ShipyardUI singleton to repair the ship, then closes.
 */
using UnityEngine;
using Zenject;

namespace UI.Popup
{
    public class NeedToRepairPopup : Popup
    {
        [SerializeField]
        private UnityEngine.UI.Text _repairTimer;

        [SerializeField]
        private UnityEngine.UI.Text _repairCostText;

        [Inject]
        private Shipyard _shipyard;

        [Inject]
        private Data.BlueprintDatabase _blueprintDatabase;

        private void Update()
        {
            float timeToRepair = _shipyard.GetTimeToRepair(_shipyard.CurrentActiveSlot);
            if (timeToRepair <= 0)
            {
                Close();
            }
            else
            {
                // For 3725 the parts are 5, 2 and 1, shown as "01:02:05". Hours are not wrapped at
                // 24.
                int sec = Mathf.FloorToInt(timeToRepair % 60);
                int min = Mathf.FloorToInt(timeToRepair / 60 % 60);
                int hour = Mathf.FloorToInt(timeToRepair / 60 / 60);
                _repairTimer.text = Utils.StringUtil.WrapZeroFront(hour.ToString(), 2) + ":" + Utils.StringUtil.WrapZeroFront(min.ToString(), 2) + ":" + Utils.StringUtil.WrapZeroFront(sec.ToString(), 2);

                var blueprint = _blueprintDatabase.GetMainBlueprint(_shipyard.GetSlotData(_shipyard.CurrentActiveSlot));
                // With repairTime 10, 300 remaining gives a ratio of 0.5. With a repairCost of 99,
                // the cost is 49.5, which rounds up to 50.
                float repairRatio = timeToRepair / (blueprint.repairTime * 60);
                int cost = Mathf.CeilToInt(blueprint.repairCost * repairRatio);

                _repairCostText.text = cost.ToString();
            }
        }

        public void Repair()
        {
            NonPersistentSingleton<ShipyardUI>.Instance.RepairShip();
            Close();
        }
    }
}
