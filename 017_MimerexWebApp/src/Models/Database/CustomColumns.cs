/*
 * Loads custom column definitions, localized to the current person's locale, together with their
 * stored values for a ticket or another custom table, and writes changes back. The Values property
 * calls GetValues once and caches the result. GetValues picks one of several queries from Table,
 * AllColumns, New and StatusId, and wraps each row in a ColumnValue or ColumnValueWithCustom.
 * Posted form data is read into those values by FetchValues. SaveTicketChanges compares them with
 * another load to record ticket change history, and UpdateValues sends them on through ToApiModel.
 * Template defaults are stored as invariant strings by getValueForSave and parsed back by
 * GetValuesOfTicketTemplate.
 */
using Mimerex.WebApp.Infrastructure;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc.ModelBinding;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Mimerex.WebApp.Infrastructure.Data;
using Mimerex.API.Common;
using Mimerex.API.Common.Model;
using Newtonsoft.Json;
using Dapper;
using Mimerex.WebApp.Resources;
using Dapper.Contrib.Extensions;
using ColumnValueModel = Mimerex.API.Common.Model.ColumnValue;

namespace Mimerex.WebApp.Models.Database
{
    /// <summary>
    /// Holds the selection criteria (Table, Id, SectionId, StatusId, New, AllColumns, PersonId)
    /// that GetValues reads to choose its query. Set them before the first read of Values, because
    /// that read caches whatever the criteria produce at that moment.
    /// </summary>
    public class CustomColumns
    {
        /// <summary>
        /// Used as the message of the FormatException that FetchValues throws after at least one
        /// value was missing or could not be parsed.
        /// </summary>
        public static string ModelErrorException = "ModelErrorException";
        /// <summary>
        /// Null means not loaded yet. The next read of Values then runs GetValues.
        /// </summary>
        private IEnumerable<ColumnValue> _values;
        protected bool _AllColumns;

        /// <summary>
        /// Selects the AllColumns query in GetValues: every non-removed ticket custom column,
        /// whatever the section or status. The chained constructors set AllColumns to false first,
        /// and this body then overrides it.
        /// </summary>
        public CustomColumns(bool allColumns) : this("tHdTicketCust")
        {
            AllColumns = allColumns;
        }

        public CustomColumns(string tableName) : this()
        {
            Table = tableName;
        }

        /// <summary>
        /// Chains to the (id, table) constructor. PersonId is only used by the stored-procedure
        /// branch of GetValues, which runs when AllColumns and New are false and StatusId is null.
        /// </summary>
        public CustomColumns(int ticketId, int personId) : this(ticketId, "tHdTicketCust")
        {
            PersonId = personId;
        }

        /// <summary>
        /// For a new-ticket form of a section. Id stays 0, so the New query joins no ticket row and
        /// returns only definitions.
        /// </summary>
        public CustomColumns(bool forNewTicket, int sectionId) : this("tHdTicketCust")
        {
            New = forNewTicket;
            SectionId = sectionId;
        }

        /// <summary>
        /// Like the previous constructor but with a ticket id. A positive Id makes the New query
        /// also join that ticket's tHdTicketCust row, so the values come back with the definitions.
        /// </summary>
        public CustomColumns(bool forNewTicket, int ticketId, int sectionId) : this("tHdTicketCust")
        {
            New = forNewTicket;
            Id = ticketId;
            SectionId = sectionId;
        }

        /// <summary>
        /// Used for an existing row of any custom table. With New false, GetValues reads the row
        /// whose key column equals Id.
        /// </summary>
        public CustomColumns(int id, string tableName) : this()
        {
            Table = tableName;
            Id = id;
        }

        /// <summary>
        /// With forNew true and a table other than tHdTicketCust, GetValues returns only the
        /// table's column definitions and reads no data row.
        /// </summary>
        public CustomColumns(bool forNew, string tableName) : this()
        {
            New = forNew;
            Table = tableName;
        }

        /// <summary>
        /// Every other constructor chains here, so AllColumns starts false and InvalidFormat starts
        /// empty before their own assignments run.
        /// </summary>
        public CustomColumns()
        {
            AllColumns = false;
            InvalidFormat = "";
        }

