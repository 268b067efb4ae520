/*
 * Dresses a character from shop events. It subscribes to SFShopManager's equip, unequip and
 * shop-initialized notifications and turns apparel items into instantiated prefabs placed on the
 * hat, costume or shoe slots. Each Equip method destroys the piece it created before. It hides the
 * default hat or shoes while a replacement is worn and shows them again when given null.
 * Unequipping calls the same methods with null. When the shop finishes initializing, each
 * equippable child item that SFShopManager reports as equipped is equipped again, restoring the
 * saved outfit.
 */
using UnityEngine;
using UnityEngine.Events;

public class SFPaperdoll : MonoBehaviour{
	
	public Transform DefaultHat;
	public Transform DefaultLeftShoe;
	public Transform DefaultRightShoe;
	
	public Transform CostumeSlot;
	
	SFShopManager _shopManager;
	
	Transform _currentHat;
	Transform _currentCostume;
	Transform _currentLeftShoe;
	Transform _currentRightShoe;
	
	// Use this for initialization
	void Start ()
	{
		// Without a shop manager nothing is subscribed, and the paperdoll keeps its defaults.
		_shopManager = FindObjectOfType<SFShopManager>();	
		if (_shopManager != null)
		{			
			_shopManager.AddItemEquippedHandler(OnItemEquipped);
			_shopManager.AddItemUnequippedHandler(OnItemUnequipped);
			_shopManager.AddShopInitializedHandler(OnShopInitialized);			
		}
	}
	
	// Update is called once per frame
	void Update ()
	{
	}
	
	public void OnItemEquipped(SFShopItem shopItem)
	{
		EquipItem(shopItem);
	}
    
    public void OnItemUnequipped(SFShopItem shopItem)
	{
		UnequipItem(shopItem);
	}
	
	void EquipItem(SFShopItem shopItem)
	{
		
		// Items that are not apparel are ignored, and apparel without prefabs changes nothing.
		if (!(shopItem is SFBaitApparelItem))
			return;
		Assets.Common.Source.SFDebug.Log("equipping item " + shopItem.Id);
		
		SFBaitApparelItem apparelItem = (SFBaitApparelItem)shopItem;
		
		if (apparelItem.Prefabs == null || apparelItem.Prefabs.Length == 0)
            return;
			
		if (apparelItem.ApparelType == SFBaitApparelItem.EBaitApparelItemType.Hat)
		{			
			// Each equip creates a fresh copy, which the slot method then owns and destroys when
			// it is replaced or cleared.
			EquipHat(Instantiate(apparelItem.Prefabs[0]));
		}
		else if (apparelItem.ApparelType == SFBaitApparelItem.EBaitApparelItemType.Costume)
		{
			EquipCostume(Instantiate(apparelItem.Prefabs[0]));
		}
		else if (apparelItem.ApparelType == SFBaitApparelItem.EBaitApparelItemType.Shoes)
		{
			// Shoes use two prefabs: index 0 for the left foot and index 1 for the right.
			EquipShoes(Instantiate(apparelItem.Prefabs[0]), Instantiate(apparelItem.Prefabs[1]));
		}
	}
	
	void UnequipItem(SFShopItem shopItem)
	{
		if (!(shopItem is SFBaitApparelItem))
			return;
		Assets.Common.Source.SFDebug.Log("unequipping item " + shopItem.Id);
		
		SFBaitApparelItem apparelItem = (SFBaitApparelItem)shopItem;
		
		// Clears the slot by type, whichever item of that type is currently worn.
		if (apparelItem.ApparelType == SFBaitApparelItem.EBaitApparelItemType.Hat)
		{			
			EquipHat(null);
		}
		else if (apparelItem.ApparelType == SFBaitApparelItem.EBaitApparelItemType.Costume)
		{
			EquipCostume(null);
		}
		else if (apparelItem.ApparelType == SFBaitApparelItem.EBaitApparelItemType.Shoes)
		{
			EquipShoes(null, null);
		}
	}
	
	private void OnShopInitialized()
	{
		
		// Only items that are children of the shop manager's object are scanned.
		var itemChildren = _shopManager.GetComponentsInChildren<SFShopItem>();
		
		foreach (var itemChild in itemChildren)
		{
			if (itemChild.ShopItemType != SFShopItem.EShopItemType.Equippable)
				continue;
				
			if (SFShopManager.IsItemEquipped(itemChild.Id))
			{
				EquipItem(itemChild);
			}
		}
	}
	
	public void EquipHat(Transform hat)
	{
		if (_currentHat != null)
			Destroy(_currentHat.gameObject);
		// The default hat is shown only when no replacement is given.
		if (DefaultHat != null)
			DefaultHat.gameObject.SetActive(hat == null);
			
		// The new hat copies the default's pose and scale and becomes its sibling, so it sits
		// where the default would.
		if (hat != null && DefaultHat != null)
		{
			hat.position = DefaultHat.position;
			hat.rotation = DefaultHat.rotation;
			hat.SetParent(DefaultHat.parent);
			hat.localScale = DefaultHat.localScale;
		}
		_currentHat = hat;
	}
	
	public void EquipCostume(Transform costume)
	{
		
		if (_currentCostume != null)
		{
			Destroy(_currentCostume.gameObject);
		}
		
		if (costume != null)
		{
			// The costume is centred on CostumeSlot at unit scale.
			costume.SetParent(CostumeSlot);
			costume.localPosition = Vector3.zero;
			costume.localScale = new Vector3(1,1,1);
		}
		_currentCostume = costume;
	}
	
	public void EquipShoes(Transform left, Transform right)
	{
		if (_currentLeftShoe != null)
			Destroy(_currentLeftShoe.gameObject);
		if (_currentRightShoe != null)
			Destroy(_currentRightShoe.gameObject);
			
		// Only the default shoe's SpriteRenderer is disabled, because new shoes are parented under
		// the default shoe objects and deactivating those objects would hide the new shoes as
		// well.
		if (DefaultLeftShoe != null)
			DefaultLeftShoe.GetComponent<SpriteRenderer>().enabled = (left == null);
		if (DefaultRightShoe != null)
			DefaultRightShoe.GetComponent<SpriteRenderer>().enabled = (right == null);
			
		if (left != null && DefaultLeftShoe != null)
		{
			left.position = DefaultLeftShoe.position;
			left.rotation = DefaultLeftShoe.rotation;
			left.SetParent(DefaultLeftShoe);
			left.localScale = DefaultLeftShoe.localScale;
		}
		if (right != null && DefaultRightShoe != null)
		{		
			right.position = DefaultRightShoe.position;
			right.rotation = DefaultRightShoe.rotation;
			right.SetParent(DefaultRightShoe);
			right.localScale = DefaultRightShoe.localScale;
		}
		
		_currentLeftShoe = left;
		_currentRightShoe = right;
	}
}
