/// <summary>
/// One offer: its app, links, package name and integer reward.
/// </summary>
public class SFOffer
{
    public string OfferID;
    public string AppTitle;
    public string ObjectiveURL;
    public string IconURL;
    public string PackageName;
    public int Reward;
}
