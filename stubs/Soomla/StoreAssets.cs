// Replacement for Soomla Store's domain classes: virtual items, goods, currencies, packs, categories, purchase types.
using System.Collections.Generic;
using System.Globalization;

namespace Soomla.Store
{
    public interface IStoreAssets
    {
        int GetVersion();
        VirtualCurrency[] GetCurrencies();
        VirtualGood[] GetGoods();
        VirtualCurrencyPack[] GetCurrencyPacks();
        VirtualCategory[] GetCategories();
    }

    public abstract class VirtualItem
    {
        public string Name;
        public string Description;
        public string ID;

        protected VirtualItem(string name, string description, string itemId)
        {
            Name = name;
            Description = description;
            ID = itemId;
        }

        public string ItemId
        {
            get { return ID; }
        }

        public int GetBalance()
        {
            return StoreInventory.GetItemBalance(ID);
        }

        public virtual void Give(int amount)
        {
            ChangeBalance(amount);
        }

        internal void ChangeBalance(int change)
        {
            int balance = GetBalance() + change;
            KeyValueStorage.SetValue("soomla.balance." + ID, balance.ToString(CultureInfo.InvariantCulture));
            Announce(balance, change);
        }

        internal virtual void Announce(int balance, int change)
        {
        }
    }

    public class VirtualCurrency : VirtualItem
    {
        public VirtualCurrency(string name, string description, string itemId) : base(name, description, itemId)
        {
        }

        internal override void Announce(int balance, int change)
        {
            StoreEvents.OnCurrencyBalanceChanged(this, balance, change);
        }
    }

    public abstract class PurchasableVirtualItem : VirtualItem
    {
        public PurchaseType PurchaseType;

        protected PurchasableVirtualItem(string name, string description, string itemId, PurchaseType purchaseType)
            : base(name, description, itemId)
        {
            PurchaseType = purchaseType;
            purchaseType.AssociatedItem = this;
        }

        public bool CanAfford()
        {
            return PurchaseType.CanAfford();
        }

        internal virtual bool CanBuy()
        {
            return true;
        }

        internal void Buy(string payload)
        {
            if (CanBuy())
            {
                PurchaseType.Buy(payload);
            }
        }
    }

    public class VirtualCurrencyPack : PurchasableVirtualItem
    {
        public int CurrencyAmount;
        public string CurrencyItemId;

        public VirtualCurrencyPack(string name, string description, string itemId, int currencyAmount, string currencyItemId, PurchaseType purchaseType)
            : base(name, description, itemId, purchaseType)
        {
            CurrencyAmount = currencyAmount;
            CurrencyItemId = currencyItemId;
        }

        public override void Give(int amount)
        {
            StoreInventory.GiveItem(CurrencyItemId, CurrencyAmount * amount);
        }
    }

    public abstract class VirtualGood : PurchasableVirtualItem
    {
        protected VirtualGood(string name, string description, string itemId, PurchaseType purchaseType)
            : base(name, description, itemId, purchaseType)
        {
        }

        internal override void Announce(int balance, int change)
        {
            StoreEvents.OnGoodBalanceChanged(this, balance, change);
        }
    }

    public class SingleUseVG : VirtualGood
    {
        public SingleUseVG(string name, string description, string itemId, PurchaseType purchaseType)
            : base(name, description, itemId, purchaseType)
        {
        }
    }

    // owned once: the balance is 0 or 1
    public class LifetimeVG : VirtualGood
    {
        public LifetimeVG(string name, string description, string itemId, PurchaseType purchaseType)
            : base(name, description, itemId, purchaseType)
        {
        }

        internal override bool CanBuy()
        {
            return GetBalance() < 1;
        }

        public override void Give(int amount)
        {
            if (amount > 0 && GetBalance() < 1)
            {
                ChangeBalance(1);
            }
        }
    }

    public class EquippableVG : LifetimeVG
    {
        public enum EquippingModel
        {
            LOCAL,
            CATEGORY,
            GLOBAL
        }

        public EquippingModel Equipping;

        public EquippableVG(EquippingModel equippingModel, string name, string description, string itemId, PurchaseType purchaseType)
            : base(name, description, itemId, purchaseType)
        {
            Equipping = equippingModel;
        }

