/*
 * Reads and writes the SAM alert tables for the alerting process. Each method opens a scope from
 * the injected context and runs one Dapper statement on that scope's connection inside its
 * transaction. The scope is disposed when the method returns. GetAlertsToSend does the heavy work
 * in a single SQL batch: it builds temporary recipient tables per computer, then selects
 * installations whose next alert rule is due. The other methods read configuration and activation
 * flags or store a sent alert row.
 */
using Mimerex.API.AM.Repository.Interfaces;
using Mimerex.API.Common.Model.Database;
using Mimerex.API.Common.Repository;
using Mimerex.Context.DB;
using Dapper;
using Dapper.Contrib.Extensions;
using Microsoft.Data.SqlClient;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Mimerex.API.AM.Repository;

class SamAlertsRepository : RepositoryBase, ISamAlertsRepository
{
    /// <summary>
    /// The base class keeps the context as dbContext, which every method below uses to open its own
    /// short-lived scope.
    /// </summary>
    public SamAlertsRepository(IDbContext dbContext) : base(dbContext)
    {
    }

    /// <summary>
    /// Expects a single configuration row. With no rows, QueryFirstOrDefault returns the type's
    /// default, which is null for a class, so callers must handle a missing configuration.
    /// </summary>
    public SamAlertConfig GetConfig()
    {
        // The using declaration disposes the scope at the end of the method, after the query has
        // completed.
        using var scope = dbContext.GetScope();
        var query = $@"SELECT TOP 1 * FROM SamAlertConfig";

        // Passing the scope's transaction lets this read take part in whatever transaction the
        // scope carries.
        return scope.Connection.QueryFirstOrDefault<SamAlertConfig>(query, transaction: scope.Transaction);
    }

