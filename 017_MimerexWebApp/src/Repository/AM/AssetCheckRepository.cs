/*
 * Queries for the asset-check workflow: how many assets in given check states belong to a user,
 * the notification texts per locale, and the people to notify. An asset's check state is the text
 * in NodeCust.StatusAssetCheck, matched to a value of the asset-check-status kind whose behavior
 * id selects the state. Assets with no responsible person are attributed to their parent node of
 * class CustObjectsType1. AssetsCount and GetNotificationReceivers repeat the same asset-to-user
 * derivation, differing only in how the behavior is chosen.
 */
using Mimerex.WebApp.Infrastructure.Data;
using Mimerex.WebApp.Models;
using Mimerex.WebApp.Repository.AM.Interfaces;
using Dapper;
using System.Collections.Generic;
using System.Linq;
using static Mimerex.WebApp.Models.Database.tKind;

namespace Mimerex.WebApp.Repository.AM
{
    public class AssetCheckRepository : IAssetCheckRepository
    {
        public int AssetsCount(int userNodeId, IEnumerable<int> statusIds)
        {
            // The first branch takes assets with an explicit responsible person. The second takes
            // assets without one and gives them to their parent node of class CustObjectsType1.
            // UNION ALL keeps every row, so an asset reached by more than one parent is counted
            // once per parent.
            var strSql = $@"select count(*) result
	from 
	(
		select
			nc.NodeId AssetNodeId,
			nc.PersonResponsibleForAsset UserNodeId
		from NodeCust nc
	    join tblKind k on k.intKindCode = {(int)eKind.CustAssetCheckStatus}
	    join tblKindValue kv on k.intKindId = kv.lintKindId and kv.KindValueBehaviorId in @statusIds and kv.txtValue = nc.StatusAssetCheck
		where nc.PersonResponsibleForAsset is not null

		union all

		select
			np.lintNodeId AssetNodeId,
			nu.intNodeId UserNodeId
		from tblNodeParent np
			join tblNode nu on nu.intNodeId=np.lintParentNodeId and nu.lintClassId={(int)eKind.CustObjectsType1}
			join (
				select
					nc.NodeId AssetNodeId,
					nc.PersonResponsibleForAsset UserNodeId
				from NodeCust nc
	            join tblKind k on k.intKindCode = {(int)eKind.CustAssetCheckStatus}
	            join tblKindValue kv on k.intKindId = kv.lintKindId and kv.KindValueBehaviorId in @statusIds and kv.txtValue = nc.StatusAssetCheck
				where nc.PersonResponsibleForAsset is null
			) zmz on zmz.AssetNodeId=np.lintNodeId
	) assets
	where assets.UserNodeId = @userNodeId";

            using (var conn = ConnectionScope.Get()) {
                // count(*) always returns exactly one row, so the result is 0 when no asset
                // matches. An empty statusIds list, which Dapper expands to a condition matching
                // nothing, also gives 0.
                return conn.Connection.QueryFirstOrDefault<int>(strSql, new { userNodeId, statusIds }, transaction: conn.Transaction);
            }
        }

        public List<AssetCheckNotificationLocale> GetLocalizedNotifications()
        {
            var myAssetStringId = (int)eAppString.MyAssets;

            // The first branch returns the database's default locale with the base texts from
            // AssetCheckSettings, flagged defaultLocale 1 and not needing update. The second
            // branch returns, for each enabled locale, the localized text and subject paired by
            // locale, with their NeedsUpdate flags. Each row also carries the MyAssets string for
            // its locale, which is null when no localization exists. UNION removes duplicate rows.
            var strSql = @"
SELECT
    tL.iLocaleId,
    ACS.ConfirmationNotificationText Text,
    ACS.ConfirmationNotificationSubject Subject,
    SL.String MyAsset,
    1 as defaultLocale,
    0 as TextNeedsUpdate,
    0 as SubjectNeedsUpdate
FROM AssetCheckSettings ACS
CROSS JOIN tDb
LEFT JOIN tLocale tL ON tDb.iDbLocaleId = tL.iLocaleId
LEFT JOIN StringLoc SL ON SL.StringId = @myAssetStringId AND SL.LocaleId = tL.iLocaleId
UNION
SELECT
    tL.iLocaleId,
    tLT.mLocalization Text,
    tLS.mLocalization Subject,
    SL.String MyAsset,
    0 as defaultLocale,
    tLT.NeedsUpdate as TextNeedsUpdate,
    tLS.NeedsUpdate as SubjectNeedsUpdate
FROM tLocalization tLT
LEFT JOIN tLocale tL ON tLT.iLocaleId = tL.iLocaleId
JOIN tLocalization tLS ON tLS.iLocaleId = tL.iLocaleId AND tLS.sTable = 'AssetCheckSettings' AND tLS.sAttribute = 'ConfirmationNotificationSubject' AND tL.bLocaleEnabled = 1
LEFT JOIN StringLoc SL ON SL.StringId = @myAssetStringId AND SL.LocaleId = tL.iLocaleId
WHERE tLT.sTable = 'AssetCheckSettings' AND tLT.sAttribute = 'ConfirmationNotificationText' AND tL.bLocaleEnabled = 1";

            using (var conn = ConnectionScope.Get()) {
                return conn.Connection.Query<AssetCheckNotificationLocale>(strSql, new { myAssetStringId }, transaction: conn.Transaction).ToList();
            }
        }

        public List<AssetCheckReceivers> GetNotificationReceivers()
        {
            // Uses the same asset-to-user derivation as AssetsCount, fixed to the Receiver
            // behavior. Users are then mapped to persons with enabled accounts, and the grouping
            // yields one row per distinct email and locale pair, however many assets a person
            // holds.
            var strSql = $@"select
	p.sPersonEmail, 
    p.iPersonLocaleId
from (
		select
			nc.NodeId AssetNodeId,
			nc.PersonResponsibleForAsset UserNodeId
		from NodeCust nc
	    join tblKind k on k.intKindCode = {(int)eKind.CustAssetCheckStatus}
	    join tblKindValue kv on k.intKindId = kv.lintKindId and kv.KindValueBehaviorId = {(int)eKindValueBehavior.Receiver} and kv.txtValue = nc.StatusAssetCheck
		where nc.PersonResponsibleForAsset is not null

		union all

		select
			np.lintNodeId AssetNodeId,
			nu.intNodeId UserNodeId
		from tblNodeParent np
			join tblNode nu on nu.intNodeId=np.lintParentNodeId and nu.lintClassId={(int)eKind.CustObjectsType1}
			join (
				select
					nc.NodeId AssetNodeId,
					nc.PersonResponsibleForAsset UserNodeId
				from NodeCust nc
	            join tblKind k on k.intKindCode = {(int)eKind.CustAssetCheckStatus}
	            join tblKindValue kv on k.intKindId = kv.lintKindId and kv.KindValueBehaviorId = {(int)eKindValueBehavior.Receiver} and kv.txtValue = nc.StatusAssetCheck
				where nc.PersonResponsibleForAsset is null
			) zmz on zmz.AssetNodeId=np.lintNodeId
	) usr
	join vAssetUserPerson aup on aup.NodeId=usr.UserNodeId
	join tPerson p on p.iPersonId=aup.PersonId and p.bPersonAccountDisabled = 0
group by p.sPersonEmail, p.iPersonLocaleId";

            using (var conn = ConnectionScope.Get()) {
                return conn.Connection.Query<AssetCheckReceivers>(strSql, transaction: conn.Transaction).ToList();
            }
        }
    }
}
