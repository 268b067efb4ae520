/*
 * Shop item holding apparel prefabs and a hat, costume or shoes slot type, which SFPaperdoll reads
 * when it equips the item.
 */
using UnityEngine;
using UnityEngine.Events;

public class SFBaitApparelItem : SFShopItem {

    public UnityEngine.Transform[] Prefabs;
    
    public enum EBaitApparelItemType
    {
        Hat,
        Costume,
        Shoes
    }
    public EBaitApparelItemType ApparelType;
}
