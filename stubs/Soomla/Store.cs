// Replacement for Soomla Store (SoomlaStore, StoreInfo, StoreInventory, StoreEvents) and a plain stand-in for its billing.
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

namespace Soomla.Store
{
    public static class StoreEvents
    {
        public static Action OnSoomlaStoreInitialized = delegate { };
        public static Action<VirtualCurrency, int, int> OnCurrencyBalanceChanged = delegate { };
        public static Action<VirtualGood, int, int> OnGoodBalanceChanged = delegate { };
        public static Action<PurchasableVirtualItem, string> OnItemPurchased = delegate { };
        public static Action<EquippableVG> OnGoodEquipped = delegate { };
        public static Action<EquippableVG> OnGoodUnEquipped = delegate { };
        public static Action<VirtualGood, UpgradeVG> OnGoodUpgrade = delegate { };
        public static Action<PurchasableVirtualItem> OnMarketPurchaseStarted = delegate { };
        public static Action<PurchasableVirtualItem> OnMarketPurchaseCancelled = delegate { };
        public static Action<PurchasableVirtualItem, string, Dictionary<string, string>> OnMarketPurchase = delegate { };
        public static Action<PurchasableVirtualItem> OnMarketRefund = delegate { };
        public static Action OnMarketItemsRefreshStarted = delegate { };
        public static Action<List<MarketItem>> OnMarketItemsRefreshFinished = delegate { };
        public static Action<string> OnMarketItemsRefreshFailed = delegate { };
    }

    public static class SoomlaStore
    {
        public static bool Initialized;

        /// <summary>
        /// Calling it again replaces the assets and returns true; Soomla's Initialize logs an error
        /// and returns false when the store is already initialized.
        /// </summary>
        public static bool Initialize(IStoreAssets storeAssets)
        {
            StoreInfo.SetStoreAssets(storeAssets);
            Initialized = true;
            StoreEvents.OnSoomlaStoreInitialized();
            MarketBilling.RefreshMarketItems();
            return true;
        }
    }

    public static class StoreInfo
    {
        public static List<VirtualCurrency> Currencies = new List<VirtualCurrency>();
        public static List<VirtualCurrencyPack> CurrencyPacks = new List<VirtualCurrencyPack>();
        public static List<VirtualGood> Goods = new List<VirtualGood>();
        public static List<VirtualCategory> Categories = new List<VirtualCategory>();
        private static readonly Dictionary<string, VirtualItem> _items = new Dictionary<string, VirtualItem>();

        internal static void SetStoreAssets(IStoreAssets assets)
        {
            Currencies = new List<VirtualCurrency>(assets.GetCurrencies());
            CurrencyPacks = new List<VirtualCurrencyPack>(assets.GetCurrencyPacks());
            Goods = new List<VirtualGood>(assets.GetGoods());
            Categories = new List<VirtualCategory>(assets.GetCategories());
            _items.Clear();
            foreach (VirtualItem item in Currencies)
            {
                _items[item.ItemId] = item;
            }
            foreach (VirtualItem item in CurrencyPacks)
            {
                _items[item.ItemId] = item;
            }
            foreach (VirtualItem item in Goods)
            {
                _items[item.ItemId] = item;
            }
        }

        /// <summary>
        /// An unknown or null id gives null here, where Soomla's StoreInfo throws
        /// VirtualItemNotFoundException.
        /// </summary>
        public static VirtualItem GetItemByItemId(string itemId)
        {
            VirtualItem item;
            return itemId != null && _items.TryGetValue(itemId, out item) ? item : null;
        }

        public static PurchasableVirtualItem GetPurchasableItemWithProductId(string productId)
        {
            foreach (VirtualItem item in _items.Values)
            {
                PurchasableVirtualItem purchasable = item as PurchasableVirtualItem;
                PurchaseWithMarket market = purchasable == null ? null : purchasable.PurchaseType as PurchaseWithMarket;
                if (market != null && market.MarketItem.ProductId == productId)
                {
                    return purchasable;
                }
            }
            return null;
        }

        public static List<UpgradeVG> GetUpgradesForVirtualGood(string goodItemId)
        {
            List<UpgradeVG> upgrades = new List<UpgradeVG>();
            foreach (VirtualGood good in Goods)
            {
                UpgradeVG upgrade = good as UpgradeVG;
                if (upgrade != null && upgrade.GoodItemId == goodItemId)
                {
                    upgrades.Add(upgrade);
                }
            }
            return upgrades;
        }

        public static VirtualCategory GetCategoryForVirtualGood(string goodItemId)
        {
            return Categories.Find(c => c.GoodItemIds.Contains(goodItemId));
        }
    }

