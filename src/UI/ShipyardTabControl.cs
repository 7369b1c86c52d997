/*
 * Switches shipyard tabs by showing the child tab whose type matches and hiding the rest. It sends
 * ShipyardTabActivated whenever the current tab changes to a tab other than None.
 */
using System.Linq;
using UnityEngine;

namespace UI
{
    public class ShipyardTabActivated: EventManager.IEvent
    {
        public ShipyardTabActivated(ShipyardTabType type)
        {
            Type = type;
        }
        
        public ShipyardTabType Type { get; }
    }

    public class ShipyardTabControl : MonoBehaviour
    {
        private ShipyardTab[] _shipyardTabs;
        private ShipyardTabType _current;

        public ShipyardTabType Current
        {
            get => _current;
            private set
            {
                if (_current != value)
                {
                    if (value != ShipyardTabType.None)
                        EventManager.Send(new ShipyardTabActivated(value));
                    _current = value;
                }
            }
        }

        void Awake()
        {
            // Inactive children are included, so tabs that are hidden are still found.
            _shipyardTabs = GetComponentsInChildren<ShipyardTab>(true);
        }

        public void SwitchTab(ShipyardTabType tabName)
        {
            // Resetting to None first makes the event fire even when the same tab is chosen again.
            // It also leaves Current at None if no tab matches.
            Current = ShipyardTabType.None;
            foreach (var tab in _shipyardTabs.Where(x => x != null))
            {
                if (tab.Type == tabName)
                {
                    tab.SetActive(true);
                    Current = tabName;
                }
                else
                {
                    tab.SetActive(false);
                }
            }
        }
    }
}
