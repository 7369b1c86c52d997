using ShipBuilding.Modules;

namespace UI
{
    /// <summary>
    /// Sent for every hit a living module takes; damage is what remained after armour.
    /// </summary>
    public class ModuleDamagedEvent : EventManager.IEvent
    {
        public Module module;

        public float damage;
    }
}
