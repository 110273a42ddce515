/*
 * Lists the objects linked to one document, reusing the ticket objects grid under its own AM
 * profile. Like the licenses grid, it round-trips the document id through "amDocumentId" in
 * callback data. Its nested select response joins each linked node to its class name in the
 * current locale. Health columns are added only when configuration management is activated, and
 * node property columns are appended under the "K_" prefix.
 */
using System;
using System.Collections.Generic;
using System.Web;
using Mimerex.WebApp.Models.Grid;
using System.Data;
using Mimerex.WebApp.Infrastructure;

namespace Mimerex.WebApp.Models.AM.AMDocuments
{
    public class AMDocumentDetailObjectsGrid : Ticket.TicketObjectsGrid
    {
        public int AMDocumentId { get; set; }
        public const string PROFILE_NAME = "AM\\DocumentObjectsGrid";
        /// <summary>
        /// Prefix handed to AddNodePropertiesToQuery for the node property columns it adds.
        /// </summary>
        private const string COLUMN_PREFIX = "K_";

        public AMDocumentDetailObjectsGrid(int amDocumentId)
            : base(PROFILE_NAME)
        {
            AMDocumentId = amDocumentId;
            AllowHighlight = true;
            AllowClickToUrl = true;
            ProfileType = GridProfileType.AM;
            DeclareColumns();
            LoadState();
        }

        /// <summary>
        /// Rebuilds the grid from callback data; a missing "amDocumentId" key or a non-integer
        /// value throws.
        /// </summary>
        public AMDocumentDetailObjectsGrid(Dictionary<string, string> additionalData)
            : this(int.Parse(additionalData["amDocumentId"]))
        {
        }

        public override string GetInitialProfileValue()
        {
            return Resources.Localization.Asset_DocumentObjectsGrid_StateString;
        }

        public override void OnInitialSelect(Models.Grid.Callbacks.SelectCallbackResponse response)
        {
            response.AdditionalParameters["amDocumentId"] = AMDocumentId.ToString();
        }

        public override Models.Grid.Callbacks.SelectCallbackResponse GetSelectCallbackResponse(Models.Grid.Callbacks.CallbackModel model)
        {
            if (model == null)
            {
                return new AMDocumentDetailObjectsGridSelectResponse(this);
            }

            return new AMDocumentDetailObjectsGridSelectResponse(model, this);
        }

        public class AMDocumentDetailObjectsGridSelectResponse : Models.Grid.Callbacks.SelectCallbackResponse
        {
            public AMDocumentDetailObjectsGridSelectResponse (AMDocumentDetailObjectsGrid grid) : base(grid) { }
            public AMDocumentDetailObjectsGridSelectResponse (Models.Grid.Callbacks.CallbackModel model, AMDocumentDetailObjectsGrid grid) : base(model, grid) { }
            /// <summary>
            /// The row id joins node id and document id with an underscore; for example, node 15 on
            /// document 42 gives "15_42". RequiredPropertyAlertText is filled only for active nodes
            /// with RequiredPropertyAlert set, and is null for all others. Links whose
            /// RemovedByPersonId is set are left out. The activation check appears twice, once in
            /// the select list and once in the joins. The health columns come from those joins, so
            /// the two conditions must stay the same.
            /// </summary>
            protected override void FormatQuery()
            {
                _query = $@"
    SELECT 
        CONVERT(varchar, lintNodeId) + '_' + CONVERT(varchar, AMDocumentId) AS id,
        nd.lintNodeId AS NodeId,
        cl.LocalizedText AS Class,
        n.txtName AS NodeName,
        n.txtPath AS NodePath,
        n.lintIconId,
        n.Created,
        CASE 
	        WHEN n.RequiredPropertyAlert = 1 AND n.IsActive = 1 THEN 
	        (SELECT String FROM StringLoc WHERE StringId = 100 AND LocaleId = @localeId)
        END as RequiredPropertyAlertText
        {(Infrastructure.ActivationHelper.IsConfigurationManagementActivated ? @",
            vnh.NodeHealthStatusId AS HealthId,
            nhsl.Description AS HealthTooltip" : "")}
    FROM NodeDocument nd
    JOIN tblNode n ON n.intNodeId = nd.lintNodeId
    JOIN vClassLoc cl ON cl.lintClassId = n.lintClassId AND ClassLocaleId = @localeId
    {(ActivationHelper.IsConfigurationManagementActivated ? @"
        LEFT JOIN vNodeHealth vnh ON vnh.NodeId = nd.lintNodeId
        LEFT JOIN NodeHealthStatusLoc nhsl ON nhsl.NodeHealthStatusId = vnh.NodeHealthStatusId AND nhsl.LocaleId = @localeId" : "")}
    WHERE AMDocumentId = @amDocumentId AND RemovedByPersonId IS NULL 
";
                _whereParameters.Add("amDocumentId", ((AMDocumentDetailObjectsGrid)_grid).AMDocumentId, DbType.Int32);
                _whereParameters.Add("localeId", Infrastructure.PersonPrincipal.CurrentPerson.LocaleId(), DbType.Int32);
                AddNodePropertiesToQuery(COLUMN_PREFIX);
            }
        }
    }
}
