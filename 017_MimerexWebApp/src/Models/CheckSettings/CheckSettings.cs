/*
 * Runs a fixed sequence of licence and configuration checks and collects each result as a
 * CheckSettingsItem. Each checker starts from default Name, Consequence, Retrieval and Type
 * values, and its Run overwrites them and returns itself. TestAll looks up the licence modules by
 * number and passes them to the checkers. It then stores a database flag that tells whether any
 * check ended other than Ok. The user, solver and asset checks report Ok when their licence is
 * absent.
 */
namespace Mimerex.WebApp.Models.CheckSettings;

using ActivationKey.Modules;
using Resources;
using API.Common;
using API.SD;
using Infrastructure;
using License;
using Settings;

public class CheckSettings
{
    /// <summary>
    /// Results accumulate in run order and are never cleared, so a second TestAll on the same
    /// instance appends a second set.
    /// </summary>
    private List<CheckSettingsItem> Checks { get; set; }

    public CheckSettings()
    {
        Checks = new List<CheckSettingsItem>();
    }

    /// <summary>
    /// Any type other than Ok counts, so both warnings and errors are returned.
    /// </summary>
    public List<CheckSettingsItem> ReturnInvalidChecks()
    {
        return Checks.Where(ch => ch.Type != CheckSettingsType.Ok).ToList();
    }

    public void TestAll()
    {
        // SingleOrDefault throws if a module number occurs more than once; a module of a different
        // type under that number becomes null through the as-cast.
        LicenseDetailModel ldm = new LicenseDetailModel();

        var sdLic = ldm.Modules.SingleOrDefault(x => x.GetModuleNo() == 1443) as ServiceDeskLicense;
        var sdLicComb = ldm.Modules.SingleOrDefault(x => x.GetModuleNo() == 428) as ServiceDeskCombinedLicense;
        var amLic = ldm.Modules.SingleOrDefault(x => x.GetModuleNo() == 1253) as AssetLicense;
        var swLibLic = ldm.Modules.SingleOrDefault(x => x.GetModuleNo() == 165) as SWLibLicense;

        var checkSdUsers = new CheckSDUsersLicenceSettings(sdLic, sdLicComb);
        CheckSettingsItem chk1 = checkSdUsers.Run();
        Checks.Add(chk1);

        var checkSdSolvers = new CheckSDSolversLicenceSettings(sdLic, sdLicComb);
        CheckSettingsItem chk2 = checkSdSolvers.Run();
        Checks.Add(chk2);

        // The recount runs only if at least one of the two service desk checks passed. It runs
        // after those checks, so they compared the counts stored before it.
        if (chk1.Type == CheckSettingsType.Ok || chk2.Type == CheckSettingsType.Ok)
            Section.RecountSolversAndRequesters();

        var checkSectionCoverage = new CheckSectionCoverageSettings(sdLic, sdLicComb);
        Checks.Add(checkSectionCoverage.Run());

        var checkAmLic = new CheckAMLicenceSettings(amLic);
        Checks.Add(checkAmLic.Run());

        var checkLicenceExpiration = new CheckLicenceExpirationSettings(sdLic, sdLicComb, amLic, swLibLic);
        Checks.Add(checkLicenceExpiration.Run());

        var checkRestApiUrl = new CheckRestApiUrlSettings();
        Checks.Add(checkRestApiUrl.Run());

        // The flag is set when at least one check is not Ok; for example, a single asset error
        // with all others Ok gives a count of 1 and sets it true.
        DbProperty.WebApp_ShowWarningForAdmins = ReturnInvalidChecks().Count != 0;
    }
}

/// <summary>
/// Stays Ok with empty texts and becomes a warning only when no REST API URL is configured.
/// </summary>
public class CheckRestApiUrlSettings : CheckSettingsItem
{
    public CheckRestApiUrlSettings()
    {
        Name = string.Empty;
        Consequence = string.Empty;
        Retrieval = string.Empty;
        Type = CheckSettingsType.Ok;
    }

    public override CheckSettingsItem Run()
    {
        var model = new SettingsWebServicesModel();
        if (string.IsNullOrEmpty(model.RestApiUrl))
        {
            Name = Localization.SettingsRestApiUrlName;
            Consequence = Localization.SettingsRestApiUrlConsequence;
            // The retrieval text embeds an HTML link to the web services settings page that opens
            // in a new tab, so it must be rendered as markup.
            Retrieval = string.Format(Localization.SettingsRestApiUrlRetrieval, "<i><a href='" + UrlHelper.DefaultAction("WebServices", "Settings") + "' target='_blank' >" + Localization.SettingsRestApiUrlWebServicesPath + "</a></i>");
            Type = CheckSettingsType.Warning;
        }

        return this;
    }
}

/// <summary>
/// Starts as Error with empty explanation texts; Run resolves it to Ok or fills in the details.
/// </summary>
public class CheckSDUsersLicenceSettings : CheckSettingsItem
{
    public CheckSDUsersLicenceSettings(ServiceDeskLicense sdLic, ServiceDeskCombinedLicense sdLicComb)
    {
        Name = Localization.SDUserLicenceExceeded;
        Consequence = "";
        Retrieval = "";
        Type = CheckSettingsType.Error;
        this.SdLic = sdLic;
        this.SdLicComb = sdLicComb;
    }