        public string Table { get; set; }
        public int Id { get; set; }
        public int ObjectRelationTypeId { get; set; }
        /// <summary>
        /// Excluded from JSON output. The getter queries the database on its first read after the
        /// value becomes null. The setter replaces the cache, and assigning null makes the next
        /// read query again.
        /// </summary>
        [JsonIgnore]
        public IEnumerable<ColumnValue> Values
        {
            get
            {
                if (_values == null)
                {
                    _values = GetValues();
                }
                return _values;
            }
            set
            {
                _values = value;
            }
        }
        /// <summary>
        /// Filled by ValidateValues from the request parameter "&lt;prefix&gt;.InvalidFormat".
        /// </summary>
        public string InvalidFormat { get; set; }
        public int PersonId { get; set; }
        public bool AllColumns { get; set; }
        public bool New { get; set; }
        public int SectionId { get; set; }
        /// <summary>
        /// When set, the existing-ticket query also includes the columns on this status's
        /// transition form, not only the ticket type's columns.
        /// </summary>
        public int? StatusId { get; set; }
        /// <summary>
        /// When true, FetchValues treats a null value in a Required column as an error. For
        /// NodeRelationCust the check runs even when this is false.
        /// </summary>
        public bool ResolveState { get; set; }

        /// <summary>
        /// Runs exactly one query, builds a tColumn from each returned row, pairs it with the row's
        /// value found under the column's own name, caches the list in Values and returns it. For
        /// tHdTicketCust the checks run in order: AllColumns wins over New, and New wins over
        /// StatusId, which wins over the stored procedure. Any other table goes to the generic
        /// branch.
        /// </summary>
        public IEnumerable<ColumnValue> GetValues()
        {
            List<ColumnValue> result = new List<ColumnValue>();
            IEnumerable<dynamic> res;
            // Ticket custom columns have dedicated queries tied to sections, ticket types and
            // statuses. These queries set no Required flag on the resulting values.
            if (Table == "tHdTicketCust")
            {
                using (var scope = ConnectionScope.Get())
                {
                    // Returns definitions only, filtered to the current person's locale and
                    // ordered by nOrder. No data row is joined here.
                    if (AllColumns)
                    {
                        res = scope.Connection.Query(@"
                        SELECT
                            C.bUseColumnValue,
	                        C.iColumnId,
	                        C.mDescription,
	                        C.Multiline,
	                        C.nOrder,
	                        C.Removed,
	                        C.sColumn,
	                        C.sTable,
	                        C.sTitle,
	                        C.Type as sType,
	                        C.MaxLength as nLength,
	                        C.Localize,
	                        C.ColumnLocaleId,
	                        C.LocalizedTitle,
	                        C.LocalizedDescription,
                            C.RoleId,
                            C.[Precision],
                            C.IncludeInIntegrations
                        FROM vColumnLoc C 
                        WHERE C.sTable = N'tHdTicketCust' AND C.Removed IS NULL
                            AND ColumnLocaleId = @columnLocaleId
                        ORDER BY C.nOrder", new
                        {
                            columnLocaleId = PersonPrincipal.CurrentPerson.LocaleId()
                        }, transaction: scope.Transaction, commandType: CommandType.Text);
                    }
                    else if (New)
                    {
                        // The interpolations add ",TC.*" and the INNER JOIN to the ticket's row
                        // only when Id > 0. The cross join with tHdSection, filtered by
                        // iHdSectionId, limits columns to that section's ticket type. The Req join
                        // combined with "Req.Id IS NOT NULL" keeps only columns flagged Required
                        // on the transition form of the state joined as TSNew
                        // (TicketStateBehaviorId 1).
                        res = scope.Connection.Query($@"
                        SELECT
                            C.bUseColumnValue,
	                        C.iColumnId,
	                        C.mDescription,
	                        C.Multiline,
	                        C.nOrder,
	                        C.Removed,
	                        C.sColumn,
	                        C.sTable,
	                        C.sTitle,
	                        C.Type as sType,
	                        C.MaxLength as nLength,
	                        C.Localize,
	                        C.ColumnLocaleId,
	                        C.LocalizedTitle,
	                        C.LocalizedDescription,
                            C.RoleId,
                            C.[Precision],
                            C.IncludeInIntegrations
                            {(Id > 0 ? ",TC.*" : string.Empty)}
                        FROM vColumnLoc C
                        CROSS JOIN tHdSection
                        LEFT JOIN TicketState TSNew ON TSNew.TicketTypeId=tHdSection.TicketTypeId AND TSNew.TicketStateBehaviorId=1
						LEFT JOIN TicketStatusTransitionFormColumn Req ON Req.ColumnId=C.iColumnId AND TSNew.id = Req.StatusId AND Req.[Required] = 1
                        {(Id > 0 ? "INNER JOIN tHdTicketCust TC ON TC.liHdTicketId = @ticketId" : string.Empty)}
                        WHERE iHdSectionId=@iHdSectionId
                            AND C.ColumnLocaleId = @columnLocaleId
	                        AND C.sTable = N'tHdTicketCust'
                            AND C.Removed IS NULL
	                        AND Req.Id IS NOT NULL
                            AND TSNew.Removed is null
                            AND C.iColumnId IN (SELECT ColumnId FROM TicketTypeColumn WHERE TicketTypeId=tHdSection.TicketTypeId)
                        ORDER BY C.nOrder", new
                        {
                            iHdSectionId = SectionId,
                            columnLocaleId = PersonPrincipal.CurrentPerson.LocaleId(),
                            ticketId = Id
                        }, transaction: scope.Transaction);
                    }
                    else
                    {
                        // Both branches below read an existing ticket (Id).
                        if (StatusId != null)
                        {
                            // Columns are those of the ticket's type plus those on the transition
                            // form of StatusId. UNION removes duplicates, so a column in both sets
                            // appears once. TC.* puts the ticket's stored values on every row.
                            res = scope.Connection.Query(@"
                    SELECT
                            C.bUseColumnValue,
		                    C.iColumnId,
		                    C.mDescription,
		                    C.Multiline,
		                    C.nOrder,
		                    C.Removed,
		                    C.sColumn,
		                    C.sTable,
		                    C.sTitle,
		                    C.Type AS sType,
		                    C.MaxLength AS nLength,
		                    C.Localize,
		                    C.ColumnLocaleId,
		                    C.LocalizedTitle,
		                    C.LocalizedDescription,
		                    C.RoleId,
		                    C.[Precision],
		                    C.IncludeInIntegrations,
		                    TC.*
	                    FROM vColumnLoc C
	                    CROSS JOIN tHdTicket T
	                    INNER JOIN tHdTicketCust TC ON TC.liHdTicketId = T.iHdTicketId
	                    INNER JOIN tHdSection S ON S.iHdSectionId = T.liHdTicketHdSectionId                        
	                    WHERE T.iHdTicketId = @ticketId
                            AND C.ColumnLocaleId = @columnLocaleId
		                    AND C.sTable = N'tHdTicketCust'
                            AND C.Removed IS NULL
                            AND C.iColumnId IN (
			                    SELECT ColumnId FROM TicketTypeColumn WHERE TicketTypeId = S.TicketTypeId 
				                    UNION 
			                    SELECT ColumnId FROM TicketStatusTransitionFormColumn WHERE StatusId = @statusId
		                    )
	                    ORDER BY C.nOrder", new
                            {
                                statusId = (int)StatusId,
                                columnLocaleId = PersonPrincipal.CurrentPerson.LocaleId(),
                                ticketId = Id
                            }, transaction: scope.Transaction);
                        }
                        else
                        {
                            // Without a status, the stored procedure chooses the columns and
                            // values from the ticket, the locale and PersonId.
                            res = scope.Connection.Query(@"Internal.spRequestCustomColumns",
                                new
                                {
                                    HdTicketId = Id,
                                    LocaleId = PersonPrincipal.CurrentPerson.LocaleId(),
                                    PersonId = PersonId
                                }, transaction: scope.Transaction, commandType: CommandType.StoredProcedure);
                        }
                    }
                    // Each row is a dynamic record viewed as a dictionary. The value is taken from
                    // the entry named by sColumn, which the joined TC.* columns supply alongside
                    // the definition fields. bUseColumnValue decides whether the wrapper is the
                    // ColumnValueWithCustom subclass.
                    foreach (var r in res)
                    {
                        tColumn col = new tColumn(r, Table);
                        ColumnValue vl = null;
                        if (!col.bUseColumnValue)
                        {
                            vl = new ColumnValue()
                            {
                                Column = col,
                                Value = ((IDictionary<string, object>)r)[col.sColumn]
                            };
                        }
                        else
                        {
                            vl = new ColumnValueWithCustom()
                            {
                                Column = col,
                                Value = ((IDictionary<string, object>)r)[col.sColumn]
                            };
                        }
                        result.Add(vl);
                    }
                }
            }
            else
            {
                // Generic branch for custom tables other than tHdTicketCust.
                using (var scope = ConnectionScope.Get())
                {
                    // These three fragments are empty strings except for NodeRelationCust. For
                    // that table the query joins NodeRelationTypeColumn, filters it by relation
                    // type and also selects IsMandatory. Math.Abs makes -3 and 3 both filter on
                    // type 3.
                    var multipleObjRelationJoin = Table == "NodeRelationCust" ? "join NodeRelationTypeColumn nrtc on COLUMNNAMES.iColumnId=nrtc.ColumnId" : string.Empty;
                    var multipleObjRelationWhere = Table == "NodeRelationCust" ? $"and nrtc.NodeRelationTypeId = {Math.Abs(ObjectRelationTypeId)}" : string.Empty;
                    var multipleObjRelation = Table == "NodeRelationCust" ? ", nrtc.IsMandatory" : string.Empty;
                    if (New)
                    {
                        // Definitions only. The table is bound as @table, and only non-removed
                        // columns in the current locale are kept.
                        var sql = $@"
                        select  
                            COLUMNNAMES.bUseColumnValue,
	                        COLUMNNAMES.iColumnId,
	                        COLUMNNAMES.mDescription,
	                        COLUMNNAMES.Multiline,
	                        COLUMNNAMES.nOrder,
	                        COLUMNNAMES.Removed,
	                        COLUMNNAMES.sColumn,
	                        COLUMNNAMES.sTable,
	                        COLUMNNAMES.sTitle,
	                        COLUMNNAMES.Type as sType,
	                        COLUMNNAMES.MaxLength as nLength,
	                        COLUMNNAMES.Localize,
	                        COLUMNNAMES.ColumnLocaleId,
	                        COLUMNNAMES.LocalizedTitle,
	                        COLUMNNAMES.LocalizedDescription,
                            COLUMNNAMES.RoleId,
                            COLUMNNAMES.[Precision],
                            COLUMNNAMES.IncludeInIntegrations
                            {multipleObjRelation}
                        from vColumnLoc as COLUMNNAMES 
                        {multipleObjRelationJoin}
                        where sTable=@table 
                            and COLUMNNAMES.ColumnLocaleId = @columnLocaleId 
                            and Removed is NULL 
                            and not iColumnId is NULL
                            {multipleObjRelationWhere}
                            order by nOrder";

                        // No row id is passed, since nothing is read from the custom table itself.
                        res = scope.Connection.Query(sql,
                            new
                            {
                                table = Table,
                                columnLocaleId = PersonPrincipal.CurrentPerson.LocaleId()
                            }, transaction: scope.Transaction);
                    }
                    else
                    {
                        // Selects the row of Table whose key column, looked up in
                        // CustomTables.KeyMapping, equals @id. The row is left-joined to every
                        // column definition of that table, so each result row repeats the same
                        // data row with a different definition. When multipleObjRelation is empty,
                        // the following comma still separates IncludeInIntegrations from
                        // {Table}.*.
                        var sql = $@"
                        select 
                            COLUMNNAMES.bUseColumnValue,
	                        COLUMNNAMES.iColumnId,
	                        COLUMNNAMES.mDescription,
	                        COLUMNNAMES.Multiline,
	                        COLUMNNAMES.nOrder,
	                        COLUMNNAMES.Removed,
	                        COLUMNNAMES.sColumn,
	                        COLUMNNAMES.sTable,
	                        COLUMNNAMES.sTitle,
	                        COLUMNNAMES.Type as sType,
	                        COLUMNNAMES.MaxLength as nLength,
	                        COLUMNNAMES.Localize,
	                        COLUMNNAMES.ColumnLocaleId,
	                        COLUMNNAMES.LocalizedTitle,
	                        COLUMNNAMES.LocalizedDescription,
                            COLUMNNAMES.RoleId,
                            COLUMNNAMES.[Precision],
                            COLUMNNAMES.IncludeInIntegrations
                            {multipleObjRelation},
                            {Table}.*
                        from
                        {Table}
                            left join vColumnLoc as COLUMNNAMES on sTable = @table AND COLUMNNAMES.ColumnLocaleId = @columnLocaleId
                            {multipleObjRelationJoin}
                        where {CustomTables.KeyMapping[Table]}= @id and Removed is NULL and not iColumnId is NULL
                            {multipleObjRelationWhere}
                          order by nOrder";

                        res = scope.Connection.Query(sql,
                            new
                            {
                                id = Id,
                                table = Table,
                                columnLocaleId = PersonPrincipal.CurrentPerson.LocaleId()
                            }, transaction: scope.Transaction);
                    }
                    // Same wrapping as the ticket branch, plus Required from IsMandatory. That
                    // column is selected only for NodeRelationCust, and a null IsMandatory gives
                    // false.
                    foreach (var r in res)
                    {
                        tColumn col = new tColumn(r, Table);
                        ColumnValue vl = null;
                        if (!col.bUseColumnValue)
                        {
                            vl = new ColumnValue()
                            {
                                Column = col,
                                Value = ((IDictionary<string, object>)r)[col.sColumn],
                                Required = r.IsMandatory ?? false
                            };
                        }
                        else
                        {
                            vl = new ColumnValueWithCustom()
                            {
                                Column = col,
                                Value = ((IDictionary<string, object>)r)[col.sColumn],
                                Required = r.IsMandatory ?? false
                            };
                        }
                        result.Add(vl);
                    }
                }
            }

            // Goes through the property setter, so calling GetValues directly also refreshes the
            // cache used by later reads of Values.
            Values = result;
            return result;
        }

