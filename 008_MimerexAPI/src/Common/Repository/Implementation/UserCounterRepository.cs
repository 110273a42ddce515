/*
 * Gathers usage statistics from the database: users per system role, distinct requesters, solvers,
 * managers and reporters across help desk sections, users with Teams or email notifications or a
 * table layout, active users per locale, and how often mentions were used. Each method opens its
 * own scope from the inherited dbContext, runs one SQL text on that scope's connection and
 * transaction, and maps the scalar or first row to its return type. The class keeps no state of
 * its own beyond the context, and no method depends on an earlier call.
 */
using Mimerex.API.Common.Model;
using Mimerex.Context.DB;
using Dapper;
using System.Threading.Tasks;
using System.Threading;

namespace Mimerex.API.Common.Repository.Implementation
{
    internal class UserCounterRepository : RepositoryBase, IUserCounterRepository
    {
        /// <summary>
        /// The context goes to RepositoryBase, which exposes it as dbContext to every method here.
        /// </summary>
        public UserCounterRepository(IDbContext dbContext) : base(dbContext)
        {
        }

        /// <summary>
        /// Gets count of members in system roles.
        /// </summary>
        /// <returns>Dataset containing number of users in system roles.</returns>
        public async Task<SystemRolesMemberCount> GetMembersInSystemRolesAsync(CancellationToken cancellationToken)
        {
            Log.Trace();

            // The scope is disposed when the method returns, after the awaited query has finished.
            using var scope = dbContext.GetScope();

            // Builds one row with a column per role behavior name. The insert counts role
            // memberships per behavior into #temp, skipping behavior 1 and persons who are hidden,
            // removed, guests, disabled or of a behavior other than 1. The VALUES list turns each
            // behavior id into its column name. count(1) counts memberships, so a person in two
            // roles of one behavior counts twice. Example: rows (Administrators, 4) and (WorkTime,
            // 12) give @cols "[Administrators],[WorkTime]" once STUFF drops the leading comma. The
            // pivot then returns Administrators = 4, WorkTime = 12, and min only picks the single
            // count that each name has after grouping.
            var sql = @"create table #temp ([Name] nvarchar(255), MemberCount int)
                    insert into #temp
                    select MyRoleBehavior.[Name], count(1) MemberCount
                    from tRolePerson rp
                    join tRole r on r.iRoleId = rp.liRolePersonRoleId and r.RoleBehaviorId != 1
                    join RoleBehavior rb on rb.id = r.RoleBehaviorId
                    join tPerson p on p.iPersonId = rp.liRolePersonPersonId 
                        and p.bHidden=0 
					    and p.dPersonRemoved is null 
					    and p.bPersonGuest=0 
					    and p.bPersonAccountDisabled=0 
					    and p.PersonBehaviorId = 1
					left join (values 
							(N'WorkTime', 2),
							(N'Administrators', 3),
							(N'SoftwareManagers', 5),
							(N'TeamManagers', 6),
							(N'ContactsManagers', 7),
							(N'AssetAdministrators', 8),
							(N'SoftwareLicenseManagers', 9),
							(N'AssetReaders', 10),
							(N'AssetManagers', 11),
							(N'HwAndSwDetectionsManagers', 12),
							(N'Accountants', 13),
							(N'AssetRelationsManagers', 14),
							(N'AssetRelationsReaders', 15),
							(N'AssetSwProfilesManagers', 16),
							(N'KindReaders', 17),
							(N'KindManagers', 18),
							(N'InsiderPreviewTesters', 19),
							(N'RegisteredUsers', 20),
							(N'SectionAdmin', 21),
							(N'SettingsManager', 22),
							(N'CustomApplicationsManager', 23),
							(N'TicketRequesterAuthority', 24),
							(N'SqlQueryManagers', 25),
							(N'KnowledgeBaseRootAdministrator', 26),
							(N'ContactsReader', 27)
						) as MyRoleBehavior ([Name], id) on MyRoleBehavior.id = r.RoleBehaviorId						
                    group by MyRoleBehavior.[Name]

                    DECLARE @cols AS NVARCHAR(MAX),
                        @query  AS NVARCHAR(MAX)

                    select @cols = STUFF((SELECT distinct ',' + QUOTENAME([Name]) 
                                        from #temp
                                FOR XML PATH(''), TYPE
                                ).value('.', 'NVARCHAR(MAX)') 
                            ,1,1,'')

                    set @query = 'SELECT ' + @cols + ' from 
                                 (
                                    select *
				                    from #temp
                                ) x
                                pivot 
                                (
                                    min(MemberCount)
                                    for [Name] in (' + @cols + ')
                                ) p '

                    execute(@query)

                    drop table #temp";

            // Dapper maps the pivot columns to SystemRolesMemberCount properties by name. A role
            // with no qualifying members has no row in #temp, so its column is absent and its
            // property keeps its default.
            return await scope.Connection.QueryFirstOrDefaultAsync<SystemRolesMemberCount>(new CommandDefinition(commandText: sql, transaction: scope.Transaction, cancellationToken: cancellationToken));
        }

