/*
 * Reads and writes the new-ticket form layout of a service desk section with Dapper: the columns
 * shown, the form sections and text blocks, the object classes linked to the section, and the
 * localization rows tied to them. Every method gets its own scope from ConnectionScope.Get and
 * runs its commands on that scope's connection and transaction. Column queries derive a numeric
 * Type for each column with CASE rules, using the non-removed ticket state of the type whose
 * behavior is ByDefinitionCreated. Update methods flag tLocalization rows with NeedsUpdate before
 * overwriting the text they compare against. Delete methods keep only the ids passed in and remove
 * the rest of the section's rows.
 */
using Mimerex.API.Common.Model.Database;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Infrastructure.Data;
using Mimerex.WebApp.Models.Admin.FormEditor;
using Mimerex.WebApp.Models.Database;
using static Mimerex.WebApp.Models.Database.tblDict;
using Mimerex.WebApp.Models.Sections.FormEditor;
using Mimerex.WebApp.Repository.SD.FormEditor.Interfaces;
using Dapper;
using System.Data;


namespace Mimerex.WebApp.Repository.SD.FormEditor
{
    /// <summary>
    /// Each method is independent and holds no state between calls; ordering and grouping of calls
    /// is left to the caller.
    /// </summary>
    public class NewTicketFormEditorRepository : INewTicketFormEditorRepository
    {
        /// <summary>
        /// Builds the list of columns the editor can offer for a ticket type. It merges the type's
        /// own columns with a fixed set of ticket columns, then removes duplicate ids and sorts the
        /// result.
        /// </summary>
        public async Task<IEnumerable<ColumnModel>> SuggestTicketTypeColumnsAsync(int typeId, CancellationToken cancellationToken)
        {
            using (var scope = ConnectionScope.Get())
            {
                // The first half yields the type's columns, excluding five named ones, with Type 2
                // when the created-behavior state's transition form requires the column and 3
                // otherwise. The TicketState join has no other link to the column, so it returns
                // nothing when no matching state exists and repeats rows when several do. The
                // second half always yields Type 1, since its WHERE list is a subset of the CASE
                // list. 'Objects' is added only when IsAmActivated is true.
                var sql = @"
select 
    TTC.ColumnId as Id, 
    C.sTitle as Title, 
    C.nOrder as [Order], 
    case when TTC.ColumnId in (select ColumnId from TicketStatusTransitionFormColumn where StatusId = TS.id and [Required] = 1) then 2 else 3 end as [Type],
    sTable as [TableName],
    sColumn as [ColumnName],
    C.bUseColumnValue as [UseColumnValue],
    C.Type as [DataType]
from TicketTypeColumn as TTC
join tColumn as C on C.iColumnId = TTC.ColumnId
join TicketState TS on TS.TicketTypeId = @typeId and TS.TicketStateBehaviorId = @behavior 
where TTC.TicketTypeId = @typeId and C.Removed is null and TS.Removed IS NULL and
C.sColumn not in ('InternalTarget', 'sHdTicketGroup', 'Impact', 'Urgency', 'iHdTicketSolverOrder')

union 

select
    iColumnId as Id,
    sTitle as Title,
    nOrder as [Order],
    CASE WHEN sColumn in ('sHdTicket', 'liHdTicketSlaId', '@Attachments', '@Description', 'Impact', 'Urgency', 'Objects') THEN 1 ELSE 3 END as [Type],
    sTable as [TableName],
    sColumn as [ColumnName],
    bUseColumnValue as [UseColumnValue],
    Type as [DataType]
from tColumn
where sTable = 'tHdTicket' and sColumn in ('sHdTicket', 'liHdTicketSlaId', '@Attachments', '@Description', 'Impact', 'Urgency' " + (ActivationHelper.IsAmActivated ? ", 'Objects'" : string.Empty) + ")";

                // behavior selects the state rows whose TicketStateBehaviorId is
                // ByDefinitionCreated, the same state the Type rule checks for required columns.
                var args = new
                {
                    typeId = typeId,
                    behavior = TicketStateBehavior.BehaviorId.ByDefinitionCreated
                };

                IEnumerable<ColumnModel> columns = await scope.Connection.QueryAsync<ColumnModel>(
                    new CommandDefinition(sql, args, transaction: scope.Transaction, cancellationToken: cancellationToken));

                // UNION removes only identical rows, so one Id can come back with two Types, for
                // example from both halves. DistinctBy keeps the first row per Id, then rows are
                // sorted by Order, then Title. Example: Order 2 "B", Order 1 "Z" and Order 2 "A"
                // sort as Z, A, B.
                return columns.DistinctBy(x => x.Id).OrderBy(x => x.Order).ThenBy(x => x.Title).ToList();
            }
        }

