/*
 * Reads and writes help-desk section data in SQL Server through Dapper and Dapper.Contrib. That
 * data covers section rows, the parent/child tree, new-ticket form layout, notification and email
 * settings, SLA-rights inheritance and usage counts. Every method opens a scope from the inherited
 * database context, runs its command on the scope's connection inside the scope's transaction, and
 * disposes the scope before it returns. Calls therefore share work only through whatever
 * transaction that context provides. Apart from the context and two constants, no state is kept
 * between calls. Tree questions are answered in SQL with recursive common table expressions, and a
 * few methods assemble their SQL text in C# from flags, integers or caller-supplied fragments.
 */
using Mimerex.API.AI.Model;
using Mimerex.API.Common.Model.Database;
using Mimerex.API.Common.Repository;
using Mimerex.API.SD.Model;
using Mimerex.API.SD.Model.XmlExport;
using Mimerex.API.SD.Repository.Interfaces;
using Mimerex.Context.DB;
using Dapper;
using Dapper.Contrib.Extensions;
using System.Data;
using ColumnValue = Mimerex.API.SD.Model.XmlExport.ColumnValue;

namespace Mimerex.API.SD.Repository
{
    /// <summary>
    /// Synchronous members can return IEnumerable results from inside the using block because
    /// Dapper's Query buffers by default. All rows are read into memory before the scope is
    /// disposed, so enumerating later does not touch the closed connection.
    /// </summary>
    internal class SectionRepository : RepositoryBase, ISectionRepository
    {
        /// <summary>
        /// Command timeout in seconds, the unit Dapper's commandTimeout uses. Only
        /// CountSolversAsync and CountRequestersAsync apply it, because their updates scan several
        /// role tables with nested subqueries. Every other command keeps the connection's default
        /// timeout.
        /// </summary>
        private const int TimeoutForCountingCommands = 300;
        /// <summary>
        /// Shared by GetByTicketId and GetByTicketIdAsync so both resolve a ticket's section
        /// through the same join on liHdTicketHdSectionId. A missing ticket, or a ticket whose
        /// section id matches no section, yields no row, which both callers return as null.
        /// </summary>
        private const string GetByTicketIdSql = @"
        SELECT s.*
        FROM tHdTicket t
        JOIN tHdSection s ON s.iHdSectionId = t.liHdTicketHdSectionId
        WHERE t.iHdTicketId = @ticketId";

        /// <summary>
        /// Hands the context to the base class, which exposes it as the dbContext field that every
        /// method below uses to open its scope.
        /// </summary>
        public SectionRepository(IDbContext dbContext) : base(dbContext)
        {
        }

        /// <summary>
        /// Primary-key lookup through Dapper.Contrib's Get, which takes the table and key column
        /// from tHdSection's mapping. There is no dHdSectionRemoved filter, so removed sections are
        /// returned as well.
        /// </summary>
        public tHdSection GetById(int sectionId)
        {
            Log.Trace("{SectionId}", sectionId);

            using (IConnectionScope scope = dbContext.GetScope())
            {
                return scope.Connection.Get<tHdSection>(sectionId, scope.Transaction);
            }
        }

        /// <summary>
        /// Async counterpart of GetById that uses explicit SQL instead of Contrib. The
        /// CommandDefinition carries the cancellation token to the database call, and the Buffered
        /// flag makes Dapper finish reading before the scope is disposed after the await.
        /// </summary>
        public async Task<tHdSection?> GetByIdAsync(int sectionId, CancellationToken cancellationToken)
        {
            Log.Trace("{SectionId}", sectionId);

            using (IConnectionScope scope = dbContext.GetScope())
            {
                return await scope.Connection
                    .QueryFirstOrDefaultAsync<tHdSection>(new CommandDefinition(
                        commandText: @"SELECT * FROM tHdSection WHERE iHdSectionId = @sectionId",
                        parameters: new { sectionId },
                        transaction: scope.Transaction,
                        flags: CommandFlags.Buffered,
                        cancellationToken: cancellationToken));
            }
        }

        /// <summary>
        /// Null or empty input returns an empty array without opening a scope. Otherwise the rows
        /// of all chunks are concatenated in chunk order. Within a single chunk a repeated id
        /// yields one row, because IN matches each section row once.
        /// </summary>
        public IEnumerable<tHdSection> GetByIds(IEnumerable<int>? ids)
        {
            // The null-conditional call logs null rather than throwing when no ids are given.
            Log.Trace("{Count}", ids?.Count());
            if (ids == null || !ids.Any())
            {
                return Array.Empty<tHdSection>();
            }

            var result = new List<tHdSection>();

            using (IConnectionScope scope = dbContext.GetScope())
            {
                // Dapper expands IN @ids into one parameter per value, and SQL Server caps a
                // request at 2100 parameters, so the ids are sent 2000 at a time. For example,
                // 4500 ids run three queries of 2000, 2000 and 500 ids.
                foreach (var chunk in ids.Chunk(2000))
                {
                    var sections = scope.Connection.Query<tHdSection>(
                        "SELECT * FROM tHdSection WHERE iHdSectionId IN @ids",
                        new { ids = chunk },
                        scope.Transaction);

                    result.AddRange(sections);
                }
            }
            return result;
        }

        /// <summary>
        /// Reads the localized view row for one section in one locale. When the view has no row for
        /// that pair the result is null; no other language is tried, unlike GetNameInItsLanguage.
        /// </summary>
        public vHdSectionLoc? GetByIdLocalized(int sectionId, int localeId)
        {
            Log.Trace("{SectionId} {LocaleId}", sectionId, localeId);
            using (IConnectionScope scope = dbContext.GetScope())
            {
                return scope.Connection
                    .QueryFirstOrDefault<vHdSectionLoc>(@"
                    select *
                    from vHdSectionLoc
                    where iHdSectionId = @sectionId and iHdSectionLocaleId = @localeId",
                    new { sectionId, localeId },
                    scope.Transaction);
            }
        }

        /// <summary>
        /// Synchronous lookup of the section that owns a ticket, via the shared join; null when the
        /// ticket or its section is missing.
        /// </summary>
        public tHdSection? GetByTicketId(int ticketId)
        {
            Log.Trace("{TicketId}", ticketId);
            using (IConnectionScope scope = dbContext.GetScope())
            {
                return scope.Connection.QueryFirstOrDefault<tHdSection>(
                    GetByTicketIdSql,
                    new { ticketId }, scope.Transaction);
            }
        }

        /// <summary>
        /// Async form of GetByTicketId. It runs the same SQL through a buffered CommandDefinition
        /// so that the cancellation token reaches the database call.
        /// </summary>
        public async Task<tHdSection?> GetByTicketIdAsync(int ticketId, CancellationToken cancellationToken)
        {
            Log.Trace("{TicketId}", ticketId);

            using (IConnectionScope scope = dbContext.GetScope())
            {
                return await scope.Connection
                    .QueryFirstOrDefaultAsync<tHdSection>(
                    new CommandDefinition(
                           commandText: GetByTicketIdSql,
                           parameters: new { ticketId },
                           transaction: scope.Transaction,
                           flags: CommandFlags.Buffered,
                           cancellationToken: cancellationToken));
            }
        }

        /// <summary>
        /// Dapper.Contrib's GetAll returns every row of the mapped table. Removed sections are
        /// included, because no dHdSectionRemoved condition is applied here.
        /// </summary>
        public IEnumerable<tHdSection> GetAll()
        {
            Log.Trace("");

            using (IConnectionScope scope = dbContext.GetScope())
            {
                return scope.Connection.GetAll<tHdSection>(scope.Transaction);
            }
        }

        /// <summary>
        /// Re-parents one section by overwriting its parent id; a null newParentSectionId makes it
        /// a top-level section. The boolean comes from comparing Dapper's result sequence with
        /// null, not from the number of rows updated, so a failing statement surfaces as an
        /// exception.
        /// </summary>
        public bool Move(int sectionId, int? newParentSectionId)
        {
            Log.Trace("{SectionId} {NewParentSectionId}", sectionId, newParentSectionId);

            using (IConnectionScope scope = dbContext.GetScope())
            {
                return scope.Connection.Query(
                    "UPDATE tHdSection SET liHdSectionParentHdSectionId = @newParentSectionId WHERE iHdSectionId= @sectionId",
                    new { sectionId, newParentSectionId },
                    scope.Transaction) != null;
            }
        }

