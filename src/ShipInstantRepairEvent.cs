/// <summary>
/// PurchaseEvent subtype with no members, marking instant ship repair purchases by type alone.
/// </summary>
public class ShipInstantRepairEvent : PurchaseEvent
{
}
