using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Lists the offers of the SFOfferManager, one row each: the row's text shows the app and its reward, its button starts the offer.
/// </summary>
public class SFOfferList : MonoBehaviour
{
    public Button OfferElementPrefab;
    private SFOfferManager _offerManager;

    void Start()
    {
        _offerManager = FindObjectOfType<SFOfferManager>();
        _offerManager.AddOnGotOffersHandler(OnGotOffers);
        _offerManager.PackageInstalledHandler += OnPackageInstalled;
    }

    void OnGotOffers()
    {
        foreach (SFOffer offer in _offerManager.Offers)
        {
            Button offerElement = Instantiate(OfferElementPrefab);
            offerElement.name = offer.PackageName;
            offerElement.transform.SetParent(transform, false);
            offerElement.GetComponentInChildren<Text>().text = offer.AppTitle + " +" + offer.Reward;
            offerElement.onClick.AddListener(() => _offerManager.ClickOffer(offer));
        }
    }

    void OnPackageInstalled(string packageName)
    {
        Transform offerElement = transform.Find(packageName);
        if (offerElement != null)
        {
            Destroy(offerElement.gameObject);
        }
    }
}