        /// <summary>
        /// Intersect two lists of values (the same columns with any combination of values).
        /// It's neccessary for detailed comparison.
        /// </summary>
        public CustomColumns Intersect(CustomColumns second)
        {
            // The string constructor leaves Values unloaded. The assignment on the next line fills
            // it without a query.
            CustomColumns result = new CustomColumns(Table);

            // Enumerable.Intersect is deferred. Every Count() and ElementAt call below re-runs the
            // comparison over both lists.
            result.Values = Values.Intersect(second.Values, new ColumnValueEqualityComparer());

            for (int i = 0; i < result.Values.Count(); i++)
            {
                string resColTitle = result.Values.ElementAt(i).Column.LocalizedTitle;
                // Pairs columns by LocalizedTitle rather than by column name. FirstOrDefault is
                // followed by direct use of secondCol, so a matching title is expected in second.
                var secondCol = second.Values.Where(m => m.Column.LocalizedTitle == resColTitle).FirstOrDefault();
                // Values are compared through their ToString forms, so 5 and 5.0 would count as
                // different if they print differently.
                if (result.Values.ElementAt(i).Value != null && secondCol.Value != null &&
                    result.Values.ElementAt(i).Value.ToString() != secondCol.Value.ToString())
                {
                    result.Values.ElementAt(i).Value = null;
                }
                else if ((result.Values.ElementAt(i).Value != null && secondCol.Value == null) ||
                    (result.Values.ElementAt(i).Value == null && secondCol.Value != null))
                {
                    result.Values.ElementAt(i).Value = null;
                }

            }
            // Only PersonId is carried over. Id and the selection flags keep their defaults.
            result.PersonId = PersonId;
            return result;
        }