        /// <summary>
        /// Gets count of requesters.
        /// </summary>
        /// <returns>Count of requesters.</returns>
        public async Task<int> GetRequestersCountAsync(CancellationToken cancellationToken)
        {
            Log.Trace();

            using var scope = dbContext.GetScope();

            // Each person with SLA access is counted once, however many sections they reach. The
            // inner joins drop removed persons and removed sections, so a person whose only access
            // is to a removed section is left out.
            var sql = @"SELECT COUNT(DISTINCT sa.liSlaAccessPersonId) as UserCount 
                    FROM vSlaAccess sa
                    JOIN tPerson p ON p.iPersonId = sa.liSlaAccessPersonId AND p.dPersonRemoved IS NULL
					JOIN tHdSection s ON s.iHdSectionId = sa.liSlaAccessHdSectionId AND s.dHdSectionRemoved is null";

            // COUNT always yields one row, so the result is 0 when nothing matches, never a
            // missing row.
            return await scope.Connection.QueryFirstOrDefaultAsync<int>(new CommandDefinition(commandText: sql, transaction: scope.Transaction, cancellationToken: cancellationToken));
        }

        /// <summary>
        /// Gets count of main solvers.
        /// </summary>
        /// <returns>Count of main solvers.</returns>
        public async Task<int> GetMainSolversCountAsync(CancellationToken cancellationToken)
        {
            Log.Trace();

            using var scope = dbContext.GetScope();

            // Same shape as the requester count, over section operators: DISTINCT counts a person
            // once across all the sections they operate.
            var sql = @"SELECT COUNT(DISTINCT so.PersonId) as MainSolverCount 
                    FROM HdSectionOperator so
                    JOIN tPerson p ON p.iPersonId = so.PersonId AND p.dPersonRemoved IS NULL
					JOIN tHdSection s ON s.iHdSectionId = so.HdSectionId AND s.dHdSectionRemoved is null";

            return await scope.Connection.QueryFirstOrDefaultAsync<int>(new CommandDefinition(commandText: sql, transaction: scope.Transaction, cancellationToken: cancellationToken));
        }

        /// <summary>
        /// Gets count of solvers.
        /// </summary>
        /// <returns>Count of solvers.</returns>
        public async Task<int> GetSolversCountAsync(CancellationToken cancellationToken)
        {
            Log.Trace();

            using var scope = dbContext.GetScope();

            // Nothing here excludes persons who also appear as operators or managers, so this
            // count can overlap with the other role counts.
            var sql = @"SELECT COUNT(DISTINCT ss.PersonId) as SolverCount 
                    FROM HdSectionSolver ss
                    JOIN tPerson p ON p.iPersonId = ss.PersonId AND p.dPersonRemoved IS NULL
					JOIN tHdSection s ON s.iHdSectionId = ss.HdSectionId AND s.dHdSectionRemoved is null";

            return await scope.Connection.QueryFirstOrDefaultAsync<int>(new CommandDefinition(commandText: sql, transaction: scope.Transaction, cancellationToken: cancellationToken));
        }