        /// <summary>
        /// Copying is delegated to the stored procedure spCopySection. The call passes the source
        /// section, the destination parent (which may be null) and whether descendants are copied
        /// too. The id of the new section returns through the Int32 output parameter and is read
        /// only after Execute has completed.
        /// </summary>
        public int Copy(int sourceSectionId, int? destinationSectionId, bool copyWithSubtree)
        {
            Log.Trace("{SourceSectionId} {DestinationSectionId} {CopyWithSubtree}", sourceSectionId, destinationSectionId, copyWithSubtree);

            using IConnectionScope scope = dbContext.GetScope();

            DynamicParameters parameters = new DynamicParameters();
            parameters.Add("@srcSectionId", sourceSectionId);
            parameters.Add("@dstParentSectionId", destinationSectionId);
            parameters.Add("@copyChildren", copyWithSubtree);
            parameters.Add("@newSectionId", dbType: DbType.Int32, direction: ParameterDirection.Output);

            scope.Connection.Execute("spCopySection", parameters, scope.Transaction, commandType: CommandType.StoredProcedure);

            return parameters.Get<int>("@newSectionId");
        }

        /// <summary>
        /// Returns the root id together with every descendant id, found by a recursive CTE that
        /// repeatedly joins children onto the rows already found. Removed sections are included,
        /// and without ORDER BY the order is not guaranteed. Example: root 1 with child 2 and
        /// grandchild 3 gives {1, 2, 3}; an unknown root gives an empty result. No MAXRECURSION
        /// option is given, so SQL Server's default limit of 100 recursion levels applies.
        /// </summary>
        public IEnumerable<int> GetChildTreeIdsWithRoot(int rootId)
        {
            Log.Trace("{RootId}", rootId);

            using (IConnectionScope scope = dbContext.GetScope())
            {
                // The leading semicolon ends any statement before it, because WITH has to begin a
                // new statement.
                return scope.Connection.Query<int>(@";WITH sections AS 
 (
  SELECT s.iHdSectionId
  FROM tHdSection s
  WHERE iHdSectionId = @id
  UNION ALL
  SELECT s.iHdSectionId
  FROM tHdSection s JOIN sections c ON s.liHdSectionParentHdSectionId = c.iHdSectionId
  )
  SELECT iHdSectionId
  FROM sections",
                    new { id = rootId }, scope.Transaction);
            }
        }

        public IEnumerable<tHdSection> GetDirectChildSections(int? parentId)
        {
            Log.Trace("{ParentId}", parentId);

            using (IConnectionScope scope = dbContext.GetScope())
            {
                return scope.Connection.Query<tHdSection>(@"
SELECT *
FROM tHdSection 
WHERE dHdSectionRemoved IS NULL and liHdSectionParentHdSectionId" + (parentId.HasValue ? "=@parentId" : " IS NULL ") + @" 
ORDER BY nHdSectionOrder
",
                new { parentId }, scope.Transaction);
            }
        }

        /// <summary>
        /// Runs spHdSection_UpdateName for one section, passing the id by position. The result only
        /// reflects that Dapper returned a sequence, so errors arrive as exceptions rather than as
        /// false.
        /// </summary>
        public bool RepairName(int sectionId)
        {
            Log.Trace("{SectionId}", sectionId);

            using (IConnectionScope scope = dbContext.GetScope())
            {
                return scope.Connection.Query("EXEC spHdSection_UpdateName @sectionId",
                    new { sectionId }, scope.Transaction) != null;
            }
        }

        /// <summary>
        /// TOP 1 1 yields the single value 1 when the row exists and no row otherwise.
        /// QuerySingleOrDefault maps no row to null, and comparing with 1 turns that into true or
        /// false. Removed sections still count as existing.
        /// </summary>
        public bool Exists(int sectionId)
        {
            Log.Trace("{SectionId}", sectionId);

            using (IConnectionScope scope = dbContext.GetScope())
            {
                return scope.Connection.QuerySingleOrDefault<int?>(
                    "SELECT TOP 1 1 FROM tHdSection WHERE iHdSectionId = @sectionId",
                    new { sectionId },
                    scope.Transaction) == 1;
            }
        }

        /// <summary>
        /// Picks the section's name in one locale chosen by COALESCE. It tries the section's own
        /// DefaultLanguageId first, then the DefaultLanguageId entry in tProperty, then the
        /// database locale from tDb. Returns null when the view has no row for the chosen locale.
        /// </summary>
        public string? GetNameInItsLanguage(int sectionId)
        {
            Log.Trace("{SectionId}", sectionId);

            using (IConnectionScope scope = dbContext.GetScope())
            {
                return scope.Connection.QuerySingleOrDefault<string>(@"
select LocalizedSection
from vHdSectionLoc
where iHdSectionId = @sectionId
    and iHdSectionLocaleId = COALESCE(DefaultLanguageId, (SELECT iPropertyValue FROM tProperty WHERE sProperty = 'DefaultLanguageId'), (select iDbLocaleId from tDb))",
        new { sectionId }, scope.Transaction);
            }
        }

        /// <summary>
        /// True when the section's ticket type (joined on TicketTypeId) contains at least one
        /// column whose tColumn name appears in columns. Dapper expands the names into an IN list.
        /// tColumn is not restricted by sTable here. A section with no ticket type, or an unknown
        /// section, joins nothing, so COUNT gives 0 and the result is false. Only the section id is
        /// logged.
        /// </summary>
        public bool HaveAnyColumn(int sectionId, IEnumerable<string> columns)
        {
            Log.Trace("{SectionId}", sectionId);

            using (IConnectionScope scope = dbContext.GetScope())
            {
                return scope.Connection.QueryFirstOrDefault<int>(
                    @"SELECT COUNT(1) FROM TicketTypeColumn TTC               
                        JOIN tHdSection S ON TTC.TicketTypeId = S.TicketTypeId AND iHdSectionId = @sectionId
                        WHERE TTC.ColumnId IN (SELECT iColumnId FROM tColumn WHERE sColumn IN @columns)",
                    new { sectionId, columns }, scope.Transaction) > 0;
            }
        }

        /// <summary>
        /// Resolves the live Impact and Urgency columns of tHdTicket into variables. It then
        /// returns 1 if either column appears on the section's new-ticket form or in its ticket
        /// type's column set. With no match there is no row, and FirstOrDefault yields false. If
        /// either column is missing or removed, its variable is NULL and matches nothing.
        /// </summary>
        public bool IsShowingImpactOrUrgency(int sectionId)
        {
            Log.Trace("{SectionId}", sectionId);

            using (IConnectionScope scope = dbContext.GetScope())
            {
                return scope.Connection.Query<bool>(@"
                    declare @ImpactId int = (SELECT iColumnId FROM tColumn WHERE sColumn = 'Impact' and sTable = 'tHdTicket' and Removed IS NULL)
                    declare @UrgencyId int = (SELECT iColumnId FROM tColumn WHERE sColumn = 'Urgency' and sTable = 'tHdTicket' and Removed IS NULL)
                    SELECT 1
                    WHERE EXISTS  
                    (
                        select id from NewTicketFormColumn 
                        where SectionId = @sectionId
                            and ColumnId IN (@ImpactId, @UrgencyId)
                        union
                        select id from TicketTypeColumn 
                        where TicketTypeId = (SELECT TOP 1 TicketTypeId FROM tHdSection WHERE iHdSectionId = @sectionId)
                            AND ColumnId IN (@ImpactId, @UrgencyId)
                    )",
                    new { sectionId }, scope.Transaction).FirstOrDefault();
            }
        }

