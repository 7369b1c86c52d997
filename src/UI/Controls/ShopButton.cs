using System.Linq;
using UI.Popup;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Controls
{
	/// <summary>
	/// One bundle of the shop: its store price and the currencies it gives. A tap buys it through the shop popup; the
	/// button does nothing until the shop has given it a bundle.
	/// </summary>
	[RequireComponent(typeof(Button))]
	public class ShopButton : MonoBehaviour
	{
		[SerializeField]
		private Text _price;

		[SerializeField]
		private Text _hardAmount;

		[SerializeField]
		private Text _softAmount;

		private string _bundleId;
		private ShopPopup _shopPopup;

		private void Awake()
		{
			GetComponent<Button>().onClick.AddListener(OnClick);
		}

		public void Init(string bundleId, ShopPopup shopPopup)
		{
			_bundleId = bundleId;
			_shopPopup = shopPopup;

			_price.text = Biller.Instance.GetLocalizedPriceFull(bundleId);

			var purchaseSettings = Settings.Instance.Purchases.FirstOrDefault(x => x.BundleId == bundleId);
			_hardAmount.text = purchaseSettings != null ? TextNumberDotDivider.Convert(purchaseSettings.Hard.ToString()) : string.Empty;
			_softAmount.text = purchaseSettings != null ? TextNumberDotDivider.Convert(purchaseSettings.Soft.ToString()) : string.Empty;
		}

		private void OnClick()
		{
			if (_bundleId != null)
			{
				_shopPopup.BuyPackage(_bundleId);
			}
		}
	}
}