        /// <summary>
        /// Returns the columns saved for the section, with the stored Order, Column and Required
        /// values, and with display attributes taken from tColumn.
        /// </summary>
        public async Task<IEnumerable<ColumnModel>> GetShownColumnsAsync(int sectionId, int typeId, CancellationToken cancellationToken)
        {
            using (var scope = ConnectionScope.Get())
            {
                // CASE arms are checked in order, so Type is 2 for a column required on the
                // created state, even a fixed one. Otherwise it is 1 for the named fixed columns,
                // 3 for a column of the ticket type and 4 for anything else. liHdTicketSlaId comes
                // back under the name 'SLAName', and IsNameShown is 1 only for sHdTicket. The
                // inner TicketState join drops every row when the type has no such state.
                var sql = @"
select
    T.ColumnId as Id,
    C.sTitle as Title,
    T.[Order],
    C.sTable as TableName,
    CASE
        WHEN C.sColumn = 'liHdTicketSlaId' then 'SLAName'
        ELSE C.sColumn
    END as ColumnName,
    C.bUseColumnValue as UseColumnValue, 
    C.Type as DataType, 
    T.[Required] as [Required],
    T.[Column] as [Column],
    C.Multiline,
    case WHEN C.sColumn = 'sHdTicket' THEN 1 else 0 end as [IsNameShown],
    case
        WHEN TSTFC.ColumnId IS NOT NULL then 2 
        WHEN C.sColumn in ('@Attachments', 'liHdTicketSlaId', 'sHdTicket', '@Description', 
                           'RequestedForPersonId', 'Impact', 'Urgency', 'Objects') THEN 1
        WHEN TTC.ColumnId IS NOT NULL THEN 3 
        ELSE 4 
    END as [Type]
from NewTicketFormColumn T
join tColumn C on T.ColumnId = C.iColumnId
join TicketState TS on TS.TicketTypeId = @typeId and TS.TicketStateBehaviorId = @behaviour and TS.Removed IS NULL
left join TicketStatusTransitionFormColumn TSTFC 
    on TSTFC.ColumnId = T.ColumnId and TSTFC.StatusId = TS.id and TSTFC.[Required] = 1
left join TicketTypeColumn TTC 
    on TTC.ColumnId = T.ColumnId and TTC.TicketTypeId = @typeId
where T.SectionId = @sectionId and C.Removed is null";

                var args = new
                {
                    sectionId = sectionId,
                    typeId = typeId,
                    behaviour = TicketStateBehavior.BehaviorId.ByDefinitionCreated
                };
                return await scope.Connection.QueryAsync<ColumnModel>(
                    new CommandDefinition(sql, args, transaction: scope.Transaction, cancellationToken: cancellationToken));
            }
        }

        /// <summary>
        /// Lists columns that the created state's transition form requires but that the section has
        /// not saved, so the editor can add them.
        /// </summary>
        public async Task<IEnumerable<ColumnModel>> GetRequiredColumnsNotInEditorAsync(int sectionId, int typeId, CancellationToken cancellationToken)
        {
            using (var scope = ConnectionScope.Get())
            {
                // Adding 1000 to nOrder places these rows after saved ones. For example, nOrder 5
                // becomes 1005. The state subquery must return at most one id. SQL Server raises
                // an error when it returns several, and when it returns none the comparison is
                // unknown and no rows come back.
                var sql = @"
SELECT
    iColumnId as Id,
    sTitle as Title,
    1000 + nOrder as [Order],
    sTable as TableName,
    sColumn as ColumnName,
    0 as [Required],
    0 [IsNameShown],
    2 as [Type],
    0 as [Column]
FROM tColumn
    INNER JOIN TicketStatusTransitionFormColumn Req ON Req.ColumnId = tColumn.iColumnId and Req.[Required] = 1
WHERE Req.StatusId = (
        SELECT id FROM TicketState
        WHERE TicketTypeId = @typeId AND TicketStateBehaviorId = @behaviour AND Removed IS NULL
    ) and ColumnId not in (select ColumnId from NewTicketFormColumn where SectionId = @sectionId)";

                var args = new
                {
                    sectionId = sectionId,
                    typeId = typeId,
                    behaviour = TicketStateBehavior.BehaviorId.ByDefinitionCreated
                };
                return await scope.Connection.QueryAsync<ColumnModel>(
                    new CommandDefinition(sql, args, transaction: scope.Transaction, cancellationToken: cancellationToken));
            }
        }