        /// <summary>
        /// Gets count of exceptional solvers.
        /// </summary>
        /// <returns>Count of exceptional solvers.</returns>
        public async Task<int> GetExceptionalSolversCountAsync(CancellationToken cancellationToken)
        {
            Log.Trace();

            using var scope = dbContext.GetScope();

            // The exceptional-solver view gets the same removed-person and removed-section
            // filters, and each person is counted once.
            var sql = @"SELECT COUNT(DISTINCT ses.PersonId) as ExceptionalSolverCount 
                    FROM vHdSectionExceptionalSolver ses
                    JOIN tPerson p ON p.iPersonId = ses.PersonId AND p.dPersonRemoved IS NULL
					JOIN tHdSection s ON s.iHdSectionId = ses.SectionId AND s.dHdSectionRemoved is null";

            return await scope.Connection.QueryFirstOrDefaultAsync<int>(new CommandDefinition(commandText: sql, transaction: scope.Transaction, cancellationToken: cancellationToken));
        }

        /// <summary>
        /// Gets count of managers.
        /// </summary>
        /// <returns>Count of managers.</returns>
        public async Task<int> GetManagersCountAsync(CancellationToken cancellationToken)
        {
            Log.Trace();

            using var scope = dbContext.GetScope();

            // Counts distinct managers of sections that are not removed. Only the single int
            // column is read, so its alias does not affect the result.
            var sql = @"SELECT COUNT(DISTINCT sm.PersonId) as ExceptionalSolverCount 
                    FROM HdSectionManager sm
                    JOIN tPerson p ON p.iPersonId = sm.PersonId AND p.dPersonRemoved IS NULL
					JOIN tHdSection s ON s.iHdSectionId = sm.HdSectionId AND s.dHdSectionRemoved is null";

            return await scope.Connection.QueryFirstOrDefaultAsync<int>(new CommandDefinition(commandText: sql, transaction: scope.Transaction, cancellationToken: cancellationToken));
        }

        /// <summary>
        /// Gets count of request reporters.
        /// </summary>
        /// <returns>Count of request reporters that are also neither requesters nor solver.</returns>
        public async Task<int> GetRequestReportersCountAsync(CancellationToken cancellationToken)
        {
            Log.Trace();

            using var scope = dbContext.GetScope();

            // This query itself applies only the removed-person and removed-section filters to the
            // irregular-operator view, and counts each person once.
            var sql = @"SELECT COUNT(DISTINCT sio.PersonId) as ExceptionalSolverCount 
                    FROM vHdSectionIrregularOperator sio
                    JOIN tPerson p ON p.iPersonId = sio.PersonId AND p.dPersonRemoved IS NULL
					JOIN tHdSection s ON s.iHdSectionId = sio.SectionId AND s.dHdSectionRemoved is null";

            return await scope.Connection.QueryFirstOrDefaultAsync<int>(new CommandDefinition(commandText: sql, transaction: scope.Transaction, cancellationToken: cancellationToken));
        }

        /// <summary>
        /// Gets count of users with teams notifications.
        /// </summary>
        /// <returns>Count of users with teams notifications.</returns>
        public async Task<int> GetCountWithTeamsNotificationsAsync(CancellationToken cancellationToken)
        {
            Log.Trace();

            using var scope = dbContext.GetScope();

            // Counts persons who explicitly stored 1 for the Teams notification value. A missing
            // ProfileValue row leaves IntValue null, and isnull maps that to 0, so Teams counts as
            // off by default. Only non-backup values, persons with behavior 1 and persons with at
            // least one email address qualify. Example: a person with an email but no stored value
            // is not counted here.
            var sql = @"select count(distinct p.iPersonId) cnt 
                    from tPerson p
                    left join ProfileValue pv on ValueName=N'Software\ALC\Service Desk\SendNotificationByTeams' and [Backup] = 0 and pv.PersonId = p.iPersonId
                    where p.dPersonRemoved is null
	                    and isnull(pv.IntValue, 0) = 1
	                    and p.PersonBehaviorId = 1
	                    and (p.sPersonEmail is not null or p.Email2 is not null)";

            // ExecuteScalarAsync reads the single count column of the one result row.
            return await scope.Connection.ExecuteScalarAsync<int>(new CommandDefinition(commandText: sql, transaction: scope.Transaction, cancellationToken: cancellationToken));
        }

