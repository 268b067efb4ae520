// The shop's items as the Unity scenes held them: SFShopCategory objects with their SFShopItem children.
using System.Collections.Generic;
using UnityEngine;

public static class ShopCatalog
{
    public static void Build(Transform parent)
    {
        // Every category and item below sits under this one Catalog object, which is a child of
        // the given parent.
        var catalog = new GameObject("Catalog");
        catalog.transform.SetParent(parent, false);

        Transform upgrades = Category(catalog.transform, "upgrades", "Upgrades");
        // The arguments after the description are the upgradable good's cost, the first level's
        // cost and the number of levels.
        Upgrades(upgrades, @global.UpgradeExtraFish, "Extra Fish", "One more fish on the line: one more life.", 400, 150, 3);
        Upgrades(upgrades, @global.UpgradeStamina, "Stamina", "Ten more stamina for each level.", 300, 100, 3);
        Upgrades(upgrades, @global.UpgradeCoinMagnet, "Coin Magnet", "Pulls the coins from further away.", 350, 120, 3);
        Upgrades(upgrades, @global.UpgradeRepeller, "Shark Repeller", "Sharks come less often.", 450, 150, 3);
        Upgrades(upgrades, @global.UpgradeTough, "Pump Up", "Fish bites take less stamina.", 500, 200, 2);
        Upgrades(upgrades, @global.UpgradeSwing, "Swing Power", "Swing the turtle harder.", 300, 100, 3);
        Upgrades(upgrades, @global.UpgradeGreedy, "Greedy", "Coins come more often.", 600, 200, 3);

        Transform hats = Category(catalog.transform, "hats", "Hats");
        // The trailing strings name the parts that Apparel turns into prefabs: one for a hat or
        // costume, two for the flippers.
        Apparel(hats, "pirate_hat", "Pirate Hat", "Arr! A hat for the bravest turtle.", 200, SFBaitApparelItem.EBaitApparelItemType.Hat, "PirateHat");
        Apparel(hats, "crown", "Crown", "The king of the sea.", 500, SFBaitApparelItem.EBaitApparelItemType.Hat, "Crown");
        Transform costumes = Category(catalog.transform, "costumes", "Costumes");
        Apparel(costumes, "diver_suit", "Diver Suit", "Dressed for the deep.", 400, SFBaitApparelItem.EBaitApparelItemType.Costume, "DiverSuit");
        Transform shoes = Category(catalog.transform, "shoes", "Shoes");
        Apparel(shoes, "flippers", "Flippers", "Swim in style.", 300, SFBaitApparelItem.EBaitApparelItemType.Shoes, "LeftFlipper", "RightFlipper");

        Transform packs = Category(catalog.transform, "currency_packs", "Coin Packs");
        CoinPack(packs, "coins_500", "500 Coins", "A handful of coins.", 500, 0.99);
        CoinPack(packs, "coins_1500", "1500 Coins", "A bag of coins.", 1500, 1.99);
        CoinPack(packs, "coins_5000", "5000 Coins", "A chest of coins.", 5000, 4.99);
    }

    // The categories under parent (a shop manager or its catalog) with the given ids, in that order.
    public static SFShopCategory[] Categories(Transform parent, params string[] categoryIds)
    {
        // Passing true also finds categories on inactive objects.
        var all = parent.GetComponentsInChildren<SFShopCategory>(true);
        var found = new List<SFShopCategory>();
        // The outer loop runs over the requested ids, so the result follows their order, not the
        // hierarchy's. Every category with a matching id is added, so two categories with the same
        // id both appear. No ids gives an empty array.
        foreach (string id in categoryIds)
        {
            foreach (var category in all)
            {
                if (category.CategoryId == id)
                {
                    found.Add(category);
                }
            }
        }
        return found.ToArray();
    }

    static Transform Category(Transform parent, string id, string name)
    {
        var go = new GameObject(name);
        go.transform.SetParent(parent, false);
        var category = go.AddComponent<SFShopCategory>();
        category.CategoryId = id;
        category.Name = name;
        return go.transform;
    }

    static T Item<T>(Transform parent, string id, string name, string description, SFShopItem.EShopItemType type) where T : SFShopItem
    {
        // The object is named after the display name, while the id goes on the item.
        var go = new GameObject(name);
        go.transform.SetParent(parent, false);
        var item = go.AddComponent<T>();
        item.Id = id;
        item.Name = name;
        item.Description = description;
        item.ShopItemType = type;
        item.PreviewSprite = Preview(id);
        return item;
    }

    // The upgradable good (shown once its last level is bought) and its levels, each costing more.
    static void Upgrades(Transform category, string id, string name, string description, int cost, int firstLevelCost, int levels)
    {
        // The good itself costs cost, and each level is a child item of the good.
        var good = Item<SFShopItem>(category, id, name, description, SFShopItem.EShopItemType.Upgradable);
        good.Cost = cost;
        SFShopItem prev = null;
        for (int level = 1; level <= levels; level++)
        {
            var upgrade = Item<SFShopItem>(good.transform, id + "_" + level, name + " " + level, description, SFShopItem.EShopItemType.Upgrade);
            // This overwrites the "name level" text Item set, so every level shows the plain name,
            // though its object and id still carry the level number.
            upgrade.Name = name;
            // Level n costs firstLevelCost × n(n+1)/2. For 150 this gives 150, 450 and 900. n(n+1)
            // is always even, so the division is exact.
            upgrade.Cost = firstLevelCost * level * (level + 1) / 2;
            upgrade.Upgradeable = good;
            // Levels form a doubly linked chain. The first has no PrevUpgrade, and the last keeps
            // NextUpgrade unset.
            upgrade.PrevUpgrade = prev;
            if (prev != null)
            {
                prev.NextUpgrade = upgrade;
            }
            prev = upgrade;
        }
    }

    static void Apparel(Transform category, string id, string name, string description, int cost, SFBaitApparelItem.EBaitApparelItemType type, params string[] parts)
    {
        var item = Item<SFBaitApparelItem>(category, id, name, description, SFShopItem.EShopItemType.Equippable);
        item.Cost = cost;
        item.ApparelType = type;
        item.Prefabs = new Transform[parts.Length];
        for (int i = 0; i < parts.Length; i++)
        {
            // One SpriteRenderer prefab per part name, stored in Prefabs in the same order.
            var part = new GameObject(parts[i]);
            part.AddComponent<SpriteRenderer>();
            item.Prefabs[i] = Engine.MarkPrefab(part).transform;
        }
    }

    static void CoinPack(Transform category, string id, string name, string description, int quantity, double realCost)
    {
        var item = Item<SFShopItem>(category, id, name, description, SFShopItem.EShopItemType.CurrencyPack);
        item.Quantity = quantity;
        item.RealCost = realCost;
        // The store product id is the fixed prefix followed by the item id.
        item.ProductId = "com.cyvafen.thebait." + id;
    }

    // Blank placeholder art, named after the item so that a changed preview can be told.
    static Sprite Preview(string id)
    {
        // A 64×64 sprite with its pivot at the centre.
        var sprite = Sprite.Create(new Texture2D(64, 64), new Rect(0, 0, 64, 64), new Vector2(0.5f, 0.5f));
        sprite.name = id;
        return sprite;
    }
}
