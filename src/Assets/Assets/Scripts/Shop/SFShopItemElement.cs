/*
 * Shows one shop item as a UI row and picks which buttons and texts are visible from the item's
 * type and the store's balances. Awake fills any part left unset by searching the row's
 * descendants, then hooks each button to its action delegate. SetShopItem must come first, because
 * UpdateState leaves a row with no item untouched. Each UpdateState call reads the balance,
 * equipped state and upgrade levels from SFShopManager again, then rebuilds the title, description
 * and price. Market texts stored by UpdateElement win over the item's own fields. A click runs the
 * matching delegate and redraws the row only when that delegate returns true.
 */
using System;
using System.Globalization;
using UnityEngine;
using UnityEngine.UI;

namespace SFSDK
{
    /// <summary>
    /// One row of the shop list: shows a shop item and offers the button that fits its state.
    /// Its parts are the public fields, or else the children named like them.
    /// </summary>
    public class SFShopItemElement : MonoBehaviour
    {
        public Text TitleText;
        public Text DescriptionText;
        public Text PriceText;
        public Button BuyButton;
        public Button EquipButton;
        public Button UnequipButton;
        public Button UpgradeButton;
        public Image CoinIcon;

        /// <summary>
        /// Set by whoever owns the row; each gets the row's item and returns true when it changed
        /// something, which makes Act redraw the row.
        /// </summary>
        public Func<SFShopItem, bool> BuyAction;
        public Func<SFShopItem, bool> EquipAction;
        public Func<SFShopItem, bool> UnequipAction;
        public Func<SFShopItem, bool> UpgradeAction;

        private SFShopItem _shopItem;
        /// <summary>
        /// Starts true; UpdateState also hides the icon whenever neither buy nor upgrade is
        /// offered, so this flag can only suppress the icon, never force it on.
        /// </summary>
        private bool _coinIconVisible = true;
        /// <summary>
        /// Null until UpdateElement runs; null falls back to the item's own field in UpdateState,
        /// while an empty string is kept and shows as empty.
        /// </summary>
        private string _marketTitle;
        private string _marketDescription;
        private string _marketPrice;

        private void Awake()
        {
            // A part that is found nowhere stays null, and Show, SetText and Wire then skip it.
            TitleText = TitleText != null ? TitleText : FindPart<Text>(transform, "TitleText");
            DescriptionText = DescriptionText != null ? DescriptionText : FindPart<Text>(transform, "DescriptionText");
            PriceText = PriceText != null ? PriceText : FindPart<Text>(transform, "PriceText");
            BuyButton = BuyButton != null ? BuyButton : FindPart<Button>(transform, "BuyButton");
            EquipButton = EquipButton != null ? EquipButton : FindPart<Button>(transform, "EquipButton");
            UnequipButton = UnequipButton != null ? UnequipButton : FindPart<Button>(transform, "UnequipButton");
            UpgradeButton = UpgradeButton != null ? UpgradeButton : FindPart<Button>(transform, "UpgradeButton");
            CoinIcon = CoinIcon != null ? CoinIcon : FindPart<Image>(transform, "CoinIcon");

            // The lambdas read the delegate fields at click time, so the actions can be assigned
            // or replaced after Awake.
            Wire(BuyButton, () => Act(BuyAction));
            Wire(EquipButton, () => Act(EquipAction));
            Wire(UnequipButton, () => Act(UnequipAction));
            Wire(UpgradeButton, () => Act(UpgradeAction));
        }

        public void SetShopItem(SFShopItem shopItem)
        {
            _shopItem = shopItem;
            // A null item throws here, before any state is kept.
            name = shopItem.Id; // the row is named after its item, so that it can be told (and clicked) by name
        }

        public SFShopItem GetShopItem()
        {
            return _shopItem;
        }

        public void SetCoinIconVisibility(bool visible)
        {
            _coinIconVisible = visible;
            // Applied at once and remembered, so later UpdateState calls keep it.
            Show(CoinIcon, visible);
        }

        /// <summary>
        /// The market's own title, description and price, kept over the item's.
        /// </summary>
        public void UpdateElement(string title, string description, string price)
        {
            _marketTitle = title;
            _marketDescription = description;
            _marketPrice = price;
            UpdateState();
        }

