namespace Daltetia.GarsanixLib
{
    /// <summary>
    /// How the link delivers a message; 0 means the link sends nothing (cLinkOip.SendLL).
    /// </summary>
    public enum DeliveryServices
    {
        DSVC_QUICK = 1,
        DSVC_GUARANTEED = 2,
        Guaranteed = DSVC_GUARANTEED,
    }
}
