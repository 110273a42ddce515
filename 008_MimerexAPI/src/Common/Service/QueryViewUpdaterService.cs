/*
 * Regenerates the custom-column and object-property parts of fixed lists of localized SQL views.
 * UpdateAll clears the shared exception log, loads property kinds and then works through each
 * view. For each view it reads the stored definition, turns the leading CREATE into ALTER, removes
 * text generated on an earlier run, inserts newly built select fragments at marker comments and
 * executes the statement. Generated column names are checked against the names already in the
 * view, made unique with a numbered suffix and kept within 128 characters. A failure in one view
 * is logged and the loop moves on; UpdateAll throws once at the end if anything was logged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Mimerex.API.Common.Exceptions;
using Mimerex.API.Common.Model.Database;
using System.Text.RegularExpressions;
using System.Globalization;
using Mimerex.API.Common.Repository.Interfaces;
using Mimerex.API.Common.Service.Interfaces;
using Mimerex.API.Resources;
using Mimerex.API.Utils;

namespace Mimerex.API.Common.Service
{
	class QueryViewUpdaterService : ServiceBase, IQueryViewUpdaterService
    {
		private const string TICKET_ALIAS = "CC";
		private const string REQUESTER_ALIAS = "REQCC";
		private const string SOLVER_ALIAS = "SOLVERCC";
		private const string SERVICE_ALIAS = "SCC";
		private const string SLA_ALIAS = "SLACC";
		private const string BILLING_ACCOUNT_ALIAS = "ACC";

		/// <summary>
		/// These are the Windows LCIDs for cs-CZ, de-DE and en-US, picked from the Csy, Deu or Enu
		/// ending of a view name.
		/// </summary>
		private const int CSY_LCID = 1029;
		private const int US_LCID = 1033;
		private const int GERMAN_LCID = 1031;

		private readonly IQueryViewUpdaterRepository queryViewUpdaterRepository;
		private readonly IColumnRepository columnRepository;
		/// <summary>
		/// Shared by every update method; errors are appended here instead of being thrown, so
		/// later views are still processed.
		/// </summary>
		private readonly IExceptionLog exceptionLog;
		private readonly IPropertyRepository propertyRepository;

		public QueryViewUpdaterService(IQueryViewUpdaterRepository queryViewUpdaterRepository, IColumnRepository columnRepository, IExceptionLog simpleTextLog, IPropertyRepository propertyRepository)
		{
			this.queryViewUpdaterRepository = queryViewUpdaterRepository;
			this.columnRepository = columnRepository;
			exceptionLog = simpleTextLog;
			this.propertyRepository = propertyRepository;
		}

		public void UpdateAll()
		{
			Log.Trace("");
			// Clearing first keeps errors from an earlier run from causing a throw in this run.
			exceptionLog.Clear();
			// If loading fails, the error is logged and the map is empty: custom-column views are
			// still updated, object views are left unchanged, and the logged error makes UpdateAll
			// throw at the end.
			Dictionary<string, KindStruct> propertyKindMap = GetPropertyKinds();
			UpdateNewViews(propertyKindMap);
			if (!exceptionLog.IsEmpty())
				throw new QueryViewUpdateException($"{exceptionLog}");
		}

		//Volitelne omezit velikost vraceneho pole
        private Dictionary<string, KindStruct> GetPropertyKinds(int top = 100)
		{
			var propertyKindMap = new Dictionary<string, KindStruct>();
			try
			{
				var idPreferredProperties = propertyRepository.AM_Query_PreferredProperties.Value;
				// top is passed to the repository as a size limit; the default is 100.
				var kindStructs = queryViewUpdaterRepository.GetPropertyKinds(idPreferredProperties, top);
				foreach (var kindStruct in kindStructs)
				{
					// When several rows share a txtKind, only the first is kept.
					if (!propertyKindMap.ContainsKey(kindStruct.txtKind))
						propertyKindMap.Add(kindStruct.txtKind, kindStruct);
				}
			}
			catch (Exception ex)
			{
				exceptionLog.AppendException(ex);
			}
			return propertyKindMap;
		}

		/// <summary>
		/// Emits one line per kind, ", expr AS [name]"; a kind whose name matches a standard column
		/// for the given type gets "_custom" appended, so kind NodeName becomes [NodeName_custom]
		/// for "node", while an unknown type renames nothing.
		/// </summary>
		private string GetPropertiesForSelect(Dictionary<string, KindStruct> propertyKindMap, string type)
		{
			var propertyKindNamesForSelect = new StringBuilder();

			string[] standardPropertyKinds = type switch
			{
				"node" => ["NodeId", "ParentNodeId", "UserNodeId", "NodeName", "NodePath", "Class"],
				"user" => ["NodeId", "ParentNodeId", "NodeName", "NodePath"],
				"computer" => ["NodeId", "ParentNodeId", "UserNodeId", "NodeName", "NodePath", "Class", "RAMSizeGB", "TotalHDDSizeGB", "HDDCount",
							"TotalHDDFreeSpaceGB", "CPUName", "CPUCount", "CPUFreq", "OS", "LastSWDetected", "LastHWDetected"],
				_ => []
			};

			foreach (var kind in propertyKindMap.Keys)
			{
				string kindName = kind + (Array.Exists(standardPropertyKinds, s => s == kind) ? "_custom" : "");

				propertyKindNamesForSelect.AppendLine($", {propertyKindMap[kind].ToStringName()} AS [{kindName}]");
			}
			return propertyKindNamesForSelect.ToString();
		}

		/// <summary>
		/// Builds " [a], [b]" from each kind's ToString() with no leading comma; an empty map gives
		/// an empty string.
		/// </summary>
		private string GetPropertiesForPivot(Dictionary<string, KindStruct> propertyKindMap)
		{
			var propertyKinds = new StringBuilder();

			bool first = true;
			foreach (var kind in propertyKindMap.Keys)
			{
				if (!first) propertyKinds.Append(",");
				propertyKinds.Append($" [{propertyKindMap[kind].ToString()}]");
				first = false;
			}

			return propertyKinds.ToString();
		}

		private void UpdateNewViews(Dictionary<string, KindStruct> propertyKindMap)
		{
			Log.Trace("");
			var viewList1 = new List<string>
			{
				"RequestOperationCsy", "RequestOperationEnu", "RequestOperationDeu",
				"RequestFirstReactionCsy", "RequestFirstReactionEnu", "RequestFirstReactionDeu",
				"RequestSubsequentResponseCsy", "RequestSubsequentResponseEnu", "RequestSubsequentResponseDeu",
				"RequestContinualResponseCsy", "RequestContinualResponseEnu", "RequestContinualResponseDeu",
				"RequestResolutionCsy", "RequestResolutionEnu", "RequestResolutionDeu",
				"RequestReopenCsy", "RequestReopenEnu", "RequestReopenDeu",
				"RequestLogCsy", "RequestLogEnu", "RequestLogDeu",
				"RequestCsy", "RequestEnu", "RequestDeu"
			};
			foreach (var viewName in viewList1)
			{
				var cultureInfo = GetViewCultureInfo(viewName);
				// Request views join the ticket with five related custom tables, each with a
				// resource suffix in the view's culture so that, for example, requester and solver
				// columns with the same title get different names.
				var tableDescriptions = new[]
				{
					new CustomTableDescription("tHdTicketCust", TICKET_ALIAS, string.Empty),
					new CustomTableDescription("tPersonCust", REQUESTER_ALIAS, Localization.ResourceManager.GetString("RequesterSuffix", cultureInfo)),
					new CustomTableDescription("tPersonCust", SOLVER_ALIAS, Localization.ResourceManager.GetString("SolverSuffix", cultureInfo)),
					new CustomTableDescription("tHdSectionCust", SERVICE_ALIAS, Localization.ResourceManager.GetString("ServiceSuffix", cultureInfo)),
					new CustomTableDescription("tSlaCust", SLA_ALIAS, Localization.ResourceManager.GetString("SlaSuffix", cultureInfo)),
					new CustomTableDescription("tAccountCust", BILLING_ACCOUNT_ALIAS, Localization.ResourceManager.GetString("RequestersOrganizationSuffix", cultureInfo))
				};

				UpdateMultipleCustomColumnsInView(viewName, tableDescriptions);
			}

			// These views take only the ticket custom columns, with no name suffix.
			var viewList2 = new List<string> { "Request2Csy", "Request2Enu", "Request2Deu" };
			foreach (var viewName in viewList2)
			{
				UpdateCustomColumnsInView(viewName, "tHdTicketCust", TICKET_ALIAS);
			}

			var viewList3 = new List<string> { "PersonCsy", "PersonEnu", "PersonDeu" };
			foreach (var viewName in viewList3)
			{
				UpdateCustomColumnsInView(viewName, "tPersonCust", "CC");
			}

			var viewList4 = new List<string> { "SectionCsy", "SectionEnu", "SectionDeu" };
			foreach (var viewName in viewList4)
			{
				UpdateCustomColumnsInView(viewName, "tHdSectionCust", "CC");
			}

			var viewList5 = new List<string> { "SlaCsy", "SlaEnu", "SlaDeu" };
			foreach (var viewName in viewList5)
			{
				UpdateCustomColumnsInView(viewName, "tSlaCust", "CC");
			}

			var viewList6 = new List<string> { "OrganizationCsy", "OrganizationEnu", "OrganizationDeu" };
			foreach (var viewName in viewList6)
			{
				UpdateCustomColumnsInView(viewName, "tAccountCust", "CC");    
			}

			var viewList7 = new List<string> { "SwLicenseCsy", "SwLicenseEnu", "SwLicenseDeu" };
			foreach (var viewName in viewList7)
			{
				UpdateCustomColumnsInView(viewName, "LicHistCust", "CC");
			}

			var viewList8 = new List<string> { "ObjectCsy", "ObjectEnu", "ObjectDeu" };
			foreach (var viewName in viewList8)
			{
				// Object views are built from property kinds instead of custom table columns.
				UpdateObjectPropertiesInView(propertyKindMap, viewName);
			}

			var viewList9 = new List<string> { "RequestStateCsy", "RequestStateEnu", "RequestStateDeu" };
			foreach (var viewName in viewList9)
			{
				UpdateCustomColumnsInView(viewName, "TicketStateCust", "CC");
			}
		}

		private CultureInfo GetViewCultureInfo(string viewName)
		{
			if(viewName.EndsWith("Csy"))
				return CultureInfo.GetCultureInfo(CSY_LCID);
			if(viewName.EndsWith("Enu"))
				return CultureInfo.GetCultureInfo(US_LCID);
			if (viewName.EndsWith("Deu"))
				return CultureInfo.GetCultureInfo(GERMAN_LCID);
			throw new ArgumentException("Invalid view model");
		}

		private void UpdateCustomColumnsInView(string viewName, string customTableName, string customTableAlias = "CC", string displayNameSuffix = "")
		{
			Log.Trace("{ViewName} {CustomTableName} {CustomTableAlias} {DisplayNameSuffix}", viewName, customTableName, customTableAlias, displayNameSuffix);
			UpdateMultipleCustomColumnsInView(viewName, [new CustomTableDescription(customTableName, customTableAlias, displayNameSuffix)]);
		}

		private void UpdateMultipleCustomColumnsInView(string viewName, IEnumerable<CustomTableDescription> customTables)
		{
			Log.Trace("{ViewName}", viewName);
			try
			{
				StringBuilder viewQuery = new StringBuilder(queryViewUpdaterRepository.GetCurrentQueryDefinition(viewName));

				// Only an occurrence of CREATE lying wholly inside the first 10 characters is
				// replaced, so CREATE text later in the body is left alone.
				viewQuery.Replace("CREATE", "ALTER", 0, 10);

				// Old generated columns are removed before names are read; otherwise regenerated
				// columns would find their own previous names and get "(1)" appended on every run.
				RemoveOldCustomColumns(viewQuery, customTables);

				// One set serves every custom table of this view and grows as names are added, so
				// titles repeated across tables stay unique.
				var newColumnNames = GetExistingColumnNames(viewQuery.ToString());

				foreach (var ct in customTables)
				{
					string commentWithAlias = $"/*{ct.CustomTableAlias}*/";
					int commentIndex = viewQuery.ToString().IndexOf(commentWithAlias) + commentWithAlias.Length;
					if (commentIndex > commentWithAlias.Length)
					{
						string select = MakeCustomColumnsSelect(ct, newColumnNames);
						// The fragment goes on the marker's own line, and the next run removes the
						// rest of that line, so this text must hold no line break.
						viewQuery.Insert(commentIndex, select);
					}
				}
				queryViewUpdaterRepository.ExecuteSqlStatement(viewQuery.ToString());
			}
			catch (Exception ex)
			{
				// Logged per view; the caller goes on to the next view.
				exceptionLog.AppendException(ex);
			}
		}

		private static void RemoveOldCustomColumns(StringBuilder sqlBuilder, IEnumerable<CustomTableDescription> customTables)
		{
			foreach (var ct in customTables)
			{
				string commentWithAlias = $"/*{ct.CustomTableAlias}*/";
				int commentIndex = sqlBuilder.ToString().IndexOf(commentWithAlias) + commentWithAlias.Length;
				if (commentIndex > commentWithAlias.Length)
				{
					// Everything from just after the marker to the next line break is removed; if
					// no line break follows, Remove throws and the caller logs it for that view.
					int lineEndIndex = sqlBuilder.ToString().IndexOf('\n', commentIndex);
					sqlBuilder.Remove(commentIndex, lineEndIndex - commentIndex);
				}
			}
		}

		private HashSet<string> GetExistingColumnNames(string AlterViewQuery)
		{
			// The first case-insensitive " AS " is taken as the end of the view header; the text
			// after it is passed to the repository to get column names, and the whole text is
			// passed if there is none.
			Match match = Regex.Match(AlterViewQuery, @"\sAS\s", RegexOptions.IgnoreCase);
			string selectDefinition;
			if (match.Success)
				selectDefinition = AlterViewQuery.Substring(match.Index + match.Length);
			else
				selectDefinition = AlterViewQuery;

			// Names are compared ignoring case, so "Title" and "title" count as the same.
			return queryViewUpdaterRepository.GetExistingColumnNames(selectDefinition).ToHashSet(StringComparer.OrdinalIgnoreCase);
		}

		internal string MakeCustomColumnsSelect(CustomTableDescription ct, HashSet<string> existingColumnNames)
		{
			string select = string.Empty;
			// Each column adds ", expr [name]", so the result starts with a comma and follows the
			// columns already selected after the marker.
			foreach (var column in columnRepository.GetAll(ct.CustomTableName, true))
			{
				string columnSelect = MakeColumnSelect(column, ct);
				string columnName = MakeColumnName(column.sTitle, ct.DisplayNameSuffix, existingColumnNames);
				select += $"{columnSelect} [{columnName}]";
			}
			return select;
		}

		private string MakeColumnSelect(tColumn column, CustomTableDescription customTable)
		{
			// With bUseColumnValue, an int column holds an id, and the subquery returns
			// mColumnValue from tColumnValue instead of the raw number.
			if (column.bUseColumnValue && column.Type == "int")
				return $", (SELECT mColumnValue FROM tColumnValue WHERE iColumnValueId = {customTable.CustomTableAlias}.[{SanitizeBracket(column.sColumn)}])";
			else
				return $", {customTable.CustomTableAlias}.[{SanitizeBracket(column.sColumn)}]";
		}


		// truncate title so that title length + suffix + indexSuffix <= 128, ensure that userTitle is unique
		private string MakeColumnName(string columnTitle, string displayNameSuffix, HashSet<string> existingColumnNames)
		{
			// The plain title is tried first, then "(1)" up to "(999)"; if all are taken, the last
			// candidate is used anyway and added to the set.
			var columnName = AppendNameAndTrimToLength(columnTitle, string.Empty, displayNameSuffix);
			if (existingColumnNames.Contains(columnName))
			{
				for (int i = 1; i < 1000; i++)
				{
					columnName = AppendNameAndTrimToLength(columnTitle, $"({i})", displayNameSuffix);
					if (!existingColumnNames.Contains(columnName))
						break;
				}
			}
			existingColumnNames.Add(columnName);
			return columnName;

			string AppendNameAndTrimToLength(string name, string uniqueSuffix, string nameSuffix)
			{
				// Each ']' becomes ']]' after SanitizeBracket, so each one takes a character from
				// the 128 budget; a 200-character title without brackets, suffix "(1)" and a
				// 9-character name suffix keeps 128-3-9-1-1 = 114 characters, giving exactly 128.
				int closingBracketCount = columnTitle.Count(i => i == ']') + nameSuffix.Count(i => i == ']');
				string uniqueSuffixPlaceholder = string.Empty;
				string nameSuffixPlaceholder = string.Empty;
				if (!string.IsNullOrEmpty(uniqueSuffix))
					uniqueSuffixPlaceholder = " ";
				if (!string.IsNullOrEmpty(nameSuffix))
					nameSuffixPlaceholder = " ";
				string trimmedName = name[..Math.Min(128 - closingBracketCount - uniqueSuffix.Length - nameSuffix.Length - uniqueSuffixPlaceholder.Length - nameSuffixPlaceholder.Length, name.Length)];
				return SanitizeBracket($"{trimmedName}{uniqueSuffixPlaceholder}{uniqueSuffix}{nameSuffixPlaceholder}{nameSuffix}");
			}
		}

		/// <summary>
		/// Doubles ']' so the text stays inside a T-SQL bracket-quoted identifier.
		/// </summary>
		private string SanitizeBracket(string input)
		{
			return input.Replace("]", "]]");
		}

		private void UpdateObjectPropertiesInView(Dictionary<string, KindStruct> propertyKindMap, string viewName)
		{
			Log.Trace("{ViewName}", viewName);
			try
			{
				StringBuilder viewQuery = new StringBuilder(queryViewUpdaterRepository.GetCurrentQueryDefinition(viewName));

				viewQuery.Replace("CREATE", "ALTER", 0, 10);

				// With no property kinds, no ALTER is executed and the view keeps its current
				// definition.
				if (propertyKindMap.Count != 0)
				{
					int beginIndex = 0;
					int endIndex = 0;
					// Start and end markers from an earlier run bound the block to replace;
					// without them the block goes right before the first "FROM (" and nothing is
					// removed. If that is missing too, the index is -1 and Remove throws, which is
					// logged.
					if (viewQuery.ToString().IndexOf("/* Select object properties - start */") > -1)
					{
						beginIndex = viewQuery.ToString().IndexOf("/* Select object properties - start */");
						endIndex = viewQuery.ToString().IndexOf("/* Select object properties - end */") + "/* Select object properties - end */".Length;
					}
					else
					{
						beginIndex = viewQuery.ToString().IndexOf("FROM (");
						endIndex = beginIndex;
					}
					viewQuery.Remove(beginIndex, endIndex - beginIndex);

					// Read after the old block is removed, so earlier property columns don't force
					// numbered names.
					var newColumnNames = GetExistingColumnNames(viewQuery.ToString());

					StringBuilder propertiesForSelectQuery = new StringBuilder();
					propertiesForSelectQuery.AppendLine("/* Select object properties - start */");

					// The LCID chooses which localized kind name becomes the column title;
					// anything other than Czech or German uses the English name.
					int lcid = GetViewCultureInfo(viewName).LCID;
					foreach (var kind in propertyKindMap.Keys)
					{
						string kindName;
						switch (lcid)
						{
							case CSY_LCID:
								kindName = propertyKindMap[kind].KindNameCsy;
								break;
							case GERMAN_LCID:
								kindName = propertyKindMap[kind].KindNameDeu;
								break;
							case US_LCID:
							default:
								kindName = propertyKindMap[kind].KindNameEnu;
								break;
						}
						kindName = MakeColumnName(kindName, string.Empty, newColumnNames);
						// A null column name is treated as empty; single quotes are doubled for
						// the string literal below, and ']' is doubled for the bracketed column
						// reference.
						string kindColumnName = propertyKindMap[kind].KindColumnName ?? string.Empty;
						// The value is shown only to admins or where PropertyRight allows the
						// column. The class condition is grouped, so a right must always match
						// the column name.
						propertiesForSelectQuery.AppendLine($", case when AmAdmin.IsAdmin is not null or exists(select 1 from PropertyRight where ColumnName='{kindColumnName.Replace("'", "''")}' and (ClassId is null or ClassId=n.lintClassId)) then nc.[{SanitizeBracket(kindColumnName)}] else null end [{kindName}]");
					}

					propertiesForSelectQuery.AppendLine("/* Select object properties - end */");

					// Inserting at beginIndex puts the new block where the old one was, and its
					// markers let the next run find and replace it.
					viewQuery.Insert(beginIndex, propertiesForSelectQuery);

					queryViewUpdaterRepository.ExecuteSqlStatement(viewQuery.ToString());
				}
			}
			catch (Exception ex)
			{
				exceptionLog.AppendException(ex);
			}
		}

		/// <summary>
		/// CustomTableAlias is both the SQL table alias and the marker name; DisplayNameSuffix is
		/// appended, after a space, to every generated column title.
		/// </summary>
		internal record CustomTableDescription(string CustomTableName, string CustomTableAlias, string DisplayNameSuffix);
	}
}