        /// <summary>
        /// Adds one saved column row to the section. No check is made for an existing row with the
        /// same ColumnId.
        /// </summary>
        public async Task InsertColumnAsync(int sectionId, int columnId, int order, int column, bool required, CancellationToken cancellationToken)
        {
            using (var scope = ConnectionScope.Get())
            {
                var sql = @"
insert into NewTicketFormColumn (SectionId, ColumnId, [Order], [Column], Required)
values (@sectionId, @columnId, @order, @column, @required)";

                var args = new
                {
                    sectionId = sectionId,
                    columnId = columnId,
                    order = order,
                    column = column,
                    required = required
                };
                await scope.Connection.ExecuteAsync(new CommandDefinition(sql, args, transaction: scope.Transaction, cancellationToken: cancellationToken));
            }

        }

        /// <summary>
        /// Removes every saved column row of the section, after which the layout can be written
        /// again row by row with InsertColumnAsync.
        /// </summary>
        public async Task DeleteFormFieldsAsync(int sectionId, CancellationToken cancellationToken)
        {
            using (var scope = ConnectionScope.Get())
            {
                var sql = "delete from NewTicketFormColumn where SectionId = @sectionId";
                var args = new { sectionId = sectionId };
                await scope.Connection.ExecuteAsync(new CommandDefinition(sql, args, transaction: scope.Transaction, cancellationToken: cancellationToken));
            }
        }

        /// <summary>
        /// Reads form sections from the localized view for one locale, ordered by their stored
        /// Order.
        /// </summary>
        public async Task<IEnumerable<NewTicketFormSectionModel>> GetFormSectionsAsync(int sectionId, int localeId, CancellationToken cancellationToken)
        {
            using (var scope = ConnectionScope.Get())
            {
                var sql = @"select * from vNewTicketFormSectionLoc where SectionId = @sectionId and LocaleId = @localeId Order by [Order]";
                var args = new { sectionId = sectionId, localeId = localeId };
                return await scope.Connection.QueryAsync<NewTicketFormSectionModel>(
                    new CommandDefinition(sql, args, transaction: scope.Transaction, cancellationToken: cancellationToken));
            }
        }

        /// <summary>
        /// Dapper binds the SectionId, Name, Order and Expand properties of the section object by
        /// name. The new row's id is not returned.
        /// </summary>
        public async Task InsertSectionAsync(NewTicketFormSection section, CancellationToken cancellationToken)
        {
            using (var scope = ConnectionScope.Get())
            {
                var sql = @"INSERT INTO NewTicketFormSection (SectionId, Name, [Order], Expand) VALUES (@SectionId, @Name, @Order, @Expand)";
                await scope.Connection.ExecuteAsync(new CommandDefinition(sql, section, transaction: scope.Transaction, cancellationToken: cancellationToken));
            }
        }

        /// <summary>
        /// Marks the translations of the section name as stale when the name changes, then saves
        /// all fields.
        /// </summary>
        public async Task UpdateSectionAsync(NewTicketFormSection section, CancellationToken cancellationToken)
        {
            using (var scope = ConnectionScope.Get())
            {
                // The flag must run before the UPDATE below. The subquery matches only while the
                // stored Name still differs from the new one, so running it afterwards would flag
                // nothing. A NULL name on either side makes != unknown, and no row is flagged.
                var sql = @"
                UPDATE tLocalization SET NeedsUpdate = 1 WHERE (sTable = 'NewTicketFormSection' AND sAttribute = 'Name' AND iRecordId = 
                (SELECT TOP 1 id FROM NewTicketFormSection WHERE SectionId = @SectionId AND id = @id and Name != @Name));";

                var args = new
                {
                    section.SectionId,
                    section.id,
                    section.Name
                };

                await scope.Connection.ExecuteAsync(new CommandDefinition(sql, args, transaction: scope.Transaction, cancellationToken: cancellationToken));

                // The full section object is bound here because this statement also needs Order
                // and Expand, which the flag statement does not use.
                sql = "UPDATE NewTicketFormSection SET SectionId = @SectionId, Name = @Name, [Order] = @Order, Expand = @Expand WHERE id = @id";
                await scope.Connection.ExecuteAsync(new CommandDefinition(sql, section, transaction: scope.Transaction, cancellationToken: cancellationToken));
            }

        }

