/*
 * Reads column metadata from tColumn through Dapper; each method opens a scope from the shared
 * context and runs one query inside that scope's transaction. The localized list goes through a
 * five-minute cache helper. Its key is a private value object holding the locale, the table name
 * and the filter flag, and value equality plus a string form make requests with the same three
 * values match. Several queries share one integration rule: a column qualifies if it is flagged
 * for integrations or is required on some ticket status transition form.
 */
using Mimerex.API.Common.Model.Database;
using Mimerex.API.Utils;
using Mimerex.Context.DB;
using Mimerex.RestApi.Models.Common;
using Mimerex.RestApi.Repositories.Common.Interfaces;
using Dapper;
using System.ComponentModel;
using System.Globalization;

namespace Mimerex.RestApi.Repositories.Common
{
    public class ColumnRepository : BaseRepository, IColumnRepository
    {
        public ColumnRepository(IDbContext dbContext) : base(dbContext)
        { }

        /// <summary>
        /// This overload only builds the key. The query lives in the private overload that takes
        /// ColumnProperties, which is passed to the cache helper as its factory.
        /// </summary>
        public IEnumerable<vColumnLoc> GetAll(int localeId, string customTableName, bool integrationFilter = true)
        {
            var properties = new ColumnProperties { CustomTableName = customTableName, LocaleId = localeId, IntegrationFilter = integrationFilter };
            var result = CacheUtil.GetOrCreateCachedDictionaryItem("vColumnLocCache", properties, GetAll, TimeSpan.FromMinutes(5));
            return result;
        }

        private IEnumerable<vColumnLoc> GetAll(ColumnProperties properties)
        {
            // With the flag set, this clause applies the integration rule. Without it, every
            // non-removed localized column of the table is returned. It is concatenated onto the
            // query text, not interpolated.
            string filter = properties.IntegrationFilter 
                ? @" AND (c.IncludeInIntegrations = 1
                                          OR EXISTS (SELECT 1 FROM TicketStatusTransitionFormColumn tsrc
                                                     WHERE tsrc.ColumnId = c.iColumnId AND tsrc.[Required] = 1))"
                : string.Empty;
            using (var scope = dbContext.GetScope())
            {
                // The join to tColumn exposes the Removed and integration columns. Dapper buffers
                // rows by default, so the list is fully read before the scope is disposed.
                var result = scope.Connection.Query<vColumnLoc>(
                $@"
                    SELECT * FROM vColumnLoc cl
                    join tColumn c on cl.iColumnId=c.iColumnId
                    WHERE ColumnLocaleId = @localeId and cl.sTable = @table and c.Removed is null
                        " + filter, new
                        {
                            localeId = properties.LocaleId,
                            table = properties.CustomTableName
                        }, scope.Transaction);
                return result;
            }
        }

        public IEnumerable<ColumnBase> GetAllForTickets(IEnumerable<string> systemFields)
        {
            using (var scope = dbContext.GetScope())
            {
                // Returns every integration column of tHdTicketCust plus only those tHdTicket
                // columns named in systemFields. Dapper expands "in @systemFields" into one
                // parameter per name, so ["Subject","Status"] becomes two parameters, and an empty
                // list matches no system column.
                var result = scope.Connection.Query<ColumnBase>(
                @"
                SELECT iColumnId as Id, sTitle as Name FROM tColumn 
                WHERE
                    Removed is null
                    AND IncludeInIntegrations = 1 
                    and (sTable = 'tHdTicketCust' or (sTable = 'tHdTicket' and sColumn in @systemFields))",
                    new
                    {
                        systemFields
                    }, scope.Transaction);
                return result;
            }
        }

        public IEnumerable<string> GetCustomItems(string custTable)
        {
            using (var scope = dbContext.GetScope())
            {
                // Returns only column names, deduplicated, using the same integration rule as the
                // filtered GetAll.
                string query = @"
                SELECT DISTINCT
                    tcol.sColumn
                FROM tColumn tcol
                WHERE tcol.sTable = @custTable AND tcol.Removed IS NULL AND (
                    tcol.IncludeInIntegrations = 1
                    OR EXISTS (SELECT 1 FROM TicketStatusTransitionFormColumn tsrc WHERE tsrc.ColumnId = tcol.iColumnId and tsrc.[Required]=1)
                )";
                var result = scope.Connection.Query<string>(query, new { custTable }, scope.Transaction);
                return result;
            }
        }