        /// <summary>
        /// Uses the cached or freshly loaded Values of this instance.
        /// </summary>
        public void UpdateValues(IEnumerable<string> usedColumns = null)
        {
            UpdateValues(Values, usedColumns);
        }

        /// <summary>
        /// An empty but non-null usedColumns means nothing changed, so no API call is made. A null
        /// usedColumns sends every column. Entries must be in "table.column" form, which is what
        /// ToApiModel filters on and what SaveTicketChanges returns.
        /// </summary>
        public void UpdateValues(IEnumerable<ColumnValue> customColumns, IEnumerable<string> usedColumns = null, bool auditLogChanges = false)
        {
            if (usedColumns != null && !usedColumns.Any())
            {
                return;
            }
            var apiModel = ToApiModel(customColumns, usedColumns);
            CustomColumn.UpdateValues(apiModel, auditLogChanges);
        }

        /// <summary>
        /// Reads each column's posted value through ColumnValue.FetchValue under the given prefix.
        /// An empty prefix throws ArgumentException. All items are processed before the single
        /// FormatException is thrown, so ModelState collects every error in one pass.
        /// </summary>
        public void FetchValues(HttpContext context, string variableCustomColumnsName, ModelStateDictionary ModelState)
        {
            if (variableCustomColumnsName == "")
            {
                throw new ArgumentException();
            }
            bool vlExc = false;
            foreach (var item in Values)
            {
                item.Value = item.FetchValue(context, variableCustomColumnsName, ModelState);
                if (ResolveState || Table == "NodeRelationCust")
                {
                    // Required is only set by the generic branch of GetValues or by other code, so
                    // ticket columns loaded here normally skip this check.
                    if (item.Required && item.Value == null)
                    {
                        // The error is registered under both "prefix.column" and
                        // "prefix.column.Value", so it attaches to whichever key the form field
                        // binds to.
                        ModelState.AddModelError(variableCustomColumnsName + "." + item.Column.sColumn, Localization.FillInThisField);
                        ModelState.AddModelError($"{variableCustomColumnsName}.{item.Column.sColumn}.Value", Localization.FillInThisField);
                        vlExc = true;
                    }
                }

                // FetchValue signals a parse failure by returning an Exception. Its message is
                // kept in OriginalValue for redisplay, and the value is cleared.
                if (item.Value is Exception)
                {
                    item.OriginalValue = (item.Value as Exception).Message;
                    item.Value = null;
                    vlExc = true;
                }
            }

            if (vlExc)
            {
                throw new FormatException(ModelErrorException);
            }
        }