    public override CheckSettingsItem Run()
    {
        int sdDbNumberOfUsers = DbProperty.ServiceDesk_UserCount;
        int licenceNumberOfUsers = 0;

        if (SdLic != null || SdLicComb != null)
        {
            // The limit comes from the service desk licence only for user-based or combined-user
            // activation; otherwise the combined licence's user count is used. If the service desk
            // licence has another activation type and there is no combined licence, the limit
            // stays 0. In that case 5 stored users gives 5 > 0 and an error.
            if (SdLic != null && (SdLic.GetActivationType() == ServiceDeskLicense.SDActivationTypes.ByUsers || SdLic.GetActivationType() == ServiceDeskLicense.SDActivationTypes.CombinedActUsers))
                licenceNumberOfUsers = SdLic.GetObjectCount();
            else if (SdLicComb != null)
                licenceNumberOfUsers = SdLicComb.GetUserCount();

            // Only a count strictly above the limit fails: 10 users against 10 licensed is Ok, and
            // 11 is an error.
            if (sdDbNumberOfUsers > licenceNumberOfUsers)
            {
                Retrieval = Localization.ChangeUsersRights + "<br />" +
                    string.Format(Localization.MoreInformationOn, "<a href='" + UrlHelper.Content("~/License/Index") + "'>" + Localization.License + "</a>");
                Type = CheckSettingsType.Error;
                // The format string receives the actual count, the limit, the last-evaluation text
                // and an update-in-progress suffix.
                Consequence = string.Format(Localization.NumberOfUsers, sdDbNumberOfUsers, licenceNumberOfUsers,
                    string.Format(Localization.LastEvaluation, ActivationHelper.GetSdDbUserCountLastUpdate()), string.Format(", {0}", Localization.UpdateInProgress)
                    );
            }
            else
                Type = CheckSettingsType.Ok;
        }
        else
            Type = CheckSettingsType.Ok;

        return this;
    }
}

/// <summary>
/// Mirrors the user check but compares solver counts. Its message reuses the user-count last-update
/// timestamp.
/// </summary>
public class CheckSDSolversLicenceSettings : CheckSettingsItem
{
    public CheckSDSolversLicenceSettings(ServiceDeskLicense sdLic, ServiceDeskCombinedLicense sdLicComb)
    {
        Name = Localization.SDSolverLicenceExceeded;
        Consequence = "";
        Retrieval = "";
        Type = CheckSettingsType.Error;
        this.SdLic = sdLic;
        this.SdLicComb = sdLicComb;
    }

    public override CheckSettingsItem Run()
    {
        int sdDbNumberOfSolvers = DbProperty.ServiceDesk_SolverCount;
        int licenceNumberOfSolvers = 0;

        if (SdLic != null || SdLicComb != null)
        {
            // Solver-based or combined-solver activation takes the limit from the service desk
            // licence; otherwise the combined licence's solver count applies.
            if (SdLic != null && (SdLic.GetActivationType() == ServiceDeskLicense.SDActivationTypes.BySolvers || SdLic.GetActivationType() == ServiceDeskLicense.SDActivationTypes.CombinedActSolves))
                licenceNumberOfSolvers = SdLic.GetObjectCount();
            else if (SdLicComb != null)
                licenceNumberOfSolvers = SdLicComb.GetSolverCount();

            if (sdDbNumberOfSolvers > licenceNumberOfSolvers)
            {
                Retrieval = Localization.ChangeUsersRights + "<br />" +
                    string.Format(Localization.MoreInformationOn, "<a href='" + UrlHelper.Content("~/License/Index") + "'>" + Localization.License + "</a>");
                Type = CheckSettingsType.Error;
                Consequence = string.Format(Localization.NumberOfSolvers, sdDbNumberOfSolvers, licenceNumberOfSolvers,
                    string.Format(Localization.LastEvaluation, ActivationHelper.GetSdDbUserCountLastUpdate()), string.Format(", {0}", Localization.UpdateInProgress)
                    );
            }
            else
                Type = CheckSettingsType.Ok;
        }
        else
            Type = CheckSettingsType.Ok;

        return this;
    }
}

/// <summary>
/// Checks computers first and looks at other objects only when computers are within the limit, so
/// at most one asset problem is reported. Name is set only by PrepareMessage.
/// </summary>
public class CheckAMLicenceSettings : CheckSettingsItem
{
    public CheckAMLicenceSettings(AssetLicense amLic)
    {
        Consequence = "";
        Retrieval = "";
        Type = CheckSettingsType.Error;
        AmLic = amLic;
    }

    public override CheckSettingsItem Run()
    {
        int amDbCount = 0, licCount = 0;
        if (AmLic != null)
        {
            amDbCount = ActivationHelper.GetAmDbComputerCount();
            licCount = AmLic.GetComputerCount();
            if (amDbCount > licCount)
                PrepareMessage(Localization.AMLicenceComputersExceeded, Localization.NumberOfComputers, Localization.RemoveExceededComputers, amDbCount, licCount);
            else
            {
                amDbCount = ActivationHelper.GetAmDbOtherObjectCount();
                licCount = AmLic.GetOtherObjectCount();
                if (amDbCount > licCount)
                    PrepareMessage(Localization.AMLicenceOtherObjectsExceeded, Localization.NumberOfOtherObjectsExceeded, Localization.RemoveExceededObjects, amDbCount, licCount);
                else
                    Type = CheckSettingsType.Ok;
            }
        }
        else
            Type = CheckSettingsType.Ok;
        return this;
    }

    /// <summary>
    /// Overwrites the result fields and forces Error. The cause is a format string taking the
    /// actual and licensed counts, for example 120 computers against 100 licensed.
    /// </summary>
    private void PrepareMessage(string name, string cause, string action, int actualCount, int licenceCount)
    {
        Name = name;
        Retrieval = action + "<br />" +
                string.Format(Localization.MoreInformationOn, "<a href='" + Help.GetUrl("admin-guide/objects/exceeded-license") + "'>" + Localization.ExceededLicenceAM + "</a>");
        Type = CheckSettingsType.Error;
        Consequence = string.Format(cause, actualCount, licenceCount);
    }
}
