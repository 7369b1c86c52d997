using ShipBuilding.Modules;

namespace UI
{
    /// <summary>
    /// Sent once per module, the first time its health drops below half.
    /// </summary>
    public class ModuleLostHalfHealth : EventManager.IEvent
    {
        public Module module;
    }
}