        /// <summary>
        /// Deletes the section's form sections whose ids are not in sectionsToPersevere, along with
        /// their name translations.
        /// </summary>
        public async Task DeleteFormSectionsAsync(int sectionId, IEnumerable<int> sectionsToPersevere, CancellationToken cancellationToken)
        {
            using (var scope = ConnectionScope.Get())
            {
                // Translations are removed first because they are found through the section rows
                // the second statement deletes. Dapper expands the id list into an IN list. With
                // an empty list, NOT IN matches every row, so all sections of the section id go.
                var sql = @"

delete tLocalization WHERE sTable = 'NewTicketFormSection' AND sAttribute = 'Name' AND iRecordId in (SELECT id FROM NewTicketFormSection WHERE SectionId = @sectionId AND id not in @sectionsToPersevere)
delete NewTicketFormSection where SectionId = @sectionId and id not in @sectionsToPersevere";

                var args = new
                {
                    sectionId = sectionId,
                    sectionsToPersevere = sectionsToPersevere
                };
                await scope.Connection.ExecuteAsync(new CommandDefinition(sql, args, transaction: scope.Transaction, cancellationToken: cancellationToken));
            }
        }

        /// <summary>
        /// Reads text blocks from the localized view for one locale, ordered by Order.
        /// </summary>
        public async Task<IEnumerable<TextBlockModel>> GetTextBlocksBySectionIdAsync(int sectionId, int localeId, CancellationToken cancellationToken)
        {
            using (var scope = ConnectionScope.Get())
            {
                var sql = @"select * from vNewTicketFormTextBlockLoc where SectionId = @sectionId and LocaleId = @localeId Order by [Order]";
                var args = new
                {
                    sectionId = sectionId,
                    localeId = localeId
                };
                return await scope.Connection.QueryAsync<TextBlockModel>(
                    new CommandDefinition(sql, args, transaction: scope.Transaction, cancellationToken: cancellationToken));
            }
        }

        /// <summary>
        /// Reads the base table row rather than the localized view. It returns the type's default
        /// when the id does not exist.
        /// </summary>
        public async Task<TextBlockModel> GetTextBlockByIdAsync(int textBlockId, CancellationToken cancellationToken)
        {
            using (var scope = ConnectionScope.Get())
            {
                var sql = "SELECT * FROM NewTicketFormTextBlock WHERE id = @textBlockId";
                var args = new { textBlockId = textBlockId };
                return await scope.Connection.QueryFirstOrDefaultAsync<TextBlockModel>(
                    new CommandDefinition(sql, args, transaction: scope.Transaction, cancellationToken: cancellationToken));
            }
        }

        /// <summary>
        /// SCOPE_IDENTITY returns the identity created by this INSERT in the same batch. The CAST
        /// lets ExecuteScalarAsync&lt;int&gt; read it as the new block id. The Id of data is not
        /// used.
        /// </summary>
        public async Task<int> InsertTextBlockAsync(TextBlockModel data, CancellationToken cancellationToken)
        {
            using (var scope = ConnectionScope.Get())
            {
                var sql = @"INSERT INTO NewTicketFormTextBlock (SectionId, [Order], ColSpan, [Column], TextHtml)
                  VALUES (@SectionId, @Order, @ColSpan, @Column, @TextHtml);
                  SELECT CAST(SCOPE_IDENTITY() AS INT);";
                return await scope.Connection.ExecuteScalarAsync<int>(new CommandDefinition(sql, data, transaction: scope.Transaction, cancellationToken: cancellationToken));
            }
        }

