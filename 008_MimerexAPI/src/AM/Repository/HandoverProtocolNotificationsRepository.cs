/*
 * Reads and writes the data behind reminder emails for handover documents that are still unsigned.
 * GetNotificationsToSend returns one row per pending document. Each row carries the next due date
 * for each recipient kind (person, technician, manager, team), along with recipient emails,
 * locales and time zones. GetTeamRecipients supplies the people who receive the team alert,
 * GetConfig reads the settings row, and AddAsync inserts a sent-alert record. Each method opens
 * its own scope from the shared context and passes the scope's transaction, so the call joins
 * whatever transaction that scope carries.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Dapper;
using Dapper.Contrib.Extensions;
using Mimerex.API.AM.Model;
using Mimerex.API.AM.Repository.Interfaces;
using Mimerex.API.Common.Model.Database;
using Mimerex.API.Common.Repository;
using Mimerex.Context.DB;

namespace Mimerex.API.AM.Repository;

internal class HandoverProtocolNotificationsRepository : RepositoryBase, IHandoverProtocolNotificationsRepository
{
	public HandoverProtocolNotificationsRepository(IDbContext dbContext)
		: base(dbContext)
	{
	}

	/// <summary>
	/// Dapper.Contrib maps the TransferConfirmAlert entity to its table and inserts it inside the
	/// current scope's transaction.
	/// </summary>
	public async Task AddAsync(TransferConfirmAlert transferConfirmAlert)
	{
		using var scope = dbContext.GetScope();
		await scope.Connection.InsertAsync(transferConfirmAlert, scope.Transaction);
	}

	/// <summary>
	/// Rules 2, 3, 4 and 5 supply the day offsets for the person, technician, team and manager
	/// alerts; an inactive rule yields a null offset, so its next date is null. Person, technician
	/// and manager alerts are due only once: as soon as a last sent date exists, their next date
	/// becomes null. For example, with PersonAfterDays 7, a document issued on day 0 gets a person
	/// date of day 7. The team alert repeats: once sent on day 10 with RepeatTeamAlertAfterDays 3,
	/// its next date is day 13.
	/// </summary>
	public async Task<IEnumerable<HandoverProtocolNotification>> GetNotificationsToSend()
	{
		// The left join to Pdest keeps documents whose destination node has no person. The
		// distinct collapses duplicate rows that the view joins can produce. Missing email, locale
		// or time zone values fall back to the node email, the database locale and the
		// DefaultTimeZone property.
		var sql = @"select distinct id as Id, IssuedDate, PersonAfterDays AlertPersonAfterDays, txtSrcNodeName TechnicianName, TeamAfterDays AlertTeamAfterDays, txtMemo Note, TechnicianAfterDays AlertTechnicianAfterDays, ManagerAfterDays AlertManagerAfterDays, txtDestNodeName PersonName, IdNumber
	                ,(case when LastPersonAlert is null and isnull(Pdest.bPersonAccountDisabled, 0) = 0
			                then dateadd(day, PersonAfterDays, IssuedDate)
			                else null end) as AlertPersonNextDate
	                ,(case when LastTechnicianAlert is null and isnull(Psrc.bPersonAccountDisabled, 0) = 0
			                then dateadd(day, TechnicianAfterDays, IssuedDate)
			                else null end) as AlertTechnicianNextDate
	                ,(case when LastManagerAlert is null and PdestManager.bPersonAccountDisabled = 0
			                then dateadd(day, ManagerAfterDays, IssuedDate)
			                else null end) as AlertManagerNextDate
	                ,(case when LastTeamAlert is null 
			                then dateadd(day, TeamAfterDays, IssuedDate) 
			                else dateadd(day, (select RepeatTeamAlertAfterDays from TransferConfirmAlertConfig), LastTeamAlert)
		                end) as AlertTeamNextDate
	                ,ISNULL(Psrc.sPersonEmail, emailSrc.Email) as TechnicianEmail
	                ,ISNULL(Pdest.sPersonEmail, emailDest.Email) as PersonEmail
	                ,PdestManager.sPersonEmail as ManagerEmail
	                ,PdestManager.iPersonId as ManagerId
	                ,lintSrcNodeId as TechnicianObjectId
	                ,ISNULL(Psrc.iPersonLocaleId, (SELECT iDbLocaleId from tDb)) as TechnicianLocaleId
	                ,ISNULL(Pdest.iPersonLocaleId, (SELECT iDbLocaleId from tDb)) as PersonLocaleId
	                ,ISNULL(PdestManager.iPersonLocaleId, (SELECT iDbLocaleId from tDb)) as ManagerLocaleId
	                ,ISNULL(Psrc.TimeZone, (select sPropertyValue from tProperty where sProperty='DefaultTimeZone')) as TechnicianTimeZone
	                ,ISNULL(Pdest.TimeZone, (select sPropertyValue from tProperty where sProperty='DefaultTimeZone')) as PersonTimeZone
	                ,ISNULL(PdestManager.TimeZone, (select sPropertyValue from tProperty where sProperty='DefaultTimeZone')) as ManagerTimeZone
                from (
	                select D.sDocument
		                ,TP.*
		                ,TCA2.SentDate as LastPersonAlert
		                ,TCA3.SentDate as LastTechnicianAlert
		                ,TCA4.SentDate as LastTeamAlert
		                ,TCA5.SentDate as LastManagerAlert
		                ,(select AlertAfterDays from TransferConfirmAlertRule where id = 2 and Active = 1) as PersonAfterDays
		                ,(select AlertAfterDays from TransferConfirmAlertRule where id = 3 and Active = 1) as TechnicianAfterDays
		                ,(select AlertAfterDays from TransferConfirmAlertRule where id = 4 and Active = 1) as TeamAfterDays
		                ,(select AlertAfterDays from TransferConfirmAlertRule where id = 5 and Active = 1) as ManagerAfterDays
	                from wDocument TP
	                join tDocument D on D.AMDocumentId = TP.id
	                left join vTransferConfirmAlertLast TCA2 on TCA2.DocumentId = TP.id and TCA2.RuleId = 2
	                left join vTransferConfirmAlertLast TCA3 on TCA3.DocumentId = TP.id and TCA3.RuleId = 3
	                left join vTransferConfirmAlertLast TCA4 on TCA4.DocumentId = TP.id and TCA4.RuleId = 4
	                left join vTransferConfirmAlertLast TCA5 on TCA5.DocumentId = TP.id and TCA5.RuleId = 5
	                where lintDocumentKindId = 2 
		                and SignDate is null 
		                and TransferConfirmTypeId = 2 
		                and dteRemoved is null
		                and lintDestNodeId is not null
                ) aux
                left join vAssetUserPerson AUPsrc on AUPsrc.NodeId = aux.lintSrcNodeId
                left join tPerson Psrc on AUPsrc.PersonId = Psrc.iPersonId
                left join NodeCust emailSrc on aux.lintSrcNodeId = emailSrc.NodeId
                left join vAssetUserPerson AUPdest on AUPdest.NodeId = aux.lintDestNodeId
                left join tPerson Pdest on AUPdest.PersonId = Pdest.iPersonId
                left join tPerson PdestManager on Pdest.liPersonManagerPersonId = PdestManager.iPersonId
                left join NodeCust emailDest on aux.lintDestNodeId = emailDest.NodeId
                order by lintSrcNodeId";
		// Dapper's QueryAsync buffers by default, so all rows are read before the scope is
		// disposed at the end of the method.
		using var scope = dbContext.GetScope();
		return await scope.Connection.QueryAsync<HandoverProtocolNotification>(sql, null, scope.Transaction);
	}

	/// <summary>
	/// Returns the enabled people in the role named by rule 4 who have a non-empty email; nullif
	/// turns an empty email into null, which the filter then excludes. If rule 4 is inactive, the
	/// role subquery is null, no row matches, and the result is empty. Locale and time zone use the
	/// same fallbacks as the notification query.
	/// </summary>
	public async Task<IEnumerable<tPerson>> GetTeamRecipients()
	{
		using var scope = dbContext.GetScope();
		return await scope.Connection.QueryAsync<tPerson>(@"select p.sPersonEmail, ISNULL(p.iPersonLocaleId, (SELECT iDbLocaleId from tDb)) as iPersonLocaleId, ISNULL(TimeZone, (select sPropertyValue from tProperty where sProperty='DefaultTimeZone')) as TimeZone
				        from tRolePerson rp
				        join tPerson p on p.iPersonId = rp.liRolePersonPersonId
			        where rp.liRolePersonRoleId = (select AlertRoleId from TransferConfirmAlertRule where id = 4 and Active = 1)
					    and nullif(p.sPersonEmail, '') is not null
                        and p.bPersonAccountDisabled = 0", null, scope.Transaction);
	}

	/// <summary>
	/// Runs synchronously, unlike the other methods; QueryFirstOrDefault returns null when the
	/// config table has no rows.
	/// </summary>
	public TransferConfirmAlertConfig GetConfig()
	{
		using var scope = dbContext.GetScope();
		return scope.Connection.QueryFirstOrDefault<TransferConfirmAlertConfig>("SELECT TOP 1 * FROM TransferConfirmAlertConfig", null, scope.Transaction);
	}
}