        public void UpdateState()
        {
            if (_shopItem == null)
            {
                return;
            }

            SFShopItem.EShopItemType type = _shopItem.ShopItemType;
            bool pack = type == SFShopItem.EShopItemType.CurrencyPack;
            bool equippable = type == SFShopItem.EShopItemType.Equippable;
            // Currency packs skip the balance lookup, so their balance stays 0, which keeps equip
            // buttons and the " xN" count off pack rows.
            int balance = pack ? 0 : SFShopManager.GetItemBalance(_shopItem.Id);
            // The equipped state is only asked for when the item is owned.
            bool equipped = equippable && balance > 0 && SFShopManager.IsItemEquipped(_shopItem.Id);

            // an upgrade row and a fully upgraded row show the level of the good they upgrade
            string upgraded = type == SFShopItem.EShopItemType.Upgrade ? _shopItem.Upgradeable.Id : type == SFShopItem.EShopItemType.Upgradable ? _shopItem.Id : null;
            // Example: a good at level 2 of 5 adds " 2/5" to the title, and an Upgrade row keeps
            // its button because 2 < 5; at 5/5 the button, coin and price all go.
            int level = upgraded == null ? 0 : SFShopManager.GetGoodUpgradeLevel(upgraded);
            int levels = upgraded == null ? 0 : SFShopManager.GetNumUpgradesForVirtualGood(upgraded);

            // Default items and packs can always be bought, equippables only while not owned;
            // Upgradable rows never get a buy button, only the level in their title.
            bool buy = type == SFShopItem.EShopItemType.Default || pack || (equippable && balance == 0);
            bool upgrade = type == SFShopItem.EShopItemType.Upgrade && level < levels;
            Show(BuyButton, buy);
            Show(EquipButton, equippable && balance > 0 && !equipped);
            Show(UnequipButton, equipped);
            Show(UpgradeButton, upgrade);
            Show(CoinIcon, _coinIconVisible && (buy || upgrade));

            string title = _marketTitle ?? _shopItem.Name;
            if (upgraded != null)
            {
                title += " " + level + "/" + levels;
            }
            else if (type == SFShopItem.EShopItemType.Default && balance > 0)
            {
                // Only Default items show a count: a balance of 3 gives "Name x3". Equippables
                // show ownership through their buttons instead.
                title += " x" + balance;
            }
            // Packs show RealCost with two decimals in invariant culture (1.5 becomes "1.50");
            // other items show the integer Cost. A market price, once set, replaces both.
            string price = _marketPrice ?? (pack ? _shopItem.RealCost.ToString("0.00", CultureInfo.InvariantCulture) : string.Empty + _shopItem.Cost);
            SetText(TitleText, title);
            SetText(DescriptionText, _marketDescription ?? _shopItem.Description);
            // The price is blanked when nothing can be paid for, so owned equippables and fully
            // upgraded rows show none.
            SetText(PriceText, buy || upgrade ? price : string.Empty);
        }

        private void Act(Func<SFShopItem, bool> action)
        {
            // Does nothing without a delegate or an item; a false result leaves the row as it was.
            if (action != null && _shopItem != null && action(_shopItem))
            {
                UpdateState();
            }
        }

        private static void Wire(Button button, UnityEngine.Events.UnityAction action)
        {
            if (button != null)
            {
                button.onClick.AddListener(action);
            }
        }

        private static void Show(Component part, bool visible)
        {
            if (part != null)
            {
                // Toggles the whole GameObject, so its children hide with it.
                part.gameObject.SetActive(visible);
            }
        }

        private static void SetText(Text text, string value)
        {
            if (text != null)
            {
                text.text = value;
            }
        }

        private static T FindPart<T>(Transform parent, string partName) where T : Component
        {
            // Depth-first: each child is checked, then its subtree, before the next sibling, and
            // the first match in that order wins. The parent itself is never checked. A child with
            // the right name but no T component does not stop the search.
            foreach (Transform child in parent)
            {
                T part = child.name == partName ? child.GetComponent<T>() : null;
                if (part == null)
                {
                    part = FindPart<T>(child, partName);
                }
                if (part != null)
                {
                    return part;
                }
            }
            return null;
        }
    }
}