        /// <summary>
        /// Copies the "&lt;prefix&gt;.InvalidFormat" request parameter into InvalidFormat.
        /// </summary>
        public void ValidateValues(HttpContext context, string variablePrefix)
        {
            InvalidFormat = context.GetParam(variablePrefix + ".InvalidFormat");
        }

        /// <summary>
        /// Loads the ticket's stored custom values for the current person through
        /// tHdTicket.CustomColumns, then compares them with this instance's values.
        /// </summary>
        public IEnumerable<string> SaveTicketChanges()
        {
            var cols = tHdTicket.CustomColumns(Id, PersonPrincipal.CurrentPersonId);
            var changedColumns = SaveTicketChanges(cols);
            return changedColumns;
        }

        /// <summary>
        /// Walks the values in oldCols, finds the matching value in this instance by table and
        /// column name, and records a ticket change for each difference inside one transaction. The
        /// call passes the oldCols value first, then this instance's value. Columns missing from
        /// this instance are skipped. The result lists changed columns as "tHdTicketCust.name", the
        /// form UpdateValues expects.
        /// </summary>
        public IEnumerable<string> SaveTicketChanges(CustomColumns oldCols)
        {
            List<string> usedColumns = new List<string>();
            using (ScopeInfo scope = ConnectionScope.Get())
            {
                scope.BeginTransaction();
                foreach (var item in oldCols.Values)
                {
                    var res = Values.FirstOrDefault(x =>
                        x.Column.sTable == item.Column.sTable &&
                        x.Column.sColumn == item.Column.sColumn);

                    if (res != null)
                    {
                        object origVal = res.Value;
                        // Both values null means nothing to compare.
                        if (item.Value != null || origVal != null)
                        {
                            bool chngvl = false;
                            // One side null is a change for every type except Bit. It also keeps
                            // the null value away from the casts in the switch, which would fail
                            // on it.
                            if (((item.Value == null && origVal != null) || (item.Value != null && origVal == null)) &&
                                item.Column.DbType != SqlDbType.Bit)
                            {
                                chngvl = true;
                            }
                            else
                            {
                                switch (item.Column.DbType)
                                {
                                    case SqlDbType.Bit:
                                        // A null Bit value on either side counts as false. So null
                                        // against false is no change, while true against null is a
                                        // change.
                                        var bolval = item.Value != null ? (bool)item.Value : false;
                                        // A null new Bit value is read as false.
                                        if (bolval != (origVal != null && (bool)origVal))
                                        {
                                            chngvl = true;
                                        }
                                        break;
                                    // Reached only with both values non-null. This instance's
                                    // value is parsed from its string form with the current
                                    // culture before comparing.
                                    case SqlDbType.DateTime:
                                        if ((DateTime)item.Value != DateTime.Parse(origVal.ToString()))
                                        {
                                            chngvl = true;
                                        }
                                        break;
                                    case SqlDbType.Date:
                                        if ((DateTime)item.Value != DateTime.Parse(origVal.ToString()))
                                        {
                                            chngvl = true;
                                        }
                                        break;
                                    case SqlDbType.Float:
                                        if ((double)item.Value != double.Parse(origVal.ToString()))
                                        {
                                            chngvl = true;
                                        }
                                        break;
                                    case SqlDbType.Int:
                                        if ((int)item.Value != int.Parse(origVal.ToString()))
                                        {
                                            chngvl = true;
                                        }
                                        break;
                                    case SqlDbType.NVarChar:
                                        // Both values are non-null here, so the continue covers
                                        // two empty strings. It moves on to the next column
                                        // without recording a change. Null against an empty string
                                        // was already recorded as a change by the first check.
                                        if (string.IsNullOrEmpty((string)item.Value) && string.IsNullOrEmpty((string)origVal))
                                        {
                                            continue;
                                        }
                                        if (item.Value.ToString() != ((string)origVal))
                                        {
                                            chngvl = true;
                                        }
                                        break;
                                    // Any other DbType throws before CommitTransaction is reached.
                                    default:
                                        throw new NotImplementedException();
                                }
                            }

                            if (chngvl)
                            {
                                usedColumns.Add("tHdTicketCust." + item.Column.sColumn);
                                // Before logging, Bit values on both sides become plain true or
                                // false. User values become the person's sPerson, or "-" when the
                                // value is not an int or no person is found. These assignments
                                // overwrite Value on the oldCols item.
                                if (item.Column.ColumnType == tColumn.ColumnTypeValue.Bit)
                                {
                                    var bolval = item.Value != null ? (bool)item.Value : false;
                                    item.Value = bolval;
                                    origVal = origVal != null && (bool)origVal;
                                }
                                else if (item.Column.ColumnType == tColumn.ColumnTypeValue.User)
                                {
                                    if (item.Value is int typedNullable)
                                    {
                                        item.Value = tPerson.Get(typedNullable)?.sPerson ?? "-";
                                    }
                                    else
                                    {
                                        item.Value = "-";
                                    }

                                    if (origVal is int typedNullable1)
                                    {
                                        origVal = tPerson.Get(typedNullable1)?.sPerson ?? "-";
                                    }
                                    else
                                    {
                                        origVal = "-";
                                    }
                                }
                                tHdTicket.InsertNewTicketChange(PersonPrincipal.CurrentPersonId, Id, item.Column.sColumn, item.Value, origVal, item.Column.sTable);
                            }
                        }
                    }
                }
                // Commits once, after every column has been compared and logged.
                scope.CommitTransaction();
            }

            return usedColumns;
        }

