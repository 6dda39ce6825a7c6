using time.track.logic;

/// <summary>
/// The signed-in account as the portal keeps it in the session: its Logic, the portal's address, whether the
/// brand's configuration is used in the reports, and the licence of the portal's modules.
/// </summary>
public class TimeTrackLogic
{
    public TimeTrackLogic(Logic logic, string portalUrl, bool brandConfig)
    {
        Logic = logic;
        PortalUrl = portalUrl;
        BrandConfig = brandConfig;
        fLicence = new Licence().GetLicenceInfo("Portal");
    }

    public Logic Logic { get; private set; }

    /// <summary>
    /// The portal's address, ending in "/".
    /// </summary>
    public string PortalUrl { get; private set; }

    public bool BrandConfig { get; private set; }

    public Version fLicence { get; private set; }

    /// <summary>
    /// The account is a cloud one (its database is shared by accounts).
    /// </summary>
    public bool IsCloud()
    {
        return Logic.DbMethods.UseCloud;
    }
}
