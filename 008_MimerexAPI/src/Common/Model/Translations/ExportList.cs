/*
 * Lists every table column whose text is exported for translation, as ExportItem entries in a
 * fixed order. Each entry gives a Table.Column, the key column that identifies rows, a WHERE
 * clause text that is empty when all rows count, and an optional length limit; for example
 * tHdSection.sHdSectionShort is capped at 255 characters and read only from sections whose
 * dHdSectionRemoved is null.
 */
using System.Collections.Generic;

namespace Mimerex.API.Common.Model.Translations
{
    /// <summary>
    /// The tEmailTemplate conditions rely on SQL precedence: AND binds before OR, so a template is
    /// taken when it has a section and a non-empty subject or body, or whenever
    /// TransferConfirmAlertRuleId is set.
    /// </summary>
    public class ExportList
    {
        /// <summary>
        /// Each ExportList instance builds its own list, so changes to one instance's Values don't
        /// reach another. Two tColumn conditions refer to a TRANSL alias, so they only work inside
        /// a query that defines it. The two tColumnValue.ColumnValueShort entries cover custom
        /// ticket columns marked Localize = 1 and the Priority column of tHdTicket. The
        /// tblDict.txtText entry is the only one with an alias, exporting under tblClass.ClassName
        /// keyed by lintClassId. Limits such as 255, 64, 30 and 2048 cap short columns; entries
        /// without one keep int.MaxValue. The last two entries name their key column Id rather than
        /// id.
        /// </summary>
        public List<ExportItem> Values = new List<ExportItem>()
        {    // exports content of table tHdSection columns ShortName, DescriptionHtml, DescriptionFieldName, ObjectsFieldName, Keywords where Removed IS NULL
            new ExportItem("tHdSection.sHdSectionShort", "iHdSectionId", "WHERE dHdSectionRemoved IS NULL", null, 255),
            new ExportItem("tHdSection.DescriptionHtml", "iHdSectionId", "WHERE dHdSectionRemoved IS NULL"),
            new ExportItem("tHdSection.DescriptionFieldName", "iHdSectionId", "WHERE dHdSectionRemoved IS NULL"),
            new ExportItem("tHdSection.ObjectsFieldName", "iHdSectionId", "WHERE dHdSectionRemoved IS NULL"),
            new ExportItem("tHdSection.Keywords", "iHdSectionId", "WHERE dHdSectionRemoved IS NULL"),
            new ExportItem("TicketType.TicketType", "id", "", null, 255),    
            new ExportItem("TicketState.TicketState", "id", "WHERE Removed IS NULL", null, 64),
            new ExportItem("TicketState.Description", "id", "WHERE Removed IS NULL"),
            new ExportItem("TicketState.CustomMessageForApproverTemplate", "id", "WHERE Removed IS NULL"),
            new ExportItem("TicketState.CustomNotificationForRequesterTemplate", "id", "WHERE Removed IS NULL"),
            new ExportItem("TicketState.SolverInstructions", "id", "WHERE Removed IS NULL"),
            new ExportItem("tSla.sSla", "iSlaId", "WHERE dSlaRemoved IS NULL", null, 255),
            new ExportItem("tSla.mSlaDesc", "iSlaId", "WHERE dSlaRemoved IS NULL"),
            new ExportItem("tEmailTemplate.mSubject", "id", "WHERE (liHdSectionId IS NOT NULL AND ISNULL(mSubject,'') != '' OR TransferConfirmAlertRuleId IS NOT NULL)"),
            new ExportItem("tEmailTemplate.mTextBody", "id", "WHERE (liHdSectionId IS NOT NULL AND ISNULL(mTextBody,'') != '' OR TransferConfirmAlertRuleId IS NOT NULL)"),
            new ExportItem("tColumn.sTitle", "iColumnId", "WHERE (TRANSL.sTable = 'tHdTicketCust' AND Removed IS NULL)", null, 255),
            new ExportItem("tColumn.mDescription", "iColumnId", "WHERE (TRANSL.sTable = 'tHdTicketCust' AND Removed IS NULL)"),
            new ExportItem("tColumnValue.ColumnValueShort", "iColumnValueId", "WHERE (liColumnId IN (SELECT iColumnId FROM tColumn WHERE sTable = 'tHdTicketCust' AND Removed IS NULL AND Localize = 1))"),
            new ExportItem("tColumnValue.ColumnValueShort", "iColumnValueId", "WHERE (liColumnId IN (SELECT iColumnId FROM tColumn WHERE sTable = 'tHdTicket' AND sColumn = N'Priority'))"),
            new ExportItem("tString.mString", "iStringId", "WHERE (iStringId IN (44, 45, 50, 57, 58, 65, 66, 67, 68, 72, 76, 77, 78, 79))"),
            new ExportItem("tHdTicketApprovalItemResult.sHdTicketApprovalItemResult", "iHdTicketApprovalItemResultId", "", null, 255),
            new ExportItem("TicketRelationType.BeginName", "id", "", null, 30),
            new ExportItem("TicketRelationType.EndName", "id", "", null, 30),
            new ExportItem("tProperty.sPropertyValue", "id", "WHERE sProperty='AM.MyDocumentsWorkflowText'", null, 2048),
            new ExportItem("tblKind.txtName", "intKindId", "", null, 255),
            new ExportItem("tblDict.txtText", "lintClassId", "WHERE lintClassId IS NOT NULL", "tblClass.ClassName", 255),
            new ExportItem("TicketAlertSeverity.TicketAlertSeverity", "id", "", null, 255),
            new ExportItem("TicketAlertType.MsgTemplateNoParams", "id", ""),
            new ExportItem("TicketAlertType.MsgTemplateParam1", "id", ""),
            new ExportItem("NewTicketFormSection.Name", "id", "", null, 255),
            new ExportItem("NewTicketFormTextBlock.TextHtml", "id", ""),
            new ExportItem("TicketStatusTransitionFormSection.Name", "Id", "", null, 255),
            new ExportItem("TicketStatusTransitionFormTextBlock.TextHtml", "Id", "")
        };
    }
}