        /// <summary>
        /// Same pattern as UpdateSectionAsync, in one batch. The TextHtml translations are flagged
        /// only while the stored text differs, then the row is updated. SectionId is never changed
        /// here.
        /// </summary>
        public async Task UpdateTextBlockAsync(TextBlockModel data, CancellationToken cancellationToken)
        {
            using (var scope = ConnectionScope.Get())
            {
                var sql = @"UPDATE tLocalization SET NeedsUpdate = 1
                  WHERE sTable = 'NewTicketFormTextBlock' AND sAttribute = 'TextHtml'
                    AND iRecordId = (SELECT TOP 1 id FROM NewTicketFormTextBlock WHERE id = @Id AND TextHtml != @TextHtml);
                  UPDATE NewTicketFormTextBlock SET [Order] = @Order, ColSpan = @ColSpan, [Column] = @Column, TextHtml = @TextHtml
                  WHERE id = @Id";

                await scope.Connection.ExecuteAsync(new CommandDefinition(sql, data, transaction: scope.Transaction, cancellationToken: cancellationToken));
            }
        }

        /// <summary>
        /// Documents attached to a removed block are deleted first, because they are found through
        /// the block rows, and so are documents of a kept block that documentsToPersevere does not
        /// list. An empty textBlocksToPersevere removes all blocks of the section and their
        /// documents.
        /// </summary>
        public async Task DeleteTextBlocksAsync(int sectionId, IEnumerable<int> textBlocksToPersevere, IEnumerable<int> documentsToPersevere, CancellationToken cancellationToken)
        {
            using (var scope = ConnectionScope.Get())
            {
                // Both statements run as one batch. The first subquery limits the document delete
                // to blocks of this section, so documents of other sections are never touched.
                var sql = @"
                        delete from tDocument where NewTicketFormTextBlockId in (
						    select id from NewTicketFormTextBlock T where T.SectionId = @sectionId
					    ) and (NewTicketFormTextBlockId not in @textBlocksToPersevere or iDocumentId not in @documentsToPersevere);
                        delete tb
                        from NewTicketFormTextBlock tb
                        where tb.SectionId = @sectionId and tb.id not in @textBlocksToPersevere";

                await scope.Connection.ExecuteAsync(new CommandDefinition(sql,
                    new
                    {
                        sectionId = sectionId,
                        textBlocksToPersevere = textBlocksToPersevere,
                        documentsToPersevere = documentsToPersevere
                    },
                    transaction: scope.Transaction,
                    cancellationToken: cancellationToken));
            }
        }

        /// <summary>
        /// Links to the section each class from the list that exists in tblClass and is not already
        /// linked. Ids missing from tblClass are skipped, and an empty list inserts nothing.
        /// </summary>
        public async Task InsertNodeClassesNotInListAsync(int sectionId, IEnumerable<int> objectClasses, CancellationToken cancellationToken)
        {
            using (var scope = ConnectionScope.Get())
            {
                // The INSERT has no column list, so the two selected values fill
                // HdSectionNodeClass columns in table order. A change to that table's column order
                // or count would break it.
                var sql = "insert into HdSectionNodeClass select @sectionId as HdSectionId,intClassId as NodeClassId from tblClass where intClassId in @objectClasses and intClassId not in (select NodeClassId from HdSectionNodeClass where HdSectionId = @sectionId)";

                var args = new
                {
                    sectionId = sectionId,
                    objectClasses = objectClasses
                };

                await scope.Connection.ExecuteAsync(new CommandDefinition(sql, args, transaction: scope.Transaction, cancellationToken: cancellationToken));
            }

        }

        /// <summary>
        /// Removes links for classes not in the list. Run with InsertNodeClassesNotInListAsync,
        /// this leaves exactly the listed existing classes linked. An empty list removes all links
        /// of the section.
        /// </summary>
        public async Task DeleteNodeClassesNotInListAsync(int sectionId, IEnumerable<int> objectClasses, CancellationToken cancellationToken)
        {
            using (var scope = ConnectionScope.Get())
            {
                var sql = "delete from HdSectionNodeClass where HdSectionId = @sectionId and NodeClassId not in @objectClasses";

                var args = new
                {
                    sectionId = sectionId,
                    objectClasses = objectClasses
                };

                await scope.Connection.ExecuteAsync(new CommandDefinition(sql, args, transaction: scope.Transaction, cancellationToken: cancellationToken));
            }
        }

