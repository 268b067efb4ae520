using UnityEngine;

/// <summary>
/// A category of the shop; its items (SFShopItem) are its children.
/// </summary>
public class SFShopCategory : MonoBehaviour
{
    public string Name = string.Empty;
    public string CategoryId = string.Empty;
}
