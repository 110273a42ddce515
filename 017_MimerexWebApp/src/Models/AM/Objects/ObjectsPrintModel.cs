/*
 * Models for printing objects from report templates. PrintReportTemplateInfo reads a template's
 * settings from its report file text or its HTML through write-only properties. ObjectsPrintModel
 * collects the form choices, and ToApiModel converts them into the API model of the same name,
 * filling defaults for anything left empty. SequenceInfo and AssetLabel carry sequence choices and
 * generated labels.
 */
using System.Text.RegularExpressions;
using Mimerex.API.AM.Model.Print;
using Mimerex.WebApp.Resources;
using Microsoft.AspNetCore.Mvc.Rendering;
using Flag = Mimerex.API.AM.Model.Print.ObjectsPrintModel.Flag;
using PrintTemplateType = Mimerex.API.AM.Model.Print.ObjectsPrintModel.PrintTemplateType;

namespace Mimerex.WebApp.Models.AM.Objects;

/// <summary>
/// Model for report
/// </summary>
public class PrintReportTemplateInfo
{
    public int Id { get; set; }
    public string Name { get; set; }
    /// <summary>
    /// Write-only: setting it parses "key = value" lines case-insensitively, one line at a time
    /// because of Multiline. Each value starts at the first non-space character, keeps words joined
    /// by spaces or tabs, and drops trailing whitespace, including the \r of Windows line endings.
    /// Only the first line for each key is used, and a missing key leaves its property as it was.
    /// </summary>
    public string RepFile
    {
        set
        {
            Regex regexType = new Regex(@"^\s*type\s*=\s*(?<type>\S+([ \t]+\S+)*)\s*$",
                RegexOptions.IgnoreCase | RegexOptions.Multiline);
            Match matchType = regexType.Match(value);
            if (matchType.Success)
            {
                // For example, "  Type = Transfer Inner Summary" gives "transfer inner summary"
                // and so TransferInnerSummary; an unknown value, or words split by two spaces or a
                // tab, falls to Null.
                switch (matchType.Groups["type"].Value.ToLower())
                {
                    case "null":
                        Type = PrintTemplateType.Null;
                        break;
                    case "transfer inner":
                        Type = PrintTemplateType.TransferInner;
                        break;
                    case "transfer inner summary":
                        Type = PrintTemplateType.TransferInnerSummary;
                        break;
                    case "transfer outer":
                        Type = PrintTemplateType.TransferOuter;
                        break;
                    case "return inner":
                        Type = PrintTemplateType.ReturnInner;
                        break;
                    default:
                        Type = PrintTemplateType.Null;
                        break;
                }
            }

            Regex regexSequence = new Regex(@"^\s*sequence\s*=\s*(?<sequence>\S+([ \t]+\S+)*)\s*$",
                RegexOptions.IgnoreCase | RegexOptions.Multiline);
            Match matchSequence = regexSequence.Match(value);
            if (matchSequence.Success)
            {
                SequenceName = matchSequence.Groups["sequence"].Value;
            }

            Regex regexFlags = new Regex(@"^\s*flags\s*=\s*(?<flags>\S+([ \t]+\S+)*)\s*$",
                RegexOptions.IgnoreCase | RegexOptions.Multiline);
            Match matchFlags = regexFlags.Match(value);
            if (matchFlags.Success)
            {
                // Flags accumulate: the list is only created when it is null, so a second
                // assignment appends to the flags already parsed.
                if (this.FlagList == null)
                {
                    this.FlagList = new List<Flag>();
                }

                // Each comma-separated entry is parsed case-insensitively, and any entry that
                // names no Flag value is skipped.
                string[] flagArray = matchFlags.Groups["flags"].Value.Split(',');
                foreach (string s in flagArray)
                {
                    if (Enum.TryParse(s, true, out Flag parsedFlag))
                    {
                        this.FlagList.Add(parsedFlag);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Also write-only: a type id found in the HTML overwrites Type, so whichever of RepFile and
    /// HtmFile is set last with a type wins; a null id leaves Type unchanged.
    /// </summary>
    public string HtmFile
    {
        set
        {
            int? typeId = API.AM.PrintReportTemplate.GetPrintReportTemplateTypeIdFromHtml(value);
            if (typeId != null)
            {
                Type = (PrintTemplateType)typeId;
            }
        }
    }

    public PrintTemplateType Type { get; set; }

    public string SequenceName { get; set; }
    public int SequenceId { get; set; }

    public List<Flag> FlagList { get; set; }

    public PrintPageSettings PageSettings { get; set; }

    public byte? AssetLabelCodeTypeId { get; set; }

    public int? BarcodeSourcePropertyKindId { get; set; }
}

public class SequenceInfo
{
    public int Id { get; set; }
    public string Name { get; set; }
    public string Hint { get; set; }
}

public class ObjectsPrintModel
{
    public bool PreviewOnly { get; set; } = false;

    public string NodeIds { get; set; }

    public string FirstObjectName { get; set; }

    public bool IsFirstObjectUser { get; set; }

    public bool IsPopup { get; set; }

    public bool IsOver500Objects { get; set; }

    public PrintOption PrintOption { get; set; }

    /// <summary>
    /// One item per PrintOption value: the value is the enum name and the text is the localized
    /// resource stored under that same name.
    /// </summary>
    public IEnumerable<SelectListItem> PrintOptionsList =>
        Enum.GetValues(typeof(PrintOption))
            .Cast<PrintOption>()
            .Select(e => new SelectListItem
            {
                Value = e.ToString(),
                Text = Localization.ResourceManager.GetString(e.ToString())
            });

    public PrintReportTemplateInfo SelectedPrintReportTemplate { get; set; }

    public int PrintTemplateId { get; set; }

    public IEnumerable<PrintReportTemplateInfo> PrintTemplates { get; set; }
    public IEnumerable<SelectListItem> PrintTemplatesList { get; set; }

    public string SelectedTemplate { get; set; }
    public bool GenerateNewDocument { get; set; }

    public int DocumentFolderId { get; set; }

    public bool IsDocumentFolderListVisible { get; set; }

    public bool HaveUserRightsForAnyDocumentFolder { get; set; }

    public IEnumerable<SelectListItem> DocumentFolderList { get; set; }

    public string DocumentNumber { get; set; }

    public IEnumerable<SequenceInfo> EnabledSequenceInfoList { get; set; }

    public IEnumerable<SelectListItem> TransferConfirmTypeList { get; set; }

    public int TransferConfirmTypeId { get; set; }

    public CustomDateTimeModel TransferDate { get; set; }

    public CustomDateTimeModel IssueDate { get; set; }

    public string Text { get; set; }

    public PrintTemplateTransferObject HandingOverUser { get; set; }
    public PrintTemplateTransferObject RecipientUser { get; set; }
    public PrintTemplateTransferObject HandingOverOrganization { get; set; }
    public PrintTemplateTransferObject RecipientOrganization { get; set; }
    public PrintTemplateTransferObject OriginalUser { get; set; }

    /// <summary>
    /// Settable only within this assembly and copied into the API model as is.
    /// </summary>
    public bool WithoutChildrenNodes { get; internal set; }

    public int AssetLabelTemplateId { get; set; }
    public int SelectedAssetLabelTemplateId { get; set; }

    public IEnumerable<SelectListItem> AssetLabelTemplatesList { get; set; }

    public bool ExistingAssetLabel { get; set; }

    public IEnumerable<AssetLabel> GeneratedLabels { get; set; }

    public bool OverwriteLabelsOption { get; set; }
    public bool OverwriteLabels { get; set; }

    /// <summary>
    /// Conversion when sending from view to server.
    /// </summary>
    /// <returns></returns>
    public API.AM.Model.Print.ObjectsPrintModel ToApiModel()
    {
        // The API model is named by its full path because inside this namespace ObjectsPrintModel
        // means this class. Without a selected template the id becomes 0, the name null, the type
        // Null and the flag list empty, and missing dates become the current UTC time. Labels are
        // never overwritten when ExistingAssetLabel is set; otherwise the user's OverwriteLabels
        // applies only if the option was offered, and without the option labels are overwritten.
        var printModel = new API.AM.Model.Print.ObjectsPrintModel()
        {
            PrintReportTemplateId = this.SelectedPrintReportTemplate?.Id ?? 0,
            PrintReportTemplateName = this.SelectedPrintReportTemplate?.Name,
            PrintReportTemplateType = this.SelectedPrintReportTemplate?.Type ?? PrintTemplateType.Null,
            IssueDate = this.IssueDate?.Value ?? DateTime.UtcNow,
            TransferDate = this.TransferDate?.Value ?? DateTime.UtcNow,
            DocumentNumber = this.DocumentNumber,
            Text = this.Text,
            FlagList = this.SelectedPrintReportTemplate?.FlagList ?? new List<Flag>(),
            NodeIds = this.NodeIds,
            PersonId = Infrastructure.PersonPrincipal.CurrentPersonId,
            PersonName = Infrastructure.PersonPrincipal.CurrentPerson?.sPerson,
            HandingOverUser = this.HandingOverUser,
            RecipientUser = this.RecipientUser,
            HandingOverOrganization = this.HandingOverOrganization,
            RecipientOrganization = this.RecipientOrganization,
            OriginalUser = this.OriginalUser,
            AssetLabelCodeTypeId = this.SelectedPrintReportTemplate?.AssetLabelCodeTypeId,
            BarcodeSourcePropertyKindId = this.SelectedPrintReportTemplate?.BarcodeSourcePropertyKindId,
            OverwriteLabels = this.ExistingAssetLabel ? false : this.OverwriteLabelsOption ? this.OverwriteLabels : true,
            WithoutChildrenNodes = this.WithoutChildrenNodes
        };
        return printModel;
    }
}

/// <summary>
/// One generated label: the node it belongs to and its HTML.
/// </summary>
public class AssetLabel
{
    public int NodeId { get; set; }
    public string Html { get; set; }
}