        /// <summary>
        /// Returns the section's linked classes with a name and an icon id. Icon is always null.
        /// </summary>
        public async Task<IEnumerable<SuggestDictModel>> GetObjectClassesAsync(int sectionId, CancellationToken cancellationToken)
        {
            using (var scope = ConnectionScope.Get())
            {
                // Both joins are left joins, so a class without a dictionary row or template node
                // still appears with a null Name or IconId. IconId is the smallest lintIconId
                // among template nodes of that class. Class 3 is excluded from that lookup.
                var sql = @"
select NodeClassId as [Id], txtText as [Name], null as [Icon], t.IconId as [IconId] 
from HdSectionNodeClass SNC 
left join tblDict D on SNC.NodeClassId = D.lintClassId
left join 
(	select o.lintClassId, min(o.lintIconId) IconId
	from tblNode o
		where o.IsTemplate = 1 and o.lintClassId != 3
		group by o.lintClassId) t on t.lintClassId = SNC.NodeClassId
 where HdSectionId = @sectionId";

                var args = new { sectionId = sectionId };
                return await scope.Connection.QueryAsync<SuggestDictModel>(
                    new CommandDefinition(sql, args, transaction: scope.Transaction, cancellationToken: cancellationToken));
            }
        }

        /// <summary>
        /// Returns true when some class linked to one of the given sections is not linked to every
        /// given section. With fewer than two sections there is nothing to compare, so the result
        /// is false. Example: section 1 has {A, B} and section 2 has {A}. B is unmatched, so the
        /// result is true.
        /// </summary>
        public async Task<bool> HaveNodeClassesDifferencesAsync(IEnumerable<int> sectionIds, CancellationToken cancellationToken)
        {
            // The scope is opened before the early return. The using block still disposes it on
            // that path.
            using (var scope = ConnectionScope.Get())
            {
                var sectionIdsList = sectionIds.ToList();
                if (sectionIdsList.Count <= 1)
                {
                    return false;
                }

                // The inner query keeps classes linked to as many distinct sections as there are
                // tHdSection rows among the ids. Any other class linked to one of the sections
                // counts as a difference. Ids missing from tHdSection shrink the target count, and
                // repeated ids are counted once. TOP 1 1 stops at the first difference found.
                string sql = @"select TOP 1 1 from HdSectionNodeClass where NodeClassId not in (

SELECT NodeClassId FROM HdSectionNodeClass 
WHERE HdSectionId in @sectionsId 
GROUP BY NodeClassId HAVING COUNT(DISTINCT HdSectionId) = (SELECT COUNT(*) FROM tHdSection WHERE iHdSectionId in @sectionsId))

and HdSectionId in @sectionsId";

                var args = new
                {
                    sectionsId = sectionIdsList
                };

                var sql1 = await scope.Connection.QueryAsync<int>(new CommandDefinition(sql, args, transaction: scope.Transaction, cancellationToken: cancellationToken));

                var tree = sql1.ToList();

                // The query returns one row when a difference exists and none otherwise.
                return tree.Count() == 1;
            }
        }

        /// <summary>
        /// Returns one TicketNameTemplate among the given sections, or null when none match. With
        /// no ORDER BY, which section supplies it is left to the database when there are several.
        /// </summary>
        public async Task<string> GetTicketNameTemplateAsync(IEnumerable<int> sectionIds, CancellationToken cancellationToken)
        {
            using (var scope = ConnectionScope.Get())
            {
                var sql = @"
select top 1 TicketNameTemplate from tHdSection where iHdSectionId in @sectionIds";

                var args = new
                {
                    sectionIds = sectionIds
                };

                return await scope.Connection.QueryFirstOrDefaultAsync<string>(
                    new CommandDefinition(sql, args, transaction: scope.Transaction, cancellationToken: cancellationToken));
            }
        }

