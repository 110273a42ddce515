/*
 * Lists the documents in which the current user's node is the giver or the receiver. The
 * constructors declare the columns. GetSelectCallbackResponse builds MyDocumentsSelectResponse,
 * whose FormatQuery writes the SQL and binds the user node and the localized labels.
 * CustomViewParameters then turns each row's values into the parameters for each cell template.
 * The column aliases in the query must match the ColumnIds names and the data-column names,
 * because rows are read by those keys.
 */
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Models.Grid;
using Mimerex.WebApp.Models.Grid.Callbacks;
using Mimerex.WebApp.Resources;
using Dapper;
using System.Data;
using static Mimerex.WebApp.Models.Grid.ColumnDefinition;

namespace Mimerex.WebApp.Models.MyDocuments
{
	public class MyDocumentsGrid : WebGrid
	{
		/// <summary>
		/// Passed to the base constructor as the grid name by both public constructors.
		/// </summary>
		public const string PROFILE_NAME = "WebApp\\MyDocumentsGrid";

		/// <summary>
		/// Only this constructor calls LoadDefaultState; the dictionary overload stops after the
		/// protected constructor.
		/// </summary>
		public MyDocumentsGrid() : this(PROFILE_NAME)
		{
			LoadDefaultState();
		}
		public MyDocumentsGrid(Dictionary<string, string> additionalData) : this(PROFILE_NAME)
		{
		}
		/// <summary>
		/// Profile type and view visibility are set before DeclareColumns runs.
		/// </summary>
		protected MyDocumentsGrid(string name) : base(name)
		{
			ProfileType = GridProfileType.AM;
			ShowViews = false;

			DeclareColumns();
		}

		/// <summary>
		/// The names double as SQL aliases and rowData keys. Six of them are declared as grid
		/// columns; EntrustedAssetForUse and OtherEntrustedAsset match only query aliases and
		/// CustomViewParameters branches.
		/// </summary>
		public enum ColumnIds
		{
			Published,
			Document,
			SignMethod,
			SignDate,
			SignedBy,
			AssignmentDirection,
			EntrustedAssetForUse,
			OtherEntrustedAsset,
		}
		public override string GetInitialProfileValue()
		{
			return Localization.MyDocumentsGrid_DefaultState;
		}

		public override void DeclareColumns()
		{
			// Columns given no template path rely on the base default and the flags alone.
			AddDbColumn<ColumnIds>(Localization.Published, ColumnIds.Published, SqlDbType.DateTime, "~/Views/Shared/Grid/Cells/DateTimeCell.cshtml", EGridListHeaderDataFlag.gccfSortable | EGridListHeaderDataFlag.gccfAlignRight);

			AddDbColumn<ColumnIds>(Localization.Document, ColumnIds.Document, SqlDbType.NVarChar, "~/Views/Shared/Grid/Cells/LinkCell.cshtml", EGridListHeaderDataFlag.gccfSortable);
			AddDbColumn<ColumnIds>(Localization.SignMethod, ColumnIds.SignMethod, SqlDbType.NVarChar, flags: EGridListHeaderDataFlag.gccfSortable | EGridListHeaderDataFlag.gccfAlignLeft);
			AddDbColumn<ColumnIds>(Localization.SignedDate, ColumnIds.SignDate, SqlDbType.DateTime, flags: EGridListHeaderDataFlag.gccfSortable | EGridListHeaderDataFlag.gccfAlignRight);
			AddDbColumn<ColumnIds>(Localization.SignedBy, ColumnIds.SignedBy, SqlDbType.NVarChar, "~/Views/Shared/Grid/Cells/SignDocumentCell.cshtml", EGridListHeaderDataFlag.gccfSortable);
			AddDbColumn<ColumnIds>(Localization.AssignmentDirection, ColumnIds.AssignmentDirection, SqlDbType.NVarChar, "~/Views/Shared/Grid/Cells/FabricIconStringCell.cshtml", EGridListHeaderDataFlag.gccfSortable | EGridListHeaderDataFlag.gccfAlignLeft);

			// Data columns carry values that CustomViewParameters reads. Id and Url build the
			// document link, AMDocumentId and TransferConfirmTypeId drive the signing cell, and
			// the node ids decide the direction icon.
			AddDataColumn(nameof(API.AM.Document.Id), required: false);
			AddDataColumn(nameof(API.AM.Document.AMDocumentId), required: true);
			AddDataColumn(nameof(API.AM.Document.TransferConfirmTypeId));
			AddDataColumn(nameof(API.AM.Document.SummaryProtocol));
			AddDataColumn(nameof(API.AM.Document.lintSrcNodeId));
			AddDataColumn(nameof(API.AM.Document.lintDestNodeId));
			AddDataColumn(nameof(API.AM.Document.Url));
		}
		public override string DefaultSortExpression()
		{
			// Newest Published first; ties are broken by TransferConfirmTypeId and then by
			// AMDocumentId, both descending.
			return "Published DESC, TransferConfirmTypeId DESC, AMDocumentId DESC";
		}

