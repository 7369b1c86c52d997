using System;
using System.Globalization;
using Data;
using SdkStub;

/// <summary>
/// The game's door to the app store: the prices of its products (the config's "iapPrices", in dollars) and their
/// purchase. Every purchase ends with a BundlePurchaseEvent for its product: an unpaid or failed one at once, a paid
/// one after the game server has checked the store's receipt and credited the player.
/// </summary>
public class Biller : BehaviourSingleton<Biller>, IBiller
{
	protected override void Awake()
	{
		base.Awake();
		if (m_isDestroyed)
		{
			return;
		}

		EventManager.Attach<ConfigApplied>(OnConfigApplied);
		AddProducts();
	}

	private void OnDestroy()
	{
		EventManager.Detach<ConfigApplied>(OnConfigApplied);
	}

	private void OnConfigApplied(ConfigApplied e)
	{
		AddProducts();
	}

	private static void AddProducts()
	{
		foreach (var price in Settings.Instance.iap_prices)
		{
			StoreStandIn.AddProduct(price.Key, (decimal)price.Value);
		}
	}

	public void BuyItem(string id)
	{
		var oldHard = PlayerData.Instance.HardCurrency;
		var oldSoft = PlayerData.Instance.SoftCurrency;
		DebugWrapper.Log("[Biller] buy " + id);

		StoreStandIn.Purchase(id, purchase =>
		{
			if (!purchase.Paid)
			{
				SendResult(id, false, purchase.Cancelled, purchase.Error, oldHard, oldSoft);
				return;
			}

			// Only the server credits a purchase, and only for a receipt the store really gave.
			ServerManager.Instance.ValidatePurchase(id, purchase.Receipt,
				(success, failureReason) => SendResult(id, success, false, failureReason, oldHard, oldSoft));
		});
	}

	private static void SendResult(string id, bool success, bool playerCancel, string failureReason, int oldHard, int oldSoft)
	{
		DebugWrapper.Log("[Biller] " + id + (success ? " paid" : " failed: " + failureReason));
		EventManager.Send(new BundlePurchaseEvent
		{
			Bundle = id,
			Success = success,
			PlayerCancel = playerCancel,
			FailureReason = failureReason,
			OldHardValue = oldHard,
			OldSoftValue = oldSoft,
			NewHardValue = PlayerData.Instance.HardCurrency,
			NewSoftValue = PlayerData.Instance.SoftCurrency
		});
	}

	/// <summary>
	/// The number part of the price, e.g. "4.99". With <paramref name="sale"/> percent off, the price before that sale:
	/// 4.99 at 50% gives "9.98". Empty for a product the store doesn't sell.
	/// </summary>
	public string GetLocalizedPrice(string id, int sale = 0)
	{
		var price = StoreStandIn.GetPrice(id);
		if (price == null)
		{
			return string.Empty;
		}

		if (sale <= 0 || sale >= 100)
		{
			return price;
		}

		var full = decimal.Parse(price, CultureInfo.InvariantCulture) * 100 / (100 - sale);
		return Math.Round(full, 2).ToString("0.00", CultureInfo.InvariantCulture);
	}

	/// <summary>
	/// The price as the store writes it, e.g. "$4.99"; empty for a product the store doesn't sell.
	/// </summary>
	public string GetLocalizedPriceFull(string id)
	{
		return StoreStandIn.GetPriceString(id) ?? string.Empty;
	}

	public string GetLocalizedCurrency(string id)
	{
		return StoreStandIn.HasProduct(id) ? StoreStandIn.CurrencyCode : string.Empty;
	}
}
