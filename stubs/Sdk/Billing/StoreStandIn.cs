// Stand-in for the app store's in-app billing (Google Play billing / the App Store, reached through the store SDK): products carry price strings; every purchase answers unpaid on a later frame unless a test pays it.
using System;
using System.Collections.Generic;
using System.Globalization;
using EngineStub;

namespace SdkStub
{
    /// <summary>
    /// The answer to one purchase. A paid purchase carries a receipt, which the game's server checks with
    /// <see cref="StoreStandIn.ConsumeReceipt"/>. The store has no payment sheet to confirm, so a purchase nobody paid
    /// for ends as the player leaving it: <see cref="Cancelled"/>.
    /// </summary>
    public class StorePurchase
    {
        public string ProductId;
        public bool Paid;
        public bool Cancelled;
        public string Receipt;
        public string Error;
    }

    /// <summary>
    /// The store. The game registers its products with their prices (a US store: prices in dollars). A purchase answers
    /// on a later frame: unpaid, unless a test has called <see cref="PayNextPurchase"/> for that product first.
    /// </summary>
    public static class StoreStandIn
    {
        public const string CurrencyCode = "USD";

        private static readonly Dictionary<string, decimal> s_prices = new Dictionary<string, decimal>();
        private static readonly List<string> s_toPay = new List<string>();
        private static readonly Dictionary<string, string> s_receipts = new Dictionary<string, string>();
        private static readonly List<(int frame, Action action)> s_pending = new List<(int, Action)>();

        static StoreStandIn()
        {
            World.Ticking += RunPending;
            World.Resetting += () =>
            {
                s_prices.Clear();
                s_toPay.Clear();
                s_receipts.Clear();
                s_pending.Clear();
            };
        }

        /// <summary>Adds the product to the store, or changes its price.</summary>
        public static void AddProduct(string productId, decimal price)
        {
            s_prices[productId] = price;
        }

        public static bool HasProduct(string productId)
        {
            return productId != null && s_prices.ContainsKey(productId);
        }

        /// <summary>The price as a number, e.g. "4.99"; null for a product the store doesn't sell.</summary>
        public static string GetPrice(string productId)
        {
            return HasProduct(productId) ? s_prices[productId].ToString("0.00", CultureInfo.InvariantCulture) : null;
        }

        /// <summary>The price with its currency sign, e.g. "$4.99"; null for a product the store doesn't sell.</summary>
        public static string GetPriceString(string productId)
        {
            return HasProduct(productId) ? "$" + GetPrice(productId) : null;
        }

        /// <summary>
        /// Starts a purchase. The callback runs on a later frame: paid with a fresh receipt when a test paid for it,
        /// otherwise unpaid.
        /// </summary>
        public static void Purchase(string productId, Action<StorePurchase> callback)
        {
            s_pending.Add((World.FrameCount, () =>
            {
                var result = new StorePurchase { ProductId = productId };
                if (!HasProduct(productId))
                {
                    result.Error = "unknown product";
                }
                else if (s_toPay.Remove(productId))
                {
                    result.Paid = true;
                    result.Receipt = Guid.NewGuid().ToString("N");
                    s_receipts[result.Receipt] = productId;
                }
                else
                {
                    result.Cancelled = true;
                    result.Error = "not paid";
                }

                callback?.Invoke(result);
            }));
        }

        /// <summary>Test hook: the next purchase of <paramref name="productId"/> is paid.</summary>
        public static void PayNextPurchase(string productId)
        {
            s_toPay.Add(productId ?? throw new ArgumentNullException(nameof(productId)));
        }

        /// <summary>
        /// For the game's server: the product a receipt of this store paid for, once; null for a receipt the store
        /// never gave or one already used.
        /// </summary>
        public static string ConsumeReceipt(string receipt)
        {
            if (receipt == null || !s_receipts.TryGetValue(receipt, out var productId))
            {
                return null;
            }

            s_receipts.Remove(receipt);
            return productId;
        }

        private static void RunPending()
        {
            foreach (var item in s_pending.ToArray())
            {
                if (item.frame >= World.FrameCount) continue;
                s_pending.Remove(item);
                World.Guard(item.action);
            }
        }
    }
}
