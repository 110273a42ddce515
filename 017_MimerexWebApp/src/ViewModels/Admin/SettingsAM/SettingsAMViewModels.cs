/*
 * View models for asset management settings. They cover asset assignment notifications (user
 * confirmation and automatic sending), and detection with agent, evaluation schedule and autoload
 * options. SCCM connections and software library updates are also included. Logic is limited to
 * constructor defaults and the mapping call in SwLibViewModel.
 */
using Mimerex.WebApp.Mappers.AM;
using Mimerex.WebApp.Models.Admin.SettingsAM;
using Mimerex.WebApp.Models.AM;
using Mimerex.WebApp.Resources;
using Microsoft.AspNetCore.Mvc.Rendering;

namespace Mimerex.WebApp.ViewModels.Admin.SettingsAM;

public class AssetAssignmentSettingsViewModel
{
    public UserConfirmViewModel UserConfirm { get; set; }
    public AutoSendViewModel AutoSend { get; set; }

    /// <summary>
    /// Creates both sections, so the view can bind nested fields without null checks.
    /// </summary>
    public AssetAssignmentSettingsViewModel()
    {
        UserConfirm = new UserConfirmViewModel();
        AutoSend = new AutoSendViewModel();
    }
}

public class UserConfirmViewModel
{
    public bool UserConfirm { get; set; }
    
    public string NotificationSubject { get; set; }
    
    public string NotificationText { get; set; }

    public Guid UniqueUploadId { get; set; }

    public List<Infrastructure.NestedDropdownListItem> Variables { get; set; }
    public bool GeneratePdf { get; set; }

    public IEnumerable<SelectListItem> PrintReportTemplates { get; set; }

    public string PrintReportTemplate { get; set; }

    public UserConfirmViewModel()
    {
        // Each instance gets a fresh Guid, including one built by model binding before the posted
        // values are set. Every constructed form therefore has a new upload id unless the post
        // supplies one.
        UniqueUploadId = Guid.NewGuid();
        // Each variable pairs a placeholder token, written between [$ and $], with its localized
        // label. Only the user confirmation section has Variables; AutoSendViewModel does not.
        Variables = new List<Infrastructure.NestedDropdownListItem>()
        {
            new("[$CommentForRecipient$]", Localization.CommentForRecipient),
            new("[$MyAssetPageUrl$]", Localization.AssetsPageUrl)
        };
    }
}

public class AutoSendViewModel
{
    public bool AutoSend { get; set; }
    
    public string NotificationSubject { get; set; }

    public string NotificationText { get; set; }

    public Guid UniqueUploadId { get; set; }

    public string PrintReportTemplate { get; set; }
    public IEnumerable<SelectListItem> PrintReportTemplates { get; set; }

    public AutoSendViewModel()
    {
        UniqueUploadId = Guid.NewGuid();
    }
}

public class DetectionViewModel
{
    public bool KeepOnlyOneDetection { get; set; }


    #region Agent
    public string AgentAuthCode { get; set; }

    public bool CreateNewComputers { get; set; }
    #endregion

    #region Evaluation schedule
    public bool SchedEvalActive { get; set; }

    /// <summary>
    /// Times are kept as strings and the excluded days as ScheduleDays. No parsing happens in this
    /// class.
    /// </summary>
    public string SchedEvalTimeFromString { get; set; }
    public string SchedEvalTimeToString { get; set; }
    public ScheduleDays ScheduleEvalDaysExc { get; set; }
    #endregion

    #region Autoload	
    public bool AutoLoadActive { get; set; }
    public string AutoLoadFolder { get; set; }
    public string AutoLoadStorageConString { get; set; }
    public string AutoLoadStorageConStringFake { get; set; }
    public bool AutoLoadDeleteOnSucc { get; set; }
    public bool AutoloadDeleteOnFail { get; set; }
    public bool AutoLoadFolderActive { get; set; }
    #endregion
}

public class SccmConnectionViewModel
{
    public SccmConnectionsGrid Grid { get; set; }

    public SccmConnectionViewModel()
    {
        Grid = new SccmConnectionsGrid();
    }
}

public class EditSccmConnectionViewModel
{
    public int? Id { get; set; }

    public string ConnectionString { get; set; }

    public int SccmConnectionKindId { get; set; }

    public EditSccmConnectionViewModel()
    {
        // Sets the kind id to 2 unless a post or a caller overwrites it.
        SccmConnectionKindId = 2;
    }
}

public class SwLibViewModel
{
    public SwLibModel.UpdateKind UpdateKindId { get; set; }
    public string LoadFromPath { get; set; }

    public bool EvalAllDetAfterDownload { get; set; }

    public string SendContactEmail { get; set; }
    public bool SendAnonymously { get; set; }
    /// <summary>
    /// Nullable, so a missing interval posts as null rather than 0.
    /// </summary>
    public int? CheckNewLibDays { get; set; }

    public bool SearchUnknownSW { get; set; }

    public bool DownloadLib { get; set; }

    /// <summary>
    /// Builds a SwLibModel by passing this instance to SettingsAMMapper.ToSwLibModel.
    /// </summary>
    public SwLibModel GetFromViewModel()
    {
        return SettingsAMMapper.ToSwLibModel(this);
    }
}