		/// <summary>
		/// A null model uses the grid-only response constructor.
		/// </summary>
		public override SelectCallbackResponse GetSelectCallbackResponse(CallbackModel model)
		{
			if (model == null)
				return new MyDocumentsSelectResponse(this);
			else
				return new MyDocumentsSelectResponse(model, this);
		}


		public class MyDocumentsSelectResponse : SelectCallbackResponse
		{
			public MyDocumentsSelectResponse(MyDocumentsGrid grid) : base(grid)
			{
			}
			public MyDocumentsSelectResponse(CallbackModel model, MyDocumentsGrid grid) : base(model, grid)
			{
			}

			protected override void FormatQuery()
			{
				// SignedBy prefers wDocument.SignedBy and otherwise uses the person's name.
				// AssignmentDirection checks in order: summary, then receiver, then giver. A user
				// who is both source and destination therefore sees Received. The flag columns act
				// as two bits: ReceiverFlags 3 sets both EntrustedAssetForUse and
				// OtherEntrustedAsset, 1 sets only the first, and 2 sets only the second. The
				// WHERE clause keeps unremoved rows of kind 2 that involve the user's node.
				_query = @"select D.iDocumentId as Id,
                            wd.id as AMDocumentId,
                            IssuedDate as Published,
	                        D.sDocument as Document,
	                        TCT.Name as SignMethod,
	                        SignDate,
	                        case when wd.SignedBy is not null then wd.SignedBy else P.sPerson end AS SignedBy,
                            TransferConfirmTypeId,
                            case 
                                when SummaryProtocol = 1 then @Summary
                                when lintDestNodeId = @userNodeId then @Received
                                when lintSrcNodeId = @userNodeId then @Given
                                else ''
                            end AssignmentDirection,
                            SummaryProtocol,
                            lintSrcNodeId,
                            lintDestNodeId,
                            D.Url as Url,
                            case when ((lintDestNodeId = @userNodeId and (ReceiverFlags = 1 or ReceiverFlags = 3)) or (lintSrcNodeId = @userNodeId and (GiverFlags = 1 or GiverFlags = 3))) then cast(1 as bit) else cast(0 as bit) end EntrustedAssetForUse,
                            case when ((lintDestNodeId = @userNodeId and (ReceiverFlags = 2 or ReceiverFlags = 3)) or (lintSrcNodeId = @userNodeId and (GiverFlags = 2 or GiverFlags = 3))) then cast(1 as bit) else cast(0 as bit) end OtherEntrustedAsset
from wDocument wd
left join TransferConfirmType TCT on TransferConfirmTypeId = TCT.id
left join tPerson P on SignPersonId = P.iPersonId
join tDocument D on D.AMDocumentId = wd.id
where dteRemoved is null and lintDocumentKindId = 2 and (lintDestNodeId = @userNodeId or lintSrcNodeId = @userNodeId)";

				// The labels go in as parameters, so the CASE returns text in the current UI
				// language. The node id comes from LocalIdentity and is bound as Int32.
				_whereParameters.Add("userNodeId", PersonPrincipal.Current.LocalIdentity.UserNodeId, DbType.Int32);
				_whereParameters.Add("Summary", Localization.Summary);
				_whereParameters.Add("Received", Localization.Received2);
				_whereParameters.Add("Given", Localization.Given);
			}
		}

