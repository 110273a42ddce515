/*
 * Defines the administrators' grid of received-message rules on top of the shared WebGrid
 * machinery. The constructor declares the columns and then loads saved grid state. Select
 * callbacks are answered by the nested ReceivedMessageRulesSelectResponse, whose query joins
 * person and section names onto each rule row. The ColumnIds member names serve as column keys,
 * and the joins supply the sHdSection and sPerson columns. ReceivedMessageRulesModel only wraps a
 * freshly built grid for the view.
 */
using Mimerex.WebApp.Infrastructure.Attributes;
using Mimerex.WebApp.Models.Database;
using Mimerex.WebApp.Models.Grid;
using Mimerex.WebApp.Models.Grid.Callbacks;
using Mimerex.WebApp.Resources;
using System.Data;
using System.Collections.Generic;
using System;

namespace Mimerex.WebApp.Models.ReceivedMessageRules
{
    [AccessAuthorize(Roles = "Administrator,SettingsManager")]
    public class ReceivedMessageRulesGrid : WebGrid
    {
        /// <summary>
        /// Profile key handed to the WebGrid base constructor; the doubled backslash is a C# escape
        /// for a single one.
        /// </summary>
        public const string PROFILE_NAME = "Admin\\CReceivedMessageRuleDlg.GridState";

        /// <summary>
        /// Member names are used as column identifiers, so renaming a member changes the column key
        /// and, in DefaultSortExpression, the sort text. cCheckBoxSelect is the selection checkbox
        /// and has no database field.
        /// </summary>
        public enum ColumnIds
        {
            OrderNum,
            RuleName,
            SubjectCondition,
            BodyCondition,
            SenderCondition,
            ReceiverCondition,
            SendMessage,
            MailTo,
            MailSubject,
            MailText,
            sHdSection,
            ResolveRequest,
            DeleteRequest,
            ModifiedDate,
            sPerson,
            cCheckBoxSelect
        }

        public override bool CountTotalItems
        {
            get { return true; }
        }

        /// <summary>
        /// DeclareColumns runs before LoadState, so the columns exist when the saved state is read.
        /// </summary>
        public ReceivedMessageRulesGrid()
            : base(PROFILE_NAME)
        {
            AllowHighlight = true;
            AllowClickToUrl = true;
            DeclareColumns();
            LoadState();
        }

        /// <summary>
        /// The dictionary is not used; this overload only chains to the parameterless constructor.
        /// </summary>
        public ReceivedMessageRulesGrid(Dictionary<string, string> additionalData)
            : this()
        { }

        public override bool EmptyInitialSelect()
        {
            return true;
        }

        /// <summary>
        /// The initial profile value comes from a localized resource string.
        /// </summary>
        public override string GetInitialProfileValue()
        {
            return Localization.Admin_ReceivedMessageRules_StateString;
        }

        /// <summary>
        /// A null callback model yields a response built from the grid alone; otherwise the
        /// callback model is passed along with the grid.
        /// </summary>
        public override SelectCallbackResponse GetSelectCallbackResponse(CallbackModel model)
        {
            if (model == null)
                return new ReceivedMessageRulesSelectResponse(this);
            return new ReceivedMessageRulesSelectResponse(model, this);
        }

