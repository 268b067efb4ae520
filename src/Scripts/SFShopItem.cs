using Soomla.Store;
using UnityEngine;

/// <summary>
/// One item of the shop, set up in the scene under its SFShopCategory; SFShopManager makes its Soomla item from it.
/// </summary>
public class SFShopItem : MonoBehaviour
{
    public enum EShopItemType
    {
        Default,
        Equippable,
        Upgradable,
        Upgrade,
        CurrencyPack
    }

    public string Id = string.Empty;
    public string Name = string.Empty;
    public string Description = string.Empty;
    public EShopItemType ShopItemType;
    public int Cost;
    public double RealCost;
    public int Quantity;
    public string ProductId = string.Empty;
    public SFShopItem PrevUpgrade;
    public SFShopItem NextUpgrade;
    public SFShopItem Upgradeable;
    public Sprite PreviewSprite;

    private PurchasableVirtualItem _soomlaItem;

    public void SetSoomlaPurchableVirtualItem(PurchasableVirtualItem item)
    {
        _soomlaItem = item;
    }

    public PurchasableVirtualItem GetSoomlaPurchableVirtualItem()
    {
        return _soomlaItem;
    }
}