        public void Equip()
        {
            // An unowned good returns silently here, whereas Soomla throws
            // NotEnoughGoodsException.
            if (GetBalance() < 1)
            {
                return;
            }
            VirtualCategory category = StoreInfo.GetCategoryForVirtualGood(ID);
            IEnumerable<string> others = Equipping == EquippingModel.GLOBAL ? StoreInfo.Goods.ConvertAll(g => g.ItemId)
                : Equipping == EquippingModel.CATEGORY && category != null ? category.GoodItemIds : new List<string>();
            foreach (string id in others)
            {
                EquippableVG other = StoreInfo.GetItemByItemId(id) as EquippableVG;
                if (other != null && other != this && StoreInventory.IsVirtualGoodEquipped(id))
                {
                    other.Unequip();
                }
            }
            KeyValueStorage.SetValue("soomla.equipped." + ID, "1");
            StoreEvents.OnGoodEquipped(this);
        }

        public void Unequip()
        {
            KeyValueStorage.SetValue("soomla.equipped." + ID, "0");
            StoreEvents.OnGoodUnEquipped(this);
        }
    }

    // one level of upgrade of the good GoodItemId; levels are chained by PrevItemId/NextItemId ("" at the ends)
    public class UpgradeVG : LifetimeVG
    {
        public string GoodItemId;
        public string NextItemId;
        public string PrevItemId;

        public UpgradeVG(string goodItemId, string nextItemId, string prevItemId, string name, string description, string itemId, PurchaseType purchaseType)
            : base(name, description, itemId, purchaseType)
        {
            GoodItemId = goodItemId;
            NextItemId = nextItemId ?? string.Empty;
            PrevItemId = prevItemId ?? string.Empty;
        }

        internal override bool CanBuy()
        {
            return StoreInventory.GetGoodCurrentUpgrade(GoodItemId) == PrevItemId;
        }

        public override void Give(int amount)
        {
            base.Give(amount);
            KeyValueStorage.SetValue("soomla.upgrade." + GoodItemId, ID);
            StoreEvents.OnGoodUpgrade(StoreInfo.GetItemByItemId(GoodItemId) as VirtualGood, this);
        }
    }

    public class VirtualCategory
    {
        public string Name;
        public List<string> GoodItemIds;

        public VirtualCategory(string name, List<string> goodItemIds)
        {
            Name = name;
            GoodItemIds = goodItemIds;
        }
    }

    public abstract class PurchaseType
    {
        public PurchasableVirtualItem AssociatedItem;

        public abstract bool CanAfford();

        public abstract void Buy(string payload);
    }

    public class PurchaseWithVirtualItem : PurchaseType
    {
        public string TargetItemId;
        public int Amount;

        public PurchaseWithVirtualItem(string targetItemId, int amount)
        {
            TargetItemId = targetItemId;
            Amount = amount;
        }

        public override bool CanAfford()
        {
            return StoreInventory.GetItemBalance(TargetItemId) >= Amount;
        }

        public override void Buy(string payload)
        {
            VirtualItem currency = StoreInfo.GetItemByItemId(TargetItemId);
            // When the buyer cannot afford the item, this stub logs and returns, whereas Soomla
            // throws InsufficientFundsException.
            if (currency == null || !CanAfford())
            {
                UnityEngine.Debug.Log("SOOMLA: not enough " + TargetItemId + " to buy " + AssociatedItem.ItemId);
                return;
            }
            currency.ChangeBalance(-Amount);
            AssociatedItem.Give(1);
            StoreEvents.OnItemPurchased(AssociatedItem, payload);
        }
    }

    public class PurchaseWithMarket : PurchaseType
    {
        public MarketItem MarketItem;

        public PurchaseWithMarket(string productId, double price)
        {
            MarketItem = new MarketItem(productId, price);
        }

        public override bool CanAfford()
        {
            return true;
        }

        public override void Buy(string payload)
        {
            MarketBilling.Purchase(AssociatedItem, payload);
        }
    }

    public class MarketItem
    {
        public string ProductId;
        public double Price;
        public string MarketPriceAndCurrency = string.Empty;
        public string MarketTitle = string.Empty;
        public string MarketDescription = string.Empty;
        public string MarketCurrencyCode = string.Empty;

        public MarketItem(string productId, double price)
        {
            ProductId = productId;
            Price = price;
        }
    }
}
