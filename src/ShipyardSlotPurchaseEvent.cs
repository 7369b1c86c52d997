/// <summary>
/// PurchaseEvent subtype adding no fields; its type alone sets it apart.
/// </summary>
public class ShipyardSlotPurchaseEvent : PurchaseEvent
{
}