        /// <summary>
        /// Returns a person id only when exactly one distinct solver or operator of the section
        /// qualifies for the ticket, and 0 otherwise. Each candidate from HdSectionSolver or
        /// HdSectionOperator carries a RequesterRoleId. A candidate qualifies when the ticket's
        /// requester (liHdTicketUserPersonId) belongs to that role and the candidate's person
        /// record is not removed.
        /// </summary>
        public int GetOnlySolverId(int ticketId, int sectionId)
        {
            Log.Trace("{TicketId} {SectionId}", ticketId, sectionId);

            using (IConnectionScope scope = dbContext.GetScope())
            {
                // SELECT DISTINCT into a variable assigns once per distinct row, and @@ROWCOUNT
                // then holds the number of distinct candidates. Example: persons 7 and 9 both
                // qualifying gives 2 and the result is 0, while only person 7 gives 1 and 7 is
                // returned. A missing ticket leaves T's columns NULL, the WHERE fails for every
                // row, and 0 is returned.
                return scope.Connection.ExecuteScalar<int>(@"
                    DECLARE @personId int
                    SELECT DISTINCT @personId = S.PersonId
                    FROM
                    (
                        SELECT s.PersonId, s.RequesterRoleId
                        FROM HdSectionSolver AS s
                        WHERE s.HdSectionId = @sectionId
                        UNION
                        SELECT o.PersonId, o.RequesterRoleId
                        FROM HdSectionOperator AS o
                        WHERE o.HdSectionId = @sectionId
                    ) AS S
                    LEFT JOIN tHdTicket T ON iHdTicketId = @ticketId
                    INNER JOIN tPerson P ON P.iPersonId = S.PersonId
                    INNER JOIN tRolePerson TP ON TP.liRolePersonRoleId = S.RequesterRoleId
                    WHERE TP.liRolePersonPersonId = T.liHdTicketUserPersonId and P.dPersonRemoved IS NULL

                    IF @@ROWCOUNT = 1
                        SELECT @personId
                    ELSE
                        SELECT 0",
                    new { ticketId, sectionId }, scope.Transaction);
            }
        }

        /// <summary>
        /// New-ticket form columns configured for this section, in [Order]. The join drops any
        /// column whose tColumn entry is removed.
        /// </summary>
        public IEnumerable<NewTicketFormColumn> GetNewTicketFormColumns(int sectionId)
        {
            Log.Trace("{SectionId}", sectionId);

            using (IConnectionScope scope = dbContext.GetScope())
            {
                return scope.Connection.Query<NewTicketFormColumn>(@"
                    SELECT FC.* 
                    FROM NewTicketFormColumn FC JOIN tColumn C ON FC.ColumnId = C.iColumnId AND C.Removed IS NULL
                    WHERE SectionId = @sectionId ORDER BY [Order]",
        new { sectionId }, scope.Transaction);
            }
        }

        /// <summary>
        /// Layout sections of the section's new-ticket form, in display order.
        /// </summary>
        public IEnumerable<NewTicketFormSection> GetNewTicketFormSections(int sectionId)
        {
            Log.Trace("{SectionId}", sectionId);

            using (IConnectionScope scope = dbContext.GetScope())
            {
                return scope.Connection.Query<NewTicketFormSection>(
                    "SELECT * FROM NewTicketFormSection WHERE SectionId = @sectionId ORDER BY [Order]",
                    new { sectionId }, scope.Transaction);
            }
        }

        /// <summary>
        /// Static text blocks of the section's new-ticket form, in display order.
        /// AddNewTicketFormTextBlock and UpdateNewTicketFormTextBlock write these rows.
        /// </summary>
        public IEnumerable<NewTicketFormTextBlock> GetNewTicketFormTextBlocks(int sectionId)
        {
            Log.Trace("{SectionId}", sectionId);

            using (IConnectionScope scope = dbContext.GetScope())
            {
                return scope.Connection.Query<NewTicketFormTextBlock>(
                    "SELECT * FROM NewTicketFormTextBlock WHERE SectionId = @sectionId ORDER BY [Order]",
                    new { sectionId }, scope.Transaction);
            }
        }

        /// <summary>
        /// The row whose person id is null holds section-wide notification settings, unlike the
        /// person-specific rows that GetSettingsForPerson reads from the view. TOP 1 without ORDER
        /// BY returns an arbitrary row if several exist.
        /// </summary>
        public tHdSectionPerson? GetNotificationsSettings(int sectionId)
        {
            Log.Trace("{SectionId}", sectionId);

            using (IConnectionScope scope = dbContext.GetScope())
            {
                return scope.Connection.QueryFirstOrDefault<tHdSectionPerson>(@"
                    SELECT TOP 1 * FROM tHdSectionPerson WHERE liHdSectionPersonPersonId IS NULL AND liHdSectionPersonHdSectionId = @sectionId",
                    new { sectionId }, scope.Transaction);
            }
        }

        /// <summary>
        /// Only active templates (bActive = 1) belonging to the section are returned.
        /// </summary>
        public IEnumerable<tEmailTemplate> GetEmailTemplates(int sectionId)
        {
            Log.Trace("{SectionId}", sectionId);

            using (IConnectionScope scope = dbContext.GetScope())
            {
                return scope.Connection.Query<tEmailTemplate>(@"
                    SELECT * FROM tEmailTemplate WHERE liHdSectionId = @sectionId AND bActive = 1",
                    new { sectionId }, scope.Transaction);
            }
        }

        /// <summary>
        /// Reads the section's custom-field row as a map from column name to value. Dapper's
        /// untyped row implements IDictionary&lt;string, object&gt;, so the as-cast succeeds for a
        /// found row. No row gives null.
        /// </summary>
        public IDictionary<string, object?>? GetCustomColumnsValues(int sectionId)
        {
            Log.Trace("{SectionId}", sectionId);

            using (IConnectionScope scope = dbContext.GetScope())
            {
                return scope.Connection.QueryFirstOrDefault("SELECT TOP 1 * FROM tHdSectionCust WHERE liHdSectionId = @sectionId",
                    new { sectionId }, scope.Transaction) as IDictionary<string, object?>;
            }
        }

        /// <summary>
        /// The section's script extension, or null. If several rows share the SectionId, whichever
        /// one the database returns first is used.
        /// </summary>
        public FormScriptExtension? GetScriptExtension(int sectionId)
        {
            Log.Trace("{SectionId}", sectionId);

            using (IConnectionScope scope = dbContext.GetScope())
            {
                return scope.Connection
                    .QueryFirstOrDefault<FormScriptExtension>("SELECT * FROM FormScriptExtension WHERE SectionId = @sectionId",
                    new { sectionId }, scope.Transaction);
            }
        }

        /// <summary>
        /// Dapper.Contrib's Insert returns the generated key as a long, which is cast to int for
        /// callers.
        /// </summary>
        public int Insert(tHdSection section)
        {
            Log.Trace("{Section}", section);

            using (IConnectionScope scope = dbContext.GetScope())
            {
                return (int)scope.Connection.Insert(section, scope.Transaction);
            }
        }

        public void UpdateName(int? sectionId)
        {
            Log.Trace("{SectionId}", sectionId);

            using IConnectionScope scope = dbContext.GetScope();

            DynamicParameters parameters = new DynamicParameters();
            parameters.Add("@iHdSectionId", sectionId);

            scope.Connection.Execute("spHdSection_UpdateName", parameters, scope.Transaction, commandType: CommandType.StoredProcedure);
        }

        /// <summary>
        /// Id of a non-removed section with exactly this name. When none exists the result is 0,
        /// because QueryFirstOrDefault&lt;int&gt; maps no row to default(int). With duplicate
        /// names, TOP 1 without ORDER BY returns any one of them.
        /// </summary>
        public int GetIdByName(string name)
        {
            Log.Trace("{Name}", name);

            using (IConnectionScope scope = dbContext.GetScope())
            {
                return scope.Connection.QueryFirstOrDefault<int>(
                    "select top 1 iHdSectionId from tHdSection where sHdSection = @name and dHdSectionRemoved is null",
                    new { name }, scope.Transaction);
            }
        }

        /// <summary>
        /// Inserts the extension row and returns its generated key converted to int.
        /// </summary>
        public int AddFormScriptExtension(FormScriptExtension formScriptExtension)
        {
            Log.Trace("{FormScriptExtension}", formScriptExtension);

            using (IConnectionScope scope = dbContext.GetScope())
            {
                return (int)scope.Connection.Insert(formScriptExtension, scope.Transaction);
            }
        }

        /// <summary>
        /// Inserts through Dapper.Contrib; the generated key is discarded.
        /// </summary>
        public void AddNotificationSettings(tHdSectionPerson sectionPerson)
        {
            Log.Trace("{SectionPerson}", sectionPerson);

            using (IConnectionScope scope = dbContext.GetScope())
            {
                scope.Connection.Insert(sectionPerson, scope.Transaction);
            }
        }

        /// <summary>
        /// Inserts through Dapper.Contrib; the generated key is discarded.
        /// </summary>
        public void AddEmailTemplate(tEmailTemplate emailTemplate)
        {
            Log.Trace("{EmailTemplate}", emailTemplate);

            using (IConnectionScope scope = dbContext.GetScope())
            {
                scope.Connection.Insert(emailTemplate, scope.Transaction);
            }
        }