		/// <summary>
		/// Chooses the parameters by column name. Any column without a branch falls through to the
		/// base implementation.
		/// </summary>
		public override Dictionary<string, object> CustomViewParameters(string dbColumn, IDictionary<string, object> rowData)
		{
			// The formatWithoutTime key is present with a null value for the DateTimeCell
			// template.
			if (dbColumn == nameof(ColumnIds.Published))
			{
				return new Dictionary<string, object>
				{
					{ "value", rowData[dbColumn] },
					{ "formatWithoutTime", null }
				};
			}
			else if (dbColumn == nameof(ColumnIds.Document))
			{
				// Id is cast to int and so must be present. Url may be null.
				string document = (string)rowData[nameof(ColumnIds.Document)];

				int documentId = (int)rowData[nameof(API.AM.Document.Id)];

				string url = (string)rowData[nameof(API.AM.Document.Url)];

				// A null Url falls back to the Document controller's Get/{id} action and opens in
				// the same tab. An empty string is not null, so it is kept as the url and also
				// opens in the same tab.
				return new Dictionary<string, object>
				{
					{ "text", document },
					{ "url", url ?? UrlHelper.DefaultAction($"Get/{documentId}", "Document") },
					{ "hiddenLink", false },
					{ "openNewTab", !string.IsNullOrEmpty(url) }
				};
			}
			else if (dbColumn == nameof(ColumnIds.SignedBy))
			{
				// A null destination node becomes 0 before the comparison with the user's node.
				// The signing button shows only when TransferConfirmTypeId is 2 and the user is
				// the receiver.
				int receiverId = (rowData[nameof(API.AM.Document.lintDestNodeId)] != null) ? (int)rowData[nameof(API.AM.Document.lintDestNodeId)] : 0;
				return new Dictionary<string, object>
				{
					{ "signedBy", (string)rowData[nameof(ColumnIds.SignedBy)] },
					{ "documentId", (int)rowData[nameof(API.AM.Document.AMDocumentId)] },
					{ "showSigningButton", ((int)rowData[nameof(API.AM.Document.TransferConfirmTypeId)] == 2) && (receiverId == PersonPrincipal.Current.UserNodeId) },
					{ "documentName", (string)rowData[nameof(ColumnIds.Document)] }
				};
			}
			else if (dbColumn == nameof(ColumnIds.EntrustedAssetForUse))
			{
				// Fixed value for every row; the row's own flag is not read.
				return new Dictionary<string, object>
				{
					{ "value", true }
				};
			}
			else if (dbColumn == nameof(ColumnIds.OtherEntrustedAsset))
			{
				return new Dictionary<string, object>
				{
					{ "value", false }
				};
			}
			else if (dbColumn == nameof(ColumnIds.AssignmentDirection))
			{
				// Follows the same order as the SQL CASE. Each tuple is the icon name, a CSS class
				// and the text. The summary tuple has no icon. If no branch matches, icons stays
				// empty and no customText key is added.
				Dictionary<string, object> customValues = new Dictionary<string, object>();
				List<Tuple<string, string, string>> icons = new List<Tuple<string, string, string>>();

				if (Convert.ToBoolean(rowData[nameof(API.AM.Document.SummaryProtocol)]))
				{
					icons.Add(new Tuple<string, string, string>(null, null, Localization.Summary));
					customValues.Add("customText", Localization.Summary);
				}
				else if(Convert.ToInt32(rowData[nameof(API.AM.Document.lintDestNodeId)]) == PersonPrincipal.Current.UserNodeId) //icon from receiver activity
				{
					icons.Add(new Tuple<string, string, string>("person_arrow_left_20_regular", "fabric-icon__black", Localization.Received2));
					customValues.Add("customText", Localization.Received2); 
				}
				else if(Convert.ToInt32(rowData[nameof(API.AM.Document.lintSrcNodeId)]) == PersonPrincipal.Current.UserNodeId) //icon from giver activity
				{
					icons.Add(new Tuple<string, string, string>("person_arrow_right_20_regular", "fabric-icon__grey", Localization.Given));
					customValues.Add("customText", Localization.Given);
				}

				customValues.Add("icons", icons);
				return customValues;
			}

			return base.CustomViewParameters(dbColumn, rowData);
		}
		public override bool EmptyInitialSelect()
		{
			return true;
		}
	}
}
