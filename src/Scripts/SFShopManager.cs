/*
 * Connects the SFShopItem and SFShopCategory components under this object to the Soomla store.
 * Start wires the StoreEvents callbacks to this instance. It then either initializes Soomla with
 * this object as its IStoreAssets or, when Soomla is already initialized, calls the init callback
 * directly. The asset getters build the Soomla goods, currency packs, categories and the coin
 * currency from the child components, cache them in static arrays and fill _idToShopItems. Store
 * callbacks look items up by id and forward them to the UnityAction handlers that other scripts
 * register. Server prices go through KeyValueStorage into GetGoods.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using Soomla;
using Soomla.Store;

using UnityEngine;
using UnityEngine.Events;
using Assets.Common.Source;



public class SFShopManager : MonoBehaviour, IStoreAssets 
{
    /// <summary>
    /// These arrays are static, so they outlive this component. Each getter builds its array once
    /// per run, and later instances reuse the cached objects.
    /// </summary>
    private static VirtualCategory[] _virtualCategories;
    private static VirtualGood[] _virtualGoods = null; 
    private static VirtualCurrencyPack[] _currencyPacks;
    private static VirtualCurrency[] _virtualCurrencies;

    private UnityAction _shopInitializedHandler;
    private UnityAction _marketItemsRefreshFinishedHandler;
    
    // item handlers
    private UnityAction<SFShopItem> _itemPurchasedHandler;
    private UnityAction<SFShopItem> _itemEquippedHandler;
    private UnityAction<SFShopItem> _itemUnequippedHandler;
    private UnityAction<SFShopItem, SFShopItem> _itemUpgradeHandler;

    private UnityAction<string, int, int> _balanceChangedHandler;

    /// <summary>
    /// Set once a market refresh completes, so handlers registered afterwards run immediately. A
    /// failed refresh leaves it false.
    /// </summary>
    private bool _marketItemsRefreshed;
    private bool _shopInitialized;

    /// <summary>
    /// Maps each shop item Id to its component. GetGoods and GetCurrencyPacks fill it, and
    /// OnSoomlaStoreInitialized rebuilds it. Add throws on a repeated Id, so every child item needs
    /// a unique Id.
    /// </summary>
    private readonly Dictionary<string, SFShopItem> _idToShopItems = new Dictionary<string, SFShopItem>();

    /// <summary>
    /// Static, so the server price list is requested at most once per run, even across instances or
    /// repeated registration callbacks.
    /// </summary>
    private static bool _requestedPriceList;
    
    [UsedImplicitly]
    private void Start()
    {      
        //game server event handlers
        SFCyvaFenServer.GetInstance().AddRegistrationCompletedHandler(OnRegistrationCompleted);   
        
        // coins balance 
        StoreEvents.OnCurrencyBalanceChanged = OnCurrencyBalanceChanged;
        
        // currency event handlers
        StoreEvents.OnGoodBalanceChanged = OnGoodBalanceChanged;
        // These use assignment rather than +=, so each event has only this instance as its
        // listener, and the Start of a later instance replaces them.
        StoreEvents.OnItemPurchased = OnItemPurchased;
        StoreEvents.OnGoodEquipped = OnItemEquipped;
        StoreEvents.OnGoodUnEquipped = OnItemUnequipped;
        StoreEvents.OnGoodUpgrade = OnGoodUpgrade;
        
        // currency pack event handlerss
        StoreEvents.OnMarketPurchase = OnMarketPurchase;
        StoreEvents.OnMarketPurchaseCancelled = OnMarketPurchaseCancelled;
        StoreEvents.OnMarketPurchaseStarted = OnMarketPurchaseStarted;
        StoreEvents.OnMarketRefund = OnMarketRefund;

        // receiving product descriptions & prices
        StoreEvents.OnMarketItemsRefreshFinished = OnMarketItemsRefreshFinished;
        StoreEvents.OnMarketItemsRefreshStarted = OnMarketItemsRefreshStarted;
        StoreEvents.OnMarketItemsRefreshFailed = OnMarketItemsRefreshFailed;

        // When Soomla is already initialized, Initialize and therefore the asset getters do not
        // run again. The callback is invoked directly so that this instance's lookup is rebuilt
        // from the static caches.
        if (SoomlaStore.Initialized)
        {
            OnSoomlaStoreInitialized();
        }
        else
        {
            StoreEvents.OnSoomlaStoreInitialized = OnSoomlaStoreInitialized;
            SoomlaStore.Initialize(this);
        }
    }


    /// <summary>
    /// Marks the shop initialized and relinks the child components to the cached Soomla assets. It
    /// then notifies the init handlers and pushes each currency balance to the balance handlers.
    /// </summary>
    private void OnSoomlaStoreInitialized()
    {
        SFDebug.Log( "[GOOGLE STORE TESTING] Soomla store has been initialized.");

        _shopInitialized = true;
        // _virtualGoods is null only before GetGoods has run; in that case the lookup keeps
        // whatever the getters already added.
        if (_virtualGoods != null)
        {
            _idToShopItems.Clear();
            SFShopItem[] shopItems = GetComponentsInChildren<SFShopItem>();
            foreach (SFShopItem shopItem in shopItems)
            {
                foreach (VirtualGood virtualGood in _virtualGoods)
                {
                    if (!virtualGood.ItemId.Equals(shopItem.Id))
                    {
                        continue;
                    }

                    shopItem.SetSoomlaPurchableVirtualItem(virtualGood);
                    // The cast holds because GetGoods gives every good a PurchaseWithVirtualItem.
                    // This copies the cached amount, which may be a server price, back into the
                    // component's Cost.
                    shopItem.Cost = ((PurchaseWithVirtualItem)virtualGood.PurchaseType).Amount;
                    _idToShopItems.Add(shopItem.Id, shopItem);
                }

                // Packs are matched only once GetCurrencyPacks has built them.
                if (_currencyPacks == null)
                {
                    continue;
                }

                foreach (VirtualCurrencyPack virtualPack in _currencyPacks)
                {
                    if (!virtualPack.ItemId.Equals(shopItem.Id))
                    {
                        continue;
                    }

                    shopItem.SetSoomlaPurchableVirtualItem(virtualPack);
                    _idToShopItems.Add(shopItem.Id, shopItem);
                }
            }
        }

        if (_shopInitializedHandler != null)
        {
            _shopInitializedHandler();
        }

        if (_balanceChangedHandler == null)
        {
            return;
        }

        foreach (VirtualCurrency virtualCurrency in _virtualCurrencies)
        {
            // Reports the stored balance with 0 added, so listeners get a starting value.
            _balanceChangedHandler(virtualCurrency.ID, StoreInventory.GetItemBalance(virtualCurrency.ID), 0);
        }
    }

    private void OnMarketItemsRefreshStarted()
    {
        SFDebug.Log("[GOOGLE STORE TESTING] Market Items Refreshing Started.");
    }

    /// <summary>
    /// A failed refresh still calls the refresh handlers. It leaves _marketItemsRefreshed false, so
    /// handlers added later are not run at once.
    /// </summary>
    private void OnMarketItemsRefreshFailed(string Message)
    {
        SFDebug.Log("[GOOGLE STORE TESTING] Market Items Refreshing Failed Message : " + Message);

        if (_marketItemsRefreshFinishedHandler != null)
        {
            SFDebug.LogError("[GOOGLE STORE TESTING] Notifying Shop Handler : " + _marketItemsRefreshFinishedHandler);
            _marketItemsRefreshFinishedHandler();
        }
    }

    private void OnMarketItemsRefreshFinished(List<MarketItem> playStoreProducts)
    {
        // A null or empty list becomes an empty one. The loop is then skipped, while the flag and
        // the handlers below still run.
        if (playStoreProducts == null || !playStoreProducts.Any())
        {
            SFDebug.Log( "[GOOGLE STORE TESTING] OnMarketItemsRefreshFinished() There are no market items set.");
            playStoreProducts = new List<MarketItem>();
        }
        foreach (var googleProductInfo in playStoreProducts)
        {
            string googleProductId = googleProductInfo.ProductId;
            string googleTitle = googleProductInfo.MarketTitle;
            string googleDescription = googleProductInfo.MarketDescription;
            string googlePriceandCurrency = googleProductInfo.MarketPriceAndCurrency;
            string googleCurrency = googleProductInfo.MarketCurrencyCode;
            double googlePrice = googleProductInfo.Price;

            // Matches on the market ProductId, not the item Id, by scanning every stored item; the
            // first match wins.
            SFShopItem localItem = _idToShopItems.Values.FirstOrDefault(storedItem => storedItem.ProductId.Equals(googleProductId));

            if (localItem == null)
            {
                SFDebug.LogError("[GOOGLE STORE TESTING] OnMarketItemsRefreshFinished() There is no shop manager local store item with product id : " + googleProductId);
                continue;
            }

            // Relinks the component to the asset Soomla holds for this product id.
            var soomlaLocalVG = StoreInfo.GetPurchasableItemWithProductId(googleProductId);

            if (soomlaLocalVG == null)
            {
                SFDebug.LogError("[GOOGLE STORE TESTING] OnMarketItemsRefreshFinished() There is no Soomla local store item with product id : " + googleProductId);
                continue;
            }

            localItem.SetSoomlaPurchableVirtualItem(soomlaLocalVG);      

            SFDebug.Log( "[GOOGLE STORE TESTING :: FROM GOOGLE] SHOP MANAGER OnMarketItemsRefreshFinished() ID : " + googleProductId + " Title : " + googleTitle +
                                             " Description : " + googleDescription + " Price : " + googlePrice + " CurrencyCode : " + googleCurrency + " Price And Currency: " + googlePriceandCurrency );
        }

        _marketItemsRefreshed = true;

        if (_marketItemsRefreshFinishedHandler == null)
        {
            SFDebug.LogError("[GOOGLE STORE TESTING] SHOP MANAGER OnMarketItemsRefreshFinished() THERE IS NO REFRESH HANDLER SET");
        }
        else
        {
            SFDebug.LogError("[GOOGLE STORE TESTING] OnMarketItemsRefreshFinished() Notifying Shop Handler : " + _marketItemsRefreshFinishedHandler);
            _marketItemsRefreshFinishedHandler();
        }
    }

    private void OnMarketPurchaseStarted(PurchasableVirtualItem item)
    {
        SFDebug.LogError( "[GOOGLE STORE TESTING] OnMarketPurchaseStarted() Purchase Handler Started For Item : " + item.ItemId);    
    }


    private void OnMarketPurchaseCancelled(PurchasableVirtualItem item)
    {
        SFDebug.Log( "[GOOGLE STORE TESTING] OnMarketPurchaseCancelled() Purchase Handler Cancelled For Item : " + item.ItemId);     
    }


    /// <summary>
    /// Records the market purchase in PlayerPrefs as "Buy;&lt;Id&gt;;&lt;amount&gt;;" and in the
    /// statistics. The amount is Cost for goods and RealCost for currency packs. Example: a pack
    /// with Id p and RealCost 3 stores "Buy;p;3;".
    /// </summary>
    private void OnMarketPurchase(PurchasableVirtualItem item, string payload, Dictionary<string, string> extraData)
    {
        SFDebug.Log( "[GOOGLE STORE TESTING] OnMarketPurchase() Purchase Was Succesfull For Item : " + item.ItemId);

        SFShopItem localItem = GetShopItem(item.ItemId);
        if (localItem == null)
        {
            SFDebug.LogError( "[GOOGLE STORE TESTING] OnMarketPurchase() There Is No Local Item : " + item.ItemId + ". THIS SOULD NOT HAPPEN");
            return;
        }

        PlayerPrefs.SetString("BuyGoogleMarket", "Buy;" + localItem.Id + ";" + ((localItem.ShopItemType != SFShopItem.EShopItemType.CurrencyPack) ? localItem.Cost : localItem.RealCost) + ";");

        SFStatisticsManager.GetInstance().RecordAction("BuyGoogleMarket", localItem.Id, (localItem.ShopItemType != SFShopItem.EShopItemType.CurrencyPack) ? localItem.Cost : (int)localItem.RealCost, 0f);
    }

    /// <summary>
    /// Same record as OnMarketPurchase, but under the RefundGoogleMarket key with a "Refund;"
    /// prefix.
    /// </summary>
    private void OnMarketRefund(PurchasableVirtualItem item)
    {
        SFDebug.Log( "[GOOGLE STORE TESTING] OnMarketRefund() Got a refund for Item : " + item.ItemId);

        SFShopItem localItem = GetShopItem(item.ItemId);
        PlayerPrefs.SetString("RefundGoogleMarket", "Refund;" + localItem.Id + ";" + ((localItem.ShopItemType != SFShopItem.EShopItemType.CurrencyPack) ? localItem.Cost : localItem.RealCost) + ";");

        SFStatisticsManager.GetInstance().RecordAction("RefundGoogleMarket", localItem.Id, (localItem.ShopItemType != SFShopItem.EShopItemType.CurrencyPack) ? localItem.Cost : (int) localItem.RealCost, 0f);     
    }

    /// <summary>
    /// Passes the currency ID, the new balance and the amount added to every balance handler.
    /// </summary>
    private void OnCurrencyBalanceChanged(VirtualCurrency virtualCurrency, int currentBalance, int amountAdded)
    {
        SFDebug.Log( "[GOOGLE STORE TESTING] OnCurrencyBalanceChanged() Got A Currency Update : " + virtualCurrency.ItemId);    

        if (_balanceChangedHandler != null)
        {
            _balanceChangedHandler(virtualCurrency.ID, currentBalance, amountAdded);
        }
    }

    private void OnGoodBalanceChanged(VirtualGood item, int currentBalance, int amountChange)
    {
    }
    
    public void BuyItem(string itemId)
    {
        StoreInventory.BuyItem(itemId);
    }
    
    public void UpgradeItem(string itemid)
    {
        StoreInventory.UpgradeGood(itemid);
    }
    
    /// <summary>
    /// Records the purchase under the Buy key in the same format as OnMarketPurchase, then passes
    /// the shop item to the purchase handlers.
    /// </summary>
    private void OnItemPurchased(PurchasableVirtualItem item, string id)
    {
        SFShopItem shopItem = GetShopItem(item.ItemId);

        PlayerPrefs.SetString("Buy", "Buy;" + shopItem.Id + ";" + ((shopItem.ShopItemType != SFShopItem.EShopItemType.CurrencyPack) ? shopItem.Cost : shopItem.RealCost) + ";");

        SFStatisticsManager.GetInstance().RecordAction("Buy", shopItem.Id, (shopItem.ShopItemType != SFShopItem.EShopItemType.CurrencyPack) ? shopItem.Cost : (int)shopItem.RealCost, 0f);

        if (_itemPurchasedHandler != null)
        {
            _itemPurchasedHandler(shopItem);
        }
    }

    /// <summary>
    /// Returns early when Soomla reports the item as already equipped. Otherwise the result reaches
    /// the handlers through OnItemEquipped.
    /// </summary>
    public void EquipItem(string itemId)
    {
        if (StoreInventory.IsVirtualGoodEquipped(itemId))
        {
            SFDebug.Log("trying to equip item " + itemId + " but it is already equipped!");
            return;
        }

        StoreInventory.EquipVirtualGood(itemId);
    }

    public void OnItemEquipped(EquippableVG virtualGood)
    {
        // For an unknown id, GetShopItem logs and returns null, and the event is dropped without
        // calling handlers.
        SFShopItem shopItem = GetShopItem(virtualGood.ItemId);
        if (shopItem == null)
        {
            return;
        }

        if (_itemEquippedHandler != null)
        {
            _itemEquippedHandler(shopItem);
        }
    }

    public void UnequipItem(string itemid)
    {
        if (!StoreInventory.IsVirtualGoodEquipped(itemid))
        {
            SFDebug.LogError("trying to unequip item " + itemid + " but it is not equipped!");
            return;
        }

        StoreInventory.UnEquipVirtualGood(itemid);
    }

    public void OnItemUnequipped(EquippableVG virtualGood)
    {
        SFShopItem shopItem = GetShopItem(virtualGood.ItemId);
        if (shopItem == null)
        {
            return;
        }

        if (_itemUnequippedHandler != null)
        {
            _itemUnequippedHandler(shopItem);
        }
    }

    public void OnGoodUpgrade(VirtualGood oldGood, UpgradeVG currentGood)
    {
        // Either item can be null when its id is not in the lookup; the handlers receive it as is.
        SFShopItem oldShopItem = GetShopItem(oldGood.ItemId);
        SFShopItem newShopItem = GetShopItem(currentGood.ItemId);

        if (_itemUpgradeHandler != null)
        {
            _itemUpgradeHandler(oldShopItem, newShopItem);
        }
    }

    #region IStoreAssets implementation

    public int GetVersion()
    {
        return 2;
    }

    /// <summary>
    /// Builds one Soomla good for each child item that is not a currency pack, priced in
    /// coin_currency. A value saved under &lt;Id&gt;Cost overrides the inspector Cost; for example,
    /// a stored "250" makes the good cost 250 coins. The lookup is cleared first, so this must run
    /// before GetCurrencyPacks adds packs to it.
    /// </summary>
    public VirtualGood[] GetGoods()
    {
        if (_virtualGoods != null)
        {
            return _virtualGoods;
        }

        _idToShopItems.Clear();
        SFShopItem[] shopItems = GetComponentsInChildren<SFShopItem>();
        List<VirtualGood> virtualGoods = new List<VirtualGood>();
        foreach (SFShopItem shopItem in shopItems)
        {
            if (shopItem.ShopItemType == SFShopItem.EShopItemType.CurrencyPack)
            {
                continue;
            }

            string costString = KeyValueStorage.GetValue(shopItem.Id + "Cost");
            if (!string.IsNullOrEmpty(costString))
            {
                // Convert.ToInt32 throws when the stored value is not an integer.
                shopItem.Cost = Convert.ToInt32(costString);
            }

            VirtualGood itemAsset = null;
            if (shopItem.ShopItemType == SFShopItem.EShopItemType.Default || shopItem.ShopItemType == SFShopItem.EShopItemType.Upgradable)
            {
                itemAsset = new SingleUseVG(shopItem.name, shopItem.Description, shopItem.Id, new PurchaseWithVirtualItem("coin_currency", shopItem.Cost));
            }
            else if (shopItem.ShopItemType == SFShopItem.EShopItemType.Equippable)
            {
                // With the CATEGORY model, equipping this good unequips other goods in its
                // category.
                itemAsset = new EquippableVG(EquippableVG.EquippingModel.CATEGORY, shopItem.Name, shopItem.Description, shopItem.Id, new PurchaseWithVirtualItem("coin_currency", shopItem.Cost));
            }
            else if (shopItem.ShopItemType == SFShopItem.EShopItemType.Upgrade)
            {
                // Empty strings mark the ends of the upgrade chain.
                string prevUpgrade = shopItem.PrevUpgrade == null ? string.Empty : shopItem.PrevUpgrade.Id;
                string nextUpgrade = shopItem.NextUpgrade == null ? string.Empty : shopItem.NextUpgrade.Id;
                // Ties this level to the good it upgrades and to its neighbouring levels.
                itemAsset = new UpgradeVG(shopItem.Upgradeable.Id, nextUpgrade, prevUpgrade, shopItem.name, shopItem.Description, shopItem.Id, new PurchaseWithVirtualItem("coin_currency", shopItem.Cost));
            }

            _idToShopItems.Add(shopItem.Id, shopItem);
            virtualGoods.Add(itemAsset);
            shopItem.SetSoomlaPurchableVirtualItem(itemAsset);
        }
        _virtualGoods = virtualGoods.ToArray();
        return _virtualGoods;
    }

    /// <summary>
    /// coin_currency is the only currency. GetGoods prices in it, and GetCurrencyPacks and GetCoins
    /// read element 0, so this must run before them.
    /// </summary>
    public VirtualCurrency[] GetCurrencies()
    {
        if (_virtualCurrencies != null)
        {
            return _virtualCurrencies;
        }

        _virtualCurrencies = new[]
        {
            new VirtualCurrency("Coin", "Coin currency", "coin_currency")
        };

        return _virtualCurrencies;
    }

    public VirtualCategory[] GetCategories()
    {
        if (_virtualCategories != null)
        {
            return _virtualCategories;
        }

        List<VirtualCategory> virtualCategories = new List<VirtualCategory>();
        SFShopCategory[] shopCategories = GetComponentsInChildren<SFShopCategory>();
        foreach (SFShopCategory shopCategory in shopCategories)
        {
            // Collects the Ids of every shop item anywhere beneath the category's GameObject.
            SFShopItem[] shopItems = shopCategory.gameObject.GetComponentsInChildren<SFShopItem>();
            List<string> itemIds = new List<string>();
            foreach (var shopItem in shopItems)
            {
                itemIds.Add(shopItem.Id);
            }

            virtualCategories.Add(new VirtualCategory(shopCategory.Name, itemIds));
        }
        _virtualCategories = virtualCategories.ToArray();
        return _virtualCategories;
    }

    /// <summary>
    /// Builds a pack for each CurrencyPack child, sold on the market under its ProductId for
    /// RealCost and crediting Quantity coins. A stored &lt;Id&gt;RealCost value overrides RealCost.
    /// </summary>
    public VirtualCurrencyPack[] GetCurrencyPacks()
    {
        if (_currencyPacks != null)
        {
            return _currencyPacks;
        }

        SFShopItem[] shopItems = GetComponentsInChildren<SFShopItem>();
        List<VirtualCurrencyPack> itemAssets = new List<VirtualCurrencyPack>();
        foreach (SFShopItem shopItem in shopItems)
        {
            if (shopItem.ShopItemType != SFShopItem.EShopItemType.CurrencyPack)
            {
                continue;
            }

            string costString = KeyValueStorage.GetValue(shopItem.Id + "RealCost");
            if (!string.IsNullOrEmpty(costString))
            {
                shopItem.RealCost = Convert.ToInt32(costString);
            }

            // Reads _virtualCurrencies[0], so GetCurrencies must have run before this.
            VirtualCurrencyPack itemAsset = new VirtualCurrencyPack(shopItem.name, shopItem.Description, shopItem.Id, shopItem.Quantity ,_virtualCurrencies[0].ItemId, new PurchaseWithMarket(shopItem.ProductId, shopItem.RealCost));
            _idToShopItems.Add(shopItem.Id, shopItem);
            itemAssets.Add(itemAsset);
            shopItem.SetSoomlaPurchableVirtualItem(itemAsset);
        }
        _currencyPacks = itemAssets.ToArray();
        return _currencyPacks;
    }
	#endregion
    
    /// <summary>
    /// Once the shop is initialized, the handler runs at once and is not stored. Before that,
    /// handlers accumulate and run together in OnSoomlaStoreInitialized.
    /// </summary>
    public void AddShopInitializedHandler(UnityAction shopInitializedHandler)
    {
        if (_shopInitialized)
        {
            //if we are initialized invoke handler right away
            shopInitializedHandler();
        }
        else if (_shopInitializedHandler == null)
        {
            _shopInitializedHandler = shopInitializedHandler;
        }
        else
        {
            _shopInitializedHandler += shopInitializedHandler;
        }
    }
    
    /// <summary>
    /// The handler is always kept, so it runs on every later refresh. It also runs immediately if a
    /// refresh has already finished.
    /// </summary>
    public void AddMarketItemsRefreshFinishedHandler(UnityAction marketItemsRefreshFinishedHandler)
    {
        if (_marketItemsRefreshFinishedHandler == null)
        {
            _marketItemsRefreshFinishedHandler = marketItemsRefreshFinishedHandler;
        }
        else
        {
            _marketItemsRefreshFinishedHandler += marketItemsRefreshFinishedHandler;
        }

        SFDebug.Log("[GOOGLE STORE TESTING] AddMarketItemsRefreshFinishedHandler() HANDLER : " + marketItemsRefreshFinishedHandler + " ADDED."); 
        if (_marketItemsRefreshed)
        {
            marketItemsRefreshFinishedHandler();
        }
    }
    
    /// <summary>
    /// The balance replay calls the combined delegate, so handlers added earlier are called again
    /// with the same values. Nothing is replayed before GetCurrencies has run.
    /// </summary>
    public void AddBalanceChangedHandler(UnityAction<string, int, int> balanceChangedHandler)
    {
        if (_balanceChangedHandler == null)
        {
            _balanceChangedHandler = balanceChangedHandler;
        }
        else
        {
            _balanceChangedHandler += balanceChangedHandler;
        }

        if (_virtualCurrencies == null)
        {
            return;
        }

        foreach (VirtualCurrency virtualCurrency in _virtualCurrencies)
        {
            _balanceChangedHandler(virtualCurrency.ID, virtualCurrency.GetBalance(), 0);
        }
    }

    public void AddItemPurchasedHandler(UnityAction<SFShopItem> handler)
    {
        if (_itemPurchasedHandler == null)
        {
            _itemPurchasedHandler = handler;
        }
        else
        {
            _itemPurchasedHandler += handler;
        }
    }

    public void AddItemEquippedHandler(UnityAction<SFShopItem> handler)
    {
        if (_itemEquippedHandler == null)
        {
            _itemEquippedHandler = handler;
        }
        else
        {
            _itemEquippedHandler += handler;
        }
    }

    public void AddItemUnequippedHandler(UnityAction<SFShopItem> handler)
    {
        if (_itemUnequippedHandler == null)
        {
            _itemUnequippedHandler = handler;
        }
        else
        {
            _itemUnequippedHandler += handler;
        }
    }

    public void AddItemUpgradeHandler(UnityAction<SFShopItem, SFShopItem> handler)
    {
        if (_itemUpgradeHandler == null)
        {
            _itemUpgradeHandler = handler;
        }
        else
        {
            _itemUpgradeHandler += handler;
        }
    }

    public void Update() 
    {
    }

    public void AddCoins(int amount)
    {
        StoreInventory.GiveItem("coin_currency", amount);
    }

    /// <summary>
    /// Returns null after logging when the id is not in the lookup.
    /// </summary>
    public SFShopItem GetShopItem(string itemid)
    {
        SFShopItem shopItem;
        if (!_idToShopItems.TryGetValue(itemid, out shopItem))
        {
            SFDebug.LogError("could not find shop item with id " + itemid);
            return null;
        }

        return shopItem;
    }

    public static bool IsItemEquipped(string id)
    {
        return StoreInventory.IsVirtualGoodEquipped(id);
    }

    public static int GetItemBalance(string id)
    {
        return StoreInventory.GetItemBalance(id);
    }

    public static int GetGoodUpgradeLevel(string id)
    {
        return StoreInventory.GetGoodUpgradeLevel(id);
    }

    public static string GetGoodCurrentUpgrade(string id)
    {
        return StoreInventory.GetGoodCurrentUpgrade(id);
    }

    public static int GetNumUpgradesForVirtualGood(string id)
    {
        List<UpgradeVG> upgradeVGs = StoreInfo.GetUpgradesForVirtualGood(id);
        // A null list from StoreInfo counts as zero upgrades.
        return upgradeVGs == null ? 0 : upgradeVGs.Count;
    }

    /// <summary>
    /// Requests the server price list once, after the first successful registration.
    /// </summary>
    private void OnRegistrationCompleted(bool success)
    {
        if (!success)
        {
            return;
        }

        if (_requestedPriceList)
        {
            return;
        }

        _requestedPriceList = true;
        SFCyvaFenServer.GetInstance().SendRequest("getproducts", null, HandlePriceListResponse);
    }

    /// <summary>
    /// Stores each entry's Price under "&lt;ProductID&gt;Cost", keeping 1000 when Price is missing.
    /// Example: ProductID a with Price 250 stores "250" under "aCost". These values only affect
    /// prices when GetGoods builds the goods, which the static cache limits to the first build in a
    /// run.
    /// </summary>
    private void HandlePriceListResponse(bool success, JSONObject json, byte[] data)
    {
        if (!success)
        {
            return;
        }

        for (int i = 0; i < json.Count; i++)
        {
            string productId = string.Empty;
            json[i].GetField(ref productId, "ProductID");

            int price = 1000;
            json[i].GetField(ref price, "Price");

            KeyValueStorage.SetValue(productId + "Cost", string.Empty + price);
        }
    }

    public int GetCoins()
    {
        // Reads the first currency, so GetCurrencies must have run before this.
        int coins =StoreInventory.GetItemBalance(_virtualCurrencies[0].ItemId);
        return coins;
    }
}
