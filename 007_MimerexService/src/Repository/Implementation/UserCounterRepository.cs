/*
 * Counts users for telemetry by running raw SQL through Dapper. Each method logs a trace, opens a
 * connection scope from MimerexContext, and builds a CommandDefinition bound to that scope's
 * transaction and the caller's cancellation token. It then reads one value, and the using
 * declaration disposes the scope when the method returns. Six methods count distinct person IDs
 * from a help desk section table or view, joined to tPerson and tHdSection so that removed persons
 * and removed sections drop out. The role query instead pivots per-role counts into a single
 * SystemRolesMemberCount row.
 */
using Mimerex.Context;
using Mimerex.Service.Models.Telemetry;
using Dapper;
using Microsoft.Extensions.Logging;

namespace Mimerex.Service.Repository.Implementation;

public class UserCounterRepository : RepositoryBase, IUserCounterRepository
{
  /// <summary>
  /// The logger is handed to RepositoryBase, and every method writes its trace through it.
  /// </summary>
  public UserCounterRepository(ILogger<UserCounterRepository> logger) : base(logger)
  {
  }

  private const int TimeoutForCountingCommands = 5 * 60;

  /// <summary>
  /// Counts members per system role. A counted person is not hidden, removed, a guest or disabled,
  /// and has PersonBehaviorId 1. Roles with RoleBehaviorId 1 are excluded. count(1) runs over
  /// role-person rows, so a person in two roles of the same behavior counts twice.
  /// </summary>
  public async Task<SystemRolesMemberCount> GetMembersInSystemRolesAsync(CancellationToken cancellationToken)
  {
    logger.LogTrace("");
    using var connectionScope = MimerexContext.GetConnectionScope();
    // The inline VALUES list maps behavior ids to names; an id missing from it gets a null name
    // and yields no pivot column. @cols holds only the distinct names present, so the dynamic
    // pivot returns just those columns. Example: Administrators (id 3) with 4 rows and
    // AssetReaders (id 10) with 2 give @cols [Administrators],[AssetReaders] and one row with
    // Administrators=4 and AssetReaders=2. min over the single value per name passes it through
    // unchanged.
    var cmd = new CommandDefinition("""
create table #temp ([Name] nvarchar(255), MemberCount int)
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

                    drop table #temp
""", transaction: connectionScope.Transaction, cancellationToken: cancellationToken);
    // Columns are mapped to properties by name, and roles with no members leave their property
    // null.
    var r = await connectionScope.Connection.QueryFirstOrDefaultAsync<SystemRolesMemberCount>(cmd);
    return r;
  }

  /// <summary>
  /// Distinct persons in vSlaAccess, skipping removed persons and removed sections. A person with
  /// access to three sections counts once.
  /// </summary>
  public async Task<int> GetRequestersCountAsync(CancellationToken cancellationToken)
  {
    logger.LogTrace("");
    using var connectionScope = MimerexContext.GetConnectionScope();
    var cmd = new CommandDefinition("""
SELECT COUNT(DISTINCT sa.liSlaAccessPersonId) as UserCount 
                    FROM vSlaAccess sa
                    JOIN tPerson p ON p.iPersonId = sa.liSlaAccessPersonId AND p.dPersonRemoved IS NULL
					JOIN tHdSection s ON s.iHdSectionId = sa.liSlaAccessHdSectionId AND s.dHdSectionRemoved is null
""", transaction: connectionScope.Transaction, cancellationToken: cancellationToken);
    // COUNT without GROUP BY always yields one row, so a read with no matches returns 0.
    var r = await connectionScope.Connection.QueryFirstOrDefaultAsync<int>(cmd);
    return r;
  }

  /// <summary>
  /// Distinct persons in HdSectionOperator whose person and section are not removed.
  /// </summary>
  public async Task<int> GetMainSolversCountAsync(CancellationToken cancellationToken)
  {
    logger.LogTrace("");
    using var connectionScope = MimerexContext.GetConnectionScope();
    var cmd = new CommandDefinition("""
SELECT COUNT(DISTINCT so.PersonId) as MainSolverCount 
                    FROM HdSectionOperator so
                    JOIN tPerson p ON p.iPersonId = so.PersonId AND p.dPersonRemoved IS NULL
					JOIN tHdSection s ON s.iHdSectionId = so.HdSectionId AND s.dHdSectionRemoved is null
""", transaction: connectionScope.Transaction, cancellationToken: cancellationToken);
    var r = await connectionScope.Connection.QueryFirstOrDefaultAsync<int>(cmd);
    return r;
  }

  /// <summary>
  /// Same pattern, over HdSectionSolver.
  /// </summary>
  public async Task<int> GetSolversCountAsync(CancellationToken cancellationToken)
  {
    logger.LogTrace("");
    using var connectionScope = MimerexContext.GetConnectionScope();
    var cmd = new CommandDefinition("""
SELECT COUNT(DISTINCT ss.PersonId) as SolverCount 
                    FROM HdSectionSolver ss
                    JOIN tPerson p ON p.iPersonId = ss.PersonId AND p.dPersonRemoved IS NULL
					JOIN tHdSection s ON s.iHdSectionId = ss.HdSectionId AND s.dHdSectionRemoved is null
""", transaction: connectionScope.Transaction, cancellationToken: cancellationToken);
    var r = await connectionScope.Connection.QueryFirstOrDefaultAsync<int>(cmd);
    return r;
  }