    public static class StoreInventory
    {
        /// <summary>
        /// An id with no stored balance gives 0, even when no item has that id; Soomla throws
        /// VirtualItemNotFoundException for an unknown item id.
        /// </summary>
        public static int GetItemBalance(string itemId)
        {
            string value = KeyValueStorage.GetValue("soomla.balance." + itemId);
            return value == null ? 0 : int.Parse(value, CultureInfo.InvariantCulture);
        }

        public static void GiveItem(string itemId, int amount)
        {
            // An unknown id is ignored here, unlike Soomla, which throws
            // VirtualItemNotFoundException; BuyItem and the equip calls below do the same.
            VirtualItem item = StoreInfo.GetItemByItemId(itemId);
            if (item != null)
            {
                item.Give(amount);
            }
        }

        public static void BuyItem(string itemId, string payload = "")
        {
            PurchasableVirtualItem item = StoreInfo.GetItemByItemId(itemId) as PurchasableVirtualItem;
            if (item != null)
            {
                item.Buy(payload);
            }
        }

        public static bool IsVirtualGoodEquipped(string goodItemId)
        {
            return KeyValueStorage.GetValue("soomla.equipped." + goodItemId) == "1";
        }

        public static void EquipVirtualGood(string goodItemId)
        {
            EquippableVG good = StoreInfo.GetItemByItemId(goodItemId) as EquippableVG;
            if (good != null)
            {
                good.Equip();
            }
        }

        public static void UnEquipVirtualGood(string goodItemId)
        {
            EquippableVG good = StoreInfo.GetItemByItemId(goodItemId) as EquippableVG;
            if (good != null)
            {
                good.Unequip();
            }
        }

        public static string GetGoodCurrentUpgrade(string goodItemId)
        {
            return KeyValueStorage.GetValue("soomla.upgrade." + goodItemId) ?? string.Empty;
        }

        // 0 without upgrades, else the position of the current upgrade in its chain (1 = first)
        public static int GetGoodUpgradeLevel(string goodItemId)
        {
            int level = 0;
            UpgradeVG upgrade = StoreInfo.GetItemByItemId(GetGoodCurrentUpgrade(goodItemId)) as UpgradeVG;
            while (upgrade != null)
            {
                level++;
                upgrade = StoreInfo.GetItemByItemId(upgrade.PrevItemId) as UpgradeVG;
            }
            return level;
        }

        // buys the upgrade after the current one (the first when there is none)
        public static void UpgradeGood(string goodItemId)
        {
            UpgradeVG current = StoreInfo.GetItemByItemId(GetGoodCurrentUpgrade(goodItemId)) as UpgradeVG;
            UpgradeVG next = current != null
                ? StoreInfo.GetItemByItemId(current.NextItemId) as UpgradeVG
                : StoreInfo.GetUpgradesForVirtualGood(goodItemId).Find(u => u.PrevItemId == string.Empty);
            if (next != null)
            {
                next.Buy(string.Empty);
            }
        }
    }

    // Stand-in for the phone's billing service: no payment can be made, so a purchase is cancelled unpaid,
    // unless a test sets PurchasesPay itself. RefreshFails makes the market refresh fail.
    public static class MarketBilling
    {
        public static bool PurchasesPay;
        public static bool RefreshFails;

        internal static void Purchase(PurchasableVirtualItem item, string payload)
        {
            StoreEvents.OnMarketPurchaseStarted(item);
            if (!PurchasesPay)
            {
                StoreEvents.OnMarketPurchaseCancelled(item);
                return;
            }
            StoreEvents.OnMarketPurchase(item, payload, new Dictionary<string, string>());
            item.Give(1);
            StoreEvents.OnItemPurchased(item, payload);
        }

        internal static void RefreshMarketItems()
        {
            StoreEvents.OnMarketItemsRefreshStarted();
            if (RefreshFails)
            {
                StoreEvents.OnMarketItemsRefreshFailed("Billing service unavailable");
                return;
            }
            List<MarketItem> marketItems = new List<MarketItem>();
            foreach (VirtualCurrencyPack pack in StoreInfo.CurrencyPacks)
            {
                PurchaseWithMarket market = pack.PurchaseType as PurchaseWithMarket;
                if (market != null)
                {
                    MarketItem marketItem = market.MarketItem;
                    marketItem.MarketTitle = pack.Name;
                    marketItem.MarketDescription = pack.Description;
                    // The currency code and the dollar price format are fixed for every pack, not
                    // taken from the market's own price string.
                    marketItem.MarketCurrencyCode = "USD";
                    marketItem.MarketPriceAndCurrency = "$" + marketItem.Price.ToString("0.00", CultureInfo.InvariantCulture);
                    marketItems.Add(marketItem);
                }
            }
            StoreEvents.OnMarketItemsRefreshFinished(marketItems);
        }
    }
}
