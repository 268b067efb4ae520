/*
 * Holds one started offer: package, click, offer id, time, reward and state.
 */
using System;

public class SFPendingOffer
{
    public string PackageName;
    public string ClickId;
    public string OfferId;
    public DateTime TimeStamp;
    public int Reward;
    public EPendingOfferState State;
}