  /// <summary>
  /// Counts distinct persons whose stored non-backup value for this layout key is 0. Persons who
  /// never stored the setting have no row and are not counted. ExecuteScalar reads the first column
  /// of the single row.
  /// </summary>
  public async Task<int> GetUserCountWithRequestsDisplayedInTableAsync(CancellationToken cancellationToken)
  {
    logger.LogTrace("");
    using var connectionScope = MimerexContext.GetConnectionScope();
    var cmd = new CommandDefinition("""

                select count(distinct PersonId) cnt from ProfileValue
                where ValueName=N'Software\ALC\Service Desk\Layout\Console\HdTicketListCtrl_AllRequest_desktop_show_in_compact_mode'
	                and [Backup] = 0 and IntValue = 0
""", transaction: connectionScope.Transaction, cancellationToken: cancellationToken);
    var r = await connectionScope.Connection.ExecuteScalarAsync<int>(cmd);
    return r;
  }

  /// <summary>
  /// Starts from each non-removed person with PersonBehaviorId 1 and at least one of the two email
  /// addresses. The left join keeps persons with no stored setting, and isnull(...,1) treats them
  /// as opted in. So no row counts, IntValue 1 counts, and IntValue 0 does not.
  /// </summary>
  public async Task<int> GetCountWithEmailNotificationsAsync(CancellationToken cancellationToken)
  {
    logger.LogTrace("");
    using var connectionScope = MimerexContext.GetConnectionScope();
    var cmd = new CommandDefinition("""
select count(distinct p.iPersonId) cnt 
                    from tPerson p
                    left join ProfileValue pv on ValueName=N'Software\ALC\Service Desk\SendNotificationByEmail' and [Backup] = 0 and pv.PersonId = p.iPersonId
                    where p.dPersonRemoved is null
	                    and isnull(pv.IntValue, 1) = 1
	                    and p.PersonBehaviorId = 1
	                    and (p.sPersonEmail is not null or p.Email2 is not null)
""", transaction: connectionScope.Transaction, cancellationToken: cancellationToken);
    var r = await connectionScope.Connection.ExecuteScalarAsync<int>(cmd);
    return r;
  }

  /// <summary>
  /// Uses the email count's filter, but isnull(...,0) makes the default off. Only a stored IntValue
  /// of 1 counts, and the person still needs an email address.
  /// </summary>
  public async Task<int> GetCountWithTeamsNotificationsAsync(CancellationToken cancellationToken)
  {
    logger.LogTrace("");
    using var connectionScope = MimerexContext.GetConnectionScope();
    var cmd = new CommandDefinition("""
select count(distinct p.iPersonId) cnt 
                    from tPerson p
                    left join ProfileValue pv on ValueName=N'Software\ALC\Service Desk\SendNotificationByTeams' and [Backup] = 0 and pv.PersonId = p.iPersonId
                    where p.dPersonRemoved is null
	                    and isnull(pv.IntValue, 0) = 1
	                    and p.PersonBehaviorId = 1
	                    and (p.sPersonEmail is not null or p.Email2 is not null)
""", transaction: connectionScope.Transaction, cancellationToken: cancellationToken);
    var r = await connectionScope.Connection.ExecuteScalarAsync<int>(cmd);
    return r;
  }
  /// <summary>
  /// Distinct persons in vHdSectionExceptionalSolver; this view joins its section through
  /// SectionId.
  /// </summary>
  public async Task<int> GetExceptionalSolversCountAsync(CancellationToken cancellationToken)
  {
    logger.LogTrace("");
    using var connectionScope = MimerexContext.GetConnectionScope();
    var cmd = new CommandDefinition("""
SELECT COUNT(DISTINCT ses.PersonId) as ExceptionalSolverCount 
                    FROM vHdSectionExceptionalSolver ses
                    JOIN tPerson p ON p.iPersonId = ses.PersonId AND p.dPersonRemoved IS NULL
					JOIN tHdSection s ON s.iHdSectionId = ses.SectionId AND s.dHdSectionRemoved is null
""", transaction: connectionScope.Transaction, cancellationToken: cancellationToken);
    var r = await connectionScope.Connection.QueryFirstOrDefaultAsync<int>(cmd);
    return r;
  }
  /// <summary>
  /// Distinct persons in HdSectionManager whose person and section are not removed. The column
  /// alias is never read, because the count is taken as the single int value.
  /// </summary>
  public async Task<int> GetManagersCountAsync(CancellationToken cancellationToken)
  {
    logger.LogTrace("");
    using var connectionScope = MimerexContext.GetConnectionScope();
    var cmd = new CommandDefinition("""
SELECT COUNT(DISTINCT sm.PersonId) as ExceptionalSolverCount 
                    FROM HdSectionManager sm
                    JOIN tPerson p ON p.iPersonId = sm.PersonId AND p.dPersonRemoved IS NULL
					JOIN tHdSection s ON s.iHdSectionId = sm.HdSectionId AND s.dHdSectionRemoved is null
""", transaction: connectionScope.Transaction, cancellationToken: cancellationToken);
    var r = await connectionScope.Connection.QueryFirstOrDefaultAsync<int>(cmd);
    return r;
  }

  /// <summary>
  /// Distinct persons in vHdSectionIrregularOperator, joined through SectionId like the
  /// exceptional-solver view.
  /// </summary>
  public async Task<int> GetRequestReportersCountAsync(CancellationToken cancellationToken)
  {
    logger.LogTrace("");
    using var connectionScope = MimerexContext.GetConnectionScope();
    var cmd = new CommandDefinition("""
SELECT COUNT(DISTINCT sio.PersonId) as ExceptionalSolverCount 
                    FROM vHdSectionIrregularOperator sio
                    JOIN tPerson p ON p.iPersonId = sio.PersonId AND p.dPersonRemoved IS NULL
					JOIN tHdSection s ON s.iHdSectionId = sio.SectionId AND s.dHdSectionRemoved is null
""", transaction: connectionScope.Transaction, cancellationToken: cancellationToken);
    var r = await connectionScope.Connection.QueryFirstOrDefaultAsync<int>(cmd);
    return r;
  }
}
