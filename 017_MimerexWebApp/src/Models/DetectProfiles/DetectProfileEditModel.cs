/*
 * Edit form model for a detection profile, extending the DetectProfile entity with form-only
 * flags. Get and GetDefaultProfileSettings load values and derive those flags through
 * SetAdditionalSettings. Save folds the flags back into HwMethodId, SwMethodId and SwIsFull, then
 * writes the profile inside one transaction. DetectMethods runs its own query to fill the method
 * drop-down.
 */
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Infrastructure.Data;
using Mimerex.WebApp.Models.Database;

using Mimerex.WebApp.Resources;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using Dapper;
using System.Linq;
using Microsoft.AspNetCore.Mvc.Rendering;

namespace Mimerex.WebApp.Models.DetectProfiles;

public class DetectProfileEditModel : DetectProfile
{
    /// <summary>
    /// The override adds Required validation; the value is still stored in the base property.
    /// </summary>
    [Required]
    public override string ProfileName 
    { 
        get => base.ProfileName; 
        set => base.ProfileName = value; 
    }

    public bool IsHwAndSwSettingsCommon { get; set; }
    public int? CommonMethodId { get; set; }

    public bool DetectHw { get; set; }
    public bool DetectSw { get; set; }

    public IEnumerable<SelectListItem> DetectMethods
    {
        get
        {
            var list = new List<SelectListItem>();
            using var scopeInfo = ConnectionScope.Get();
            // The query runs on every read of the property. The CASE sets the display order for
            // the listed ids, and any other id sorts after them with 10. Id 9 is never listed, and
            // id 8 appears only when endpoint connectors are activated.
            foreach (dynamic item in scopeInfo.Connection.Query(
                       @"
                    SELECT
	                    case id
		                    when 5 then 1
		                    when 7 then 2
		                    when 1 then 3
		                    when 2 then 4
		                    when 8 then 6
		                    when 4 then 7
		                    when 6 then 8
		                    else 10
		                    end as [Order],
	                        id,
	                        Name
                    FROM DetectMethod  
                    WHERE (@memcActivated = 1 OR id <> 8) and id != 9
                    ORDER BY [Order]",
                       new { memcActivated = ActivationHelper.IsEndpointConnectorsActivated }, scopeInfo.Transaction))
            {
                list.Add(new SelectListItem
                {
                    Selected = false,
                    Value = item.id.ToString(),
                    Text = item.Name
                });
            }

            return list;
        }
    }

    public static DetectProfileEditModel Get(int id)
    {
        using var scopeInfo = ConnectionScope.Get();
        // Returns null when no profile has this id; the null-conditional then skips the flag
        // setup.
        var model = scopeInfo.Connection.Query<DetectProfileEditModel>("select * from DetectProfile where id = @ProfileId", new { ProfileId = id }, scopeInfo.Transaction).SingleOrDefault();
        model?.SetAdditionalSettings();
        return model;
    }

    public static DetectProfileEditModel GetDefaultProfileSettings()
    {
        // Starts from a blank model, so the new profile copies the default profile's detection
        // settings but not its name or id.
        var model = new DetectProfileEditModel();

        using var scopeInfo = ConnectionScope.Get();
        var defaultProfile = scopeInfo.Connection.Query<DetectProfileEditModel>("select top 1 * from DetectProfile where DefaultProfile = 1", null, scopeInfo.Transaction).SingleOrDefault();
        if (defaultProfile != null)
        {
            // The detection settings are copied, but the new profile must not also become the
            // default.
            model.DefaultProfile = false;
            model.DetectPeriod = defaultProfile.DetectPeriod;
            model.HwMethodId = defaultProfile.HwMethodId;
            model.SwMethodId = defaultProfile.SwMethodId;
            model.SwIsFull = defaultProfile.SwIsFull;
            model.SwIncludeFiles = defaultProfile.SwIncludeFiles;
            model.SwExcludeFiles = defaultProfile.SwExcludeFiles;
        }
        model.SetAdditionalSettings();

        return model;
    }

    private void SetAdditionalSettings()
    {
        // Equal ids mark the settings as common, and two nulls count as equal. For example,
        // HwMethodId 3 and SwMethodId 3 give CommonMethodId 3; both null give common with
        // CommonMethodId null.
        if (HwMethodId == SwMethodId)
        {
            IsHwAndSwSettingsCommon = true;
            CommonMethodId = HwMethodId;
        }
        // A null method id means that kind of detection is switched off.
        DetectHw = HwMethodId != null;
        DetectSw = SwMethodId != null;
    }

    public void Save()
    {
        // Order matters here. The common id is applied first, and the DetectHw and DetectSw
        // switches can then still null either side. For example, common id 4 with DetectSw false
        // saves Hw 4 and Sw null, with SwIsFull false.
        if (IsHwAndSwSettingsCommon)
            SwMethodId = HwMethodId = CommonMethodId;
        if (!DetectHw)
            HwMethodId = null;
        if (!DetectSw)
        {
            SwMethodId = null;
            SwIsFull = false;
        }

        using var scopeInfo = ConnectionScope.Get();
        scopeInfo.BeginTransaction();
        try
        {
            // Both the save and the clearing of the default flag on every other profile run in one
            // transaction, so they commit or roll back together. Afterwards at most this profile
            // is marked as default.
            DetectProfile.CreateOrUpdate(this);
            if (DefaultProfile)
            {
                scopeInfo.Connection.Query("update DetectProfile set DefaultProfile = 0 where DefaultProfile = 1 and id <> @profileId",
                    new { profileId = id }, scopeInfo.Transaction);
            }
            scopeInfo.CommitTransaction();
        }
        catch (Exception)
        {
            // Any failure undoes both steps and rethrows the exception to the caller.
            scopeInfo.RollbackTransaction();
            throw;
        }
    }
}