    /// <summary>
    /// Returns one row per installed product and computer that is due for an alert, with the rule
    /// to apply, the alert sequence number, earlier and projected send dates, and semicolon-joined
    /// recipient lists.
    /// </summary>
    public async Task<IEnumerable<Mimerex.API.AM.Model.SamAlert>> GetAlertsToSend()
    {
        using var scope = dbContext.GetScope();
        // The batch first fills #man and #aup, then fills #csm with one row per visible computer
        // holding its manager emails, manager names and superior emails. Managers come through
        // #aup when the manager is a node, otherwise directly from the person id. Superiors come
        // from the node person's manager, falling back to the person's own manager. FOR XML PATH
        // concatenates the values and STUFF strips the leading separator. That removes one
        // character for ';' and two for '; ' names, so 'a@x;b@x' has no leading ';'. The temporary
        // tables are dropped at the end so a later call on the same session can create them again.
        var query = $@"create table #man (ComputerId int, SwManagerNodeId int, SwManagerPersonId int)
                    create nonclustered index ixa on #man (ComputerId)
                    insert into #man select * from dbo.ftComputerSwManager(NULL)

                    create table #csm (ComputerId int primary key, SwManEmail nvarchar(max), SwMan nvarchar(max), SwManSupEmail nvarchar(max))

                    create table #aup (NodeId int primary key,PersonId int,PersonManagerId int)

                    insert #aup
                    select NodeId,PersonId,PersonManagerId from vAssetUserPerson

                    --spocitat mejly
                    insert into #csm
                    select
	                    n.intNodeId,
	                    swm.Email,
	                    swmn.Person,
	                    sws.Email
                    from tblNode n
	                    join tblClass c on c.intClassId=n.lintClassId and c.bComputer=1
	                    outer apply (
		                    select stuff((select ';' + sPersonEmail
								from (
									select 
										p.sPersonEmail
									from #man man
										join #aup aup on aup.NodeId=man.SwManagerNodeId
										join tPerson p on p.iPersonId=aup.PersonId
									where man.ComputerId=n.intNodeId and nullif(p.sPersonEmail, '') is not null

									union all

									select 
										p.sPersonEmail
									from #man man
										join tPerson p on p.iPersonId=man.SwManagerPersonId
									where man.SwManagerNodeId is null
										and man.ComputerId=n.intNodeId and nullif(p.sPersonEmail, '') is not null
									) t
								order by t.sPersonEmail
								for xml path('')
							), 1, 1, '')
	                    ) swm (Email)
	                    outer apply (
		                    select stuff((select '; ' + sPerson
								from (
									select 
										p.sPerson
									from #man man
										join #aup aup on aup.NodeId=man.SwManagerNodeId
										join tPerson p on p.iPersonId=aup.PersonId and p.dPersonRemoved is null
									where man.ComputerId=n.intNodeId and p.sPerson is not null

									union all

									select 
										p.sPerson
									from #man man
										join tPerson p on p.iPersonId=man.SwManagerPersonId and p.dPersonRemoved is null
									where man.SwManagerNodeId is null
										and man.ComputerId=n.intNodeId and p.sPerson is not null
									) t
								order by t.sPerson
								for xml path('')
							), 1, 2, '')
	                    ) swmn (Person)
	                    outer apply (
		                    select stuff((select 
									';' + p.sPersonEmail
								from (
										select 
											coalesce(up.PersonManagerId,pm.liPersonManagerPersonId) ManId
										from #man man
											left join #aup up on up.NodeId=man.SwManagerNodeId
											left join tPerson pm on pm.iPersonId=man.SwManagerPersonId
										where man.ComputerId=n.intNodeId
									) m
								join tPerson p on p.iPersonId=m.ManId
								where nullif(p.sPersonEmail, '') is not null
								order by p.sPersonEmail
								for xml path('')
							), 1, 1, '')
	                    ) sws (Email)
                    where n.IsHidden=0

                    select
	                    *
                    from (
	                    select
		                    t.ProductId,
		                    t.ComputerId,
		                    t.Product,
		                    t.Computer,
		                    t.AlternateApprovedProduct,
		                    t.SamAlertRuleId,
		                    t.AlertNum,
		                    a1s.SentDate A1SentDate,
		                    a2s.SentDate A2SentDate,
		                    a3s.SentDate A3SentDate,
		                    case when sar.AlertSwManager=1 then csm.SwManEmail else null end PersonEmail,
		                    case when sar.AlertSuperior=1 then csm.SwManSupEmail else null end SuperiorEmail,
		                    r.Email RolePersonEmail,
		                    case when sar.AlertSwManager=1 then	csm.SwMan else null end SwManager,
		                    t.[User]
	                    from (
		                    select
			                    ipc.lintProductId ProductId,
			                    ipc.lintComputerNodeId ComputerId,
			                    p.txtProductName Product,
			                    c.txtComputerName Computer,
			                    p.AlternateApprovedProduct,
			                    coalesce(snr.id,s1.id) SamAlertRuleId,
			                    sa.SentDate LastSent,
			                    case when sa.id is null then 1 else sa.SequenceNum+1 end AlertNum,
			                    au.[User]
		                    from tblInstHist ipc
			                    join vComputer c on c.intNodeId=ipc.lintComputerNodeId
			                    join vProduct p on p.intProductId=ipc.lintProductId
			                    join SamAlertRule s1 on s1.id=1
			                    left join vSwLic_ProductComputer lpc on lpc.NodeId=ipc.lintComputerNodeId and lpc.lintProductId=ipc.lintProductId
			                    left join vSwLic_UserComputer luc on luc.ComputerId=ipc.lintComputerNodeId and luc.ProductId=ipc.lintProductId
			                    left join vInstTrial it on it.lintProductId=ipc.lintProductId and it.lintComputerNodeId=ipc.lintComputerNodeId
			                    left join vLicTrans lt on lt.lintProductId=ipc.lintProductId and lt.NodeId=ipc.lintComputerNodeId
			                    left join vSamAlertLast sa on sa.ComputerId=ipc.lintComputerNodeId and sa.ProductId=ipc.lintProductId and sa.ResolvedDate is null
			                    left join vComputerDetectLast cdl on cdl.lintComputerNodeId=ipc.lintComputerNodeId and cdl.lintDetectKindId=2
			                    left join tblDetect d on d.intDetectId=cdl.lintDetectId
			                    cross join SamAlertConfig sac
			                    left join SamAlertRule snr on snr.id=sa.SamAlertRuleId+case when (sa.SamAlertRuleId=(select top 1 id from SamAlertRule where Active=1 order by id desc) and sac.RepeatLastAlertAfterDays is NOT null) then 0 else 1 end
			                    left join (
				                    select 
					                    np.lintNodeId,
					                    nc.[User]
				                    from tblNodeParent np 
					                    join tblNode nu on nu.intNodeId=np.lintParentNodeId and nu.lintClassId=7
					                    join vNodeProperty p on p.NodeId=nu.intNodeId and p.InheritedFromNodeId is null and p.KindCode = 5
					                    join NodeCust nc on nc.NodeId=p.NodeId
			                    ) au on au.lintNodeId=ipc.lintComputerNodeId
		                    where ipc.Uninstalled is null
			                    and p.SamTypeId=3
			                    and lpc.lintProductId is null
			                    and luc.ProductId is null
			                    and it.lintProductId is null
			                    and lt.lintProductId is null
			                    and ( (sa.SentDate is null and s1.Active=1)
				                    or (sa.SentDate is not null and sa.ResolvedDate is null and snr.Active=1 
					                    and dateadd(day,case when sa.SamAlertRuleId=(select top 1 id from SamAlertRule where Active=1 order by id desc) and sac.RepeatLastAlertAfterDays is not null 
						                    then sac.RepeatLastAlertAfterDays
						                    else snr.AlertAfterDays
						                    end,sa.SentDate)<=getutcdate() )
				                    )
			                    and ( (sac.MaxDetectAgeDays is not null and d.dUpdated is not null and dateadd(day,sac.MaxDetectAgeDays,d.dUpdated)>=getutcdate() )
				                    or sac.MaxDetectAgeDays is null )
		                    ) t
		                    join SamAlertRule sar on sar.id=t.SamAlertRuleId
		                    join #csm csm on csm.ComputerId=t.ComputerId

		                    outer apply (
			                    select stuff((select 
										';' + p.sPersonEmail
									from tRolePerson rp
										join tPerson p on p.iPersonId=rp.liRolePersonPersonId
									where rp.liRolePersonRoleId=sar.AlertRoleId 
										and p.dPersonRemoved is null
										and nullif(p.sPersonEmail, '') is not null
									order by p.sPersonEmail 
									for xml path('')
								), 1, 1, '')
		                    ) r (Email)
		                    outer apply (
			                    select top 1 sa1.SentDate
			                    from SamAlert sa1
			                    where sa1.ComputerId=t.ComputerId 
					                    and sa1.ProductId=t.ProductId
					                    and sa1.SamAlertRuleId=1
					                    and sa1.SentDate<=t.LastSent
					                    and sa1.ResolvedDate is null
		                    ) a1s
		                    outer apply (
			                    select top 1 
				                    case when sa2.SentDate is null then dateadd(day,sar2.AlertAfterDays,getutcdate()) else sa2.SentDate end SentDate
			                    from SamAlertRule sar2
				                    left join SamAlert sa2 on sa2.SamAlertRuleId=sar2.id
					                    and sa2.ComputerId=t.ComputerId 
					                    and sa2.ProductId=t.ProductId
					                    and sa2.SentDate<=t.LastSent
					                    and sa2.ResolvedDate is null
			                    where sar2.id=2 and sar2.Active=1
		                    ) a2s
		                    outer apply (
			                    select top 1 
				                    case when sa3.SentDate is null then dateadd(day,sar3.AlertAfterDays,getutcdate()) else sa3.SentDate end SentDate
			                    from SamAlertRule sar3
				                    left join SamAlert sa3 on sa3.SamAlertRuleId=sar3.id
					                    and sa3.ComputerId=t.ComputerId 
					                    and sa3.ProductId=t.ProductId
					                    and sa3.SentDate<=t.LastSent
					                    and sa3.ResolvedDate is null
			                    where sar3.id=3 and sar3.Active=1
		                    ) a3s
	                    ) t
                    where nullif(t.PersonEmail, '') is not null or nullif(t.SuperiorEmail, '') is not null or nullif(t.RolePersonEmail, '') is not null
                    order by t.SamAlertRuleId, t.SuperiorEmail, t.PersonEmail, t.RolePersonEmail, t.Computer, t.Product


                    truncate table #man
                    truncate table #csm
                    truncate table #aup
                    drop table #man
                    drop table #csm
                    drop table #aup";
        
        return await scope.Connection.QueryAsync<Mimerex.API.AM.Model.SamAlert>(query, transaction: scope.Transaction);
    }

