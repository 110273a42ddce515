/*
 * Gathers usage statistics about people, roles and helpdesk sections. Each async method opens its
 * own context scope and runs one fixed SQL query through Dapper, with the scope's transaction and
 * the caller's cancellation token. It returns a count or a small model. Most queries leave out
 * removed persons, and the section-based counts also skip removed sections and count each person
 * once with DISTINCT. The methods share no state beyond the injected context, so they can be
 * called in any order.
 */
using Mimerex.API.Common.Model;
using Mimerex.API.Common.Repository.Interfaces;
using Mimerex.Context.DB;
using Dapper;
using Microsoft.Graph;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Mimerex.API.Common.Repository
{
    internal class UserCounterRepository : RepositoryBase, IUserCounterRepository
    {
        public UserCounterRepository(IDbContext dbContext) : base(dbContext) { }


        /// <summary>
        /// Fills #temp from memberships in roles whose behavior is not 1. Only persons who are not
        /// hidden, removed, guests or disabled, and have PersonBehaviorId 1, are counted. Rows are
        /// grouped by the name that the inline VALUES list gives each behavior id. count(1) counts
        /// memberships, so a person in two roles of one behavior adds 2.
        /// </summary>
        public async Task<SystemRolesMemberCount> GetMembersInSystemRolesAsync(CancellationToken cancellationToken)
        {
            Log.Trace("");

            // using var keeps the scope open until the method returns, which happens after the
            // awaited query completes.
            using var scope = dbContext.GetScope();

            // The dynamic pivot turns #temp into a single row with one column per name. STUFF
            // drops the leading comma of the QUOTENAME list, so rows (Administrators, 4) and
            // (AssetReaders, 2) give @cols such as [Administrators],[AssetReaders] and one row
            // with Administrators = 4 and AssetReaders = 2. min() only meets pivot's need for an
            // aggregate, since names are already unique. Only the pivot's SELECT returns a result
            // set, and Dapper maps its columns onto SystemRolesMemberCount properties by name.
            var retval = await scope.Connection.QueryFirstOrDefaultAsync<SystemRolesMemberCount>(
                new (@"create table #temp ([Name] nvarchar(255), MemberCount int)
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
							(N'ContactsReader', 27),
                            (N'ReportReaders', 28)   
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

                    drop table #temp",
                    transaction: scope.Transaction,
                    cancellationToken: cancellationToken
                )
            );

            return retval;
        }



		/// <summary>
		/// Counts distinct persons with SLA access through vSlaAccess. The inner joins drop access
		/// rows whose person or section is removed or missing.
		/// </summary>
		public async Task<int> GetRequestersCountAsync(CancellationToken cancellationToken)
		{
			Log.Trace("");

			using var scope = dbContext.GetScope();

			// An aggregate without GROUP BY always returns one row, so the result is 0, not a
			// default, when nothing matches. The same holds for the section counts below.
			var retval = await scope.Connection.QueryFirstOrDefaultAsync<int>(
				new (@"SELECT COUNT(DISTINCT sa.liSlaAccessPersonId) as UserCount 
                    FROM vSlaAccess sa
                    JOIN tPerson p ON p.iPersonId = sa.liSlaAccessPersonId AND p.dPersonRemoved IS NULL
					JOIN tHdSection s ON s.iHdSectionId = sa.liSlaAccessHdSectionId AND s.dHdSectionRemoved is null",
                    transaction: scope.Transaction,
                    cancellationToken: cancellationToken
                )
            );

			return retval;
		}



		/// <summary>
		/// Same pattern over HdSectionOperator: distinct persons who are operators of live
		/// sections, with removed persons excluded.
		/// </summary>
		public async Task<int> GetMainSolversCountAsync(CancellationToken cancellationToken)
		{
			Log.Trace("");

			using var scope = dbContext.GetScope();

			var retval = await scope.Connection.QueryFirstOrDefaultAsync<int>(
				new (@"SELECT COUNT(DISTINCT so.PersonId) as MainSolverCount 
                    FROM HdSectionOperator so
                    JOIN tPerson p ON p.iPersonId = so.PersonId AND p.dPersonRemoved IS NULL
					JOIN tHdSection s ON s.iHdSectionId = so.HdSectionId AND s.dHdSectionRemoved is null",
                    transaction: scope.Transaction,
                    cancellationToken: cancellationToken
                )
            );

			return retval;
		}



		/// <summary>
		/// Same pattern over HdSectionSolver, so a person who solves in three live sections counts
		/// once.
		/// </summary>
		public async Task<int> GetSolversCountAsync(CancellationToken cancellationToken)
		{
			Log.Trace("");

			using var scope = dbContext.GetScope();

			var retval = await scope.Connection.QueryFirstOrDefaultAsync<int>(
				new (@"SELECT COUNT(DISTINCT ss.PersonId) as SolverCount 
                    FROM HdSectionSolver ss
                    JOIN tPerson p ON p.iPersonId = ss.PersonId AND p.dPersonRemoved IS NULL
					JOIN tHdSection s ON s.iHdSectionId = ss.HdSectionId AND s.dHdSectionRemoved is null",
                    transaction: scope.Transaction,
                    cancellationToken: cancellationToken
                )
            );

			return retval;
		}



		/// <summary>
		/// Same pattern over the vHdSectionExceptionalSolver view, whose section column is
		/// SectionId rather than HdSectionId.
		/// </summary>
		public async Task<int> GetExceptionalSolversCountAsync(CancellationToken cancellationToken)
		{
			Log.Trace("");

			using var scope = dbContext.GetScope();

			var retval = await scope.Connection.QueryFirstOrDefaultAsync<int>(
				new (@"SELECT COUNT(DISTINCT ses.PersonId) as ExceptionalSolverCount 
                    FROM vHdSectionExceptionalSolver ses
                    JOIN tPerson p ON p.iPersonId = ses.PersonId AND p.dPersonRemoved IS NULL
					JOIN tHdSection s ON s.iHdSectionId = ses.SectionId AND s.dHdSectionRemoved is null",
                    transaction: scope.Transaction,
                    cancellationToken: cancellationToken
                )
            );

			return retval;
		}



		/// <summary>
		/// Same pattern over HdSectionManager. The column alias plays no part, since Dapper reads
		/// the first column when mapping to int.
		/// </summary>
		public async Task<int> GetManagersCountAsync(CancellationToken cancellationToken)
		{
			Log.Trace("");

			using var scope = dbContext.GetScope();

			var retval = await scope.Connection.QueryFirstOrDefaultAsync<int>(
				new (@"SELECT COUNT(DISTINCT sm.PersonId) as ExceptionalSolverCount 
                    FROM HdSectionManager sm
                    JOIN tPerson p ON p.iPersonId = sm.PersonId AND p.dPersonRemoved IS NULL
					JOIN tHdSection s ON s.iHdSectionId = sm.HdSectionId AND s.dHdSectionRemoved is null",
                    transaction: scope.Transaction,
                    cancellationToken: cancellationToken
                )
            );

			return retval;
		}



		/// <summary>
		/// Same pattern over the vHdSectionIrregularOperator view, joined on its SectionId column.
		/// </summary>
		public async Task<int> GetRequestReportersCountAsync(CancellationToken cancellationToken)
		{
			Log.Trace("");

			using var scope = dbContext.GetScope();

			var retval = await scope.Connection.QueryFirstOrDefaultAsync<int>(
				new (@"SELECT COUNT(DISTINCT sio.PersonId) as ExceptionalSolverCount 
                    FROM vHdSectionIrregularOperator sio
                    JOIN tPerson p ON p.iPersonId = sio.PersonId AND p.dPersonRemoved IS NULL
					JOIN tHdSection s ON s.iHdSectionId = sio.SectionId AND s.dHdSectionRemoved is null",
                    transaction: scope.Transaction,
                    cancellationToken: cancellationToken
                )
            );

			return retval;
		}



		/// <summary>
		/// Counts live persons with PersonBehaviorId 1 and at least one email address whose Teams
		/// notification value is 1. Putting [Backup] = 0 in the left join keeps persons with no
		/// matching row, and isnull(..., 0) treats them as off, so only an explicitly stored 1
		/// counts.
		/// </summary>
		public async Task<int> GetCountWithTeamsNotificationsAsync(CancellationToken cancellationToken)
		{
			Log.Trace("");

			using var scope = dbContext.GetScope();

			var retval = await scope.Connection.ExecuteScalarAsync<int>(
				new (@"select count(distinct p.iPersonId) cnt 
                    from tPerson p
                    left join ProfileValue pv on ValueName=N'Software\ALC\Service Desk\SendNotificationByTeams' and [Backup] = 0 and pv.PersonId = p.iPersonId
                    where p.dPersonRemoved is null
	                    and isnull(pv.IntValue, 0) = 1
	                    and p.PersonBehaviorId = 1
	                    and (p.sPersonEmail is not null or p.Email2 is not null)",
                    transaction: scope.Transaction,
                    cancellationToken: cancellationToken
                )
            );

			return retval;
		}



		/// <summary>
		/// Same query for the email setting, but isnull(..., 1) treats a missing value as on. A
		/// person with no stored row is counted here but not by the Teams count.
		/// </summary>
		public async Task<int> GetCountWithEmailNotificationsAsync(CancellationToken cancellationToken)
		{
			Log.Trace("");

			using var scope = dbContext.GetScope();

			var retval = await scope.Connection.ExecuteScalarAsync<int>(
				new (@"select count(distinct p.iPersonId) cnt 
                    from tPerson p
                    left join ProfileValue pv on ValueName=N'Software\ALC\Service Desk\SendNotificationByEmail' and [Backup] = 0 and pv.PersonId = p.iPersonId
                    where p.dPersonRemoved is null
	                    and isnull(pv.IntValue, 1) = 1
	                    and p.PersonBehaviorId = 1
	                    and (p.sPersonEmail is not null or p.Email2 is not null)",
                    transaction: scope.Transaction,
                    cancellationToken: cancellationToken
                )
            );

			return retval;
		}



		/// <summary>
		/// Counts distinct persons whose non-backup compact-mode value is stored as 0. Persons with
		/// no row are not counted, and since tPerson is not joined, no removed or behavior filter
		/// applies.
		/// </summary>
		public async Task<int> GetUserCountWithRequestsDisplayedInTableAsync(CancellationToken cancellationToken)
		{
			Log.Trace("");

			using var scope = dbContext.GetScope();

			var retval = await scope.Connection.ExecuteScalarAsync<int>(
				new (@"
                select count(distinct PersonId) cnt from ProfileValue
                where ValueName=N'Software\ALC\Service Desk\Layout\Console\HdTicketListCtrl_AllRequest_desktop_show_in_compact_mode'
	                and [Backup] = 0 and IntValue = 0",
                    transaction: scope.Transaction,
                    cancellationToken: cancellationToken
                )
            );

			return retval;
		}


		/// <summary>
		/// Groups non-sample, not-removed persons by locale id. QueryFirstOrDefault maps only the
		/// first returned row (Lcid, Count) onto LocalesCount, and gives null when no person has a
		/// locale.
		/// </summary>
		public async Task<LocalesCount> GetActiveUserLocalesCountAsync(CancellationToken cancellationToken)
		{
			Log.Trace("");

			using var scope = dbContext.GetScope();

			var retval = await scope.Connection.QueryFirstOrDefaultAsync<LocalesCount>(
				new (@"select 
	iPersonLocaleId Lcid,
	count(*) Count
from tPerson 
where dPersonRemoved is null 
	and IsSample=0
	and iPersonLocaleId is not null
group by iPersonLocaleId",
                    transaction: scope.Transaction,
                    cancellationToken: cancellationToken
                )
            );
			return retval;
		}



		/// <summary>
		/// Reads the first non-backup UserMentionsUsed value. isnull turns a stored NULL into 0,
		/// and ExecuteScalarAsync&lt;int&gt; returns 0 when no row exists.
		/// </summary>
		public async Task<int> GetMentionsUsedCountAsync(CancellationToken cancellationToken)
		{
			Log.Trace("");

			using var scope = dbContext.GetScope();

			var retval = await scope.Connection.ExecuteScalarAsync<int>(
				new (@"
                select top 1 isnull(IntValue, 0) from ProfileValue
                where ValueName = N'UserMentionsUsed' and [Backup] = 0",
                    transaction: scope.Transaction,
                    cancellationToken: cancellationToken
                )
            );

			return retval;
		}
	}
}
