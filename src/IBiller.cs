/// <summary>
/// Buys store products; the answer comes as a BundlePurchaseEvent.
/// </summary>
public interface IBiller
{
	void BuyItem(string id);
}
