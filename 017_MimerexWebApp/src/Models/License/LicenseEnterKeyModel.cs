/*
 * Binds a posted activation key and classifies it against the key already stored in the database.
 * ParseKey fills the computed properties: validity, whether the key is newer than the current one,
 * and whether all or only some of its time-limited modules have expired. SaveKey relies on
 * IsKeyValid, so ParseKey must run first; otherwise SaveKey returns false without writing.
 */
using System.ComponentModel.DataAnnotations;
using System;
using System.Linq;
using System.Collections.Generic;
using KeyLib = Mimerex.ActivationKey;
using Mimerex.ActivationKey;
using Mimerex.WebApp.Infrastructure.Data;
using Dapper;
using Mimerex.WebApp.Resources;

namespace Mimerex.WebApp.Models.License;

public class LicenseEnterKeyModel
{
    [Required]
    [Display(Name = "ActivationKey", ResourceType = typeof(Localization))]
    public string ActivationKey { get; set; }

    public bool? OverwriteNewerKey { get; set; } = null;

    // Computed 

    public bool IsKeyValid { get; private set; } = false;
    public bool IsKeyNewerThanCurrent { get; private set; } = false;
    public bool IsKeyExpiredCompletely { get; private set; } = false;
    public bool IsKeyExpiredPartialy { get; private set; } = false;
    public IEnumerable<string> ExpiredModules { get; private set; } = new List<string>();

    public void ParseKey()
    {
        ActivationKey = ActivationKey.Trim();
        // A parse failure is swallowed below, so validity is read from isKeyLoaded rather than
        // from an exception escaping this method.
        var key = new KeyLib.ActivationKey();
        try
        {
            key.LoadKey(ActivationKey);
        }
        catch (ActivationKeyException)
        {
        }
        IsKeyValid = key.isKeyLoaded();
        // The currently stored key is loaded over the legacy connection only to compare creation
        // times.
        var currentKey = new KeyLib.ActivationKey();
        using (var scope = ConnectionScope.Get())
        {
            currentKey.LoadKey(scope.LegacyConnection);
        }


        // The entered key counts as newer when it loaded and was created later than the stored
        // one, or when the stored key has no content or no creation date. An empty database
        // therefore accepts any loadable key as newer.
        IsKeyNewerThanCurrent = key.isKeyLoaded()
            && (key.KeyCreated > currentKey.KeyCreated || string.IsNullOrEmpty(currentKey.Content) || currentKey.KeyCreated == null);

        var modules = key.GetAllActivatedModules();
        // Completely expired means no module is either unlimited or dated today or later. Two
        // time-limited modules dated yesterday give true, and so does an empty module list,
        // because Any on nothing is false.
        IsKeyExpiredCompletely = !modules.Any(m => (m.GetTimeLimited() && m.GetModuleDate() >= DateTime.Today) || !m.GetTimeLimited());

        if (!IsKeyExpiredCompletely)
        {
            // The query is deferred, so each enumeration of ExpiredModules reruns the name lookup.
            // Modules whose name lookup throws NotImplementedException become empty strings and
            // are filtered out.
            ExpiredModules = modules.Where(m => m.GetTimeLimited() && m.GetModuleDate() < DateTime.Today)
                                    .Select(m =>
                                    {
                                        try
                                        {
                                            return Global.ModuleInfo.GetOfficialName((Global.ModuleInfo.ModuleId)m.GetModuleNo());
                                        }
                                        catch (NotImplementedException)
                                        {
                                            return string.Empty;
                                        }
                                    })
                                    .Where(m => !string.IsNullOrWhiteSpace(m));

            // Partial expiry is only computed when the key is not fully expired, and it only
            // counts modules that have a name.
            IsKeyExpiredPartialy = ExpiredModules.Any();
        }
    }

    public bool SaveKey()
    {
        if (IsKeyValid)
        {
            using (var scope = ConnectionScope.Get())
            {
                // Writes the trimmed key into sDbActivation for every row of tDb within the
                // scope's transaction, then sets the RegisterCustomer property.
                scope.Connection.Execute("update tDb set sDbActivation=@key", new { key = ActivationKey }, scope.Transaction);
                API.Common.DbProperty.RegisterCustomer = true;
                return true;
            }
        }
        return false;
    }
}
