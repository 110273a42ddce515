/*
 * View models for a note dialog and for asset-check notification settings. SetNoteForAdminModel
 * takes its flags and texts in the constructor and builds the not-found reason dropdown with the
 * stored reason preselected. AssetCheckSettingsModel starts with a fresh upload id and one
 * insertable variable.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.AspNetCore.Mvc.Rendering;
using Mimerex.API.Common.Model.Database;
using Mimerex.API.AM;

namespace Mimerex.WebApp.Models;

public class SetNoteForAdminModel
{
    public int Id { get; set; }
    public bool ShowNote { get; set; }
    public string Note { get; set; }
    public bool ShowReason { get; set; }
    public string Reason { get; set; }
    public bool RemoveSelectedOptionOnClosed { get; set; }
    public bool IsFromAssignment { get; set; }
    public IEnumerable<SelectListItem> ReasonList { get; set; }

    public SetNoteForAdminModel(int id, string note, bool showReason, bool showNote, string reason = null, bool removeSelectedOptionOnClosed = false, bool isFromAssignment = false)
    {
        Id = id;
        Note = note;
        ShowReason = showReason;
        ShowNote = showNote;
        Reason = reason;
        // ReasonList has to be built after Reason is set, because GetReasonList selects the entry
        // whose value equals Reason; built earlier, nothing would be preselected.
        ReasonList = GetReasonList();
        RemoveSelectedOptionOnClosed = removeSelectedOptionOnClosed;
        IsFromAssignment = isFromAssignment;
    }

    /// <summary>
    /// Keeps the behavior id with each option so the list can be sorted by it.
    /// </summary>
    public class AssetCheckReasonSelectListItem : SelectListItem
    {
        public int? BehaviorId { get; set; }
    }

    public IEnumerable<SelectListItem> GetReasonList()
    {
        // The placeholder always comes first and has the literal string "null" as its value, not a
        // null value.
        var returnValue = new List<SelectListItem> { new() { Value = "null", Text = Resources.Localization.SelectValue } };

        var valueList = from s in ObjectProperty.GetValueList(0, (int)tblKind.KindCode.ReasonForNotFound)
                        select new AssetCheckReasonSelectListItem
                        {
                            Value = s.txtValue,
                            Text = s.KindValueBehaviorId switch
                            {
                                (int)Mimerex.API.Common.Model.Asset.CheckReasonNotFound.Lost => Resources.Localization.Lost,
                                (int)Mimerex.API.Common.Model.Asset.CheckReasonNotFound.Stolen => Resources.Localization.Stolen,
                                (int)Mimerex.API.Common.Model.Asset.CheckReasonNotFound.Returned => Resources.Localization.Returned,
                                (int)Mimerex.API.Common.Model.Asset.CheckReasonNotFound.HandedToColleague => Resources.Localization.HandedToColleague,
                                (int)Mimerex.API.Common.Model.Asset.CheckReasonNotFound.Other => Resources.Localization.Other,
                                (_) => s.txtValue,
                            },
                            Selected = s.txtValue == Reason,
                            BehaviorId = s.KindValueBehaviorId
                        };

        // Options with no behavior id sort first, because null orders before numbers; the rest
        // sort by behavior id, with ties broken by displayed text.
        returnValue.AddRange(valueList.OrderBy(s => s.BehaviorId).ThenBy(s => s.Text));

        return returnValue;
    }

}


public class AssetCheckSettingsModel
{
    public string NotificationText { get; set; }
    public Guid UniqueUploadNotificationId { get; set; }
    public List<Infrastructure.NestedDropdownListItem> Variables { get; set; }
    public string Subject { get; set; }
    public bool AssetCheckResponsible { get; set; }
    public bool AutomaticSendPending { get; set; }
    public bool NoRedirect { get; set; }
    public AssetCheckSettingsModel()
    {
        // Each new instance gets a different random id.
        UniqueUploadNotificationId = Guid.NewGuid();

        // Only one token is offered for insertion into the notification text, shown with a
        // localized label.
        Variables = new List<Infrastructure.NestedDropdownListItem>()
        {
            new("[$MyAssetPageUrl$]", Resources.Localization.AssetsPageUrl),
        };
    }
}
