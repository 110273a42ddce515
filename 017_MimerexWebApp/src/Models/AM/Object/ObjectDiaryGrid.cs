/*
 * Builds the diary grid for one asset object. One large SQL statement merges rows from many
 * sources into a single row shape: logs, history, notices, documents, install history, helpdesk
 * tickets, lendings, license assignments, alerts, node relations and relation field changes. The
 * query is then narrowed to the object in ObjectId. Each constructor sets the display flags and
 * ObjectId, declares the columns, and only then loads the saved profile state. OnInitialSelect
 * stores ObjectId under the same "ObjectId" key that the dictionary constructor parses, so the id
 * can travel with the grid's additional data between callbacks.
 * ObjectDiarySelectResponse.FormatQuery builds the query text and binds its parameters from the
 * current person, and RowClass and CustomViewParameters shape each returned row for display.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Mimerex.API.Common;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Models.AM.AMDocuments;
using Mimerex.WebApp.Models.AM.Object;
using Mimerex.WebApp.Models.Common;
using Mimerex.WebApp.Models.Grid;
using Mimerex.WebApp.Models.Grid.Callbacks;
using Mimerex.WebApp.Resources;

namespace Mimerex.WebApp.Models.AM.Object
{
	/// <summary>
	/// Grid of diary records for one object, keyed by ObjectId. Every constructor passes
	/// PROFILE_NAME to the base class and uses GridProfileType.AM, so all instances share one
	/// stored profile whatever object they show.
	/// </summary>
	public class ObjectDiaryGrid : WebGrid
	{
		/// <summary>
		/// Column identifiers used by DeclareColumns. Apart from cCheckBoxSelect, the names used
		/// there match the aliases the SQL produces (dteDate, txtDiaryKind, txtClass, txtNode,
		/// txtMsg, sPerson, txtSubject, RemovedDate, RemovedByPerson, hasAttachments). Renaming an
		/// entry without renaming the matching SQL alias would separate the column from its data.
		/// </summary>
		public enum ColumnIds { Icon, dteDate, txtDiaryKind, txtClass, txtNode, txtMsg, sPerson, txtSubject, RemovedDate, RemovedByPerson, hasAttachments, cCheckBoxSelect };

		/// <summary>
		/// Profile key handed to the base constructor by all three constructors; the double
		/// backslash in the literal yields a single backslash in the stored name.
		/// </summary>
		public const string PROFILE_NAME = "Console\\CDiaryCtrl.State.Diary";

		public int ObjectId { get; set; }

		/// <summary>
		/// Builds a grid without an object id; ObjectId keeps its default of 0 until assigned.
		/// </summary>
		public ObjectDiaryGrid() : base(PROFILE_NAME)
		{
			AllowHighlight = true;
			AllowClickToUrl = true;
			ProfileType = GridProfileType.AM;
			// Columns are declared before LoadState in every constructor, so the state that is
			// loaded is applied to a grid whose columns already exist.
			DeclareColumns();
			LoadState();
		}

		/// <summary>
		/// Builds a grid for the given object id; the id is assigned before columns are declared
		/// and state is loaded, the same order the other constructors use.
		/// </summary>
		public ObjectDiaryGrid(int objectId) : base(PROFILE_NAME)
		{
			AllowHighlight = true;
			AllowClickToUrl = true;
			ObjectId = objectId;
			ProfileType = GridProfileType.AM;
			DeclareColumns();
			LoadState();
		}

		/// <summary>
		/// Rebuilds the grid from string key/value data, such as the parameters written by
		/// OnInitialSelect. A null dictionary makes the ContainsKey call throw
		/// NullReferenceException.
		/// </summary>
		public ObjectDiaryGrid(Dictionary<string, string> additionalData) : base(PROFILE_NAME)
		{
			AllowHighlight = true;
			AllowClickToUrl = true;
			// Without this key the grid keeps ObjectId at 0, so the outer filter lintNodeId = 0
			// matches only rows whose node id is 0.
			if (additionalData.ContainsKey("ObjectId"))
			{
				// int.Parse throws FormatException for non-numeric text such as "abc" and
				// OverflowException for values beyond Int32, for example "3000000000"; "42"
				// becomes 42.
				ObjectId = int.Parse(additionalData["ObjectId"]);
			}
			ProfileType = GridProfileType.AM;
			DeclareColumns();
			LoadState();
		}

		/// <summary>
		/// Returns true for every instance of this grid, whatever its object or state.
		/// </summary>
		public override bool EmptyInitialSelect()
		{
			return true;
		}

		/// <summary>
		/// Supplies the localized Asset_ObjectDiaryGrid_StateString resource as the profile's
		/// initial value, so the starting state can differ by UI language.
		/// </summary>
		public override string GetInitialProfileValue()
		{
			return Localization.Asset_ObjectDiaryGrid_StateString;
		}

		/// <summary>
		/// Writes ObjectId into the response's additional parameters under "ObjectId", the key the
		/// dictionary constructor reads. For example, ObjectId 42 is stored as "42" and parsed back
		/// to 42.
		/// </summary>
		public override void OnInitialSelect(SelectCallbackResponse response)
		{
			response.AdditionalParameters["ObjectId"] = ObjectId.ToString();
		}

		/// <summary>
		/// Chooses the response constructor from the callback model. A null model gives a response
		/// built from the grid alone; otherwise the model is passed on together with the grid.
		/// </summary>
		public override SelectCallbackResponse GetSelectCallbackResponse(CallbackModel model)
		{
			if (model == null)
			{
				return new ObjectDiarySelectResponse(this);
			}

			return new ObjectDiarySelectResponse(model, this);
		}

		/// <summary>
		/// Select response that owns the diary SQL. FormatQuery fills the inherited _query text and
		/// _whereParameters collection, and reads the grid through _grid, casting it back to
		/// ObjectDiaryGrid to get ObjectId and ShowRemoved.
		/// </summary>
		public class ObjectDiarySelectResponse : SelectCallbackResponse
		{
			/// <summary>
			/// Used when GetSelectCallbackResponse receives a null model.
			/// </summary>
			public ObjectDiarySelectResponse(ObjectDiaryGrid grid) : base(grid)
			{
			}

			/// <summary>
			/// Used for callbacks that carry a model; the model and the grid both go to the base
			/// response.
			/// </summary>
			public ObjectDiarySelectResponse(CallbackModel model, ObjectDiaryGrid grid) : base(model, grid)
			{
			}

			protected override void FormatQuery()
			{
				// The helper supplies the RightsJoin(true) fragment spliced into the document
				// branch. The non-admin hasAttachments expression refers to the alias dr, so it
				// depends on that fragment defining dr. With no matching rights row, dr.PersonId
				// is null and the attachment flag becomes 0.
				AMDocumentsPermissionHelper amDocumentsPermHelp = new AMDocumentsPermissionHelper();

				// The two log branches split tblLog on KindId. Rows with a KindId need a matching
				// tblKind and tblNode row, and for non-admins also a KindRight row for one of the
				// person's roles with CanRead = 1. Rows without a KindId take their subject from
				// tString through a nested CASE. In the first branch, lintLogKindId maps as 11→8,
				// NULL→NULL, ≤3→unchanged, 7–8→2, 24–25→12, 13→14, 14→8, anything else→1; for
				// example, 5 gives 1. The second branch maps 14 to 1 but 15 and 16 to 9, and 17 to
				// 15. TempKeyId prefixes keep ids from different tables apart, for example log 7
				// gives 'l_7' and history 7 gives 'h_7'.
				_query = 
					$"SELECT AUX.*, P.sPerson AS RemovedByPerson, P.PersonPortraitHash RemovedByPersonPortraitHash\r\n" +
					$"        FROM ( \r\n" +
					$"\t\t\tSELECT\r\n" +
					$"\t\t\tD.*,\r\n" +
					$"\t\t\tCL.LocalizedText AS txtClass,\r\n" +
					$"\t\t\tN.lintIconId,\r\n" +
					$"\t\t\tN.txtName AS txtNode,\r\n" +
					$"\t\t\tDET.dteRqCreated AS dteDetectRqCreated,\r\n" +
					$"\t\t\tDETK.txtDetectKind,\r\n" +
					$"\t\t\tDETU.sPerson AS sDetectPerson,\r\n" +
					$"\t\t\tU.sPerson,\r\n" +
					$"\t\t\tU.iPersonId UserPersonId,\r\n" +
					$"\t\t\tU.PersonPortraitHash UserPortraitHash,\r\n" +
					$"\t\t\tcoalesce(DICT.txtText, S.mString) AS txtDiaryKind\r\n" +
					$"\t\tFROM ( \r\n" +
					$"\t\t\tSELECT * FROM (\r\n" +
					$"\t\t\t\tSELECT DISTINCT\r\n" +
					$"\t\t\t\t\tintLogId,\r\n" +
					$"\t\t\t\t\t0 AS intHistoryId,\r\n" +
					$"\t\t\t\t\t0 AS intNoticeId,\r\n" +
                    $"                    0 AS documentId,\r\n" +
					$"\t\t\t\t\t0 AS intInstHistId,\r\n" +
					$"\t\t\t\t\t0 AS intHdTicketId,\r\n" +
					$"\t\t\t\t\tCASE WHEN lintLogKindId=11 THEN 8 ELSE\r\n" +
					$"\t\t\t\t\t\tCASE WHEN lintLogKindId IS NULL THEN NULL ELSE\r\n" +
					$"\t\t\t\t\t\t\tCASE WHEN lintLogKindId<=3 THEN lintLogKindId ELSE\r\n" +
					$"\t\t\t\t\t\t\t\tCASE WHEN lintLogKindId>=7 AND lintLogKindId<=8 THEN 2 ELSE \r\n" +
					$"\t\t\t\t\t\t\t\t\tcase when lintLogKindId>=24 and lintLogKindId<=25 then 12 else \r\n" +
					$"                                        case when lintLogKindId=13 then 14 else\r\n" +
					$"                                            case when lintLogKindId=14 then 8 else 1 end\r\n" +
					$"                                        end\r\n" +
					$"                                    end\r\n" +
					$"\t\t\t\t\t\t\t\tend\r\n" +
					$"\t\t\t\t\t\t\tEND\r\n" +
					$"\t\t\t\t\t\tEND\r\n" +
					$"\t\t\t\t\tEND AS lintDiaryKindId,\r\n" +
					$"\t\t\t\t\tlintNodeId,\r\n" +
					$"\t\t\t\t\tlintDetectId,\r\n" +
					$"\t\t\t\t\tdteLog AS dteDate,\r\n" +
					$"\t\t\t\t\tliLogPersonId AS liPersonId,\r\n" +
					$"\t\t\t\t\tlintLogKindId,\r\n" +
					$"\t\t\t\t\tcast(case lintLogKindId\r\n" +
					$"\t\t\t\t\t\twhen 24 then (select mString from tString where iStringId=25)\r\n" +
					$"\t\t\t\t\t\twhen 25 then (select mString from tString where iStringId=26)\r\n" +
                    $"                        when 13 then (select mString from tString where iStringId=149)\r\n" +
                    $"                        when 14 then (select mString from tString where iStringId=147)\r\n" +
					$"\t\t\t\t\t\telse '' \r\n" +
					$"\t\t\t\t\tend as nvarchar(255)) txtSubject,\r\n" +
					$"\t\t\t\t\tCAST(L.txtLog AS NVARCHAR(512)) AS txtMsg,\r\n" +
					$"\t\t\t\t\t0 AS intHistoryFlags,\r\n" +
					$"\t\t\t\t\t0 AS lintDocumentKindId,\r\n" +
					$"\t\t\t\t\t0 AS lintHistoryOpNodeId,\r\n" +
					$"\t\t\t\t\tcast(0 as bit) AS hasAttachments,\r\n" +
					$"\t\t\t\t\t0 AS lintInstHistDiaryKindId,\r\n" +
					$"\t\t\t\t\tRemovedDate,\r\n" +
					$"\t\t\t\t\tRemovedByPersonId,\r\n" +
					$"\t\t\t\t\tNULL AS DocumentFolderId,\r\n" +
					$"\t\t\t\t\tNULL AS DiaryKindStringId,\r\n" +
                    $"                     'l_' + cast(intLogId as nvarchar(20)) AS TempKeyId\r\n" +
					$"\t\t\t\t\tFROM tblLog L \r\n" +
					$"\t\t\t\t\tINNER JOIN tblKind k on k.intKindId=L.KindId\r\n" +
					$"\t\t\t\t\tINNER JOIN tblNode n on n.intNodeId=L.lintNodeId\r\n" +
					$"\t\t\t\t\t------ prava na vlastnosti --------- \r\n" +
					$"\t\t\t\t\t{(PersonPrincipal.CurrentPerson.IsAMAdmin() ? " WHERE L.KindId IS NOT NULL" : @"INNER JOIN (
						select
							kr.KindId,
							kr.ClassId,
							kr.CanRead
						from KindRight kr
							join tRolePerson rp on rp.liRolePersonRoleId = kr.RoleId and rp.liRolePersonPersonId = @personId
						group by kr.KindId, kr.ClassId, kr.CanRead
						having kr.CanRead = 1
						) kr on kr.KindId = k.intKindId and(kr.ClassId is null or kr.ClassId = n.lintClassId)
						WHERE L.KindId IS NOT NULL AND CanRead = 1 ")} ---------------------------------\r\n" +
					$"\t\t\t\t\t) D \r\n" +
					$"\r\n" +
                    $"                    UNION ALL\r\n" +
					$"\r\n" +
					$"                    SELECT * FROM (\r\n" +
					$"\t\t\t\t        SELECT DISTINCT\r\n" +
					$"\t\t\t\t\t        intLogId,\r\n" +
					$"\t\t\t\t\t        0 AS intHistoryId,\r\n" +
					$"\t\t\t\t\t        0 AS intNoticeId,\r\n" +
                    $"                            0 AS documentId,\r\n" +
					$"\t\t\t\t\t        0 AS intInstHistId,\r\n" +
					$"\t\t\t\t\t        0 AS intHdTicketId,\r\n" +
					$"\t\t\t\t\t        CASE WHEN lintLogKindId=11 THEN 8 ELSE\r\n" +
					$"\t\t\t\t\t\t        CASE WHEN lintLogKindId IS NULL THEN NULL ELSE\r\n" +
					$"\t\t\t\t\t\t\t        CASE WHEN lintLogKindId<=3 THEN lintLogKindId ELSE\r\n" +
					$"\t\t\t\t\t\t\t\t        CASE WHEN lintLogKindId>=7 AND lintLogKindId<=8 THEN 2 ELSE \r\n" +
					$"\t\t\t\t\t\t\t\t\t        case when lintLogKindId>=24 and lintLogKindId<=25 then 12 else\r\n" +
                    $"                                                case when lintLogKindId=13 then 14 else\r\n" +
                    $"                                                    case when lintLogKindId=15 then 9 else\r\n" +
                    $"                                                        case when lintLogKindId=16 then 9 else\r\n" +
                    $"                                                            case when lintLogKindId=17 then 15 else 1 end\r\n" +
                    $"                                                        end\r\n" +
                    $"                                                    end\r\n" +
                    $"                                                end\r\n" +
                    $"                                            end\r\n" +
					$"\t\t\t\t\t\t\t\t        end\r\n" +
					$"\t\t\t\t\t\t\t        END\r\n" +
					$"\t\t\t\t\t\t        END\r\n" +
					$"\t\t\t\t\t        END AS lintDiaryKindId,\r\n" +
					$"\t\t\t\t\t        lintNodeId,\r\n" +
					$"\t\t\t\t\t        lintDetectId,\r\n" +
					$"\t\t\t\t\t        dteLog AS dteDate,\r\n" +
					$"\t\t\t\t\t        liLogPersonId AS liPersonId,\r\n" +
					$"\t\t\t\t\t        lintLogKindId,\r\n" +
					$"\t\t\t\t\t        cast(s.mString as nvarchar(255)) txtSubject,\r\n" +
					$"\t\t\t\t\t        CAST(L.txtLog AS NVARCHAR(512)) AS txtMsg,\r\n" +
					$"\t\t\t\t\t        0 AS intHistoryFlags,\r\n" +
					$"\t\t\t\t\t        0 AS lintDocumentKindId,\r\n" +
					$"\t\t\t\t\t        0 AS lintHistoryOpNodeId,\r\n" +
					$"\t\t\t\t\t        cast(0 as bit) AS hasAttachments,\r\n" +
					$"\t\t\t\t\t        0 AS lintInstHistDiaryKindId,\r\n" +
					$"\t\t\t\t\t        RemovedDate,\r\n" +
					$"\t\t\t\t\t        RemovedByPersonId,\r\n" +
					$"\t\t\t\t\t        NULL AS DocumentFolderId,\r\n" +
					$"\t\t\t\t\t        NULL AS DiaryKindStringId,\r\n" +
                    $"                            'l_' + cast(intLogId as nvarchar(20)) AS TempKeyId\r\n" +
					$"\t\t\t\t        FROM tblLog L \r\n" +
                    $"                             left join tString s on s.iStringId=case L.DetectKindId\r\n" +
		            $"                        when 1 then 134\r\n" +
		            $"                        when 2 then 135\r\n" +
                    $"                                else case lintLogKindId\r\n" +
                    $"                                    when 13 then 145\r\n" +
                    $"                                    when 15 then 161\r\n" +
                    $"                                    when 16 then 162\r\n" +
                    $"                                    when 17 then 163\r\n" +
                    $"                                    end\r\n" +
		            $"                        end\r\n" +
                    $"                        WHERE L.KindId IS NULL\r\n" +
					$"\t\t\t\t\t) D \r\n" +
                    $"                \r\n" +
                    $"                    UNION ALL\r\n" +
					$"\r\n" +
					$"\t\t\t\t\tSELECT * FROM (\r\n" +
					$"\t\t\t\t\t\tSELECT\r\n" +
					$"\t\t\t\t\t\t\tNULL AS intLogId,\r\n" +
					$"\t\t\t\t\t\t\tintHistoryId,\r\n" +
					$"\t\t\t\t\t\t\tNULL AS intNoticeId,\r\n" +
                    $"                            NULL AS documentId,\r\n" +
					$"\t\t\t\t\t\t\tNULL AS intInstHistId,\r\n" +
					$"\t\t\t\t\t\t\tNULL AS intHdTicketId,\r\n" +
					$"\t\t\t\t\t\t\t5 AS lintDiaryKindId,\r\n" +
					$"\t\t\t\t\t\t\tlintNodeId,\r\n" +
					$"\t\t\t\t\t\t\tlintDetectId,\r\n" +
					$"\t\t\t\t\t\t\tdteDateTime AS dteDate,\r\n" +
					$"\t\t\t\t\t\t\tliPersonId,\r\n" +
					$"\t\t\t\t\t\t\tNULL AS lintLogKindId,\r\n" +
					$"\t\t\t\t\t\t\tD.txtText AS txtSubject,\r\n" +
					$"\t\t\t\t\t\t\tCASE\r\n" +
                    $"                                WHEN intFlags = 768 THEN\r\n" +
					$"\t\t\t\t\t\t\t        replace(replace(T.mString,'$1',ISNULL(txtOp2NodeName, T2.mString)),'$2',ISNULL(txtOpNodeName, T2.mString)) \r\n" +
                    $"                                WHEN intFlags = 2816 THEN -- automatically moved\r\n" +
                    $"                                    replace(replace(replace(T3.mString,'$1',ISNULL(txtOp2NodeName, T3.mString)),'$2',ISNULL(txtOpNodeName, T3.mString)),'$3',ISNULL(objr.Name, T3.mString))\r\n" +
                    $"                                WHEN intFlags = 3329 THEN\r\n" +
                    $"                                    replace(T4.mString, '$1', ISNULL(txtOpNodeName, T4.mString))\r\n" +
                    $"                                WHEN intFlags = 3330 THEN\r\n" +
                    $"                                    replace(T5.mString, '$1', ISNULL(txtOpNodeName, T5.mString))\r\n" +
                    $"                                WHEN intFlags = 3331 THEN\r\n" +
                    $"                                    replace(T6.mString, '$1', ISNULL(txtOpNodeName, T6.mString))\r\n" +
                    $"                                WHEN intFlags = 3332 THEN\r\n" +
                    $"                                    replace(T7.mString, '$1', ISNULL(txtOpNodeName, T7.mString))\r\n" +
                    $"                                WHEN intFlags = 3333 THEN\r\n" +
					$"\t\t\t\t\t\t\t        replace(T8.mString, '$1', ISNULL(txtOpNodeName, T8.mString))\r\n" +
                    $"                                WHEN intFlags = 3334 THEN\r\n" +
					$"\t\t\t\t\t\t\t        replace(T9.mString, '$1', ISNULL(txtOpNodeName, T9.mString))\r\n" +
					$"\t\t\t\t\t\t\t    ELSE ISNULL(txtOpNodeName,'')\r\n" +
                    $"                            END AS txtMsg,\r\n" +
					$"\t\t\t\t\t\t\t  intFlags,\r\n" +
					$"\t\t\t\t\t\t\t  NULL AS lintDocumentKindId,\r\n" +
					$"\t\t\t\t\t\t\t  lintOpNodeId,\r\n" +
					$"\t\t\t\t\t\t\tcast(0 as bit) AS hasAttachments,\r\n" +
					$"\t\t\t\t\t\t\tNULL AS lintInstHistDiaryKindId,\r\n" +
					$"\t\t\t\t\t\t\tRemovedDate,\r\n" +
					$"\t\t\t\t\t\t\tRemovedByPersonId,\r\n" +
					$"\t\t\t\t\t\t\tNULL AS DocumentFolderId,\r\n" +
					$"\t\t\t\t\t\t\tNULL AS DiaryKindStringId,\r\n" +
                    $"                            'h_' + cast(intHistoryId as nvarchar(20)) AS TempKeyId\r\n" +
					$"\t\t\t\t\t\tFROM\r\n" +
					$"\t\t\t\t\t\t\ttblHistory AS H\r\n" +
					$"\t\t\t\t\t\t\tINNER JOIN(SELECT lintHistoryFlags, txtText FROM tblDict) AS D ON D.lintHistoryFlags = H.intFlags\r\n" +
					$"\t\t\t\t\t\t\tLEFT JOIN tblNode AS N ON N.intNodeId = H.lintOpNodeId\r\n" +
					$"\t\t\t\t\t\t\tLEFT JOIN tString AS T ON T.iStringId = 30\r\n" +
					$"\t\t\t\t\t\t\tLEFT JOIN tString AS T2 ON T2.iStringId = 31\r\n" +
                    $"                            LEFT JOIN tString AS T3 ON T3.iStringId = 154 -- automatically moved message\r\n" +
                    $"                            LEFT JOIN tString AS T4 ON T4.iStringId = 155 -- copied from object\r\n" +
                    $"                            LEFT JOIN tString AS T5 ON T5.iStringId = 156 -- copied to object\r\n" +
                    $"                            LEFT JOIN tString AS T6 ON T6.iStringId = 157 -- moved from object\r\n" +
                    $"                            LEFT JOIN tString AS T7 ON T7.iStringId = 158 -- moved to object\r\n" +
                    $"                            LEFT JOIN tString AS T8 ON T8.iStringId = 159 -- replaced by object\r\n" +
                    $"                            LEFT JOIN tString AS T9 ON T9.iStringId = 160 -- replaced object\r\n" +
                    $"                            LEFT JOIN ObjectRule AS objr ON objr.id = H.ObjectRuleId\r\n" +
					$"\t\t\t\t\t) D \r\n" +
					$"\r\n" +
					$"\t\t\t\t\tUNION ALL\r\n" +
					$"\r\n" +
					$"\t\t\t\t\tSELECT* FROM(\r\n" +
					$"\t\t\t\t\t\tSELECT\r\n" +
					$"\t\t\t\t\t\t\tNULL AS intLogId,\r\n" +
					$"\t\t\t\t\t\t\tNULL AS intHistoryId,\r\n" +
					$"\t\t\t\t\t\t\tn.intNoticeId,\r\n" +
                    $"                            NULL AS documentId,\r\n" +
					$"\t\t\t\t\t\t\tNULL AS intInstHistId,\r\n" +
					$"\t\t\t\t\t\t\tNULL AS intHdTicketId,\r\n" +
					$"\t\t\t\t\t\t\t4 AS lintDiaryKindId,\r\n" +
					$"\t\t\t\t\t\t\tn.lintNodeId,\r\n" +
					$"\t\t\t\t\t\t\tNULL AS lintDetectId,\r\n" +
					$"\t\t\t\t\t\t\tn.dteDateTime AS dteDate,\r\n" +
					$"\t\t\t\t\t\t\tn.liPersonId,\r\n" +
					$"\t\t\t\t\t\t\tNULL AS lintLogKindId,\r\n" +
					$"\t\t\t\t\t\t\tn.txtSubject,\r\n" +
					$"\t\t\t\t\t\t\tCAST(n.txtDesc as nvarchar(255)) AS txtMsg,\r\n" +
					$"\t\t\t\t\t\t\tNULL AS intHistoryFlags,\r\n" +
					$"\t\t\t\t\t\t\tNULL AS lintDocumentKindId,\r\n" +
					$"\t\t\t\t\t\t\tNULL AS lintHistoryOpNodeId,\r\n" +
					$"\t\t\t\t\t\t\tcast(case when att.cnt > 0 then 1 else 0 end as bit) hasAttachments,\r\n" +
					$"\t\t\t\t\t\t\tNULL AS lintInstHistDiaryKindId,\r\n" +
					$"\t\t\t\t\t\t\tRemovedDate,\r\n" +
					$"\t\t\t\t\t\t\tRemovedByPersonId,\r\n" +
					$"\t\t\t\t\t\t\tNULL AS DocumentFolderId,\r\n" +
					$"\t\t\t\t\t\t\tNULL AS DiaryKindStringId,\r\n" +
                    $"                            'n_' + cast(intNoticeId as nvarchar(20)) AS TempKeyId\r\n" +
					$"\t\t\t\t\t\tFROM tblNotice n\r\n" +
					$"\t\t\t\t\t\t\tleft join (select\r\n" +
					$"\t\t\t\t\t\t\t\t\td.AMNoticeId,\r\n" +
					$"\t\t\t\t\t\t\t\t\tcount(*) cnt\r\n" +
					$"\t\t\t\t\t\t\t\tfrom tDocument d\r\n" +
					$"\t\t\t\t\t\t\t\tgroup by d.AMNoticeId\r\n" +
					$"\t\t\t\t\t\t\t) att on att.AMNoticeId=n.intNoticeId\r\n" +
					$"\t\t\t\t\t) D \r\n" +
					$"\r\n" +
					$"\t\t\t\t\tUNION ALL\r\n" +
					$"\r\n" +
                    $"                    SELECT * FROM (\r\n" +
	                $"                    SELECT\r\n" +
		            $"                    NULL AS intLogId,\r\n" +
		            $"                    NULL AS intHistoryId,\r\n" +
		            $"                    NULL AS intNoticeId,\r\n" +
                    $"                    amdoc.id AS documentId,\r\n" +
		            $"                    NULL AS intInstHistId,\r\n" +
		            $"                    NULL AS intHdTicketId,\r\n" +
		            $"                    CASE WHEN amdoc.dteRemoved IS NOT NULL THEN 11 ELSE 6 END AS lintDiaryKindId,\r\n" +
		            $"                    nd.lintNodeId,\r\n" +
		            $"                    NULL AS lintDetectId,\r\n" +
		            $"                    CreatedDate AS dteDate,\r\n" +
		            $"                    amdoc.liCreatedPersonId AS liPersonId,\r\n" +
		            $"                    NULL AS lintLogKindId,\r\n" +
		            $"                    DCT.txtText AS txtSubject,\r\n" +
		            $"                    amdoc.IdNumber AS txtMsg,\r\n" +
		            $"                    NULL AS intHistoryFlags,\r\n" +
		            $"                    amdoc.lintDocumentKindId,\r\n" +
		            $"                    NULL AS lintHistoryOpNodeId,\r\n" +
                    $"                    cast({(PersonPrincipal.CurrentPerson.IsAMAdmin() ? "case when att.cnt > 0 then 1 else 0 end" : "case when dr.PersonId is null then 0 else case when att.cnt > 0 then 1 else 0 end end")} as bit) as hasAttachments,\r\n" +
		            $"                    NULL AS lintInstHistDiaryKindId,\r\n" +
		            $"                    RemovedDate,\r\n" +
		            $"                    RemovedByPersonId,\r\n" +
                    $"                    amdoc.DocumentFolderId,\r\n" +
		            $"                    NULL AS DiaryKindStringId,\r\n" +
                    $"                    NULL AS TempKeyId\r\n" +
	                $"                    FROM tblDocument amdoc\r\n" +
		            $"                    INNER JOIN NodeDocument AS nd ON nd.AMDocumentId = amdoc.id\r\n" +
		            $"                    INNER JOIN tblDict AS DCT ON DCT.lintDocumentKindId = amdoc.lintDocumentKindId\r\n" +
		            $"                    left join (\r\n" +
		            $"\t\t\t                    select\r\n" +
		            $"\t\t\t\t                    d.AMDocumentId,\r\n" +
		            $"\t\t\t\t                    count(*) cnt\r\n" +
		            $"\t\t\t                    from tDocument d\r\n" +
		            $"\t\t\t                    group by d.AMDocumentId\r\n" +
		            $"\t\t                    ) att on att.AMDocumentId=amdoc.id\r\n" +
		            $"\t\t                    --prava na slozku dokumentu\r\n" +
		            $"\t\t                    {amDocumentsPermHelp.RightsJoin(true)}\r\n" +
	                $"                ) D\r\n" +
                    $"\r\n" +
                    $"                    UNION ALL\r\n" +
					$"\r\n" +
					$"\t\t\t\t\tSELECT* FROM(\r\n" +
					$"\t\t\t\t\t\tSELECT\r\n" +
					$"\t\t\t\t\t\t\tNULL AS intLogId,\r\n" +
					$"\t\t\t\t\t\t\tNULL AS intHistoryId,\r\n" +
					$"\t\t\t\t\t\t\tNULL AS intNoticeId,\r\n" +
                    $"                            NULL AS documentId,\r\n" +
					$"\t\t\t\t\t\t\tintInstHistId,\r\n" +
					$"\t\t\t\t\t\t\tNULL AS intHdTicketId,\r\n" +
					$"\t\t\t\t\t\t\t7 AS lintDiaryKindId,\r\n" +
					$"\t\t\t\t\t\t\tlintNodeId,\r\n" +
					$"\t\t\t\t\t\t\tlintDetectId,\r\n" +
					$"\t\t\t\t\t\t\tdteDate,\r\n" +
					$"\t\t\t\t\t\t\tliPersonId,\r\n" +
					$"\t\t\t\t\t\t\tNULL AS lintLogKindId,\r\n" +
					$"\t\t\t\t\t\t\ttxtSubject,\r\n" +
					$"\t\t\t\t\t\t\tP.txtProductName AS txtMsg,\r\n" +
					$"\t\t\t\t\t\t\tNULL AS intHistoryFlags,\r\n" +
					$"\t\t\t\t\t\t\tNULL AS lintDocumentKindId,\r\n" +
					$"\t\t\t\t\t\t\tNULL AS lintHistoryOpNodeId,\r\n" +
					$"\t\t\t\t\t\t\tcast(0 as bit) AS hasAttachments,\r\n" +
					$"\t\t\t\t\t\t\tlintInstHistDiaryKindId,\r\n" +
					$"\t\t\t\t\t\t\tNULL RemovedDate,\r\n" +
					$"\t\t\t\t\t\t\tNULL RemovedByPersonId,\r\n" +
					$"\t\t\t\t\t\t\tNULL AS DocumentFolderId,\r\n" +
					$"\t\t\t\t\t\t\tNULL AS DiaryKindStringId,\r\n" +
                    $"                            NULL AS TempKeyId\r\n" +
					$"\t\t\t\t\t\tFROM(\r\n" +
					$"\t\t\t\t\t\t\tSELECT\r\n" +
					$"\t\t\t\t\t\t\t\tintInstHistId,\r\n" +
					$"\t\t\t\t\t\t\t\tlintComputerNodeId AS lintNodeId,\r\n" +
					$"\t\t\t\t\t\t\t\tlintInstallDetectId AS lintDetectId,\r\n" +
					$"\t\t\t\t\t\t\t\tlintProductId,\r\n" +
					$"\t\t\t\t\t\t\t\tInstalled dteDate,\r\n" +
					$"\t\t\t\t\t\t\t\t(SELECT iPersonId FROM tPerson WHERE bPersonSystem = 1) AS liPersonId,\r\n" +
  					$"\t\t\t\t\t\t\t\t(SELECT txtText FROM tblDict WHERE lintInstallMsgId = 0) AS txtSubject,\r\n" +
					$"\t\t\t\t\t\t\t\t2 AS lintInstHistDiaryKindId\r\n" +
					$"\t\t\t\t\t\t\tFROM tblInstHist\r\n" +
                    $"\t\t\t\t\t\t\twhere dteInstallDetected IS NOT NULL\r\n" +
					$"\r\n" +
					$"\t\t\t\t\t\t\tUNION ALL\r\n" +
					$"\r\n" +
					$"\t\t\t\t\t\t\tSELECT\r\n" +
					$"\t\t\t\t\t\t\t\tintInstHistId,\r\n" +
					$"\t\t\t\t\t\t\t\tlintComputerNodeId AS lintNodeId,\r\n" +
					$"\t\t\t\t\t\t\t\tlintInstallDetectId AS lintDetectId,\r\n" +
					$"\t\t\t\t\t\t\t\tlintProductId,\r\n" +
					$"\t\t\t\t\t\t\t\tInstalled dteDate,\r\n" +
					$"\t\t\t\t\t\t\t\tliInstalledPersonId AS liPersonId,\r\n" +
					$"\t\t\t\t\t\t\t\t(SELECT txtText FROM tblDict WHERE lintInstallMsgId = 1) AS txtSubject,\r\n" +
					$"\t\t\t\t\t\t\t\t1 AS lintInstHistDiaryKindId\r\n" +
					$"\t\t\t\t\t\t\tFROM tblInstHist\r\n" +
                    $"\t\t\t\t\t\t\twhere dteInstalled IS NOT NULL\r\n" +
					$"\r\n" +
					$"\t\t\t\t\t\t\tUNION ALL\r\n" +
					$"\r\n" +
					$"\t\t\t\t\t\t\tSELECT\r\n" +
					$"\t\t\t\t\t\t\t\tintInstHistId,\r\n" +
					$"\t\t\t\t\t\t\t\tlintComputerNodeId AS lintNodeId,\r\n" +
					$"\t\t\t\t\t\t\t\tlintUnistallDetectId AS lintDetectId,\r\n" +
					$"\t\t\t\t\t\t\t\tlintProductId,\r\n" +
					$"\t\t\t\t\t\t\t\tUninstalled dteDate,\r\n" +
					$"\t\t\t\t\t\t\t\t(SELECT iPersonId FROM tPerson WHERE bPersonSystem = 1) AS liPersonId,\r\n" +
  					$"\t\t\t\t\t\t\t\t(SELECT txtText FROM tblDict WHERE lintInstallMsgId = 2) AS txtSubject,\r\n" +
					$"\t\t\t\t\t\t\t\t4 AS lintInstHistDiaryKindId\r\n" +
					$"\t\t\t\t\t\t\tFROM tblInstHist\r\n" +
                    $"\t\t\t\t\t\t\twhere dteUninstallDetected IS NOT NULL\r\n" +
					$"\r\n\r\n" +
					$"\t\t\t\t\t\t\tUNION ALL\r\n" +
					$"\r\n" +
					$"\t\t\t\t\t\t\tSELECT\r\n" +
					$"\t\t\t\t\t\t\t\tintInstHistId,\r\n" +
					$"\t\t\t\t\t\t\t\tlintComputerNodeId AS lintNodeId,\r\n" +
					$"\t\t\t\t\t\t\t\tlintUnistallDetectId AS lintDetectId,\r\n" +
					$"\t\t\t\t\t\t\t\tlintProductId,\r\n" +
					$"\t\t\t\t\t\t\t\tUninstalled dteDate,\r\n" +
					$"\t\t\t\t\t\t\t\tliUninstalledPersonId AS liPersonId,\r\n" +
					$"\t\t\t\t\t\t\t\t(SELECT txtText FROM tblDict WHERE lintInstallMsgId = 3) AS txtSubject,\r\n" +
					$"\t\t\t\t\t\t\t\t3 AS lintInstHistDiaryKindId\r\n" +
					$"\t\t\t\t\t\t\tFROM tblInstHist\r\n" +
                    $"\t\t\t\t\t\t\twhere dteUninstalled IS NOT NULL\r\n" +
					$"\t\t\t\t\t\t\t) AS IH\r\n" +
					$"\t\t\t\t\t\t\tINNER JOIN vProduct AS P ON P.intProductId = IH.lintProductId\r\n" +
					$"\t\t\t\t\t) D \r\n" +
					$"\r\n" +
					$"\t\t\t\t\tUNION ALL\r\n" +
					$"\r\n" +
                    $"                    SELECT * FROM (\r\n" +
	                $"                    SELECT\r\n" +
		            $"                    NULL AS intLogId,\r\n" +
		            $"                    NULL AS intHistoryId,\r\n" +
		            $"                    NULL AS intNoticeId,\r\n" +
                    $"                    NULL AS documentId,\r\n" +
		            $"                    NULL AS intInstHistId,\r\n" +
		            $"                    HDT.iHdTicketId AS intHdTicketId,\r\n" +
		            $"                    9 AS lintDiaryKindId,\r\n" +
		            $"                    TN.NodeId AS lintNodeId,\r\n" +
		            $"                    NULL AS lintDetectId,\r\n" +
		            $"                    HDT.dHdTicket AS dteDate,\r\n" +
		            $"                    TN.CreatedByPersonId AS liPersonId,\r\n" +
		            $"                    NULL AS lintLogKindId,\r\n" +
		            $"                    HDT.sHdTicket + ' (' + HDT.sHdTicketMessageTag + ')' AS txtSubject,\r\n" +
		            $"                    CONVERT(NVARCHAR(255),tAct.mActNotice) AS txtMsg,\r\n" +
		            $"                    NULL AS intHistoryFlags,\r\n" +
		            $"                    NULL AS lintDocumentKindId,\r\n" +
		            $"                    NULL AS lintHistoryOpNodeId,\r\n" +
		            $"                    cast(0 as bit) AS hasAttachments,\r\n" +
		            $"                    NULL AS lintInstHistDiaryKindId,\r\n" +
		            $"                    NULL RemovedDate,\r\n" +
		            $"                    NULL RemovedByPersonId,\r\n" +
		            $"                    NULL AS DocumentFolderId,\r\n" +
		            $"                    NULL AS DiaryKindStringId,\r\n" +
                    $"                    NULL AS TempKeyId\r\n" +
	                $"                    FROM tHdTicket AS HDT\r\n" +
		            $"                    LEFT JOIN tAct ON tAct.iActId=HDT.liHdTicketStartingActId\r\n" +
		            $"                    JOIN TicketNode TN ON TN.TicketId = HDT.iHdTicketId AND TN.Removed IS NULL\r\n" +
	                $"                    WHERE HDT.dHdTicketRemoved IS NULL\r\n" +
                    $"                    ) D\r\n" +
					$"\t\t\t\t\t\r\n" +
					$"\t\t\t\t\tUNION ALL\r\n" +
					$"\r\n" +
					$"\t\t\t\t\t/* pujceni veci */\r\n" +
					$"\t\t\t\t\tSELECT* FROM(\r\n" +
					$"\t\t\t\t\t\tSELECT\r\n" +
					$"\t\t\t\t\t\t\tNULL AS intLogId,\r\n" +
					$"\t\t\t\t\t\t\tNULL AS intHistoryId,\r\n" +
					$"\t\t\t\t\t\t\tNULL AS intNoticeId,\r\n" +
                    $"                            NULL AS documentId,\r\n" +
					$"\t\t\t\t\t\t\tNULL AS intInstHistId,\r\n" +
					$"\t\t\t\t\t\t\tNULL AS intHdTicketId,\r\n" +
					$"\t\t\t\t\t\t\t10 AS lintDiaryKindId,\r\n" +
					$"\t\t\t\t\t\t\tlintPersonNodeId AS lintNodeId,\r\n" +
					$"\t\t\t\t\t\t\tNULL AS lintDetectId,\r\n" +
					$"\t\t\t\t\t\t\tdteLended AS dteDate,\r\n" +
					$"\t\t\t\t\t\t\tliLendingPersonId,\r\n" +
					$"\t\t\t\t\t\t\tNULL AS lintLogKindId,\r\n" +
					$"\t\t\t\t\t\t\t(select txtText from tblDict where lintLendSubjId = 0) AS txtSubject,\r\n" +
					$"\t\t\t\t\t\t\t  REPLACE(REPLACE((SELECT txtText FROM tblDict WHERE lintLendMsgId = 0), '$1', d.txtText),'$2',CASE WHEN m.IdNumber IS NULL THEN '' ELSE m.IdNumber END) as txtMsg,\r\n" +
					$"\t\t\t\t\t\t\t0 AS intHistoryFlags,\r\n" +
					$"\t\t\t\t\t\t\tNULL AS lintDocumentKindId,\r\n" +
					$"\t\t\t\t\t\t\t0 AS lintHistoryOpNodeId,\r\n" +
					$"\t\t\t\t\t\t\tcast(0 as bit) AS hasAttachments,\r\n" +
					$"\t\t\t\t\t\t\tNULL AS lintInstHistDiaryKindId,\r\n" +
					$"\t\t\t\t\t\t\tNULL RemovedDate,\r\n" +
					$"\t\t\t\t\t\t\tNULL RemovedByPersonId,\r\n" +
					$"\t\t\t\t\t\t\tNULL AS DocumentFolderId,\r\n" +
					$"\t\t\t\t\t\t\tNULL AS DiaryKindStringId,\r\n" +
                    $"                            NULL AS TempKeyId\r\n" +
					$"\t\t\t\t\t\tFROM MediaLend ml\r\n" +
					$"\t\t\t\t\t\t\tinner join tblMedia as m on m.id = ml.MediaId\r\n" +
					$"\t\t\t\t\t\t\tinner join tblDict as d on d.lintMediaTypeId = m.lintMediaTypeId\r\n" +
					$"\t\t\t\t\t) D \r\n" +
					$"\r\n" +
					$"\t\t\t\t\t/* vraceni veci */\r\n" +
					$"\t\t\t\t\tUNION ALL\r\n" +
					$"\r\n" +
					$"\t\t\t\t\tSELECT* FROM(\r\n" +
					$"\t\t\t\t\t\tSELECT\r\n" +
					$"\t\t\t\t\t\t\tNULL AS intLogId,\r\n" +
					$"\t\t\t\t\t\t\tNULL AS intHistoryId,\r\n" +
					$"\t\t\t\t\t\t\tNULL AS intNoticeId,\r\n" +
                    $"                            NULL AS documentId,\r\n" +
					$"\t\t\t\t\t\t\tNULL AS intInstHistId,\r\n" +
					$"\t\t\t\t\t\t\tNULL AS intHdTicketId,\r\n" +
					$"\t\t\t\t\t\t\t10 AS lintDiaryKindId,\r\n" +
					$"\t\t\t\t\t\t\tlintPersonNodeId AS lintNodeId,\r\n" +
					$"\t\t\t\t\t\t\tNULL AS lintDetectId,\r\n" +
					$"\t\t\t\t\t\t\tdteReturned AS dteDate,\r\n" +
					$"\t\t\t\t\t\t\tliAcceptingPersonId,\r\n" +
					$"\t\t\t\t\t\t\tNULL AS lintLogKindId,\r\n" +
					$"\t\t\t\t\t\t\t(select txtText from tblDict where lintLendSubjId = 1) AS txtSubject,\r\n" +
					$"\t\t\t\t\t\t\t  REPLACE(REPLACE((SELECT txtText FROM tblDict WHERE lintLendMsgId = 1), '$1', d.txtText),'$2',CASE WHEN m.IdNumber IS NULL THEN '' ELSE m.IdNumber END) as txtMsg,\r\n" +
					$"\t\t\t\t\t\t\t0 AS intHistoryFlags,\r\n" +
					$"\t\t\t\t\t\t\tNULL AS lintDocumentKindId,\r\n" +
					$"\t\t\t\t\t\t\t0 AS lintHistoryOpNodeId,\r\n" +
					$"\t\t\t\t\t\t\tcast(0 as bit) AS hasAttachments,\r\n" +
					$"\t\t\t\t\t\t\tNULL AS lintInstHistDiaryKindId,\r\n" +
					$"\t\t\t\t\t\t\tNULL RemovedDate,\r\n" +
					$"\t\t\t\t\t\t\tNULL RemovedByPersonId,\r\n" +
					$"\t\t\t\t\t\t\tNULL AS DocumentFolderId,\r\n" +
					$"\t\t\t\t\t\t\tNULL AS DiaryKindStringId,\r\n" +
                    $"                            NULL AS TempKeyId\r\n" +
					$"\t\t\t\t\t\tFROM MediaLend ml\r\n" +
					$"\t\t\t\t\t\t\tinner join tblMedia as m on m.id = ml.MediaId\r\n" +
					$"\t\t\t\t\t\t\tinner join tblDict as d on d.lintMediaTypeId = m.lintMediaTypeId\r\n" +
					$"\t\t\t\t\t\tWHERE dteReturned IS NOT NULL\r\n" +
					$"\t\t\t\t\t) D \r\n" +
					$"\r\n\r\n" +
					$"\t\t\t\t\tunion all\r\n" +
					$"\r\n" +
					$"\t\t\t\t\t--prideleni lic\r\n" +
					$"\t\t\t\t\tSELECT* FROM(\r\n" +
					$"\t\t\t\t\t\tselect\r\n" +
					$"\t\t\t\t\t\t\tnull as intLogId,\r\n" +
					$"\t\t\t\t\t\t\tnull AS intHistoryId,\r\n" +
					$"\t\t\t\t\t\t\tnull AS intNoticeId,\r\n" +
                    $"                            NULL AS documentId,\r\n" +
					$"\t\t\t\t\t\t\tnull AS intInstHistId,\r\n" +
					$"\t\t\t\t\t\t\tnull AS intHdTicketId,\r\n" +
					$"\t\t\t\t\t\t\t12 AS lintDiaryKindId,\r\n" +
					$"\t\t\t\t\t\t\tDestNodeId,\r\n" +
					$"\t\t\t\t\t\t\tnull AS lintDetectId,\r\n" +
					$"\t\t\t\t\t\t\tAssignedDate AS dteDate,\r\n" +
					$"\t\t\t\t\t\t\tAssignedPersonId,\r\n" +
					$"\t\t\t\t\t\t\t24 AS lintLogKindId,\r\n" +
					$"\t\t\t\t\t\t\tcast((select mString from tString where iStringId = 25) as nvarchar(255)) AS txtSubject,\r\n" +
					$"\t\t\t\t\t\t\t  replace(replace((select mString from tString where iStringId = 18), '$1', lhia.LicInfo),'$2',lhia.ItemInfo) AS txtMsg,\r\n" +
					$"\t\t\t\t\t\t\t0 AS intHistoryFlags,\r\n" +
					$"\t\t\t\t\t\t\tnull AS lintDocumentKindId,\r\n" +
					$"\t\t\t\t\t\t\t0 AS lintHistoryOpNodeId,\r\n" +
					$"\t\t\t\t\t\t\tcast(0 as bit) AS hasAttachments,\r\n" +
					$"\t\t\t\t\t\t\tnull AS lintInstHistDiaryKindId,\r\n" +
					$"\t\t\t\t\t\t\tNULL RemovedDate,\r\n" +
					$"\t\t\t\t\t\t\tNULL RemovedByPersonId,\r\n" +
					$"\t\t\t\t\t\t\tNULL AS DocumentFolderId,\r\n" +
					$"\t\t\t\t\t\t\tNULL AS DiaryKindStringId,\r\n" +
                    $"                            NULL AS TempKeyId\r\n" +
					$"\t\t\t\t\t\tFROM LicHistItemAssign lhia\r\n" +
					$"\t\t\t\t\t\t\tjoin tString s on s.iStringId = 18\r\n" +
					$"\t\t\t\t\t\twhere lhia.DestNodeId is not null\r\n" +
					$"\t\t\t\t\t) D \r\n" +
					$"\r\n" +
					$"\t\t\t\t\tunion all\r\n" +
					$"\r\n" +
					$"\t\t\t\t\t--odebrani lic\r\n" +
					$"\t\t\t\t\tSELECT* FROM(\r\n" +
					$"\t\t\t\t\t\tselect\r\n" +
					$"\t\t\t\t\t\t\tnull as intLogId,\r\n" +
					$"\t\t\t\t\t\t\tnull AS intHistoryId,\r\n" +
					$"\t\t\t\t\t\t\tnull AS intNoticeId,\r\n" +
                    $"                            NULL AS documentId,\r\n" +
					$"\t\t\t\t\t\t\tnull AS intInstHistId,\r\n" +
					$"\t\t\t\t\t\t\tnull AS intHdTicketId,\r\n" +
					$"\t\t\t\t\t\t\t12 AS lintDiaryKindId,\r\n" +
					$"\t\t\t\t\t\t\tSrcNodeId,\r\n" +
					$"\t\t\t\t\t\t\tnull AS lintDetectId,\r\n" +
					$"\t\t\t\t\t\t\tAssignedDate AS dteDate,\r\n" +
					$"\t\t\t\t\t\t\tAssignedPersonId,\r\n" +
					$"\t\t\t\t\t\t\t25 AS lintLogKindId,\r\n" +
					$"\t\t\t\t\t\t\tcast((select mString from tString where iStringId = 26) as nvarchar(255)) AS txtSubject,\r\n" +
					$"\t\t\t\t\t\t\t  replace(replace((select mString from tString where iStringId = 19), '$1', lhia.LicInfo),'$2',lhia.ItemInfo) AS txtMsg,\r\n" +
					$"\t\t\t\t\t\t\t0 AS intHistoryFlags,\r\n" +
					$"\t\t\t\t\t\t\tnull AS lintDocumentKindId,\r\n" +
					$"\t\t\t\t\t\t\t0 AS lintHistoryOpNodeId,\r\n" +
					$"\t\t\t\t\t\t\tcast(0 as bit) AS hasAttachments,\r\n" +
					$"\t\t\t\t\t\t\tnull AS lintInstHistDiaryKindId,\r\n" +
					$"\t\t\t\t\t\t\tNULL RemovedDate,\r\n" +
					$"\t\t\t\t\t\t\tNULL RemovedByPersonId,\r\n" +
					$"\t\t\t\t\t\t\tNULL AS DocumentFolderId,\r\n" +
					$"\t\t\t\t\t\t\tNULL AS DiaryKindStringId,\r\n" +
                    $"                            NULL AS TempKeyId\r\n" +
					$"\t\t\t\t\t\tFROM LicHistItemAssign lhia\r\n" +
					$"\t\t\t\t\t\t\tjoin tString s on s.iStringId = 19\r\n" +
					$"\t\t\t\t\t\twhere lhia.SrcNodeId is not null\r\n" +
					$"\t\t\t\t\t) D\r\n" +
					$"\r\n" +
					$"\t\t\t\t\tunion all\r\n" +
					$"\r\n" +
					$"\t\t\t\t\t--sam alert\r\n" +
					$"\t\t\t\t\tSELECT* FROM(\r\n" +
					$"\t\t\t\t\t\tselect\r\n" +
					$"\t\t\t\t\t\t\tnull as intLogId,\r\n" +
					$"\t\t\t\t\t\t\tnull AS intHistoryId,\r\n" +
					$"\t\t\t\t\t\t\tnull AS intNoticeId,\r\n" +
                    $"                            NULL AS documentId,\r\n" +
					$"\t\t\t\t\t\t\tnull AS intInstHistId,\r\n" +
					$"\t\t\t\t\t\t\tnull AS intHdTicketId,\r\n" +
					$"\t\t\t\t\t\t\t13 AS lintDiaryKindId,\r\n" +
					$"\t\t\t\t\t\t\tsa.ComputerId,\r\n" +
					$"\t\t\t\t\t\t\tnull AS lintDetectId,\r\n" +
					$"\t\t\t\t\t\t\tsa.SentDate AS dteDate,\r\n" +
					$"\t\t\t\t\t\t\tp.iPersonId,\r\n" +
					$"\t\t\t\t\t\t\t28 AS lintLogKindId,\r\n" +
					$"\t\t\t\t\t\t\ttit.mString AS txtSubject,\r\n" +
					$"\t\t\t\t\t\t\treplace(replace(replace(msg.mString, '$1', pr.txtProductName), '$2', sa.SequenceNum), '$3', sa.Recipients) AS txtMsg,\r\n" +
					$"\t\t\t\t\t\t\t0 AS intHistoryFlags,\r\n" +
					$"\t\t\t\t\t\t\tnull AS lintDocumentKindId,\r\n" +
					$"\t\t\t\t\t\t\t0 AS lintHistoryOpNodeId,\r\n" +
					$"\t\t\t\t\t\t\tcast(0 as bit) AS hasAttachments,\r\n" +
					$"\t\t\t\t\t\t\tnull AS lintInstHistDiaryKindId,\r\n" +
					$"\t\t\t\t\t\t\tNULL RemovedDate,\r\n" +
					$"\t\t\t\t\t\t\tNULL RemovedByPersonId,\r\n" +
					$"\t\t\t\t\t\t\tNULL AS DocumentFolderId,\r\n" +
					$"\t\t\t\t\t\t\tNULL AS DiaryKindStringId,\r\n" +
                    $"                            NULL AS TempKeyId\r\n" +
					$"\t\t\t\t\t\tfrom SamAlert sa\r\n" +
					$"\t\t\t\t\t\t\tjoin tPerson p on p.bPersonSystem = 1\r\n" +
					$"\t\t\t\t\t\t\tjoin tString tit on tit.iStringId = 27\r\n" +
					$"\t\t\t\t\t\t\tjoin tString msg on msg.iStringId = 28\r\n" +
					$"\t\t\t\t\t\t\tjoin vProduct pr on pr.intProductId = sa.ProductId\r\n" +
					$"\t\t\t\t\t) D\r\n" +
					$"\r\n" +
					$"\t\t\t\t\tunion all\r\n" +
					$"\r\n" +
					$"\t\t\t\t\t-- Přidána vazba - směr BeginNode -> EndNode\r\n" +
					$"\t\t\t\t\tSELECT * FROM (\r\n" +
					$"\t\t\t\t\t\tselect\r\n" +
					$"\t\t\t\t\t\t\tnull as intLogId,\r\n" +
					$"\t\t\t\t\t\t\tnull AS intHistoryId,\r\n" +
					$"\t\t\t\t\t\t\tnull AS intNoticeId,\r\n" +
                    $"                            NULL AS documentId,\r\n" +
					$"\t\t\t\t\t\t\tnull AS intInstHistId,\r\n" +
					$"\t\t\t\t\t\t\tnull AS intHdTicketId,\r\n" +
					$"\t\t\t\t\t\t\tnull AS lintDiaryKindId,\r\n" +
					$"\t\t\t\t\t\t\tnr.EndNodeId,\r\n" +
					$"\t\t\t\t\t\t\tnull AS lintDetectId,\r\n" +
					$"\t\t\t\t\t\t\tnr.CreatedDate AS dteDate,\r\n" +
					$"\t\t\t\t\t\t\tnr.CreatedByPersonId AS liPersonId,\r\n" +
					$"\t\t\t\t\t\t\tnull AS lintLogKindId,\r\n" +
					$"\t\t\t\t\t\t\t'' AS txtSubject,\r\n" +
					$"\t\t\t\t\t\t\treplace(replace(s.mString,'$1',nrt.EndName),'$2',n.txtName) AS txtMsg,\r\n" +
					$"\t\t\t\t\t\t\t0 AS intHistoryFlags,\r\n" +
					$"\t\t\t\t\t\t\tnull AS lintDocumentKindId,\r\n" +
					$"\t\t\t\t\t\t\t0 AS lintHistoryOpNodeId,\r\n" +
					$"\t\t\t\t\t\t\tcast(0 as bit) AS hasAttachments,\r\n" +
					$"\t\t\t\t\t\t\tnull AS lintInstHistDiaryKindId,\r\n" +
					$"\t\t\t\t\t\t\tNULL RemovedDate,\r\n" +
					$"\t\t\t\t\t\t\tNULL RemovedByPersonId,\r\n" +
					$"\t\t\t\t\t\t\tNULL AS DocumentFolderId,\r\n" +
					$"\t\t\t\t\t\t\t90 AS DiaryKindStringId,\r\n" +
                    $"                            NULL AS TempKeyId\r\n" +
					$"\t\t\t\t\t\tFROM NodeRelation nr\r\n" +
					$"\t\t\t\t\t\t\tjoin tString s on s.iStringId=91\r\n" +
					$"\t\t\t\t\t\t\tjoin NodeRelationType nrt on nr.NodeRelationTypeId = nrt.id\r\n" +
					$"\t\t\t\t\t\t\tjoin tblNode n on n.intNodeId=nr.BeginNodeId\r\n" +
					$"\t\t\t\t\t) D\r\n" +
					$"\r\n" +
					$"\t\t\t\t\tunion all\r\n" +
					$"\r\n" +
					$"\t\t\t\t\t-- Přidána vazba - směr EndNode -> BeginNode\r\n" +
					$"\t\t\t\t\tSELECT * FROM (\r\n" +
					$"\t\t\t\t\t\tselect\r\n" +
					$"\t\t\t\t\t\t\tnull as intLogId,\r\n" +
					$"\t\t\t\t\t\t\tnull AS intHistoryId,\r\n" +
					$"\t\t\t\t\t\t\tnull AS intNoticeId,\r\n" +
                    $"                            NULL AS documentId,\r\n" +
					$"\t\t\t\t\t\t\tnull AS intInstHistId,\r\n" +
					$"\t\t\t\t\t\t\tnull AS intHdTicketId,\r\n" +
					$"\t\t\t\t\t\t\tnull AS lintDiaryKindId,\r\n" +
					$"\t\t\t\t\t\t\tnr.BeginNodeId,\r\n" +
					$"\t\t\t\t\t\t\tnull AS lintDetectId,\r\n" +
					$"\t\t\t\t\t\t\tnr.CreatedDate AS dteDate,\r\n" +
					$"\t\t\t\t\t\t\tnr.CreatedByPersonId AS liPersonId,\r\n" +
					$"\t\t\t\t\t\t\tnull AS lintLogKindId,\r\n" +
					$"\t\t\t\t\t\t\t'' AS txtSubject,\r\n" +
					$"\t\t\t\t\t\t\treplace(replace(s.mString,'$1',nrt.BeginName),'$2',n.txtName) AS txtMsg,\r\n" +
					$"\t\t\t\t\t\t\t0 AS intHistoryFlags,\r\n" +
					$"\t\t\t\t\t\t\tnull AS lintDocumentKindId,\r\n" +
					$"\t\t\t\t\t\t\t0 AS lintHistoryOpNodeId,\r\n" +
					$"\t\t\t\t\t\t\tcast(0 as bit) AS hasAttachments,\r\n" +
					$"\t\t\t\t\t\t\tnull AS lintInstHistDiaryKindId,\r\n" +
					$"\t\t\t\t\t\t\tNULL RemovedDate,\r\n" +
					$"\t\t\t\t\t\t\tNULL RemovedByPersonId,\r\n" +
					$"\t\t\t\t\t\t\tNULL AS DocumentFolderId,\r\n" +
					$"\t\t\t\t\t\t\t90 AS DiaryKindStringId,\r\n" +
                    $"                            NULL AS TempKeyId\r\n" +
					$"\t\t\t\t\t\tFROM NodeRelation nr\r\n" +
					$"\t\t\t\t\t\t\tjoin tString s on s.iStringId=91\r\n" +
					$"\t\t\t\t\t\t\tjoin NodeRelationType nrt on nr.NodeRelationTypeId = nrt.id\r\n" +
					$"\t\t\t\t\t\t\tjoin tblNode n on n.intNodeId=nr.EndNodeId\r\n" +
					$"\t\t\t\t\t) D\r\n" +
					$"\r\n" +
					$"\t\t\t\t\tunion all\r\n" +
					$"\r\n" +
					$"\t\t\t\t\t-- Odebrána vazba - směr BeginNode -> EndNode\r\n" +
					$"\t\t\t\t\tSELECT * FROM (\r\n" +
					$"\t\t\t\t\t\t\tselect\r\n" +
					$"\t\t\t\t\t\t\tnull as intLogId,\r\n" +
					$"\t\t\t\t\t\t\tnull AS intHistoryId,\r\n" +
					$"\t\t\t\t\t\t\tnull AS intNoticeId,\r\n" +
                    $"                            NULL AS documentId,\r\n" +
					$"\t\t\t\t\t\t\tnull AS intInstHistId,\r\n" +
					$"\t\t\t\t\t\t\tnull AS intHdTicketId,\r\n" +
					$"\t\t\t\t\t\t\tnull AS lintDiaryKindId,\r\n" +
					$"\t\t\t\t\t\t\tnr.EndNodeId,\r\n" +
					$"\t\t\t\t\t\t\tnull AS lintDetectId,\r\n" +
					$"\t\t\t\t\t\t\tnr.RemovedDate AS dteDate,\r\n" +
					$"\t\t\t\t\t\t\tnr.RemovedByPersonId AS liPersonId,\r\n" +
					$"\t\t\t\t\t\t\tnull AS lintLogKindId,\r\n" +
					$"\t\t\t\t\t\t\t'' AS txtSubject,\r\n" +
					$"\t\t\t\t\t\t\treplace(replace(s.mString,'$1',nrt.EndName),'$2',n.txtName) AS txtMsg,\r\n" +
					$"\t\t\t\t\t\t\t0 AS intHistoryFlags,\r\n" +
					$"\t\t\t\t\t\t\tnull AS lintDocumentKindId,\r\n" +
					$"\t\t\t\t\t\t\t0 AS lintHistoryOpNodeId,\r\n" +
					$"\t\t\t\t\t\t\tcast(0 as bit) AS hasAttachments,\r\n" +
					$"\t\t\t\t\t\t\tnull AS lintInstHistDiaryKindId,\r\n" +
					$"\t\t\t\t\t\t\tNULL RemovedDate,\r\n" +
					$"\t\t\t\t\t\t\tNULL RemovedByPersonId,\r\n" +
					$"\t\t\t\t\t\t\tNULL AS DocumentFolderId,\r\n" +
					$"\t\t\t\t\t\t\t90 AS DiaryKindStringId,\r\n" +
                    $"                            NULL AS TempKeyId\r\n" +
					$"\t\t\t\t\t\tFROM NodeRelation nr\r\n" +
					$"\t\t\t\t\t\t\tjoin tString s on s.iStringId=92\r\n" +
					$"\t\t\t\t\t\t\tjoin NodeRelationType nrt on nr.NodeRelationTypeId = nrt.id\r\n" +
					$"\t\t\t\t\t\t\tjoin tblNode n on n.intNodeId=nr.BeginNodeId\r\n" +
					$"\t\t\t\t\t\tWHERE nr.RemovedDate is not null\r\n" +
					$"\t\t\t\t\t) D\r\n" +
					$"\r\n" +
					$"\t\t\t\t\tunion all\r\n" +
					$"\r\n" +
					$"\t\t\t\t\t-- Odebrána vazba - směr EndNode -> BeginNode\r\n" +
					$"\t\t\t\t\tSELECT * FROM (\r\n" +
					$"\t\t\t\t\t\tselect\r\n" +
					$"\t\t\t\t\t\t\tnull as intLogId,\r\n" +
					$"\t\t\t\t\t\t\tnull AS intHistoryId,\r\n" +
					$"\t\t\t\t\t\t\tnull AS intNoticeId,\r\n" +
                    $"                            NULL AS documentId,\r\n" +
					$"\t\t\t\t\t\t\tnull AS intInstHistId,\r\n" +
					$"\t\t\t\t\t\t\tnull AS intHdTicketId,\r\n" +
					$"\t\t\t\t\t\t\tnull AS lintDiaryKindId,\r\n" +
					$"\t\t\t\t\t\t\tnr.BeginNodeId,\r\n" +
					$"\t\t\t\t\t\t\tnull AS lintDetectId,\r\n" +
					$"\t\t\t\t\t\t\tnr.RemovedDate AS dteDate,\r\n" +
					$"\t\t\t\t\t\t\tnr.RemovedByPersonId AS liPersonId,\r\n" +
					$"\t\t\t\t\t\t\tnull AS lintLogKindId,\r\n" +
					$"\t\t\t\t\t\t\t'' AS txtSubject,\r\n" +
					$"\t\t\t\t\t\t\treplace(replace(s.mString,'$1',nrt.BeginName),'$2',n.txtName) AS txtMsg,\r\n" +
					$"\t\t\t\t\t\t\t0 AS intHistoryFlags,\r\n" +
					$"\t\t\t\t\t\t\tnull AS lintDocumentKindId,\r\n" +
					$"\t\t\t\t\t\t\t0 AS lintHistoryOpNodeId,\r\n" +
					$"\t\t\t\t\t\t\tcast(0 as bit) AS hasAttachments,\r\n" +
					$"\t\t\t\t\t\t\tnull AS lintInstHistDiaryKindId,\r\n" +
					$"\t\t\t\t\t\t\tNULL RemovedDate,\r\n" +
					$"\t\t\t\t\t\t\tNULL RemovedByPersonId,\r\n" +
					$"\t\t\t\t\t\t\tNULL AS DocumentFolderId,\r\n" +
					$"\t\t\t\t\t\t\t90 AS DiaryKindStringId,\r\n" +
                    $"                            NULL AS TempKeyId\r\n" +
					$"\t\t\t\t\t\tFROM NodeRelation nr\r\n" +
					$"\t\t\t\t\t\t\tjoin tString s on s.iStringId=92\r\n" +
					$"\t\t\t\t\t\t\tjoin NodeRelationType nrt on nr.NodeRelationTypeId = nrt.id\r\n" +
					$"\t\t\t\t\t\t\tjoin tblNode n on n.intNodeId=nr.EndNodeId\r\n" +
					$"\t\t\t\t\t\tWHERE nr.RemovedDate is not null\r\n" +
					$"\t\t\t\t\t) D\r\n" +
                    $"\r\n" +
                    $"                    union all\r\n" +
                    $"                    -- object relation custom field changes\r\n" +
                    $"\r\n" +
                    $"                    SELECT * FROM (\r\n" +
                    $"                        select\r\n" +
					$"\t\t\t\t\t\tnull as intLogId,\r\n" +
					$"\t\t\t\t\t\tnull AS intHistoryId,\r\n" +
					$"\t\t\t\t\t\tnull AS intNoticeId,\r\n" +
                    $"                        NULL AS documentId,\r\n" +
					$"\t\t\t\t\t\tnull AS intInstHistId,\r\n" +
					$"\t\t\t\t\t\tnull AS intHdTicketId,\r\n" +
					$"\t\t\t\t\t\tnull AS lintDiaryKindId,\r\n" +
					$"\t\t\t\t\t\trel.NodeId,\r\n" +
					$"\t\t\t\t\t\tnull AS lintDetectId,\r\n" +
					$"\t\t\t\t\t\tch.ChangeDate AS dteDate,\r\n" +
					$"\t\t\t\t\t\tch.PersonId AS liPersonId,\r\n" +
                    $"                        null AS lintLogKindId,\r\n" +
                    $"                        '' AS txtSubject,\r\n" +
                    $"                     REPLACE(\r\n                     REPLACE(\r\n                     REPLACE(\r\n                     REPLACE(\r\n                     REPLACE(\r\n                     s.mString, \r\n                     '$1', c.sTitle),\r\n                     '$2', rel.Name),\r\n                     '$3', n2.txtName),\r\n                     '$4', COALESCE(\r\n                     ch.ValueOldNvarchar,\r\n                     CAST(ch.ValueOldInt AS NVARCHAR(32)),\r\n                     Internal.fnFormatFloat(ch.ValueOldFloat, DEFAULT),\r\n                                    Internal.fnFormatDate(ch.ValueOldDate, DEFAULT),\r\n                     dbo.fnLocalTimeString(ch.ValueOldDateTime, ISNULL(p.TimeZone, pZone.sPropertyValue), db.iDbLocaleId),\r\n                                    CASE ch.ValueOldBit WHEN 1 THEN yesText.mString WHEN 0 THEN noText.mString END,\r\n                     '')\r\n                     ),\r\n                     '$5', COALESCE(\r\n                     ch.ValueNewNvarchar,\r\n                     CAST(ch.ValueNewInt AS NVARCHAR(32)),\r\n                     Internal.fnFormatFloat(ch.ValueNewFloat, DEFAULT),\r\n                                Internal.fnFormatDate(ch.ValueNewDate, DEFAULT),\r\n                     dbo.fnLocalTimeString(ch.ValueNewDateTime, ISNULL(p.TimeZone, pZone.sPropertyValue), db.iDbLocaleId),\r\n                                CASE ch.ValueNewBit WHEN 1 THEN yesText.mString WHEN 0 THEN noText.mString END,\r\n                     '')\r\n                     ) AS txtMsg,\r\n                        0 AS intHistoryFlags,\r\n\t\t\t\t\t\tnull AS lintDocumentKindId,\r\n\t\t\t\t\t\t0 AS lintHistoryOpNodeId,\r\n\t\t\t\t\t\tcast(0 as bit) AS hasAttachments,\r\n\t\t\t\t\t\tnull AS lintInstHistDiaryKindId,\r\n\t\t\t\t\t\tNULL RemovedDate,\r\n\t\t\t\t\t\tNULL RemovedByPersonId,\r\n\t\t\t\t\t\tNULL AS DocumentFolderId,\r\n\t\t\t\t\t\t90 AS DiaryKindStringId,\r\n                        NULL AS TempKeyId\r\n                    FROM \r\n                     NodeRelationCustChange ch\r\n                    JOIN tColumn c ON ch.ColumnId = c.iColumnId\r\n                    JOIN NodeRelation nr ON ch.NodeRelationId = nr.id\r\n                    JOIN NodeRelationType nrt ON nr.NodeRelationTypeId = nrt.id\r\n                    CROSS APPLY (\r\n                     SELECT nr.EndNodeId AS NodeId, nr.BeginNodeId as NodeId2, nrt.EndName AS Name\r\n                     UNION ALL\r\n                     SELECT nr.BeginNodeId AS NodeId, nr.EndNodeId as NodeId2, nrt.BeginName AS Name\r\n                    ) rel\r\n                    JOIN tblNode n ON n.intNodeId = rel.NodeId\r\n                    JOIN tblNode n2 ON n2.intNodeId = rel.NodeId2\r\n                    JOIN tString s ON s.iStringId = 137\r\n                    CROSS JOIN tDb db\r\n                    JOIN tPerson p ON iPersonId = @personId\r\n                    JOIN tProperty pZone ON pZone.sProperty = N'DefaultTimeZone'\r\n                    JOIN tString yesText ON yesText.iStringId = 62 \r\n                    JOIN tString noText ON noText.iStringId = 63 \r\n                    ) D\r\n" +
					$"\t\t) AS D\r\n" +
					$"\t\t\tLEFT JOIN tblDetect AS DET ON DET.intDetectId = D.lintDetectId\r\n" +
					$"\t\t\tLEFT JOIN tblNode AS N ON N.intNodeId = D.lintNodeId\r\n" +
					$"\t\t\tLEFT JOIN vClassLoc CL ON CL.lintClassId = N.lintClassId and CL.ClassLocaleId = @localeId\r\n" +
					$"\t\t\tLEFT JOIN vDetectKind AS DETK ON DETK.intDetectKindId = DET.lintDetectKindId\r\n" +
					$"\t\t\tLEFT JOIN tPerson AS DETU ON DETU.iPersonId = DET.liRqCreatedPersonId\r\n" +
					$"\t\t\tLEFT JOIN tPerson AS U ON U.iPersonId = D.liPersonId\r\n" +
					$"\t\t\tLEFT JOIN tblDict AS DICT ON DICT.lintDiaryKindId = D.lintDiaryKindId\r\n" +
					$"\t\t\tLEFT JOIN tString AS S ON S.iStringId = D.DiaryKindStringId\r\n" +
					$"\t\tWHERE RemovedDate IS NULL OR @isAssetAdmin = 1\r\n" +
					$"\t\t\tOR(D.lintDiaryKindId IN(1, 2, 3, 5, 8) AND @isAssetManager = 1)\r\n" +
					$"\t\t\tOR(D.lintDiaryKindId = 4 AND D.liPersonId = @personId)\r\n" +
					$"\t\t\tOR(D.lintDiaryKindId IN(6, 11) AND(@isAssetManager = 1 OR @canManageAnyLic = 1))\r\n" +
					$") AS AUX\r\n" +
					$"LEFT JOIN tPerson P ON iPersonId = RemovedByPersonId\r\n" +
					$"WHERE lintNodeId = @objectId AND (@showRemoved = 1 OR RemovedDate is null)";

				// @personId is used in several places: the KindRight role join for non-admin log
				// rows, the notice rule that lets a person see their own removed notices (kind 4),
				// and the custom field branch, which joins tPerson on it to read the viewer's
				// TimeZone and falls back to the DefaultTimeZone property when that is null.
				_whereParameters.Add("personId", PersonPrincipal.CurrentPersonId, DbType.Int32);
				// The object filter is applied only in the outermost WHERE, after every branch has
				// been unioned and joined, so each branch reads its whole source table before rows
				// for other nodes are discarded. Branches pick their node differently: install
				// history uses lintComputerNodeId, lendings use lintPersonNodeId, alerts use
				// ComputerId, and license rows use DestNodeId for assignment and SrcNodeId for
				// removal.
				_whereParameters.Add("objectId", ((ObjectDiaryGrid)_grid).ObjectId, DbType.Int32);
				// Admin status is used twice. Here it is bound as @isAssetAdmin, which lets every
				// removed row pass the middle WHERE. In addition, IsAMAdmin() is called while the
				// SQL text is built, and the result selects different text: no KindRight join for
				// log rows, and a hasAttachments expression that ignores dr. A change in admin
				// status therefore changes the SQL itself, not just a parameter value.
				_whereParameters.Add("isAssetAdmin", PersonPrincipal.CurrentPerson.IsAMAdmin(), DbType.Boolean);
				// In the middle WHERE this flag lets removed rows through when their diary kind is
				// 1, 2, 3, 5 or 8, and also kinds 6 or 11. The log branches can produce kinds 1,
				// 2, 3 and 8, history rows are kind 5, and the document branch gives 11 when
				// dteRemoved is set and 6 otherwise.
				_whereParameters.Add("isAssetManager", PersonPrincipal.CurrentPerson.HaveGlobalRole(Mimerex.API.Common.Model.Database.RoleBehavior.BehaviorId.rbIdentityAssetManager), DbType.Boolean);
				// Together with the manager flag, this lets removed document rows (diary kinds 6
				// and 11) through the middle WHERE. It has no effect on other kinds.
				_whereParameters.Add("canManageAnyLic", PersonPrincipal.CurrentPerson.UserCanModifyAnyLicenses(), DbType.Boolean);
				// Chooses the vClassLoc row that supplies txtClass. Because that join is a LEFT
				// JOIN, a class with no text for the locale gives a null txtClass, and
				// CustomViewParameters then omits iconPath. The diary kind text falls back in the
				// same way: tblDict text by lintDiaryKindId first, then the tString whose id is in
				// DiaryKindStringId, which is 90 in the relation branches where lintDiaryKindId is
				// null.
				_whereParameters.Add("localeId", PersonPrincipal.CurrentPerson.LocaleId(), DbType.Int32);
				// Removed rows must pass two checks: the middle visibility rules and then
				// @showRemoved = 1. For example, a non-admin, non-manager viewer with showRemoved
				// on still does not see another person's removed notice, since kind 4 passes only
				// when liPersonId equals @personId. Rows from branches that select NULL
				// RemovedDate, such as tickets, lendings and license, alert and relation rows, are
				// never filtered out here.
				_whereParameters.Add("showRemoved", ((ObjectDiaryGrid)_grid).ShowRemoved, DbType.Boolean);
				// The archive month count is read from
				// DbProperty.AssetManagement_DiaryArchiveMonths each time the query is formatted
				// and stored in the inherited _archiveMonths field.
				_archiveMonths = DbProperty.AssetManagement_DiaryArchiveMonths;
			}
		}

		/// <summary>
		/// Adds a CSS class for removed rows. The class string ends with a space, so further
		/// classes can be appended; rows that are not removed get an empty string. RemovedDate is
		/// declared as a data column, so the lookup has a key to read.
		/// </summary>
		public override string RowClass(IDictionary<string, object> rowData)
		{
			string rowClass = "";
			if (rowData["RemovedDate"] != null)
			{
				rowClass += "grid-ticket-closed ";
			}
			return rowClass;
		}

		/// <summary>
		/// Builds view data for three columns and defers the rest to the base class. The txtClass
		/// and portrait columns use custom cell views (AssetKindCell and PortraitCell), which read
		/// the keys filled in here.
		/// </summary>
		public override Dictionary<string, object> CustomViewParameters(string dbColumn, IDictionary<string, object> rowData)
		{
			if (dbColumn == "txtClass")
			{
				// The class cell receives its text, an icon URL when a class is present, and a
				// grayed-out flag for removed rows.
				Dictionary<string, object> viewParams = new Dictionary<string, object>();
				viewParams.Add("text", rowData["txtClass"]);

				if (rowData["txtClass"] != null)
				{
					// The icon URL is built from lintIconId, which comes from the middle layer's
					// tblNode join, and carries CacheParams.ObjectIcons.Value as its hash
					// argument. The value is unboxed as a nullable int, so a missing icon id
					// passes through as null.
					viewParams.Add("iconPath", UrlHelper.DefaultAction("Icon", "Object", new { id = (int?)rowData["lintIconId"], hash = CacheParams.ObjectIcons.Value }));
				}

				// Removed rows are grayed out in the class cell, in the same way RowClass marks
				// the whole row.
				viewParams.Add("isGrayedOut", rowData["RemovedDate"] != null);

				return viewParams;
			}
			else if (dbColumn == "RemovedByPerson")
			{
				// The remover's portrait uses RemovedByPersonId from the diary branches plus the
				// name and hash that the outer query joins from tPerson as RemovedByPerson and
				// RemovedByPersonPortraitHash.
				return PortraitModel.GetPortraitCellData(rowData["RemovedByPersonId"], rowData["RemovedByPerson"], rowData["RemovedByPersonPortraitHash"]);
			}
			else if (dbColumn == "sPerson")
			{
				// The author's portrait uses the UserPersonId and UserPortraitHash aliases from
				// the middle layer's join of tPerson on liPersonId, together with the sPerson
				// display name.
				return PortraitModel.GetPortraitCellData(rowData["UserPersonId"], rowData["sPerson"], rowData["UserPortraitHash"]);
			}

			return base.CustomViewParameters(dbColumn, rowData);
		}

		/// <summary>
		/// Display columns come first, starting with the permanent selection checkbox. The data
		/// columns that follow carry the values RowClass and CustomViewParameters read
		/// (RemovedDate, RemovedByPersonId, RemovedByPersonPortraitHash, UserPersonId,
		/// UserPortraitHash, lintIconId) and the row ids from each source table.
		/// </summary>
		public override void DeclareColumns()
		{
			// The checkbox column cannot be filtered and is centered; it is the only column here
			// without the sortable flag.
			AddCheckboxColumn(ColumnIds.cCheckBoxSelect, ColumnDefinition.EGridListHeaderDataFlag.gccfNoFilter | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignCenter | ColumnDefinition.EGridListHeaderDataFlag.gccfPermanentCheckbox);
			AddDbColumn(Localization.Date, ColumnIds.dteDate, SqlDbType.DateTime, null, ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft);
			AddDbColumn(Localization.RecordKind, ColumnIds.txtDiaryKind, SqlDbType.NVarChar, null, ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft);
			// The class column is drawn with AssetKindCell, which receives text, iconPath and
			// isGrayedOut from CustomViewParameters.
			AddDbColumn(Localization.NodeKind, ColumnIds.txtClass, SqlDbType.NVarChar, "~/Views/Shared/Grid/Cells/AssetKindCell.cshtml", ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft);
			AddDbColumn(Localization.Object, ColumnIds.txtNode, SqlDbType.NVarChar, null, ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft);
			AddDbColumn(Localization.Message, ColumnIds.txtMsg, SqlDbType.NVarChar, null, ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft);
			// The author column uses PortraitCell, which is fed by the sPerson branch of
			// CustomViewParameters.
			AddDbColumn(Localization.User, ColumnIds.sPerson, SqlDbType.NVarChar, "~/Views/Shared/Grid/Cells/PortraitCell.cshtml", ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft);
			AddDbColumn(Localization.Title, ColumnIds.txtSubject, SqlDbType.NVarChar, null, ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft);
			// Sortable removal date; it is null for every branch that selects NULL RemovedDate, so
			// those rows sort together.
			AddDbColumn(Localization.Removed, ColumnIds.RemovedDate, SqlDbType.DateTime, null, ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft);
			// The remover column also uses PortraitCell, fed by the RemovedByPerson branch of
			// CustomViewParameters.
			AddDbColumn(Localization.DeletedBy, ColumnIds.RemovedByPerson, SqlDbType.NVarChar, "~/Views/Shared/Grid/Cells/PortraitCell.cshtml", ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft);
			// Bit column. Notices and documents set it from tDocument counts, and every other
			// branch selects 0.
			AddDbColumn(Localization.Attachments, ColumnIds.hasAttachments, SqlDbType.Bit, null, ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft);

			// The source ids identify which table a row came from. For any row, only the id of its
			// own branch holds a real value; the others are 0 for log rows and NULL elsewhere.
			AddDataColumn("intNoticeId");
			AddDataColumn("documentId");
			AddDataColumn("intLogId");
			AddDataColumn("intHistoryId");
			// hasAttachments is declared both as a display column and as a data column.
			AddDataColumn("hasAttachments");
			AddDataColumn("lintIconId");
			AddDataColumn("RemovedDate");
			AddDataColumn("RemovedByPersonId");
			AddDataColumn("RemovedByPersonPortraitHash");
			AddDataColumn("UserPersonId");
			AddDataColumn("UserPortraitHash");
			// TempKeyId is passed true here, unlike the other data columns. It holds the prefixed
			// keys 'l_', 'h_' and 'n_' for log, history and notice rows and NULL for all other
			// branches.
			AddDataColumn("TempKeyId", true);
		}

		/// <summary>
		/// Orders rows newest first by the unioned date column. Every branch maps its own date into
		/// dteDate, for example dteLog, dteDateTime, CreatedDate, dteLended or SentDate, so rows
		/// from different sources interleave by time.
		/// </summary>
		public override string DefaultSortExpression()
		{
			return "[dteDate] DESC";
		}

	}
}