        public IEnumerable<Column> GetColumnsWithValueLists(string custTable)
        {
            using (var scope = dbContext.GetScope())
            {
                // The aliases map tColumn fields onto Column's property names. bUseColumnValue = 1
                // keeps only columns with a value list, and dbName is the connection's current
                // database.
                string query = @"
                SELECT
                    iColumnId AS id,
	                sColumn AS [name],
	                DB_NAME() AS dbName,
	                sTable AS dbTable,
	                mDescription AS [description],
	                [Type],
	                [MaxLength],
	                bUseColumnValue AS hasValueList
                FROM tColumn
                WHERE Removed IS NULL AND bUseColumnValue = 1 and sTable = @custTable AND (
      IncludeInIntegrations = 1 
      OR EXISTS (SELECT 1 FROM TicketStatusTransitionFormColumn tsrc WHERE tsrc.ColumnId = tColumn.iColumnId and tsrc.[Required]=1)
  )";
                var result = scope.Connection.Query<Column>(query, new { custTable }, scope.Transaction);
                return result;
            }
        }

        /// <summary>
        /// Serves as the cache key, and the attached converter gives it a reversible string form.
        /// </summary>
        [TypeConverter(typeof(ColumnPropertiesTypeConverter))]
        private class ColumnProperties
        {
            public int LocaleId { get; set; }
            public string CustomTableName { get; set; }
            public bool IntegrationFilter { get; set; } = true;

            /// <summary>
            /// Equality compares all three fields and GetHashCode combines the same three, so two
            /// keys built from the same arguments are interchangeable in hashed lookups.
            /// </summary>
            public override bool Equals(object obj)
            {
                return obj is ColumnProperties properties &&
                       LocaleId == properties.LocaleId &&
                       CustomTableName == properties.CustomTableName &&
                       IntegrationFilter == properties.IntegrationFilter;
            }

            public override int GetHashCode()
            {
                return HashCode.Combine(LocaleId, CustomTableName, IntegrationFilter);
            }

            private sealed class ColumnPropertiesTypeConverter : TypeConverter
            {
                /// <summary>
                /// Table names are escaped before joining, so a '|' inside a name becomes %7C and
                /// cannot be mistaken for this separator.
                /// </summary>
                private const char Separator = '|';

                public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
                {
                    return sourceType == typeof(string) || base.CanConvertFrom(context, sourceType);
                }

                public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
                {
                    return destinationType == typeof(string) || base.CanConvertTo(context, destinationType);
                }

                public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
                {
                    if (value is string s)
                    {
                        // Reverses ConvertTo: "1033|customItems|True" yields locale 1033, table
                        // customItems and filter true, and an empty middle part reads back as
                        // null. A string with fewer than three parts, or with an unparsable number
                        // or flag, throws.
                        string[] parts = s.Split(Separator);
                        return new ColumnProperties
                        {
                            LocaleId = int.Parse(parts[0], CultureInfo.InvariantCulture),
                            CustomTableName = parts[1].Length == 0 ? null : Uri.UnescapeDataString(parts[1]),
                            IntegrationFilter = bool.Parse(parts[2])
                        };
                    }

                    return base.ConvertFrom(context, culture, value);
                }

                public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
                {
                    if (destinationType == typeof(string) && value is ColumnProperties properties)
                    {
                        // A null or empty name writes an empty middle part, so locale 1033, a null
                        // table and filter false give "1033||False" with invariant formatting.
                        var customTableName = properties.CustomTableName == null ? string.Empty : Uri.EscapeDataString(properties.CustomTableName);
                        return string.Create(CultureInfo.InvariantCulture, $"{properties.LocaleId}{Separator}{customTableName}{Separator}{properties.IntegrationFilter}");
                    }

                    return base.ConvertTo(context, culture, value, destinationType);
                }
            }
        }
    }
}