        /// <summary>
        /// Adds a prefix/suffix pair only if that exact pair is not stored yet. The check and the
        /// insert are one statement. The comparison uses a case- and accent-sensitive collation, so
        /// tags differing only in letter case, such as 'RE:' and 'Re:', count as different.
        /// </summary>
        public void AddMessageTags(string prefix, string suffix)
        {
            Log.Trace("{Prefix} {Suffix}", prefix, suffix);

            using (IConnectionScope scope = dbContext.GetScope())
            {
                scope.Connection.Execute(@"
                    insert into HdSectionMessageTag (Prefix, Suffix)
                    select @prefix, @suffix
                    where not exists (
                        select Prefix, Suffix 
                        from HdSectionMessageTag 
                        where Prefix = @prefix COLLATE Latin1_General_CS_AS and Suffix = @suffix COLLATE Latin1_General_CS_AS 
                    )",
                    new { prefix, suffix }, scope.Transaction);
            }
        }

        /// <summary>
        /// Writes one custom field of the section's tHdSectionCust row. A column name cannot be a
        /// parameter, so it goes inside square brackets with every ']' doubled, the T-SQL escape
        /// for bracketed identifiers: a name a]b becomes [a]]b]. If the section has no cust row,
        /// the UPDATE matches nothing and nothing changes.
        /// </summary>
        public void UpdateCustomColumnValue(ColumnValue columnValue)
        {
            Log.Trace("{ColumnValue}", columnValue);

            using (IConnectionScope scope = dbContext.GetScope())
            {
                scope.Connection.Query(@"update tHdSectionCust
                            set [" + columnValue.ColumnName?.Replace("]", "]]") + @"] = @Value
                            where liHdSectionId = @SectionId",
                            new { columnValue.Value, columnValue.SectionId }, scope.Transaction
                        );
            }
        }

        /// <summary>
        /// Inserts one form column row; the generated key is discarded.
        /// </summary>
        public void AddNewTicketFormColumn(NewTicketFormColumn newTicketFormColumn)
        {
            Log.Trace("{NewTicketFormColumn}", newTicketFormColumn);

            using (IConnectionScope scope = dbContext.GetScope())
            {
                scope.Connection.Insert(newTicketFormColumn, scope.Transaction);
            }
        }

        /// <summary>
        /// Inserts one form layout section row; the generated key is discarded.
        /// </summary>
        public void AddNewTicketFormSection(NewTicketFormSection newTicketFormSection)
        {
            Log.Trace("{NewTicketFormSection}", newTicketFormSection);

            using (IConnectionScope scope = dbContext.GetScope())
            {
                scope.Connection.Insert(newTicketFormSection, scope.Transaction);
            }
        }

        /// <summary>
        /// Convert.ToInt32 turns the long key returned by Insert into an int. It throws
        /// OverflowException instead of wrapping if the key is outside the int range.
        /// </summary>
        public int AddNewTicketFormTextBlock(NewTicketFormTextBlock newTicketFormTextBlock)
        {
            Log.Trace("{NewTicketFormTextBlock}", newTicketFormTextBlock);

            using (IConnectionScope scope = dbContext.GetScope())
            {
                return Convert.ToInt32(scope.Connection.Insert(newTicketFormTextBlock, scope.Transaction));
            }
        }

        /// <summary>
        /// Dapper.Contrib's Update writes every mapped property of the row identified by the key
        /// property, so stale values on the object overwrite stored ones. Only the id is logged.
        /// </summary>
        public void UpdateNewTicketFormTextBlock(NewTicketFormTextBlock textBlock)
        {
            Log.Trace("{Id}", textBlock.id);

            using (IConnectionScope scope = dbContext.GetScope())
            {
                scope.Connection.Update(textBlock, scope.Transaction);
            }
        }

        /// <summary>
        /// Full-row update of the section through Dapper.Contrib; the bool that Update returns is
        /// ignored.
        /// </summary>
        public void Update(tHdSection section)
        {
            Log.Trace("{Section}", section);

            using (IConnectionScope scope = dbContext.GetScope())
            {
                scope.Connection.Update(section, scope.Transaction);
            }
        }

        /// <summary>
        /// True when a tHdSectionRights row flags this role as SolverGroup for the section. CASE
        /// WHEN EXISTS always produces exactly one row, so the scalar is always 0 or 1.
        /// </summary>
        public bool IsSolverGroup(int sectionId, int roleId)
        {
            Log.Trace("{SectionId} {RoleId}", sectionId, roleId);

            using (IConnectionScope scope = dbContext.GetScope())
            {
                return scope.Connection.ExecuteScalar<bool>(@"
                    select case when exists(select top 1 1
                                            from tHdSectionRights hsr
                                            where hsr.liHdSectionRightsHdSectionId = @sectionId and hsr.liHdSectionRightsRoleId = @roleId and SolverGroup = 1)
                           then 1 else 0 end",
                    new { sectionId, roleId }, scope.Transaction);
            }
        }

        /// <summary>
        /// Returns the person's settings row for the section only when the person exists, is
        /// neither removed nor hidden, and accepts notifications. Accepting means the email profile
        /// value is 1 or absent (absent counts as enabled), or the Teams value is 1. Example: email
        /// 0 with Teams 1 returns the row; email 0 with Teams absent returns null. [Backup] = 0
        /// restricts both profile lookups to non-backup values.
        /// </summary>
        public vHdSectionPerson? GetSettingsForPerson(int sectionId, int personId)
        {
            Log.Trace("{SectionId} {PersonId}", sectionId, personId);

            using (IConnectionScope scope = dbContext.GetScope())
            {
                return scope.Connection.QueryFirstOrDefault<vHdSectionPerson>(@"
                    SELECT SP.*
                    FROM vHdSectionPerson SP
                    INNER JOIN tPerson P ON P.iPersonId = SP.liHdSectionPersonPersonId AND P.dPersonRemoved IS NULL AND P.bHidden = 0
                    INNER JOIN tHdSection S ON S.iHdSectionId = SP.liHdSectionPersonHdSectionId
                    LEFT JOIN ProfileValue PVE ON PVE.ValueName = 'Software\ALC\Service Desk\SendNotificationByEmail' AND PVE.PersonId = P.iPersonId AND PVE.[Backup] = 0
                    LEFT JOIN ProfileValue PVT ON PVT.ValueName = 'Software\ALC\Service Desk\SendNotificationByTeams' AND PVT.PersonId = P.iPersonId AND PVT.[Backup] = 0
                    WHERE SP.liHdSectionPersonHdSectionId = @sectionId and SP.liHdSectionPersonPersonId = @personId		
                        AND ((PVE.IntValue = 1 OR PVE.IntValue IS NULL) OR (PVT.IntValue = 1))",
                    new { sectionId, personId }, scope.Transaction);
            }
        }

        /// <summary>
        /// Finds non-removed sections whose mailbox field either equals the address or contains it
        /// inside angle brackets, as in a "Name &lt;address&gt;" form. Both sides are lowercased,
        /// so matching ignores case. Several sections can match.
        /// </summary>
        public IEnumerable<tHdSection> GetByEmail(string email)
        {
            Log.Trace("{Email}", email);

            using (IConnectionScope scope = dbContext.GetScope())
            {
                return scope.Connection.Query<tHdSection>(@"SELECT *
                    FROM tHdSection
                    WHERE (LOWER(sHdSectionEmail) LIKE '%<' + LOWER(@email) + '>%' OR LOWER(sHdSectionEmail) = LOWER(@email)) AND dHdSectionRemoved IS NULL",
                    new { email }, scope.Transaction);
            }
        }

        /// <summary>
        /// First row of vHdSectionPerson for the section, whatever person it belongs to. There is
        /// no ORDER BY, so which row is returned is not fixed.
        /// </summary>
        public vHdSectionPerson? GetFirstNotificationSettings(int sectionId)
        {
            Log.Trace("{SectionId}", sectionId);

            using (IConnectionScope scope = dbContext.GetScope())
            {
                return scope.Connection.QueryFirstOrDefault<vHdSectionPerson>(@"
                    SELECT TOP 1 *
                    FROM vHdSectionPerson 
                    WHERE liHdSectionPersonHdSectionId = @sectionId",
                    new { sectionId }, scope.Transaction);
            }
        }

        /// <summary>
        /// Returns ids of roles that the solver belongs to and that are flagged SolverGroup on the
        /// section. Each such role must also be granted for a requester role that the requester is
        /// a member of. There is no DISTINCT, so a role can appear more than once when several
        /// rights rows match.
        /// </summary>
        public IEnumerable<int> GetSectionSolverGroupsForSolverAndRequester(int requesterId, int solverId, int sectionId, bool excludeExGroups = false)
        {
            Log.Trace("{RequesterId} {SolverId} {SectionId} {ExcludeExGroups}",
                requesterId, solverId, sectionId, excludeExGroups);

            using (IConnectionScope scope = dbContext.GetScope())
            {
                // When excludeExGroups is true, the condition hsr.Solver = 1 is spliced into the
                // text, dropping solver-group rows that lack that flag. Otherwise nothing is
                // added.
                var sql = @"
                    select iRoleId
                    from tRole r
                    join tRolePerson rp on rp.liRolePersonRoleId = r.iRoleId
                    join tHdSectionRights hsr on hsr.liHdSectionRightsRoleId = rp.liRolePersonRoleId
                    where hsr.liHdSectionRightsHdSectionId = @sectionId and hsr.SolverGroup = 1 " + (excludeExGroups ? "and hsr.Solver = 1" : "") + @" and rp.liRolePersonPersonId = @solverId
                    and hsr.RequesterRoleId in (select distinct liRolePersonRoleId from tRolePerson where liRolePersonPersonId = @requesterId)
                    ";
                return scope.Connection.Query<int>(sql, new { requesterId, solverId, sectionId }, scope.Transaction);
            }
        }

        /// <summary>
        /// Recomputes the ServiceDesk.SolverCount property in one UPDATE. It counts distinct people
        /// holding a solver, manager, operator or exceptional-solver role on a live section. Such
        /// people must be visible, not removed, not samples, not guests, enabled, have
        /// PersonBehaviorId 1 and not be app accounts. Sections must be reachable by a live guest
        /// through SLA access or have ForceUseSolverLicense set, and must be neither a home page
        /// nor a direct child of one. GROUP BY makes a person with roles in three sections count
        /// once.
        /// </summary>
        public async Task CountSolversAsync(CancellationToken cancellationToken)
        {
            Log.Trace("");

            using IConnectionScope scope = dbContext.GetScope();
            // If no tProperty row is named ServiceDesk.SolverCount, the UPDATE changes nothing and
            // no error is raised.
            await scope.Connection.ExecuteAsync(
                new CommandDefinition(
                    commandText: @"Update tProperty set iPropertyValue = (
                    select count(*) cnt from ( 
                    select p.iPersonId from 
                    (
                        select HdSectionId, PersonId from HdSectionSolver
                        union
                        select HdSectionId, PersonId from HdSectionManager
                        union
                        select HdSectionId, PersonId from vHdSectionOperator
                        union
                        select SectionId, PersonId from vHdSectionExceptionalSolver 
                    ) rol 
                    join tPerson p on p.iPersonId=rol.PersonId 
                    join tHdSection s on s.iHdSectionId=rol.HdSectionId 
                where p.bHidden=0 
                    and p.dPersonRemoved is null 
                    and p.IsSample = 0
                    and p.bPersonGuest=0 
                    and p.bPersonAccountDisabled=0 
                    and p.PersonBehaviorId = 1 
                    and p.App = 0
                    and s.dHdSectionRemoved is null 
                    and iHdSectionId IN (
                        SELECT SA2.liSlaAccessHdSectionId FROM vSlaAccess SA2
                        LEFT JOIN tPerson P2 ON SA2.liSlaAccessPersonId = P2.iPersonId
                        LEFT JOIN tHdSection S2 ON S2.iHdSectionId = SA2.liSlaAccessHdSectionId
                        WHERE P2.bPersonGuest = 1 AND S2.dHdSectionRemoved is null
                        UNION SELECT iHdSectionId FROM tHdSection WHERE ForceUseSolverLicense = 1                     
                    )
                    and s.HomePage = 0
                    and (liHdSectionParentHdSectionId IS NULL 
                        OR liHdSectionParentHdSectionId NOT IN (SELECT iHdSectionId FROM tHdSection WHERE HomePage = 1)
                    )
                group by p.iPersonId
                ) aux) where sProperty = 'ServiceDesk.SolverCount'",
                    commandTimeout: TimeoutForCountingCommands,
                    transaction: scope.Transaction,
                    cancellationToken: cancellationToken)
                );
        }

        /// <summary>
        /// Recomputes ServiceDesk.UserCount. It counts distinct people holding any section role,
        /// including readers and plain SLA access, on live sections outside the guest-or-forced set
        /// that CountSolversAsync uses. It then removes every person whom the solver criteria of
        /// CountSolversAsync would count. Example: a reader in an internal section who is also a
        /// solver in a guest-accessible section is left out here and counted only as a solver.
        /// </summary>
        public async Task CountRequestersAsync(CancellationToken cancellationToken)
        {
            Log.Trace("");

            using IConnectionScope scope = dbContext.GetScope();
            await scope.Connection.ExecuteAsync(
                new CommandDefinition(
                    commandText: @"Update tProperty set iPropertyValue = (
                    select count(*) cnt from ( 
                        select p.iPersonId	
                            from ( 
                                select HdSectionId, PersonId from HdSectionSolver
                                union
                                select HdSectionId, PersonId from HdSectionManager
                                union
                                select HdSectionId, PersonId from vHdSectionOperator
                                union
                                select HdSectionId, PersonId from HdSectionReader
                                union
                                select liSlaAccessHdSectionId,liSlaAccessPersonId from vSlaAccess 
                                union
                                select SectionId, PersonId from vHdSectionExceptionalSolver 
                            ) rol 
                        join tPerson p on p.iPersonId=rol.PersonId 
                        join tHdSection s on s.iHdSectionId=rol.HdSectionId 
                        where p.bHidden=0 
                            and p.dPersonRemoved is null 
                            and p.bPersonGuest=0 
                            and p.bPersonAccountDisabled=0 
                            and p.PersonBehaviorId = 1 
                            and p.App = 0
                            and s.dHdSectionRemoved is null 
                            and iHdSectionId NOT IN (
                                SELECT SA2.liSlaAccessHdSectionId FROM vSlaAccess SA2
                                LEFT JOIN tPerson P2 ON SA2.liSlaAccessPersonId = P2.iPersonId
                                LEFT JOIN tHdSection S2 ON S2.iHdSectionId = SA2.liSlaAccessHdSectionId
                                WHERE P2.bPersonGuest = 1 AND S2.dHdSectionRemoved is null
                                UNION SELECT iHdSectionId FROM tHdSection WHERE ForceUseSolverLicense = 1
                            )
                            and s.HomePage = 0
                            and (liHdSectionParentHdSectionId IS NULL 
                                OR liHdSectionParentHdSectionId NOT IN (SELECT iHdSectionId FROM tHdSection WHERE HomePage = 1)
                            )
                        group by p.iPersonId
                        ) aux
                    WHERE
                    aux.iPersonId NOT IN
                        (
                            select p.iPersonId	
                            from ( 
                                select HdSectionId, PersonId from HdSectionSolver
                                union
                                select HdSectionId, PersonId from HdSectionManager
                                union
                                select HdSectionId, PersonId from vHdSectionOperator
                                union
                                select SectionId, PersonId from vHdSectionExceptionalSolver  
                            ) rol 
                            join tPerson p on p.iPersonId=rol.PersonId 
                            join tHdSection s on s.iHdSectionId=rol.HdSectionId 
                            where p.bHidden=0
                                and p.IsSample = 0
                                and p.dPersonRemoved is null
                                and p.bPersonGuest=0
                                and p.bPersonAccountDisabled=0
                                and p.PersonBehaviorId = 1
                                and p.App = 0
                                and s.dHdSectionRemoved is null
                                and iHdSectionId  IN (
                                    SELECT SA2.liSlaAccessHdSectionId FROM vSlaAccess SA2
                                    LEFT JOIN tPerson P2 ON SA2.liSlaAccessPersonId = P2.iPersonId
                                    LEFT JOIN tHdSection S2 ON S2.iHdSectionId = SA2.liSlaAccessHdSectionId
                                    WHERE P2.bPersonGuest = 1 AND S2.dHdSectionRemoved is null
                                    UNION SELECT iHdSectionId FROM tHdSection WHERE ForceUseSolverLicense = 1
                                )
                                and s.HomePage = 0
                                and (liHdSectionParentHdSectionId IS NULL 
                                    OR liHdSectionParentHdSectionId NOT IN (SELECT iHdSectionId FROM tHdSection WHERE HomePage = 1)
                        )
                    )
                ) where sProperty = 'ServiceDesk.UserCount'",
                    commandTimeout: TimeoutForCountingCommands,
                    transaction: scope.Transaction,
                    cancellationToken: cancellationToken)
                );
        }

        /// <summary>
        /// Inheritance is stored as SlaRightsSectionId pointing at another section. A section whose
        /// SlaRightsSectionId equals its own id uses its own rights and returns false. A NULL
        /// SlaRightsSectionId also gives false, because != with NULL is not true. A missing section
        /// gives false too, since Dapper's ExecuteScalar&lt;bool&gt; maps no row to default(bool).
        /// </summary>
        public bool IsInheritanceEnabled(int sectionId)
        {
            Log.Trace("{SectionId}", sectionId);

            using (IConnectionScope scope = dbContext.GetScope())
            {
                return scope.Connection.ExecuteScalar<bool>(@"
                    SELECT CASE WHEN hsr.iHdSectionId != hsr.SlaRightsSectionId THEN 1 else 0 END
                    FROM tHdSection hsr 
                    WHERE iHdSectionId = @sectionId",
                    new { sectionId }, scope.Transaction);
            }
        }

        /// <summary>
        /// Points the section's SLA rights at another section. Nothing here checks that the target
        /// exists.
        /// </summary>
        public void UpdateInheritance(int sectionId, int slaRightsSectionId)
        {
            Log.Trace("{SectionId} {SlaRightsSectionId}", sectionId, slaRightsSectionId);

            using (IConnectionScope scope = dbContext.GetScope())
            {
                scope.Connection.Execute(@"
                    UPDATE tHdSection
                    SET SlaRightsSectionId = @slaRightsSectionId
                    WHERE iHdSectionId = @sectionId",
                    new { sectionId, slaRightsSectionId }, scope.Transaction);
            }
        }

        /// <summary>
        /// Inverse of UpdateInheritance: setting SlaRightsSectionId back to the section's own id is
        /// exactly the state that IsInheritanceEnabled reads as disabled.
        /// </summary>
        public void DisableInheritance(int sectionId)
        {
            Log.Trace("{SectionId}", sectionId);

            using (IConnectionScope scope = dbContext.GetScope())
            {
                scope.Connection.Execute(@"
                    UPDATE tHdSection
                    SET SlaRightsSectionId = iHdSectionId
                    WHERE iHdSectionId = @sectionId",
                    new { sectionId }, scope.Transaction);
            }
        }

        /// <summary>
        /// Walks upward from the section. At each step it follows TargetHdSectionId when that is
        /// set and the parent id otherwise, and Lvl counts the steps. Ordering by Lvl descending
        /// puts the top-most ancestor first and the starting section (Lvl 0) last. Example: 10 with
        /// parent 5, and 5 with no parent, gives (5, Lvl 1) then (10, Lvl 0). MAXRECURSION 121
        /// permits at most 121 steps, so a longer chain or a cycle stops with an SQL error.
        /// </summary>
        public IEnumerable<SectionInheritanceModel> GetAllParentSectionsForInheritance(int sectionId)
        {
            Log.Trace("{SectionId}", sectionId);

            using (IConnectionScope scope = dbContext.GetScope())
            {
                return scope.Connection.Query<SectionInheritanceModel>(@"
                ;WITH sections AS 
                (
                    SELECT s.iHdSectionId as SectionId, s.liHdSectionParentHdSectionId, s.TargetHdSectionId, s.SlaRightsSectionId, 0 as Lvl
                    FROM tHdSection s
                    WHERE iHdSectionId = @sectionId
                    UNION ALL
                    SELECT s.iHdSectionId as SectionId, s.liHdSectionParentHdSectionId, s.TargetHdSectionId, s.SlaRightsSectionId, c.Lvl + 1
                    FROM tHdSection s JOIN sections c ON s.iHdSectionId = 
                        (CASE WHEN c.TargetHdSectionId IS NULL THEN c.liHdSectionParentHdSectionId ELSE c.TargetHdSectionId END)
                )
                SELECT SectionId, TargetHdSectionId, SlaRightsSectionId, Lvl
                FROM sections   
                order by Lvl desc
                option (maxrecursion 121)",
                    new { sectionId }, scope.Transaction);
            }
        }

        /// <summary>
        /// Direct children of the section with their inheritance fields. Removed children are
        /// included, since no removal filter is applied.
        /// </summary>
        public IEnumerable<SectionInheritanceModel> GetChildSectionsForInheritance(int sectionId)
        {
            Log.Trace("{SectionId}", sectionId);

            using (IConnectionScope scope = dbContext.GetScope())
            {
                return scope.Connection.Query<SectionInheritanceModel>(@"
                    SELECT s.iHdSectionId as SectionId, s.TargetHdSectionId, s.SlaRightsSectionId
                    FROM tHdSection s
                    WHERE s.liHdSectionParentHdSectionId = @sectionId",
                    new { sectionId }, scope.Transaction);
            }
        }

        /// <summary>
        /// Sections whose TargetHdSectionId points at this section, without a removal filter.
        /// </summary>
        public IEnumerable<SectionInheritanceModel> GetTargetSectionsForInheritance(int sectionId)
        {
            Log.Trace("{SectionId}", sectionId);

            using (IConnectionScope scope = dbContext.GetScope())
            {
                return scope.Connection.Query<SectionInheritanceModel>(@"
                    SELECT s.iHdSectionId as SectionId, s.TargetHdSectionId, s.SlaRightsSectionId
                    FROM tHdSection s
                    WHERE s.TargetHdSectionId = @sectionId",
                    new { sectionId }, scope.Transaction);
            }
        }

        /// <summary>
        /// Collects the SharePoint folders the person can see. First it gathers every section where
        /// the person has SLA access or a reader, manager, operator, solver or exceptional-solver
        /// role. Then it adds all ancestors of those sections. Finally it reads each live section's
        /// KnowledgeSharepointFolders JSON.
        /// </summary>
        public IEnumerable<string> GetSharepointFolders(int personId, int? sectionId = null, bool includeSubordinate = false)
        {
            Log.Trace("{PersonId} {SectionId} {IncludeSubordinate}", personId, sectionId, includeSubordinate);

            // A zero or negative sectionId is treated like null: no restriction by section, and
            // includeSubordinate then has no effect.
            var hasSectionIdCondition = sectionId.HasValue && sectionId.Value > 0;

            // The first CTE is emitted only when there is a section id. It must sit directly
            // before the INSERT, because a CTE belongs to the single statement that follows it.
            // The appended INNER JOIN cte then limits the person's sections to that subtree. With
            // includeSubordinate false, the recursive join condition @includeSubordinate = 1
            // fails, so the CTE holds only the section itself. The ancestor step inserts only ids
            // missing from @sections, so the table variable's primary key is never violated.
            // Removed sections can still contribute ancestors, but their own folders are skipped
            // in the final SELECT.
            var sql = @$"
DECLARE @sections TABLE (Id int PRIMARY KEY)

-- add initial section + subordinates
{(hasSectionIdCondition ?
@"
;WITH cte AS (
    SELECT s.iHdSectionId AS SectionId
    FROM tHdSection AS s
    WHERE s.iHdSectionId = @sectionId

    UNION ALL

    SELECT s.iHdSectionId AS SectionId
    FROM tHdSection AS s
    INNER JOIN cte ON s.liHdSectionParentHdSectionId = cte.SectionId AND @includeSubordinate = 1
)
" : "")}
INSERT INTO @sections
    SELECT DISTINCT r.SectionId FROM (
        SELECT liSlaAccessHdSectionId AS SectionId FROM vSlaAccess
        WHERE liSlaAccessPersonId = @personId

        UNION

        SELECT HdSectionId AS SectionId FROM HdSectionReader
        WHERE PersonId = @personId

        UNION

        SELECT HdSectionId AS SectionId FROM HdSectionManager
        WHERE PersonId = @personId

        UNION

        SELECT HdSectionId AS SectionId FROM vHdSectionOperator
        WHERE PersonId = @personId

        UNION

        SELECT HdSectionId AS SectionId FROM HdSectionSolver
        WHERE PersonId = @personId

        UNION

        SELECT SectionId FROM vHdSectionExceptionalSolver
        WHERE PersonId = @personId
    ) AS r
{(hasSectionIdCondition ? "\r\n    INNER JOIN cte ON cte.SectionId = r.SectionId" : "")}

-- Add parent sections
;WITH cte AS (
    SELECT s.iHdSectionId AS Id, s.liHdSectionParentHdSectionId AS ParentId
    FROM @sections AS ts
    INNER JOIN tHdSection AS s ON s.iHdSectionId = ts.Id

    UNION ALL

    SELECT s.iHdSectionId AS Id, s.liHdSectionParentHdSectionId AS ParentId
    FROM tHdSection AS s
    INNER JOIN cte ON s.iHdSectionId = cte.ParentId
)
INSERT INTO @sections
    SELECT DISTINCT cte.Id FROM cte
    LEFT JOIN @sections AS s1 ON s1.Id = cte.Id
    WHERE s1.Id IS NULL

SELECT DISTINCT s.KnowledgeSharepointFolders AS Folders
FROM @sections AS s1
INNER JOIN tHdSection AS s ON s.iHdSectionId = s1.Id AND s.dHdSectionRemoved IS NULL
";

            using (IConnectionScope scope = dbContext.GetScope())
            {
                // Null or empty values are dropped, each remaining value is parsed as a JSON
                // string array, and the folders are flattened and deduplicated case-sensitively.
                // For example, ["A","B"] and ["B"] give A and B. The rows are buffered before the
                // scope closes, but parsing happens lazily when the caller enumerates, so invalid
                // JSON throws at that point.
                return scope.Connection.Query<string>(sql, new { personId, sectionId, includeSubordinate }, scope.Transaction)
                    .Where(f => !string.IsNullOrEmpty(f))
                    .SelectMany(f => Newtonsoft.Json.JsonConvert.DeserializeObject<string[]>(f)!)
                    .Distinct();
            }
        }

        /// <summary>
        /// Reserves one section id. The function supplies the next value, the counter in
        /// SectionSequence moves one past it, and the reserved value is returned. All three
        /// statements run as one batch inside the scope's transaction. The UPDATE has no WHERE
        /// clause, so it sets every row of SectionSequence.
        /// </summary>
        public int GetNextId()
        {
            Log.Trace("");

            using (IConnectionScope scope = dbContext.GetScope())
            {
                string sql = $@"
                    DECLARE @nextId int = dbo.fnGetNextSectionId()
                    UPDATE SectionSequence SET NextSectionId = @nextId + 1
                    SELECT @nextId";

                return scope.Connection.ExecuteScalar<int>(sql, null, scope.Transaction);
            }
        }

        /// <summary>
        /// Same Contrib insert as Insert, but the generated key is discarded and the model is not
        /// logged.
        /// </summary>
        public void Create(tHdSection model)
        {
            Log.Trace("");

            using (IConnectionScope scope = dbContext.GetScope())
            {
                scope.Connection.Insert(model, scope.Transaction);
            }
        }

        /// <summary>
        /// Counts non-removed sections, narrowed by customCondition. That text is appended as raw
        /// SQL right after the removal test, so a non-empty fragment must start with a connector
        /// such as AND. An empty string counts every non-removed section.
        /// </summary>
        public async Task<int> GetCountAsync(string customCondition, CancellationToken cancellationToken)
        {
            Log.Trace("{CustomCondition}", customCondition);

            using IConnectionScope scope = dbContext.GetScope();
            return await scope.Connection.ExecuteScalarAsync<int>(
                new CommandDefinition(
                    commandText: @"SELECT count(*) as Cnt
				    FROM tHdSection AS ths
				    WHERE ths.dHdSectionRemoved IS NULL " + customCondition,
                    transaction: scope.Transaction,
                    cancellationToken: cancellationToken)
            );
        }

        /// <summary>
        /// Counts distinct live sections that have at least one rights row naming a role and
        /// flagged SolverGroup.
        /// </summary>
        public async Task<int> GetCountWithSolverGroupAsync(CancellationToken cancellationToken)
        {
            Log.Trace("");

            using IConnectionScope scope = dbContext.GetScope();
            return await scope.Connection.ExecuteScalarAsync<int>(
                new CommandDefinition(
                    commandText: @"select count(distinct sr.liHdSectionRightsHdSectionId) cnt 
                    from tHdSectionRights sr
                    join tHdSection s on s.iHdSectionId = sr.liHdSectionRightsHdSectionId
                    where sr.liHdSectionRightsRoleId is not null and sr.SolverGroup = 1
	                    and s.dHdSectionRemoved is null",
                    transaction: scope.Transaction,
                    cancellationToken: cancellationToken)
            );
        }

        /// <summary>
        /// Counts distinct non-removed SLAs referenced by at least one tSlaRights row.
        /// </summary>
        public async Task<int> GetCountOfUsedSlasAsync(CancellationToken cancellationToken)
        {
            Log.Trace("");

            using IConnectionScope scope = dbContext.GetScope();
            return await scope.Connection.ExecuteScalarAsync<int>(
                new CommandDefinition(
                    commandText: @"select count(distinct sr.liSlaRightsSlaId) cnt 
                    from tSlaRights sr
                    join tSla s on s.iSlaId = sr.liSlaRightsSlaId
                    where s.dSlaRemoved is null",
                    transaction: scope.Transaction,
                    cancellationToken: cancellationToken)
            );
        }

        /// <summary>
        /// Counts distinct ticket types used by live sections. COUNT(DISTINCT) ignores NULL, so
        /// sections without a ticket type add nothing.
        /// </summary>
        public async Task<int> GetCountOfUsedProcessesAsync(CancellationToken cancellationToken)
        {
            Log.Trace("");

            using IConnectionScope scope = dbContext.GetScope();
            return await scope.Connection.ExecuteScalarAsync<int>(
                new CommandDefinition(
                    commandText: @"select count(distinct s.TicketTypeId) cnt 
                    from tHdSection s
                    where s.dHdSectionRemoved is null",
                    transaction: scope.Transaction,
                    cancellationToken: cancellationToken)
            );
        }

        /// <summary>
        /// Counts distinct ticket types of live sections that have at least one non-removed
        /// approval state.
        /// </summary>
        public async Task<int> GetCountOfUsedProcessesWithApprovalAsync(CancellationToken cancellationToken)
        {
            Log.Trace("");

            using IConnectionScope scope = dbContext.GetScope();
            return await scope.Connection.ExecuteScalarAsync<int>(
                new CommandDefinition(
                    commandText: @"select count(distinct s.TicketTypeId) cnt 
                    from tHdSection s
                    join TicketState ts on ts.TicketTypeId = s.TicketTypeId
                    where s.dHdSectionRemoved is null
	                    and ts.IsApprovalState = 1
	                    and ts.Removed is null",
                    transaction: scope.Transaction,
                    cancellationToken: cancellationToken)
            );
        }

        /// <summary>
        /// Counts distinct live sections that have a HdSectionNodeClassMyAssets row.
        /// </summary>
        public async Task<int> GetCountConnectedToAssetAsync(CancellationToken cancellationToken)
        {
            Log.Trace("");

            using IConnectionScope scope = dbContext.GetScope();
            return await scope.Connection.ExecuteScalarAsync<int>(
                new CommandDefinition(
                    commandText: @"SELECT count(distinct sc.HdSectionId) as Cnt
				    FROM HdSectionNodeClassMyAssets AS sc
					JOIN tHdSection s on s.iHdSectionId = sc.HdSectionId
				    WHERE s.dHdSectionRemoved IS NULL",
                    transaction: scope.Transaction,
                    cancellationToken: cancellationToken)
            );
        }

        /// <summary>
        /// Counts sections, not ticket types, that are live and whose ticket type has a state with
        /// DisplayCommandNewObject = 1.
        /// </summary>
        public async Task<int> GetCountNewObjectCommandPromotionAsync(CancellationToken cancellationToken)
        {
            Log.Trace("");

            using var scope = dbContext.GetScope();
            return await scope.Connection.ExecuteScalarAsync<int>(
                new CommandDefinition(
                    commandText: @"SELECT COUNT(DISTINCT s.iHdSectionId)
                FROM tHdSection s
                JOIN TicketState ts ON ts.TicketTypeId = s.TicketTypeId
                WHERE s.dHdSectionRemoved IS NULL
                  AND ts.DisplayCommandNewObject = 1",
                    transaction: scope.Transaction,
                    cancellationToken: cancellationToken)
            );
        }

        /// <summary>
        /// Counts distinct ticket types of live sections that have a non-removed state with at
        /// least one RelatedTicketRule; the join drops types without rules.
        /// </summary>
        public async Task<int> GetCountOfUsedProcessesWithAutomaticTicketCreationAsync(
            CancellationToken cancellationToken)
        {
            Log.Trace("");

            using IConnectionScope scope = dbContext.GetScope();
            return await scope.Connection.ExecuteScalarAsync<int>(
                new CommandDefinition(
                    commandText: @"select count(distinct s.TicketTypeId) cnt 
                    from tHdSection s
                    join TicketState ts on ts.TicketTypeId = s.TicketTypeId
                    join RelatedTicketRule rtr on rtr.TicketStateId = ts.id
                    where s.dHdSectionRemoved is null
	                    and ts.Removed is null",
                    transaction: scope.Transaction,
                    cancellationToken: cancellationToken)
            );
        }

        /// <summary>
        /// Counts distinct ticket types of live sections that have a non-removed state with
        /// SolverGroupRoleId set.
        /// </summary>
        public async Task<int> GetCountOfUsedProcessesWithAutomaticAssignToSolverGroupAsync(
            CancellationToken cancellationToken)
        {
            Log.Trace("");

            using IConnectionScope scope = dbContext.GetScope();
            return await scope.Connection.ExecuteScalarAsync<int>(
                new CommandDefinition(
                    commandText: @"select count(distinct s.TicketTypeId) cnt 
                    from tHdSection s
                    join TicketState ts on ts.TicketTypeId = s.TicketTypeId
                    where s.dHdSectionRemoved is null
	                    and ts.Removed is null
	                    and SolverGroupRoleId is not null",
                    transaction: scope.Transaction,
                    cancellationToken: cancellationToken)
            );
        }

        /// <summary>
        /// Counts live sections whose SharePoint folder value is not NULL. An empty string or an
        /// empty JSON array still counts.
        /// </summary>
        public async Task<int> GetCountConnectedToSharepointAsync(CancellationToken cancellationToken)
        {
            Log.Trace("");

            using IConnectionScope scope = dbContext.GetScope();
            return await scope.Connection.ExecuteScalarAsync<int>(
                new CommandDefinition(
                    commandText: @"select COUNT(1) cnt from tHdSection where KnowledgeSharepointFolders is not null and dHdSectionRemoved is null",
                    transaction: scope.Transaction,
                    cancellationToken: cancellationToken)
            );
        }

        /// <summary>
        /// Reads per-service connector settings from the optional custom column ExtAppSettings. The
        /// tColumn check runs first, and the SELECT is wrapped in exec so that it is compiled only
        /// when the column is registered. SQL Server resolves column names when a batch compiles,
        /// so a direct SELECT would fail whenever the column is absent.
        /// </summary>
        public async Task<IEnumerable<ServiceExtAppSettings>> GetServicesConnectorSettingsAsync(
            CancellationToken cancellationToken)
        {
            Log.Trace("");

            using var scope = dbContext.GetScope();
            return await scope.Connection.QueryAsync<ServiceExtAppSettings>(
                new CommandDefinition(
                    commandText: @"if exists (select top 1 1 from tColumn where sTable = 'tHdSectionCust' and sColumn = 'ExtAppSettings')
	                    exec('select s.iHdSectionId ServiceId, sc.ExtAppSettings JsonSettings
                                from tHdSection s 
                                join tHdSectionCust sc on sc.liHdSectionId = s.iHdSectionId 
                                where sc.ExtAppSettings is not null and s.dHdSectionRemoved is null')
                    ",
                    transaction: scope.Transaction,
                    cancellationToken: cancellationToken)
            );
        }

        /// <summary>
        /// Counts live sections whose MailServerConnectionTypeId is anything other than 1. Rows
        /// with a NULL type are not counted, because != with NULL is not true.
        /// </summary>
        public async Task<int> GetCountOfServicesWithLoadingMessagesEnabled(
            CancellationToken cancellationToken)
        {
            Log.Trace("");

            using var scope = dbContext.GetScope();
            return await scope.Connection.ExecuteScalarAsync<int>(
                new CommandDefinition(
                    commandText:
                    "SELECT COUNT (*) FROM tHdSection WHERE MailServerConnectionTypeId != 1 AND dHdSectionRemoved is null",
                    parameters: new { type = 1 },
                    transaction: scope.Transaction,
                    cancellationToken: cancellationToken));
        }

        /// <summary>
        /// Counts live sections with exactly the given connection type. The enum is sent as its
        /// underlying integer value.
        /// </summary>
        public async Task<int> GetCountOfServicesWithLoadingMessagesEnabledWithType(
            MailServerConnectionType.MailServerConnectionTypeId type,
            CancellationToken cancellationToken)
        {
            Log.Trace("{Type}", type.ToString());

            using var scope = dbContext.GetScope();
            return await scope.Connection.ExecuteScalarAsync<int>(
                new CommandDefinition(
                    commandText:
                    "SELECT COUNT (*) FROM tHdSection WHERE MailServerConnectionTypeId = @type AND dHdSectionRemoved is null",
                    parameters: new { type = (int)type },
                    transaction: scope.Transaction,
                    cancellationToken: cancellationToken));
        }

        /// <summary>
        /// Returns distinct ids of live sections the person reaches through SLA access, either on
        /// the section itself or on its TargetHdSectionId. A non-empty filterServiceIds keeps only
        /// those ids; null or empty means no restriction.
        /// </summary>
        public async Task<IEnumerable<int>> GetIdsByPersonAsync(int personId, IEnumerable<int> filterServiceIds, CancellationToken cancellationToken)
        {
            Log.Trace("{PersonId}", personId);

            var filterSql = "";
            if (filterServiceIds != null && filterServiceIds.Any())
            {
                // The ids are written into the SQL text rather than passed as a parameter. Being
                // ints, only digits, minus signs and commas can appear. Example: filter [3, 7]
                // gives the literal '3,7', which ftCommaListToTableIds turns into rows joined on
                // the section id.
                filterSql = $"INNER JOIN dbo.ftCommaListToTableIds('{string.Join(',', filterServiceIds)}') AS ids ON ids.id = s.iHdSectionId";
            }

            var sql = $@"
SELECT DISTINCT s.iHdSectionId
FROM tHdSection AS s
{filterSql}
LEFT JOIN vSlaAccess AS sa ON sa.liSlaAccessHdSectionId = s.iHdSectionId AND sa.liSlaAccessPersonId = @personId
LEFT JOIN vSlaAccess AS sat ON sat.liSlaAccessHdSectionId = s.TargetHdSectionId AND sat.liSlaAccessPersonId = @personId
WHERE s.dHdSectionRemoved IS NULL 
    AND (sa.liSlaAccessPersonId IS NOT NULL OR sat.liSlaAccessPersonId IS NOT NULL)
";

            using var scope = dbContext.GetScope();
            return await scope.Connection.QueryAsync<int>(
                new CommandDefinition(
                    commandText: sql,
                    parameters: new { personId },
                    transaction: scope.Transaction,
                    cancellationToken: cancellationToken));
        }

        /// <summary>
        /// Returns up to top embeddings stored under prevModelId whose PresentFlag shares a bit
        /// with presentFlag and that have no row with an overlapping flag under newModelId. Results
        /// are ordered by Id. A row therefore drops out of later results once a matching new-model
        /// row exists for the same Id.
        /// </summary>
        public async Task<IEnumerable<ServiceEmbedding>> GetEmbeddingsToReindexAsync(
            int prevModelId, int newModelId, VectorType presentFlag, int top, CancellationToken cancellationToken = default)
        {
            Log.Trace("{PrevModelId} {NewModelId} {PresentFlag} {Top}", prevModelId, newModelId, presentFlag, top);

            // top and the flag are formatted into the text as integers, because TOP and the bit
            // test take them inline here. Any overlapping bit counts: with flag 3, a row whose
            // PresentFlag is 2 matches, since 2 & 3 = 2 > 0.
            var sql = $@"select top({top}) e1.Id, e1.EmbeddingModelId, e1.PresentFlag
from ServiceEmbedding as e1
left join ServiceEmbedding as e2 on e1.Id = e2.Id
    and e2.EmbeddingModelId = @newModelId
    and (e2.PresentFlag & {(int)presentFlag}) > 0
where e1.EmbeddingModelId = @prevModelId
    and (e1.PresentFlag & {(int)presentFlag}) > 0
    and e2.Id is null
order by e1.Id";

            using var scope = dbContext.GetScope();
            return await scope.Connection.QueryAsync<ServiceEmbedding>(
                new CommandDefinition(
                    commandText: sql,
                    parameters: new { prevModelId, newModelId },
                    transaction: scope.Transaction,
                    cancellationToken: cancellationToken)
            );
        }
    }
}
