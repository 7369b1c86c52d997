using ShipBuilding.Modules;

namespace UI
{
    /// <summary>
    /// Sent once when a module's health reaches zero or its ship removes it in an imminent explosion.
    /// </summary>
    public class ModuleDestroyedEvent : EventManager.IEvent
    {
        public Module module;
    }
}