        public async Task<IEnumerable<ColumnModel>> GetDefaultFormColumnsAsync(CancellationToken cancellationToken)
        {
            using (var scope = ConnectionScope.Get())
            {
                var sql = @"
select 
    iColumnId as Id,
    sTitle as Title,
    case 
		when sColumn = 'RequestedForPersonId' then 0 
		when sColumn = 'sHdTicket' then 1 
		when sColumn = '@Description' then 2 else 3 end as [Order],
    1 [Type],
	1 as [IsNameShown],
    sTable as [TableName],
    sColumn as [ColumnName],
    2 as [ColSpan]
from tColumn
where sTable = 'tHdTicket' and sColumn in ('RequestedForPersonId','sHdTicket','@Attachments', '@Description')";

                return await scope.Connection.QueryAsync<ColumnModel>(
                    new CommandDefinition(sql, transaction: scope.Transaction, cancellationToken: cancellationToken));
            }
        }

        /// <summary>
        /// Returns the sHdTicket column with Order 1, Type 1 and IsNameShown 0. There is no sTable
        /// filter, so the first row found is used if several tables have that column name.
        /// </summary>
        public async Task<ColumnModel> GetNameColumnAsync(CancellationToken cancellationToken)
        {
            using (var scope = ConnectionScope.Get())
            {
                var sql = @"
SELECT  T.iColumnId as Id,
	T.sTitle as Title,
	1 as [Order],
	T.sTable as TableName,
	T.sColumn as ColumnName, 
	0  as [IsNameShown],
	1 as [Type] from tColumn T where sColumn = 'sHdTicket'";

                return await scope.Connection.QueryFirstOrDefaultAsync<ColumnModel>(
                    new CommandDefinition(sql, transaction: scope.Transaction, cancellationToken: cancellationToken));
            }

        }

        /// <summary>
        /// Looks up the class whose localized ClassName equals the given text in any locale. The
        /// text is bound as a parameter, and the interpolated string has no holes. TOP (1) means
        /// QuerySingleOrDefaultAsync sees at most one row, and it returns null when no name
        /// matches.
        /// </summary>
        public async Task<int?> GetClassIdAsync(string objectFieldName, CancellationToken cancellationToken)
        {
            using (var scope = ConnectionScope.Get())
            {
                var sql = $@"SELECT TOP (1) iRecordId
FROM tLocalization
WHERE sTable = 'tblClass'
  AND sAttribute = 'ClassName'
  AND mLocalization = @objectFieldName";

                var args = new
                {
                    objectFieldName = objectFieldName
                };

                return await scope.Connection.QuerySingleOrDefaultAsync<int?>(
                   new CommandDefinition(sql, args, transaction: scope.Transaction, cancellationToken: cancellationToken));
            }
        }

        public async Task CopyClassLocalizationsAsync(int classId, int sectionId, CancellationToken cancellationToken)
        {
            using (var scope = ConnectionScope.Get())
            {
                // For each locale that has a name for the class, this upserts the section's
                // ObjectsFieldName translation, keyed by locale, record, table and attribute. Both
                // branches set NeedsUpdate to 1. Section translations in locales the class lacks
                // are left as they are. Example: the class has en and de and the section has en,
                // so en is updated and de is inserted. SQL Server requires the closing semicolon
                // after MERGE.
                var sql = @"MERGE tLocalization AS target
USING
(
    SELECT
        iLocaleId,
        @sectionId AS iRecordId,
        'tHdSection' AS sTable,
        'ObjectsFieldName' AS sAttribute,
        mLocalization
    FROM tLocalization
    WHERE sTable = 'tblClass'
      AND sAttribute = 'ClassName'
      AND iRecordId = @classId
) AS source
ON  target.iLocaleId = source.iLocaleId
AND target.iRecordId = source.iRecordId
AND target.sTable = source.sTable
AND target.sAttribute = source.sAttribute

WHEN MATCHED THEN
    UPDATE SET
        mLocalization = source.mLocalization,
        NeedsUpdate = 1

WHEN NOT MATCHED THEN
    INSERT
    (
        iLocaleId,
        iRecordId,
        sTable,
        sAttribute,
        mLocalization,
        NeedsUpdate
    )
    VALUES
    (
        source.iLocaleId,
        source.iRecordId,
        source.sTable,
        source.sAttribute,
        source.mLocalization,
        1
    );";


                var args = new { classId = classId, sectionId = sectionId };

                await scope.Connection.ExecuteAsync(
                   new CommandDefinition(sql, args, transaction: scope.Transaction, cancellationToken: cancellationToken));
            }
        }
    }
}