        /// <summary>
        /// Gets count of users with email notifications.
        /// </summary>
        /// <returns>Count of users with email notifications.</returns>
        public async Task<int> GetCountWithEmailNotificationsAsync(CancellationToken cancellationToken)
        {
            Log.Trace();

            using var scope = dbContext.GetScope();

            // Differs from the Teams query only in its default, because isnull maps a missing
            // value to 1. A person with an email and no stored value therefore counts as receiving
            // email notifications, and only a stored value other than 1 excludes them.
            var sql = @"select count(distinct p.iPersonId) cnt 
                    from tPerson p
                    left join ProfileValue pv on ValueName=N'Software\ALC\Service Desk\SendNotificationByEmail' and [Backup] = 0 and pv.PersonId = p.iPersonId
                    where p.dPersonRemoved is null
	                    and isnull(pv.IntValue, 1) = 1
	                    and p.PersonBehaviorId = 1
	                    and (p.sPersonEmail is not null or p.Email2 is not null)";

            return await scope.Connection.ExecuteScalarAsync<int>(new CommandDefinition(commandText: sql, transaction: scope.Transaction, cancellationToken: cancellationToken));
        }

        /// <summary>
        /// Gets count of users with requests displayed in table.
        /// </summary>
        /// <returns>count of users with requests displayed in table.</returns>
        public async Task<int> GetUserCountWithRequestsDisplayedInTableAsync(CancellationToken cancellationToken)
        {
            Log.Trace();

            using var scope = dbContext.GetScope();

            // Counts persons who stored 0 for the compact-mode setting of the all-requests list.
            // Persons who never stored the setting are not counted.
            var sql = @"
                select count(distinct PersonId) cnt from ProfileValue
                where ValueName=N'Software\ALC\Service Desk\Layout\Console\HdTicketListCtrl_AllRequest_desktop_show_in_compact_mode'
	                and [Backup] = 0 and IntValue = 0";

            return await scope.Connection.ExecuteScalarAsync<int>(new CommandDefinition(commandText: sql, transaction: scope.Transaction, cancellationToken: cancellationToken));
        }

        /// <summary>
        /// Gets locales count of active users.
        /// </summary>
        /// <returns>Locales count of active users.</returns>
        public async Task<LocalesCount> GetActiveUserLocalesCountAsync(CancellationToken cancellationToken)
        {
            Log.Trace();

            using var scope = dbContext.GetScope();

            // Groups persons that are not removed, are not samples and have a locale, giving one
            // row per Lcid with its person count.
            var sql = @"select 
	iPersonLocaleId Lcid,
	count(*) Count
from tPerson 
where dPersonRemoved is null 
	and IsSample=0
	and iPersonLocaleId is not null
group by iPersonLocaleId";

            // QueryFirstOrDefaultAsync maps only the first grouped row into LocalesCount, and
            // returns the type's default when no person qualifies.
            return await scope.Connection.QueryFirstOrDefaultAsync<LocalesCount>(new CommandDefinition(commandText: sql, transaction: scope.Transaction, cancellationToken: cancellationToken));
        }

        /// <summary>
        /// Gets count of mention user used.
        /// </summary>
        /// <returns>Information about number of times the user used the mentions.</returns>
        public async Task<int> GetMentionsUsedCountAsync(CancellationToken cancellationToken)
        {
            Log.Trace();

            using var scope = dbContext.GetScope();

            // Reads IntValue from one non-backup UserMentionsUsed row, whatever person it belongs
            // to; isnull turns a stored null into 0.
            var sql = @"
                select top 1 isnull(IntValue, 0) from ProfileValue
                where ValueName = N'UserMentionsUsed' and [Backup] = 0";

            // With no matching row the scalar is null, and Dapper turns that into the int default
            // 0.
            return await scope.Connection.ExecuteScalarAsync<int>(new CommandDefinition(commandText: sql, transaction: scope.Transaction, cancellationToken: cancellationToken));
        }
    }
}