        public override void DeclareColumns()
        {
            // The checkbox column is declared first and cannot be filtered; every database column
            // below is sortable.
            this.AddCheckboxColumn<ColumnIds>(ColumnIds.cCheckBoxSelect, ColumnDefinition.EGridListHeaderDataFlag.gccfNoFilter | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignCenter | ColumnDefinition.EGridListHeaderDataFlag.gccfPermanentCheckbox);
            this.AddDbColumn<ColumnIds>(Localization.Order2, ColumnIds.OrderNum, SqlDbType.NVarChar, flags: ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft);
            this.AddDbColumn<ColumnIds>(Localization.Rule, ColumnIds.RuleName, SqlDbType.NVarChar, flags: ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft);
            this.AddDbColumn<ColumnIds>(Localization.ConditionSubject, ColumnIds.SubjectCondition, SqlDbType.NVarChar, flags: ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft);
            this.AddDbColumn<ColumnIds>(Localization.ConditionBody, ColumnIds.BodyCondition, SqlDbType.NVarChar, flags: ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft);
            this.AddDbColumn<ColumnIds>(Localization.ConditionSender, ColumnIds.SenderCondition, SqlDbType.NVarChar, flags: ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft);
            this.AddDbColumn<ColumnIds>(Localization.ConditionReceiver, ColumnIds.ReceiverCondition, SqlDbType.NVarChar, flags: ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft);
            // The three boolean rule actions, SendMessage, ResolveRequest and DeleteRequest, are
            // declared as Bit columns.
            this.AddDbColumn<ColumnIds>(Localization.SendMessage, ColumnIds.SendMessage, SqlDbType.Bit, flags: ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft);
            this.AddDbColumn<ColumnIds>(Localization.To, ColumnIds.MailTo, SqlDbType.NVarChar, flags: ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft);
            this.AddDbColumn<ColumnIds>(Localization.Subject, ColumnIds.MailSubject, SqlDbType.NVarChar, flags: ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft);
            this.AddDbColumn<ColumnIds>(Localization.MeesageText, ColumnIds.MailText, SqlDbType.NVarChar, flags: ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft);
            this.AddDbColumn<ColumnIds>(Localization.CreateInSection, ColumnIds.sHdSection, SqlDbType.NVarChar, flags: ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft);
            this.AddDbColumn<ColumnIds>(Localization.ResolveTicket, ColumnIds.ResolveRequest, SqlDbType.Bit, flags: ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft);
            this.AddDbColumn<ColumnIds>(Localization.RemoveTicket, ColumnIds.DeleteRequest, SqlDbType.Bit, flags: ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft);
            // ModifiedDate is the only right-aligned column.
            this.AddDbColumn<ColumnIds>(Localization.ModifiedDate, ColumnIds.ModifiedDate, SqlDbType.DateTime, flags: ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignRight);
            this.AddDbColumn<ColumnIds>(Localization.ModifiedByPerson, ColumnIds.sPerson, SqlDbType.NVarChar, flags: ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft);

            // The rule id is registered as a data column and is supplied by r.* in the select
            // query.
            AddDataColumn("id", true);
        }

        public override string DefaultSortExpression()
        {
            // Formatting the enum member yields "OrderNum ASC", so rows default to ascending rule
            // order.
            return string.Format("{0} ASC", ColumnIds.OrderNum);
        }

        public class ReceivedMessageRulesSelectResponse : SelectCallbackResponse
        {
            public ReceivedMessageRulesSelectResponse(ReceivedMessageRulesGrid grid) : base(grid)
            { }

            public ReceivedMessageRulesSelectResponse(CallbackModel model, ReceivedMessageRulesGrid grid) : base(model, grid)
            { }
            
            protected override void FormatQuery()
            {
                // r.* supplies the rule columns and id; the left joins add sPerson from
                // ModifiedByPersonId and sHdSection from MoveToSectionId, and leave them null when
                // either id has no match.
                _query = @"
SELECT r.*, s.sHdSection, p.sPerson 
FROM ReceivedMessageRule r 
left join tPerson p on p.iPersonId = r.ModifiedByPersonId
left join tHdSection s on s.iHdSectionId = r.MoveToSectionId";
            }
        }
    }

    /// <summary>
    /// View model that hands a newly constructed grid to the rules page.
    /// </summary>
    public class ReceivedMessageRulesModel
    {
        public ReceivedMessageRulesGrid Grid { get; set; }

        public ReceivedMessageRulesModel()
        {
            Grid = new ReceivedMessageRulesGrid();
        }


    }
}