        /// <summary>
        /// Returns colums values for ticket template
        /// </summary>
        public static IEnumerable<ColumnValue> GetValuesOfTicketTemplate(int ticketTemplateId)
        {
            List<ColumnValue> result = new List<ColumnValue>();
            IEnumerable<dynamic> res;
            using (var scope = ConnectionScope.Get())
            {
                res = scope.Connection.Query(@"                
                SELECT 
                    col.iColumnId,
                    col.sTable,
                    col.sColumn,
                    col.sTitle,
                    col.mDescription,
                    col.nOrder,
                    col.bUseColumnValue,
                    col.Removed,
                    col.Multiline,
                    col.Localize,
                    col.IncludeInIntegrations,
                    col.Type as sType, 
                    template.DefaultValue as mColumnValue
                FROM (
	                SELECT c.*
	                FROM tColumn c 
	                JOIN TicketTypeColumn ttc ON c.iColumnId=ttc.ColumnId
	                WHERE ttc.TicketTypeId=(SELECT TicketTypeId FROM tHdSection WHERE iHdSectionId=(SELECT HdSectionId FROM TicketTemplate WHERE id = @ticketTemplateId))

	                UNION 

	                SELECT *
	                FROM tColumn
	                WHERE iColumnId in (select ColumnId from NewTicketFormColumn where SectionId = (SELECT HdSectionId FROM TicketTemplate WHERE id = @ticketTemplateId))
                ) col
                LEFT JOIN (SELECT ColumnId, DefaultValue FROM TicketTemplateColumnValue WHERE TicketTemplateId = @ticketTemplateId) as template ON col.iColumnId = template.ColumnId 
                WHERE col.sTable='tHdTicketCust' AND col.Removed IS NULL 
                ORDER BY nOrder", new { ticketTemplateId }, transaction: scope.Transaction);

                foreach (var r in res)
                {
                    var columnType = (string)r.sType;
                    tColumn col = new tColumn(r, "tHdTicketCust");
                    ColumnValue vl = null;

                    object val = r.mColumnValue;
                    // Empty or null strings are left unchanged. Int and user values parse as
                    // Int32, and float parses with the invariant culture, so "3.5" gives 3.5 in
                    // any locale. Bit is true only for "-1", the form getValueForSave writes for
                    // true. Date and datetime are parsed leniently into a CustomDateTimeModel. Any
                    // other type throws NotSupportedException.
                    switch (columnType)
                    {
                        case "int":
                        case "user":
                            if (val != null && !string.IsNullOrEmpty(r.mColumnValue.ToString()))
                            {
                                val = Int32.Parse(r.mColumnValue.ToString());
                            }
                            break;
                        case "nvarchar":
                            val = r.mColumnValue;
                            break;
                        case "float":
                            if (val != null && !string.IsNullOrEmpty(r.mColumnValue.ToString()))
                            {
                                val = double.Parse(r.mColumnValue.ToString(), System.Globalization.CultureInfo.InvariantCulture);
                            }
                            break;
                        case "bit":
                            if (val != null && !string.IsNullOrEmpty(r.mColumnValue.ToString()))
                            {
                                if (r.mColumnValue == "-1")
                                {
                                    val = true;
                                }
                                else
                                {
                                    val = false;
                                }
                            }
                            break;
                        case "datetime":
                            if (val != null && !string.IsNullOrEmpty(r.mColumnValue.ToString()))
                            {
                                val = new CustomDateTimeModel(DateTimeExtensions.GetDateFromUnknownString(r.mColumnValue));
                            }
                            break;
                        case "date":
                            if (val != null && !string.IsNullOrEmpty(r.mColumnValue.ToString()))
                            {
                                val = new CustomDateTimeModel(DateTimeExtensions.GetDateFromUnknownString(r.mColumnValue));
                            }
                            break;
                        default:
                            throw new NotSupportedException();
                    }

                    // Same wrapper choice as in GetValues.
                    if (!col.bUseColumnValue)
                    {
                        vl = new ColumnValue()
                        {
                            Column = col,
                            Value = val
                        };
                    }
                    else
                    {
                        vl = new ColumnValueWithCustom()
                        {
                            Column = col,
                            Value = val
                        };
                    }
                    result.Add(vl);
                }
            }
            return result;
        }

        /// <summary>
        /// Returns without writing when Id &lt; 1, when there are no values, or when usedColumns is
        /// empty but not null. Otherwise it inserts one TicketTemplateColumnValue per enabled,
        /// non-null value. A null usedColumns allows every column. Unlike UpdateValues, usedColumns
        /// is matched against the bare column name. Existing rows for the template are not looked
        /// up first.
        /// </summary>
        public void InsertValuesForTicketTemplate(IEnumerable<string> usedColumns)
        {
            if (Id < 1 || Values.Count() == 0 || (usedColumns != null && usedColumns.Count() == 0))
            {
                return;
            }

            using (ScopeInfo scope = ConnectionScope.Get())
            {
                // Values is copied into a list before the loop, so a deferred sequence is
                // enumerated only once.
                List<ColumnValue> valuesList = new List<ColumnValue>(Values);
                foreach (var val in valuesList)
                {
                    if (val.ValueEnabled && val.Value != null && (usedColumns == null || usedColumns.Contains(val.Column.sColumn)))
                    {
                        TicketTemplateColumnValue templateColumnValue = new TicketTemplateColumnValue();
                        templateColumnValue.ColumnId = val.Column.iColumnId;
                        // Stored as a string in the encoding that GetValuesOfTicketTemplate parses
                        // back.
                        templateColumnValue.DefaultValue = getValueForSave(val.Value);
                        templateColumnValue.TicketTemplateId = Id;
                        scope.Connection.Insert(templateColumnValue, transaction: scope.Transaction);
                    }
                }
            }
        }

        /// <summary>
        /// If template column value exists and value is null, delete it. If value exists, update it.
        /// If template column value does not exist and value is not null, insert it.
        /// </summary>
        public void InsertUpdateDeleteValuesForTicketTemplate(IEnumerable<string> usedColumns)
        {
            if (Id < 1 || Values.Count() == 0)
            {
                return;
            }

            using (ScopeInfo scope = ConnectionScope.Get())
            {
                List<ColumnValue> valuesList = new List<ColumnValue>(Values);
                foreach (var val in valuesList)
                {
                    var templateColVal = scope.Connection.Query<TicketTemplateColumnValue>("select * from TicketTemplateColumnValue where TicketTemplateId = @id and ColumnId = @columnId", new { id = Id, columnId = val.Column.iColumnId }, transaction: scope.Transaction).FirstOrDefault();

                    // Only enabled, non-null, listed values are written, either as a new insert or
                    // as an update of the existing row.
                    if (val.ValueEnabled && val.Value != null && usedColumns.Contains(val.Column.sColumn))
                    {
                        if (templateColVal == null)
                        {
                            templateColVal = new TicketTemplateColumnValue();
                            templateColVal.ColumnId = val.Column.iColumnId;
                            templateColVal.DefaultValue = getValueForSave(val.Value);
                            templateColVal.TicketTemplateId = Id;
                            scope.Connection.Insert(templateColVal, transaction: scope.Transaction);
                        }
                        else
                        {
                            templateColVal.DefaultValue = getValueForSave(val.Value);
                            scope.Connection.Update(templateColVal, transaction: scope.Transaction);
                        }
                    }
                    else
                    {
                        // Every other case removes the stored default if one exists.
                        if (templateColVal != null)
                        {
                            scope.Connection.Delete(templateColVal, transaction: scope.Transaction);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Encodes a value for TicketTemplateColumnValue.DefaultValue. A bool becomes "-1" or "0".
        /// A DateTime uses the sortable "s" pattern, yyyy-MM-ddTHH:mm:ss. A double uses the
        /// invariant culture, so 3.5 is written "3.5", never "3,5". Anything else uses ToString,
        /// which is why callers pass only non-null values.
        /// </summary>
        private string getValueForSave(object value)
        {
            if (value is bool)
            {
                if (!(bool)value)
                {
                    return "0";
                }
                else
                {
                    return "-1";
                }
            }
            else if (value is DateTime)
            {
                return ((DateTime)value).ToString("s", System.Globalization.CultureInfo.InvariantCulture);
            }
            else if (value is Double)
            {
                return ((double)value).ToString(System.Globalization.CultureInfo.InvariantCulture);
            }
            else
            {
                return value.ToString();
            }
        }

        /// <summary>
        /// Columns default to Values, loading them if needed, and to an empty list when Values is
        /// still null. A non-null usedColumns keeps only "table.column" entries it contains.
        /// ColumnValues is a deferred projection, so it reflects the values as they are when the
        /// model is enumerated.
        /// </summary>
        public CustomColumnsModel ToApiModel(IEnumerable<ColumnValue> columns = null, IEnumerable<string> usedColumns = null)
        {
            if (columns == null)
            {
                columns = Values;
                if (columns == null)
                {
                    columns = new List<ColumnValue>();
                }
            }
            if (usedColumns != null)
            {
                columns = columns.Where(column => usedColumns.Contains(column.Column.sTable + "." + column.Column.sColumn));
            }

            return new CustomColumnsModel
            {
                CustomTableName = Table,
                ColumnValues = columns.Select(v => new ColumnValueModel
                {
                    ColumnName = v.Column.sColumn,
                    Value = v.Value
                }),
                EntityId = Id
            };
        }
    }
}
