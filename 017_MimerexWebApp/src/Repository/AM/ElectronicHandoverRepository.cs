using Mimerex.WebApp.Infrastructure.Data;
using Mimerex.WebApp.Models.AM.ElectronicHandover;
using Dapper;
using Mimerex.WebApp.Models.Database;
using Mimerex.WebApp.Repository.AM.Interfaces;

namespace Mimerex.WebApp.Repository.AM
{
	public class ElectronicHandoverRepository : IElectronicHandoverRepository
    {
		public ElectronicHandoverMessageToSendModel MessageToSend(int docId)
        {
			// Only unsigned, unremoved documents of kind 2 with confirm type 2 and a destination
			// node qualify. The day counts come from alert rules 2, 3 and 4 and are null while a
			// rule is inactive. The person's email takes precedence over the node's, and the
			// default locale fills a missing one. The joins to vAssetUserPerson and tPerson are left
			// joins, so a destination with no linked person falls back to the node's email.
			string sql = @"
select distinct id AtomId, IssuedDate Created, PersonAfterDays, txtSrcNodeName SrcNodeName, 
		TeamAfterDays, txtMemo Memo, TechnicianAfterDays, txtDestNodeName DestNodeName, IdNumber Id,
		PersonEmail, lintSrcNodeId SrcNodeId, PersonLocaleId
from (
	select D.sDocument
		,TP.*
		,(select AlertAfterDays from TransferConfirmAlertRule tcar where tcar.id = 2 and Active = 1) as PersonAfterDays
		,(select AlertAfterDays from TransferConfirmAlertRule tcar where tcar.id = 3 and Active = 1) as TechnicianAfterDays
		,(select AlertAfterDays from TransferConfirmAlertRule tcar where tcar.id = 4 and Active = 1) as TeamAfterDays
		,ISNULL(Pdest.sPersonEmail, nc.Email) as PersonEmail
		,ISNULL(Pdest.iPersonLocaleId, @defaultLocaleId) as PersonLocaleId
	from wDocument TP
	join tDocument D on D.AMDocumentId = TP.id
	left join vAssetUserPerson AUPdest on AUPdest.NodeId = TP.lintDestNodeId
	left join tPerson Pdest on AUPdest.PersonId = Pdest.iPersonId 
    join NodeCust nc on nc.NodeId = TP.lintDestNodeId
	where lintDocumentKindId = 2 
		and SignDate is null 
		and TransferConfirmTypeId = 2 
		and dteRemoved is null
		and lintDestNodeId is not null
) aux
where id = @docId";

			// Used as the locale when the destination person has none.
			int defaultLocaleId = tLocale.GetDefaultDbLocaleId();
			using ScopeInfo scope = ConnectionScope.Get();

			// Distinct collapses duplicate rows. If more than one distinct row is left, for
			// example when several users are assigned to the node, the first one is used. No
			// match returns null.
			return scope.Connection.QueryFirstOrDefault<ElectronicHandoverMessageToSendModel>(sql, new { docId, defaultLocaleId }, scope.Transaction);
		}
	}
}
