/*
 * Builds a scrolling shop list from the categories in ShopCategories, with one header per category
 * except currency packs and one SFShopItemElement per item that passes the upgrade filter. Start
 * finds the SFShopManager and subscribes to its events: initialization fills the list, and
 * purchase, equip, unequip and upgrade events refresh or replace single elements. Element buttons
 * call OnBuyShopItem and its siblings, which check coin affordability, may show
 * NotEnoughCoinsDialog, and forward to the manager. Expanding an element starts the preview
 * image's animation, and ChangeImage later swaps its sprite.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

using Assets.Common.Source;

using Soomla.Store;

using SFSDK;
using SFTranslation;

/// <summary>
/// Instantiate Shop items and display them in a scroll list.
/// </summary>
public class SFShopList : MonoBehaviour
{
    public SFShopItemElement ShopItemElementPrefab;
    public RectTransform ShopCategoryPrefab;
    public Image PreviewImage;
    private SFShopManager _shopManager;
    private UnityEngine.UI.ScrollRect _scrollRect;
    private UnityEngine.UI.Scrollbar _scrollbar;
    private SFExpandableList _expandableList;
    /// <summary>
    /// Categories are rendered in array order, and each one's items are the SFShopItem components
    /// found under that category.
    /// </summary>
    public SFShopCategory[] ShopCategories;
    /// <summary>
    /// Shown when a purchase or upgrade cannot be afforded, and hidden again by
    /// OnNotEnoughCoinsCloseButtonPressed. It may be left null, in which case only a log line is
    /// written.
    /// </summary>
    public RectTransform NotEnoughCoinsDialog;
    /// <summary>
    /// When false, the list also refreshes its items once the market items have been refreshed.
    /// </summary>
    public bool _handleShopInitialization;

    void Start()
    {
        _scrollRect = GetComponent<ScrollRect>();
        _scrollbar = GetComponentInChildren<Scrollbar>();
        _expandableList = GetComponent<SFExpandableList>();
        // Every expansion in the list is reported to ElementExpandedHandler, which drives the
        // preview image transition.
        _expandableList.ElementExpandedHandler = ElementExpandedHandler;
        _shopManager = FindObjectOfType<SFShopManager>();
        if (_shopManager == null)
        {
            SFDebug.LogError("shop manager not found.");
        }
        else
        {
            // Both branches subscribe to initialization. Only the false branch also takes market
            // refreshes, which overwrite element texts with store data.
            if (_handleShopInitialization)
            {
                _shopManager.AddShopInitializedHandler(OnShopInitialized);
            }
            else
            {
                _shopManager.AddShopInitializedHandler(OnShopInitialized);
                _shopManager.AddMarketItemsRefreshFinishedHandler(OnMarketItemsRefreshedFinished);
            }
            _shopManager.AddItemPurchasedHandler(OnShopItemPurchased);
            _shopManager.AddItemEquippedHandler(OnShopItemEquipped);
            _shopManager.AddItemUnequippedHandler(OnShopItemUnequipped);
            _shopManager.AddItemUpgradeHandler(OnShopItemUpgraded);
        }
    }

    void _onLanguageUpdatedHandler()
    {
        if (_scrollRect == null)
        {
            return;
        }
    }

    private void OnEnable()
    {
        // Unity calls OnEnable before Start on the first enable, so the list is still unset then
        // and nothing happens.
        if (_expandableList == null)
        {
            return;
        }

        // Contracting and re-expanding the same element reapplies its expanded state after the
        // object was disabled.
        var expandedElement = _expandableList.GetExpandedElement();
        _expandableList.ContractExpandedElement();
    
        if (expandedElement != null)
        {  
            _expandableList.ExpandElement(expandedElement);
        }
    }

    public void OnShopInitialized()
    {
        //add shop items here
        _shopManager.GetCategories();

        var shopCats = _shopManager.GetComponentsInChildren<SFShopCategory>();
        foreach(SFShopCategory cat in ShopCategories){
            SFShopItem[] shopItems = cat.GetComponentsInChildren<SFShopItem>();
            //add cat
            if( ShopCategoryPrefab != null && !cat.CategoryId.Contains("currency_packs")){
                RectTransform shopCat = Instantiate(ShopCategoryPrefab);
                shopCat.transform.SetParent(_scrollRect.content, false);
                var catLabel = shopCat.GetComponentInChildren<Text>();
                if (catLabel != null)
                {
                	catLabel.text = cat.Name;
                }
            }
            foreach (SFShopItem item in shopItems)
            {
                // A base upgradable item is shown only once the last upgrade of its chain is
                // owned. If nothing is bought, currentUpgrade is empty and the item is skipped. If
                // the owned upgrade still has a NextUpgrade, the item is skipped too.
                if (item.ShopItemType == SFShopItem.EShopItemType.Upgradable)
                {
                    string currentUpgrade = SFShopManager.GetGoodCurrentUpgrade(item.Id);        
                    if (currentUpgrade.Length > 0)
                    {            
                        SFShopItem upgrade = _shopManager.GetShopItem(currentUpgrade);
                        if (upgrade == null)
                        {
                            continue;
                        }
                        if (upgrade.NextUpgrade != null)
                        {
                            continue;
                        }
                    }
                    else
                    {
                        continue;
                    }
                }
                // Only the next upgrade step is shown. With no upgrade owned, only the step
                // without a PrevUpgrade appears. For example, if the current upgrade is u1 and the
                // chain is u1, u2 (prev u1), u3 (prev u2), only u2 is listed.
                if (item.ShopItemType == SFShopItem.EShopItemType.Upgrade)
                {
                    string currentUpgrade = SFShopManager.GetGoodCurrentUpgrade(item.Upgradeable.Id);
                    SFDebug.Log("current upgrade=" + currentUpgrade);
                    if (currentUpgrade.Length == 0)
                    {
                        if (item.PrevUpgrade != null)
                        {
                            continue;
                        }
                    }
                    else
                    {
                        if (item.PrevUpgrade == null || !currentUpgrade.Equals(item.PrevUpgrade.Id))
                        {
                            continue;
                        }
                    }
                }
                //add each shop item
                SFShopItemElement shopItemElement = Instantiate(ShopItemElementPrefab);
                shopItemElement.SetShopItem(item);
                shopItemElement.transform.SetParent(_scrollRect.content, false);
                // Each handler returns false when the action is refused for lack of coins.
                shopItemElement.BuyAction = OnBuyShopItem;
                shopItemElement.EquipAction = OnEquipShopItem;
                shopItemElement.UnequipAction = OnUnequipShopItem;
                shopItemElement.UpgradeAction = OnUpgradeShopItem;
                // Currency packs skip the coin check in OnBuyShopItem, so they show no coin icon.
                shopItemElement.SetCoinIconVisibility(item.ShopItemType != SFShopItem.EShopItemType.CurrencyPack);
                UpdateElementState(shopItemElement);
            }
        }

        //expand first one preview image
        Animator firstAnimator = _scrollRect.content.GetComponentInChildren<Animator>();
        SFDebug.Log("expanding first element "+firstAnimator);
        // This is the first Animator under the content in hierarchy order, so the top animated
        // element starts expanded, which also sets the preview image.
        if(firstAnimator != null){
            _expandableList.ExpandElement(firstAnimator);
        }

        SFTranslator.Instance.AddOnLanguageUpdatedHandler(_onLanguageUpdatedHandler);
    }
    /// <summary>
    /// For each element whose item is bought through the market, this replaces the title,
    /// description and price with the store's values, including its localized price string.
    /// Coin-priced items keep their own texts.
    /// </summary>
    public void OnMarketItemsRefreshedFinished(){

        SFShopItemElement[] shopItemElements = _scrollRect.content.GetComponentsInChildren<SFShopItemElement>();
        SFDebug.Log("[GOOGLE STORE TESTING] OnMarketItemsRefreshedFinished() START CHECKING PRODUCTS");
        foreach (SFShopItemElement item in shopItemElements) {
            SFShopItem shopItem = item.GetShopItem();
            PurchasableVirtualItem itemData = shopItem.GetSoomlaPurchableVirtualItem();
            SFDebug.Log("[GOOGLE STORE TESTING] OnMarketItemsRefreshedFinished() Updating Product : "+shopItem.ProductId);
            if(itemData.PurchaseType.GetType().IsAssignableFrom(typeof(PurchaseWithMarket))){
                SFDebug.Log("[GOOGLE STORE TESTING] OnMarketItemsRefreshedFinished() Product : "+shopItem.ProductId + " CAN BE BOUGHT FROM MARKET");
                PurchaseWithMarket purchaseWithMarket = (PurchaseWithMarket)itemData.PurchaseType;
                MarketItem marketItem = purchaseWithMarket.MarketItem;
                item.UpdateElement(marketItem.MarketTitle, marketItem.MarketDescription, marketItem.MarketPriceAndCurrency);
            }
        }
    }

    public bool OnBuyShopItem(SFShopItem shopItem)
    {
        // Currency packs bypass CanAfford. Other items that cannot be afforded open the dialog and
        // never reach the manager.
        if (shopItem.ShopItemType != SFShopItem.EShopItemType.CurrencyPack && !shopItem.GetSoomlaPurchableVirtualItem().CanAfford())
        {
            // show popup
			if(NotEnoughCoinsDialog!=null){
				NotEnoughCoinsDialog.gameObject.SetActive(true);
			}
            SFDebug.Log("not enough coins to purchase " + shopItem.Id);
            return false;
        }        
        // The outcome arrives later through OnShopItemPurchased rather than from this call.
        _shopManager.BuyItem(shopItem.Id);
        return true;
    }

    public bool OnEquipShopItem(SFShopItem shopItem)
    {       
        _shopManager.EquipItem(shopItem.Id);
        return true;
    }

    public bool OnUnequipShopItem(SFShopItem shopItem)
    {        
        _shopManager.UnequipItem(shopItem.Id);
        return true;
    }

    public bool OnUpgradeShopItem(SFShopItem shopItem)
    {
        // Affordability is checked on the upgrade item, but the manager is given the id of the
        // item it upgrades.
        if (!shopItem.GetSoomlaPurchableVirtualItem().CanAfford())
        {
            // show popup
			if(NotEnoughCoinsDialog!=null){
				NotEnoughCoinsDialog.gameObject.SetActive(true);
			}
            SFDebug.Log("not enough coins to purchase " + shopItem.Id);
			return false;
        }
        _shopManager.UpgradeItem(shopItem.Upgradeable.Id);        
        return true;
    }

    private void OnShopItemPurchased(SFShopItem shopItem)
    {
        SFDebug.Log("shop list reports: purchased item " + shopItem.Id);
        // A purchased equippable is equipped at once, and its element is refreshed when
        // OnShopItemEquipped fires.
        if (shopItem.ShopItemType == SFShopItem.EShopItemType.Equippable)
        {
            _shopManager.EquipItem(shopItem.Id);
        } else {        
            UpdateElementState(GetShopItemElement(shopItem.Id));
        }
    }

    private void OnShopItemEquipped(SFShopItem shopItem)
    {        
        UpdateElementState(GetShopItemElement(shopItem.Id));
    }

    private void OnShopItemUnequipped(SFShopItem shopItem)
    {       
        UpdateElementState(GetShopItemElement(shopItem.Id));
    }

    private void OnShopItemUpgraded(SFShopItem prevItem, SFShopItem currentItem)
    {        
        // This swaps the element of the upgrade just bought for a new element at the same sibling
        // index, which keeps its place in the list. If no element shows that upgrade, prevId stays
        // -1 and nothing is added.
        SFShopItemElement[] shopItemElements = _scrollRect.content.GetComponentsInChildren<SFShopItemElement>();
        int prevId = -1;
        foreach (SFShopItemElement item in shopItemElements)
        {
            // Elements without an item are skipped so that reading Id cannot throw.
            if (item.GetShopItem() == null)
            {
                continue;
            }            
            if (item.GetShopItem().Id.Equals(currentItem.Id))
            {
                prevId = item.transform.GetSiblingIndex();
                Destroy(item.gameObject);
            }
        }
        // upgraded item is added according to its current state
        if (prevId != -1) {
            SFShopItemElement shopItemElement = Instantiate(ShopItemElementPrefab);
            // This follows the same rule as OnShopInitialized. After buying u1, the next step u2
            // is shown. After buying the final step, NextUpgrade is null, so the base upgradable
            // item takes its place.
            shopItemElement.SetShopItem(currentItem.NextUpgrade ?? currentItem.Upgradeable);
            shopItemElement.transform.SetParent(_scrollRect.content, false);
            shopItemElement.transform.SetSiblingIndex(prevId);
            shopItemElement.BuyAction = OnBuyShopItem;
            shopItemElement.EquipAction = OnEquipShopItem;
            shopItemElement.UnequipAction = OnUnequipShopItem;
            shopItemElement.UpgradeAction = OnUpgradeShopItem;
            UpdateElementState(shopItemElement);
            SFExpandableList expandableList = GetComponent<SFExpandableList>();
            if (expandableList != null)
            {
                // The new element is expanded so that the preview image follows the upgraded item.
                expandableList.ExpandElement(shopItemElement.GetComponent<Animator>());
            } 
        }        
    }

    private void ElementExpandedHandler(Animator animator)
    {
        if (PreviewImage == null)
        {
            return;
        }
        // The trigger starts the preview transition, and ChangeImage becomes the notifier's
        // TriggeredAction1. The sprite is therefore swapped when the notifier fires, not at the
        // moment of expansion.
        Animator imageAnimator = PreviewImage.GetComponent<Animator>();
        if (imageAnimator != null)
        {
            imageAnimator.SetTrigger("OnChangeItem");
        }
        SFAnimatorNotifier notifier = PreviewImage.GetComponent<SFAnimatorNotifier>();
        if (notifier != null)
        {
            notifier.TriggeredAction1 = ChangeImage;
        }
    }

    public void ChangeImage()
    {
        // This reads the list's current expanded element rather than the animator passed to the
        // handler. It expects an element to be expanded and to carry an SFShopItemElement.
        SFShopItemElement element = _expandableList.GetExpandedElement().gameObject.GetComponent<SFShopItemElement>();
        if (PreviewImage != null && element.GetShopItem() != null)
        {
            PreviewImage.sprite = element.GetShopItem().PreviewSprite;
        }
    }

    private SFShopItemElement GetShopItemElement(string itemid)
    {
        // This is a linear search that returns the first element whose item id matches, or null.
        // UpdateElementState accepts that null.
        SFShopItemElement[] shopItemElements = _scrollRect.content.GetComponentsInChildren<SFShopItemElement>();
        foreach (SFShopItemElement item in shopItemElements)
        {
            if (item.GetShopItem() == null)
            {
                continue;
            }
            if (item.GetShopItem().Id.Equals(itemid))
            {
                return item;
            }
        }
        return null;
    }

    private void UpdateElementState(SFShopItemElement element)
    {
        // A lookup that found no element for an event's item is simply ignored.
        if (element == null)
        {
            return;
        }

        element.UpdateState();
    }

    public void OnNotEnoughCoinsCloseButtonPressed(){
        if(NotEnoughCoinsDialog!=null){
            // Hides the dialog that the buy or upgrade handlers opened.
            NotEnoughCoinsDialog.gameObject.SetActive(false);
        }
    }
}
