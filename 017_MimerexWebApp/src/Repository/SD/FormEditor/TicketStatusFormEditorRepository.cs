/*
 * Reads and writes the form shown for a ticket status transition: its field columns, its sections
 * and its HTML text blocks, each kept in a table keyed by StatusId. Each method opens its own
 * ConnectionScope, passes the scope's transaction to its commands, and disposes the scope when it
 * returns. Localized reads come from views filtered by LocaleId instead of the base tables. New
 * sections and text blocks get their id back from the insert batch itself.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Mimerex.WebApp.Infrastructure.Data;
using Mimerex.WebApp.Models.Database;
using Mimerex.WebApp.Models.Sections.FormEditor;
using Mimerex.WebApp.Repository.SD.FormEditor.Interfaces;
using Dapper;


namespace Mimerex.WebApp.Repository.SD.FormEditor
{
    public class TicketStatusFormEditorRepository : ITicketStatusFormEditorRepository
    {
        #region columns
        /// <summary>
        /// Returns the form columns of one state sorted by their form Order. Layout fields come
        /// from TicketStatusTransitionFormColumn; title, table, data type, multiline flag and role
        /// come from tColumn. Columns marked Removed in tColumn are left out.
        /// </summary>
        public async Task<IEnumerable<ColumnModel>> GetFormColumnsAsync(int processId, int stateId, CancellationToken cancellationToken)
        {
            using var scope = ConnectionScope.Get();
            var connection = scope.Connection;
            // The left join looks the column up in TicketTypeColumn for the ticket type that owns
            // the state, found through TicketState. Type is then chosen per row: Mandatory for a
            // tHdTicket column whose sColumn equals one of the two quoted names, OnlyFormColumn
            // when the join found no row, and Common otherwise. Example: a tHdTicketCust column
            // that is on the form but not on the ticket type comes back as OnlyFormColumn. The
            // ColumnType values are written into the SQL text when the string is built, and
            // IsNameShown is always 1.
            var query =
                @$"
select
    STFC.ColumnId as Id,
    C.sTitle as Title,
    STFC.[Order],
    STFC.[Column],
    STFC.[Required],
    C.sTable as TableName,
    C.sColumn as ColumnName,
    C.bUseColumnValue as UseColumnValue,
    C.Type as DataType,
    C.Multiline,
    1 as IsNameShown,
    C.RoleId,
    CASE
        WHEN C.sTable = 'tHdTicket' AND C.sColumn IN ('@CommentForApprover', '@CommentForRequester') THEN '{ColumnType.Mandatory}'
        WHEN TTC.ColumnId IS NULL THEN '{ColumnType.OnlyFormColumn}'
        ELSE '{ColumnType.Common}'
    END as Type
from dbo.TicketStatusTransitionFormColumn STFC
join dbo.tColumn C on C.iColumnId = STFC.ColumnId
left join dbo.TicketTypeColumn TTC
    on TTC.ColumnId = STFC.ColumnId
    and TTC.TicketTypeId = (SELECT TS.TicketTypeId FROM dbo.TicketState TS WHERE TS.id = @stateId)
where STFC.StatusId = @stateId
    and C.Removed is null
order by STFC.[Order]";

            var parameters = new { stateId };
            var result = await connection.QueryAsync<ColumnModel>(new CommandDefinition(query, parameters, transaction: scope.Transaction, commandType: CommandType.Text, cancellationToken: cancellationToken));
            // ToList hands callers a materialized list that does not depend on the disposed scope.
            return result.ToList();
        }

        /// <summary>
        /// Adds one layout row linking the column to the state; the tColumn row itself is not
        /// touched. This method does not check for an existing link.
        /// </summary>
        public async Task InsertFormColumnAsync(int stateId, int columnId, int order, int column, bool required, CancellationToken cancellationToken)
        {
            using var scope = ConnectionScope.Get();
            var connection = scope.Connection;
            var query = @"
insert into TicketStatusTransitionFormColumn (StatusId, ColumnId, [Order], [Column], [Required])
values (@stateId, @columnId, @order, @column, @required)";
            var parameters = new { stateId, columnId, order, column, required };
            await connection.ExecuteAsync(new CommandDefinition(query, parameters, transaction: scope.Transaction, commandType: CommandType.Text, cancellationToken: cancellationToken));
        }

        /// <summary>
        /// Changes the order, grid column and required flag of an existing link. If no row has this
        /// StatusId and ColumnId pair, nothing is updated and no error is raised.
        /// </summary>
        public async Task UpdateFormColumnAsync(int stateId, int columnId, int order, int column, bool required, CancellationToken cancellationToken)
        {
            using var scope = ConnectionScope.Get();
            var connection = scope.Connection;
            var query = @"
update TicketStatusTransitionFormColumn
set [Order] = @order, [Column] = @column, [Required] = @required
where StatusId = @stateId and ColumnId = @columnId";
            var parameters = new { stateId, columnId, order, column, required };
            await connection.ExecuteAsync(new CommandDefinition(query, parameters, transaction: scope.Transaction, commandType: CommandType.Text, cancellationToken: cancellationToken));
        }

        /// <summary>
        /// Removes only this state's link to the column; the tColumn definition stays.
        /// </summary>
        public async Task DeleteFormColumnAsync(int stateId, int columnId, CancellationToken cancellationToken)
        {
            using var scope = ConnectionScope.Get();
            var connection = scope.Connection;
            var query = @"
delete from TicketStatusTransitionFormColumn where StatusId = @stateId and ColumnId = @columnId";
            var parameters = new { stateId, columnId };
            await connection.ExecuteAsync(new CommandDefinition(query, parameters, transaction: scope.Transaction, commandType: CommandType.Text, cancellationToken: cancellationToken));
        }
        #endregion columns
        #region sections
        /// <summary>
        /// Name is aliased to Title so Dapper fills SectionModel.Title; rows come back sorted by
        /// Order.
        /// </summary>
        public async Task<IEnumerable<SectionModel>> GetFormSectionsAsync(int stateId, CancellationToken cancellationToken)
        {
            using var scope = ConnectionScope.Get();
            var connection = scope.Connection;
            var query = @"
select Id, Name as Title, [Order], [Expand]
from TicketStatusTransitionFormSection
where StatusId = @stateId 
order by [Order]";
            var parameters = new { stateId };
            var result = await connection.QueryAsync<SectionModel>(new CommandDefinition(query, parameters, transaction: scope.Transaction, commandType: CommandType.Text, cancellationToken: cancellationToken));
            return result.ToList();
        }

        /// <summary>
        /// Same shape as GetFormSectionsAsync but read from the localized view. A section with no
        /// row for localeId in that view is not returned.
        /// </summary>
        public async Task<IEnumerable<SectionModel>> GetFormSectionsLocalizedAsync(int stateId, int localeId, CancellationToken cancellationToken)
        {
            using var scope = ConnectionScope.Get();
            var connection = scope.Connection;
            var query = @"
select Id, Name as Title, [Order], [Expand]
from vTicketStatusTransitionFormSectionLoc
where StatusId = @stateId and LocaleId = @localeId 
order by [Order]";
            var parameters = new { stateId, localeId };
            var result = await connection.QueryAsync<SectionModel>(new CommandDefinition(query, parameters, transaction: scope.Transaction, commandType: CommandType.Text, cancellationToken: cancellationToken));
            return result.ToList();
        }

        /// <summary>
        /// Inserts the section and reads SCOPE_IDENTITY() in the same batch. This gives the
        /// identity created by this insert rather than one from a trigger or another session. The
        /// value is converted to int and returned as the new section id; section.Id is not read
        /// here.
        /// </summary>
        public async Task<int> InsertFormSectionAsync(int stateId, SectionModel section, CancellationToken cancellationToken)
        {
            using var scope = ConnectionScope.Get();
            var connection = scope.Connection;
            var query = @"
insert into TicketStatusTransitionFormSection (StatusId, Name, [Order], [Expand])
values (@stateId, @name, @order, @expand);
select SCOPE_IDENTITY();";
            var parameters = new { stateId, name = section.Title, order = section.Order, expand = section.Expand };
            var result = await connection.QuerySingleAsync<int>(new CommandDefinition(query, parameters, transaction: scope.Transaction, commandType: CommandType.Text, cancellationToken: cancellationToken));
            return result;
        }

        /// <summary>
        /// Rewrites the name, order and expand flag. The row must match both section.Id and
        /// stateId, so a section of another state is left unchanged and a wrong pair updates
        /// nothing.
        /// </summary>
        public async Task UpdateFormSectionAsync(int stateId, SectionModel section, CancellationToken cancellationToken)
        {
            using var scope = ConnectionScope.Get();
            var connection = scope.Connection;
            var query = @"
update TicketStatusTransitionFormSection
set Name = @name, [Order] = @order, [Expand] = @expand
where Id = @id and StatusId = @stateId";
            var parameters = new { stateId, id = section.Id, name = section.Title, order = section.Order, expand = section.Expand };
            await connection.ExecuteAsync(new CommandDefinition(query, parameters, transaction: scope.Transaction, commandType: CommandType.Text, cancellationToken: cancellationToken));
        }

        /// <summary>
        /// Deletes the section row only when it belongs to stateId.
        /// </summary>
        public async Task DeleteFormSectionAsync(int stateId, int sectionId, CancellationToken cancellationToken)
        {
            using var scope = ConnectionScope.Get();
            var connection = scope.Connection;
            var query = @"
delete from TicketStatusTransitionFormSection where Id = @sectionId and StatusId = @stateId";
            var parameters = new { stateId, sectionId };
            await connection.ExecuteAsync(new CommandDefinition(query, parameters, transaction: scope.Transaction, commandType: CommandType.Text, cancellationToken: cancellationToken));
        }
        #endregion sections
        #region text blocks
        /// <summary>
        /// Text blocks come sorted by Order and carry their grid Column and ColSpan.
        /// </summary>
        public async Task<IEnumerable<TextBlockModel>> GetTextBlockByStatusIdAsync(int stateId, CancellationToken cancellationToken)
        {
            using var scope = ConnectionScope.Get();
            var connection = scope.Connection;
            var query = @"
select Id, TextHtml, [Order], [Column], ColSpan
from TicketStatusTransitionFormTextBlock
where StatusId = @stateId
order by [Order]";
            var parameters = new { stateId };
            var result = await connection.QueryAsync<TextBlockModel>(new CommandDefinition(query, parameters, transaction: scope.Transaction, commandType: CommandType.Text, cancellationToken: cancellationToken));
            return result.ToList();
        }

        /// <summary>
        /// Localized variant that reads the view by localeId; a block with no row for that locale
        /// is left out.
        /// </summary>
        public async Task<IEnumerable<TextBlockModel>> GetTextBlockByStatusIdLocalizedAsync(int stateId, int localeId, CancellationToken cancellationToken)
        {
            using var scope = ConnectionScope.Get();
            var connection = scope.Connection;
            var query = @"
select Id, TextHtml, [Order], [Column], ColSpan
from vTicketStatusTransitionFormTextBlockLoc
where StatusId = @stateId and LocaleId = @localeId
order by [Order]";
            var parameters = new { stateId, localeId };
            var result = await connection.QueryAsync<TextBlockModel>(new CommandDefinition(query, parameters, transaction: scope.Transaction, commandType: CommandType.Text, cancellationToken: cancellationToken));
            return result.ToList();
        }

        /// <summary>
        /// Looks the block up by id alone, with no state filter. select * maps every column Dapper
        /// can match onto TextBlockModel, and the result is null when no row has that id.
        /// </summary>
        public async Task<TextBlockModel> GetTextBlockByIdAsync(int id, CancellationToken cancellationToken)
        {
            using var scope = ConnectionScope.Get();
            var connection = scope.Connection;
            var query = @"
select * from TicketStatusTransitionFormTextBlock where Id = @id";
            var parameters = new { id };
            var result = await connection.QueryFirstOrDefaultAsync<TextBlockModel>(new CommandDefinition(query, parameters, transaction: scope.Transaction, commandType: CommandType.Text, cancellationToken: cancellationToken));
            return result;
        }

        /// <summary>
        /// Works like InsertFormSectionAsync: the insert and SCOPE_IDENTITY() run in one batch, and
        /// the new block id is returned as int.
        /// </summary>
        public async Task<int> InsertFormTextBlockAsync(int stateId, TextBlockModel textBlock, CancellationToken cancellationToken)
        {
            using var scope = ConnectionScope.Get();
            var connection = scope.Connection;
            var query = @"
insert into TicketStatusTransitionFormTextBlock (StatusId, TextHtml, [Order], [Column], ColSpan)
values (@stateId, @textHtml, @order, @column, @colSpan);
select SCOPE_IDENTITY();";
            var parameters = new { stateId, textHtml = textBlock.TextHtml, order = textBlock.Order, column = textBlock.Column, colSpan = textBlock.ColSpan };
            var result = await connection.QuerySingleAsync<int>(new CommandDefinition(query, parameters, transaction: scope.Transaction, commandType: CommandType.Text, cancellationToken: cancellationToken));
            return result;
        }

        /// <summary>
        /// Matches on both textBlock.Id and stateId, so a block of another state is not changed.
        /// </summary>
        public async Task UpdateFormTextBlockAsync(int stateId, TextBlockModel textBlock, CancellationToken cancellationToken)
        {
            using var scope = ConnectionScope.Get();
            var connection = scope.Connection;
            var query = @"
update TicketStatusTransitionFormTextBlock
set TextHtml = @textHtml, [Order] = @order, [Column] = @column, ColSpan = @colSpan
where Id = @id and StatusId = @stateId";
            var parameters = new { stateId, id = textBlock.Id, textHtml = textBlock.TextHtml, order = textBlock.Order, column = textBlock.Column, colSpan = textBlock.ColSpan };
            await connection.ExecuteAsync(new CommandDefinition(query, parameters, transaction: scope.Transaction, commandType: CommandType.Text, cancellationToken: cancellationToken));
        }

        /// <summary>
        /// Runs two deletes in order through the same scope and transaction; only the second one
        /// carries the cancellation token.
        /// </summary>
        public async Task DeleteFormTextBlockAsync(int stateId, int textBlockId, CancellationToken cancellationToken)
        {
            using var scope = ConnectionScope.Get();
            var connection = scope.Connection;

            // Documents tied to the block are removed first so the block row is not still
            // referenced when it is deleted. This step removes documents only when the block
            // belongs to the given state, matching the block delete below.
            await connection.ExecuteAsync("delete from tDocument where TicketStatusTransitionFormTextBlockId = @textBlockId and exists (select 1 from TicketStatusTransitionFormTextBlock where Id = @textBlockId and StatusId = @stateId)", new { stateId, textBlockId }, scope.Transaction);

            // The block row is deleted under the same Id and StatusId condition that the document
            // delete checked.
            var query = @"
delete from TicketStatusTransitionFormTextBlock where Id = @textBlockId and StatusId = @stateId";
            var parameters = new { stateId, textBlockId };
            await connection.ExecuteAsync(new CommandDefinition(query, parameters, transaction: scope.Transaction, commandType: CommandType.Text, cancellationToken: cancellationToken));
        }
        #endregion text blocks

        /// <summary>
        /// Returns the full tColumn rows that the state's form marks as required, skipping Removed
        /// columns. The Required = 1 test sits in the inner join condition, so it filters rows just
        /// as a WHERE clause would. Rows are sorted by sTable and the column's own nOrder, not by
        /// the form Order.
        /// </summary>
        public async Task<IEnumerable<tColumn>> RequiredColumnsByStateIdAsync(int stateId, CancellationToken cancellationToken)
        {
            using var scope = ConnectionScope.Get();
            var connection = scope.Connection;
            var sql = @"
SELECT tColumn.* 
FROM tColumn
    INNER JOIN TicketStatusTransitionFormColumn Req ON Req.ColumnId=tColumn.iColumnId and [Required] = 1
WHERE Req.StatusId=@stateId AND tColumn.Removed IS NULL
ORDER BY sTable, nOrder";
            var parameters = new { stateId };
            var requiredColumns = await connection.QueryAsync<tColumn>(new CommandDefinition(sql, parameters, transaction: scope.Transaction, commandType: CommandType.Text, cancellationToken: cancellationToken));
            return requiredColumns;
        }
    }
}