    /// <summary>
    /// Reports whether any product has an alternate approved product set. Callers can use this to
    /// decide whether that column matters.
    /// </summary>
    public bool ExistsAnyAlternativeApprovedSoftware()
    {
        using var scope = dbContext.GetScope();
        // EXISTS stops at the first match, and the CASE turns the result into 1 or 0, which maps
        // to true or false.
        var query = $@"select case when exists(select 1 from tblProduct where AlternateApprovedProduct is not null) then 1 else 0 end ";

        return scope.Connection.ExecuteScalar<bool>(query, transaction: scope.Transaction);
    }

    /// <summary>
    /// Stores one alert record. Dapper.Contrib derives the table and columns from the SamAlert
    /// type. vSamAlertLast, read by GetAlertsToSend, joins on ComputerId and ProductId, so inserted
    /// rows determine later sequence numbers and due dates.
    /// </summary>
    public void Insert(SamAlert samAlert)
    {
        using var scope = dbContext.GetScope();
        // Running inside the scope's transaction means the insert commits or rolls back together
        // with other work in that scope.
        scope.Connection.Insert(samAlert, scope.Transaction);
    }

    /// <summary>
    /// Alerting counts as activated when the rule with id 1 is active. GetAlertsToSend requires
    /// that same flag before any first alert is produced for an installation.
    /// </summary>
    public bool IsActivated()
    {
        Log.Trace("");
        using var scope = dbContext.GetScope();
        var query = $@"select Active from SamAlertRule where id=1";

        // The Active column value is converted to bool by ExecuteScalar.
        return scope.Connection.ExecuteScalar<bool>(query, transaction: scope.Transaction);
    }
}
