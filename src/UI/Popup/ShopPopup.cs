/*
 * Shop window that pairs its child ShopButtons with configured bundles, starts a store purchase
 * through the Biller and reports the outcome from the BundlePurchaseEvent. A static flag and the
 * player menu's modal state mark the shop as open from Start until Close. While a purchase is
 * pending, the close-window input is ignored.
 */
using Engine.Maintenance;
using Services;
using Data;
using Data.StarterPack;
using DG.Tweening;
using MobileAppStore;
using System.Collections.Generic;
using UI.Controls;
using UnityEngine;
using UnityEngine.UI;
using Utils;
using Zenject;
using Advertisements;

namespace UI.Popup
{
	public class ShopPopup : Popup
	{
		[SerializeField]
		private List<BundlePicPair> m_bundlePicPair;

		[SerializeField]
		private ScrollRect m_scrollRect;

		[SerializeField]
		private GameObject m_advertismentsUpdateInfo;

		public static bool shopOpen;

		[SerializeField]
		private GameObject _firstPurchaseGraphic;

		private string m_bundleId;
		private bool _inTransaction;

		private void Awake()
		{
			// The ad notice shows only when interstitials are due; a successful purchase hides it.
			m_advertismentsUpdateInfo.SetActive(AdvertisingManager.Instance.NeedShowInterstitial);

			if (_firstPurchaseGraphic != null)
			{
				_firstPurchaseGraphic.SetActive(!PlayerData.Instance.IsPremium);
			}	
		}

		private void Start()
		{
			shopOpen = true;

			PlayerMenu.SetModalWindowActive(shopOpen);

			// Scrolls the list to its left end over 0.7 seconds.
			m_scrollRect.DOHorizontalNormalizedPos(0, 0.7f).Play();

			var buttons = GetComponentsInChildren<ShopButton>();

			// Buttons and pairs match by index, and extras on either side stay uninitialized; for
			// example 5 buttons and 4 pairs init 4.
			for (int i = 0; i < Mathf.Min(buttons.Length, m_bundlePicPair.Count); i++)
			{
				buttons[i].Init(m_bundlePicPair[i].bundle, this);
			}
		}

		public void BuyPackage(string id)
		{
			// Attached before BuyItem so a result raised while the purchase starts still arrives;
			// the handler detaches itself after one event.
			EventManager.Attach<BundlePurchaseEvent>(OnBundlePurchased);

			PopupManager.Instance.ShowLoadPopup();
			Biller.Instance.BuyItem(id);
			m_bundleId = id;
			_inTransaction = true;
		}

		void OnBundlePurchased(BundlePurchaseEvent e)
		{
			EventManager.Detach<BundlePurchaseEvent>(OnBundlePurchased);

			PopupManager.Instance.HideLoadPopup();

			if (e.Success)
			{
				// The gain is the hard currency difference truncated to int, e.g. 150 − 100 gives
				// 50; the icon is null for an unlisted bundle.
				PopupManager.Instance.ShowHardGainPopup((int) (e.NewHardValue - e.OldHardValue), GetBundleIcon(e.Bundle));
				m_advertismentsUpdateInfo.SetActive(false);

				if (_firstPurchaseGraphic != null)
				{
					_firstPurchaseGraphic.SetActive(false);
				}
				
				DebugWrapper.Log("SuccessBuyItem");
			}
			else if (!e.PlayerCancel)
			{
				PopupManager.Instance.ShowOkPopup("%NOTICE%", "%THANK_PURCHASE%", "OK", null);
			}
			_inTransaction = false;
		}

		private Sprite GetBundleIcon(string bundleId)
		{
			for (int i = 0; i < m_bundlePicPair.Count; i++)
				if (m_bundlePicPair[i].bundle == bundleId)
					return m_bundlePicPair[i].picture;

			return null;
		}

		[System.Serializable]
		public class BundlePicPair
		{
			[SerializeField]
			public string bundle;

			[SerializeField]
			public Sprite picture;

		}

		public override void Close()
		{
			shopOpen = false;
			PopupManager.Instance.ShopClosed();
			base.Close();
		}

		protected override void OnCloseWindowCodeInput()
		{
			if (_inTransaction == false)
				base.OnCloseWindowCodeInput();
		}
	}
}
