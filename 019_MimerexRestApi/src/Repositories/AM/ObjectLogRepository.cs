/*
 * Reads a per-object activity feed by running one SQL statement that merges many event sources
 * (log entries, history, notices, documents, installs, helpdesk tickets, lending, license
 * assignments, alerts and relation changes) into one row shape, limited to what the current person
 * may read. GetByParamsAsync adds the current person id to the filter parameters, opens a database
 * scope and runs the text from BuildQuery through Dapper. BuildQuery wraps the union in an outer
 * select that applies the caller's filter, sorts newest first and pages the rows.
 * GetRelationFieldValueSql supplies a value-formatting expression that BuildQuery repeats in its
 * relation-field branch. Relation events are written once for each end of the relation, so one
 * change shows up under both objects.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Mimerex.Context.DB;
using Mimerex.RestApi.Infrastructure;
using Mimerex.RestApi.Models.AM;
using Mimerex.RestApi.Models.Common;
using Mimerex.RestApi.Repositories.AM.Interfaces;
using Mimerex.RestApi.Repositories.Common;
using Dapper;

namespace Mimerex.RestApi.Repositories.AM
{
    /// <summary>
    /// Implements IObjectLogRepository with one query method and keeps no state of its own; the
    /// dbContext used in GetByParamsAsync is the one handed to the base constructor. BuildQuery and
    /// GetRelationFieldValueSql only produce SQL text and never touch the database. Each call
    /// builds its SQL again from the given query parameters, so nothing carries over between calls
    /// and one instance can serve calls one after another.
    /// </summary>
    public class ObjectLogRepository : BaseRepository, IObjectLogRepository
    {
        /// <summary>
        /// Takes the database context and passes it unchanged to BaseRepository; no other setup
        /// happens here, so every query this class runs goes through scopes obtained from that
        /// context.
        /// </summary>
        public ObjectLogRepository(IDbContext dbContext) :
            base(dbContext)
        {
        }

        /// <summary>
        /// Returns one page of feed rows for the current person, each paired with an optional
        /// total. Text and values travel separately: BuildQuery writes the filter's SQL fragment,
        /// Skip, Top and Count into the text, while filter values and the person id go in as Dapper
        /// parameters. Example: Skip 0, Top 50 and Count true return up to 51 rows, newest first,
        /// each carrying the same Total, the number of rows that passed the filter before paging.
        /// </summary>
        public async Task<IEnumerable<QueryResult<ObjectLogRecord>>> GetByParamsAsync(IQueryParams prms)
        {
            // When the query has no filter, or its filter has no parameter dictionary, a new empty
            // dictionary is used so the person id can always be added below. The names in this
            // dictionary must match the @ placeholders in SqlFilter.Sql, because both end up in
            // the same command.
            var sqlParams = prms.SqlFilter?.Params ?? new Dictionary<string, object>();
            // The query text uses @personId in every access check and in the person time-zone join
            // of the relation-field branch, so this binding is needed on every call.
            // Dictionary.Add throws ArgumentException when the key is already present, so a filter
            // must not bring its own personId parameter.
            sqlParams.Add("personId", PersonPrincipal.CurrentPersonId);

                // Declared with using var, the scope is disposed when the method finishes, which
                // in an async method is after the awaited query has completed. Dapper's QueryAsync
                // buffers rows by default, so all rows are read before disposal; the query runs on
                // the scope's connection and inside its transaction.
                using var scope = dbContext.GetScope();
                // Dapper multi-mapping splits each row at the Total column: the columns before it
                // (date through newValue) fill ObjectLogRecord, and Total becomes the int?
                // argument, NULL when Count is off. MapResults receives both and yields one
                // QueryResult per row. Renaming Total or moving it before the record columns in
                // BuildQuery would break this split.
                return await scope.Connection.QueryAsync<ObjectLogRecord, int?, QueryResult<ObjectLogRecord>>(
                    BuildQuery(prms),
                    MapResults<ObjectLogRecord>,
                    sqlParams,
                    scope.Transaction,
                    splitOn: "Total");
        }

        /// <summary>
        /// Returns SQL text, not a value: an expression that turns one stored relation custom field
        /// value into display text, picking columns by the given prefix. It is called with Old and
        /// New only, giving names such as ch.ValueOldNvarchar or ch.ValueNewBit. The text uses the
        /// aliases ch, p, pZone, db, yesText and noText, which are joined only in the relation
        /// custom field branch of BuildQuery. There CROSS APPLY emits each change twice, once per
        /// end node, with $3 the name of the other end.
        /// </summary>
        private string GetRelationFieldValueSql(string type)
        {
            // COALESCE keeps the first column that is not NULL in the order shown: text, integer,
            // float, date, date-time, bit, then an empty string when all are NULL. A change
            // storing only ValueOldInt = 42 yields '42'. Date-times use the person's own TimeZone,
            // or the DefaultTimeZone property when that is NULL, with the database locale; a bit
            // of 1 or 0 takes the text of strings 62 or 63. The type argument goes straight into
            // column names, so it must be a plain prefix.
            return $@"COALESCE(
                 ch.Value{type}Nvarchar,
                 CAST(ch.Value{type}Int AS NVARCHAR(32)),
                 Internal.fnFormatFloat(ch.Value{type}Float, DEFAULT),
                Internal.fnFormatDate(ch.Value{type}Date, DEFAULT),
                 dbo.fnLocalTimeString(ch.Value{type}DateTime, ISNULL(p.TimeZone, pZone.sPropertyValue), db.iDbLocaleId),
                CASE ch.Value{type}Bit WHEN 1 THEN yesText.mString WHEN 0 THEN noText.mString END,
                 '')";
        }

        /// <summary>
        /// All inner branches yield nine matching columns; recordKind comes from tblDict by kind
        /// number, or, for relation rows whose kind is NULL, from tString via DiaryKindStringId 90.
        /// Log rows map lintLogKindId: 11 gives 8, NULL stays NULL, up to 3 keeps its value, 7 or 8
        /// give 2, 24 or 25 give 12, others such as 5 give 1; log rows with a KindId also need a
        /// readable kind right or the behavior-8 role. The outer check keeps rows for that role, or
        /// for roles with behaviors 10 to 15 passing node read rights unless bolNode_Rights is 0.
        /// </summary>
        private string BuildQuery(IQueryParams prms) => $@"
            SELECT *, {(prms.Count ? "COUNT(*) OVER ()" : "NULL")} as Total FROM
            (
                SELECT D.dteDate AS [date], 
	                D.lintNodeId AS [objectId],
	                coalesce(DICT.txtText, S.mString) AS [recordKind], 
	                D.txtSubject [title], 
	                D.txtMsg AS [message], 
	                D.liPersonId AS [userId], 
	                OldValue AS [oldValue], 
	                NewValue AS [newValue]
                FROM (SELECT DISTINCT CASE WHEN lintLogKindId=11 THEN 8 
		                ELSE CASE WHEN lintLogKindId IS NULL THEN NULL 
		                ELSE CASE WHEN lintLogKindId<=3 THEN lintLogKindId 
		                ELSE CASE WHEN lintLogKindId>=7 AND lintLogKindId<=8 THEN 2 
		                ELSE case when lintLogKindId>=24 and lintLogKindId<=25 then 12 
		                else 1 end end END END END AS lintDiaryKindId, 
	                lintNodeId, 
	                dteLog AS dteDate, 
	                liLogPersonId AS liPersonId,
	                cast(case lintLogKindId 
		                when 24 then (select mString from tString where iStringId=25)
		                when 25 then (select mString from tString where iStringId=26)
		                else '' end as nvarchar(255)) txtSubject, 
	                CAST(L.txtLog AS NVARCHAR(512)) AS txtMsg,
	                NULL AS DiaryKindStringId, 
	                NULL AS OldValue, 
	                NULL AS NewValue
                    FROM tblLog L
                        INNER JOIN tblKind k on k.intKindId=L.KindId
                        INNER JOIN tblNode n on n.intNodeId=L.lintNodeId
                        LEFT JOIN(select kr.KindId, kr.ClassId, kr.CanRead
                                    from KindRight kr
                                        join tRolePerson rp on rp.liRolePersonRoleId=kr.RoleId and rp.liRolePersonPersonId=@personId
                                    group by kr.KindId, kr.ClassId, kr.CanRead
                                    having kr.CanRead=1)kr on kr.KindId=k.intKindId and(kr.ClassId is null or kr.ClassId=n.lintClassId)
                        LEFT JOIN(SELECT TOP 1 RP.liRolePersonPersonId PersonId
                                    FROM tRolePerson AS RP
                                        JOIN tRole AS R ON RP.liRolePersonRoleId=R.iRoleId
                                    WHERE RP.liRolePersonPersonId=@personId AND R.RoleBehaviorId=8)AmAdmin ON AmAdmin.PersonId=@personId
                    WHERE L.KindId IS NOT NULL 
	                AND (AmAdmin.PersonId IS NOT NULL OR kr.CanRead=1)
	                AND RemovedDate IS NULL

                    UNION ALL

                    SELECT DISTINCT CASE WHEN lintLogKindId=11 THEN 8 
		                ELSE CASE WHEN lintLogKindId IS NULL THEN NULL 
		                ELSE CASE WHEN lintLogKindId<=3 THEN lintLogKindId 
		                ELSE CASE WHEN lintLogKindId>=7 AND lintLogKindId<=8 THEN 2 
		                ELSE case when lintLogKindId>=24 and lintLogKindId<=25 then 12 
		                else 1 end end END END END AS lintDiaryKindId, 
		                lintNodeId, 
		                dteLog AS dteDate, 
		                liLogPersonId AS liPersonId, 
		                cast(s.mString as nvarchar(255)) txtSubject, 
		                CAST(L.txtLog AS NVARCHAR(512)) AS txtMsg,
		                NULL AS DiaryKindStringId, 
		                NULL AS OldValue, 
		                NULL AS NewValue
                    FROM tblLog L
                        left join tString s on s.iStringId=case L.DetectKindId when 1 then 134 when 2 then 135 end
                    WHERE L.KindId IS NULL AND RemovedDate IS NULL

                    UNION ALL

                    SELECT 5 AS lintDiaryKindId, 
		                lintNodeId, 
		                dteDateTime AS dteDate, 
		                liPersonId, 
		                D.txtText AS txtSubject, 
		                CASE WHEN intFlags=768 THEN replace(replace(T.mString, '$1', ISNULL(txtOp2NodeName, T2.mString)), '$2', ISNULL(txtOpNodeName, T2.mString))
			                ELSE ISNULL(txtOpNodeName, '')END AS txtMsg, 			
		                NULL AS DiaryKindStringId, 
		                CASE WHEN intFlags=768 THEN H.txtOp2NodeName ELSE NULL END AS OldValue, 
		                CASE WHEN intFlags=768 THEN H.txtOpNodeName ELSE NULL END AS NewValue
                    FROM tblHistory AS H
                        INNER JOIN(SELECT lintHistoryFlags, txtText FROM tblDict) AS D ON D.lintHistoryFlags=H.intFlags
                        LEFT JOIN tblNode AS N ON N.intNodeId=H.lintOpNodeId
                        LEFT JOIN tString AS T ON T.iStringId=30
                        LEFT JOIN tString AS T2 ON T2.iStringId=31
                    WHERE RemovedDate IS NULL

                    UNION ALL

                    SELECT 4 AS lintDiaryKindId, 
		                n.lintNodeId, 
		                n.dteDateTime AS dteDate, 
		                n.liPersonId, 
		                n.txtSubject, 
		                CAST(n.txtDesc as nvarchar(255)) AS txtMsg,
		                NULL AS DiaryKindStringId, 
		                NULL AS OldValue, 
		                NULL AS NewValue
                    FROM tblNotice n
                    WHERE RemovedDate IS NULL

                    UNION ALL

                    SELECT CASE WHEN amdoc.dteRemoved IS NOT NULL THEN 11 ELSE 6 END AS lintDiaryKindId, 
		                nd.lintNodeId, 
		                CreatedDate AS dteDate, 
		                amdoc.liCreatedPersonId AS liPersonId, 
		                DCT.txtText AS txtSubject, 
		                amdoc.IdNumber AS txtMsg,
		                NULL AS DiaryKindStringId, 
		                NULL AS OldValue, 
		                NULL AS NewValue
                    FROM tblDocument amdoc
                        INNER JOIN NodeDocument AS nd ON nd.AMDocumentId=amdoc.id
                        INNER JOIN tblDict AS DCT ON DCT.lintDocumentKindId=amdoc.lintDocumentKindId
                    WHERE RemovedDate IS NULL

                    UNION ALL

                    SELECT 7 AS lintDiaryKindId, 
		                lintNodeId, 
		                dteDate, 
		                liPersonId, 
		                txtSubject, 
		                P.txtProductName AS txtMsg, 
		                NULL AS DiaryKindStringId, 
		                NULL AS OldValue, 
		                NULL AS NewValue
                    FROM (SELECT lintComputerNodeId AS lintNodeId, 
				                lintProductId, 
				                Installed dteDate, 
				                (SELECT iPersonId FROM tPerson WHERE bPersonSystem=1) AS liPersonId, 
				                (SELECT txtText FROM tblDict WHERE lintInstallMsgId=0) AS txtSubject
                        FROM tblInstHist
                        where dteInstallDetected IS NOT NULL

                        UNION ALL

                        SELECT lintComputerNodeId AS lintNodeId, 
				                lintProductId, 
				                Installed dteDate, 
				                liInstalledPersonId AS liPersonId, 
				                (SELECT txtText FROM tblDict WHERE lintInstallMsgId=1) AS txtSubject
                        FROM tblInstHist
                        where dteInstalled IS NOT NULL

                        UNION ALL

                        SELECT lintComputerNodeId AS lintNodeId, 
				                lintProductId, 
				                Uninstalled dteDate, 
				                (SELECT iPersonId FROM tPerson WHERE bPersonSystem=1) AS liPersonId,
				                (SELECT txtText FROM tblDict WHERE lintInstallMsgId=2) AS txtSubject
                        FROM tblInstHist
                        where dteUninstallDetected IS NOT NULL

                        UNION ALL

                        SELECT lintComputerNodeId AS lintNodeId, 
				                lintProductId, 
				                Uninstalled dteDate,
				                liUninstalledPersonId AS liPersonId,
				                (SELECT txtText FROM tblDict WHERE lintInstallMsgId=3) AS txtSubject
                        FROM tblInstHist
                        where dteUninstalled IS NOT NULL
	                ) AS IH
                        INNER JOIN vProduct AS P ON P.intProductId=IH.lintProductId

                    UNION ALL

                    SELECT 9 AS lintDiaryKindId,
		                TN.NodeId AS lintNodeId, 
		                HDT.dHdTicket AS dteDate, 
		                TN.CreatedByPersonId AS liPersonId, 
		                HDT.sHdTicket+' ('+HDT.sHdTicketMessageTag+')' AS txtSubject, 
		                CONVERT(NVARCHAR(255), tAct.mActNotice) AS txtMsg,
		                NULL AS DiaryKindStringId, 
		                NULL AS OldValue, 
		                NULL AS NewValue
                    FROM tHdTicket AS HDT
                        JOIN TicketNode TN ON TN.TicketId=HDT.iHdTicketId AND TN.Removed IS NULL
                        LEFT JOIN tAct ON tAct.iActId=HDT.liHdTicketStartingActId
                    WHERE HDT.dHdTicketRemoved IS NULL

                    UNION ALL

                    /* pujceni veci */
                    SELECT 10 AS lintDiaryKindId, 
		                lintPersonNodeId AS lintNodeId, 
		                dteLended AS dteDate, 
		                liLendingPersonId, 
		                (select txtText from tblDict where lintLendSubjId=0) AS txtSubject, 
		                REPLACE(REPLACE((SELECT txtText FROM tblDict WHERE lintLendMsgId=0), '$1', d.txtText), '$2', CASE WHEN m.IdNumber IS NULL THEN '' ELSE m.IdNumber END) as txtMsg, 
		                NULL AS DiaryKindStringId, 
		                NULL AS OldValue, 
		                NULL AS NewValue
                    FROM MediaLend ml
                        inner join tblMedia as m on m.id=ml.MediaId
                        inner join tblDict as d on d.lintMediaTypeId=m.lintMediaTypeId
			   
                    UNION ALL

                    /* vraceni veci */
                    SELECT 10 AS lintDiaryKindId, 
		                lintPersonNodeId AS lintNodeId, 
		                dteReturned AS dteDate, 
		                liAcceptingPersonId, 
		                (select txtText from tblDict where lintLendSubjId=1) AS txtSubject, 
		                REPLACE(REPLACE((SELECT txtText FROM tblDict WHERE lintLendMsgId=1), '$1', d.txtText), '$2', CASE WHEN m.IdNumber IS NULL THEN '' ELSE m.IdNumber END) as txtMsg,
		                NULL AS DiaryKindStringId, 
		                NULL AS OldValue, 
		                NULL AS NewValue
                    FROM MediaLend ml
                        inner join tblMedia as m on m.id=ml.MediaId
                        inner join tblDict as d on d.lintMediaTypeId=m.lintMediaTypeId
                    WHERE dteReturned IS NOT NULL
		  
                    UNION ALL

                    --prideleni lic
                    select 12 AS lintDiaryKindId, 
		                DestNodeId, 
		                AssignedDate AS dteDate, 
		                AssignedPersonId, 
		                cast((select mString from tString where iStringId=25) as nvarchar(255)) AS txtSubject, 
		                replace(replace((select mString from tString where iStringId=18), '$1', lhia.LicInfo), '$2', lhia.ItemInfo) AS txtMsg,
		                NULL AS DiaryKindStringId, 
		                NULL AS OldValue, 
		                NULL AS NewValue
                    FROM LicHistItemAssign lhia
                    where lhia.DestNodeId is not null
          
                    UNION ALL

                    --odebrani lic
                    select 12 AS lintDiaryKindId, 
		                SrcNodeId, 
		                AssignedDate AS dteDate, 
		                AssignedPersonId, 
		                cast((select mString from tString where iStringId=26) as nvarchar(255)) AS txtSubject, 
		                replace(replace((select mString from tString where iStringId=19), '$1', lhia.LicInfo), '$2', lhia.ItemInfo) AS txtMsg,
		                NULL AS DiaryKindStringId, 
		                NULL AS OldValue, 
		                NULL AS NewValue
                    FROM LicHistItemAssign lhia
                    where lhia.SrcNodeId is not null
          
                    UNION ALL

                    --sam alert
                    select 13 AS lintDiaryKindId, 
		                sa.ComputerId, 
		                sa.SentDate AS dteDate, 
		                p.iPersonId, 
		                tit.mString AS txtSubject, 
		                replace(replace(replace(msg.mString, '$1', pr.txtProductName), '$2', sa.SequenceNum), '$3', sa.Recipients) AS txtMsg, 
		                NULL AS DiaryKindStringId, 
		                NULL AS OldValue, 
		                NULL AS NewValue
                    from SamAlert sa
                        join tPerson p on p.bPersonSystem=1
                        join tString tit on tit.iStringId=27
                        join tString msg on msg.iStringId=28
                        join vProduct pr on pr.intProductId=sa.ProductId
          
                    UNION ALL

                    -- Přidána vazba - směr BeginNode -> EndNode
                    select null AS lintDiaryKindId, 
		                nr.EndNodeId, 
		                nr.CreatedDate AS dteDate, 
		                nr.CreatedByPersonId AS liPersonId, 
		                '' AS txtSubject, 
		                replace(replace(s.mString, '$1', nrt.EndName), '$2', n.txtName) AS txtMsg, 
		                90 AS DiaryKindStringId, 
		                NULL AS OldValue,
		                NULL AS NewValue
                    FROM NodeRelation nr
                        join tString s on s.iStringId=91
                        join NodeRelationType nrt on nr.NodeRelationTypeId=nrt.id
                        join tblNode n on n.intNodeId=nr.BeginNodeId
          
                    UNION ALL

                    -- Přidána vazba - směr EndNode -> BeginNode
                    select null AS lintDiaryKindId, 
		                nr.BeginNodeId, 
		                nr.CreatedDate AS dteDate, 
		                nr.CreatedByPersonId AS liPersonId, 
		                '' AS txtSubject, 
		                replace(replace(s.mString, '$1', nrt.BeginName), '$2', n.txtName) AS txtMsg,
		                90 AS DiaryKindStringId, 
		                NULL AS OldValue, 
		                NULL AS NewValue
                    FROM NodeRelation nr
                        join tString s on s.iStringId=91
                        join NodeRelationType nrt on nr.NodeRelationTypeId=nrt.id
                        join tblNode n on n.intNodeId=nr.EndNodeId
          
                    UNION ALL

                    -- Odebrána vazba - směr BeginNode -> EndNode
                    select null AS lintDiaryKindId, 
		                nr.EndNodeId, 
		                nr.RemovedDate AS dteDate, 
		                nr.RemovedByPersonId AS liPersonId, 
		                '' AS txtSubject, 
		                replace(replace(s.mString, '$1', nrt.EndName), '$2', n.txtName) AS txtMsg,
		                90 AS DiaryKindStringId, 
		                NULL AS OldValue, 
		                NULL AS NewValue
                    FROM NodeRelation nr
                        join tString s on s.iStringId=92
                        join NodeRelationType nrt on nr.NodeRelationTypeId=nrt.id
                        join tblNode n on n.intNodeId=nr.BeginNodeId
                    WHERE nr.RemovedDate is not null
          
                    UNION ALL

                    -- Odebrána vazba - směr EndNode -> BeginNode
                    select null AS lintDiaryKindId, 
		                nr.BeginNodeId, 
		                nr.RemovedDate AS dteDate, 
		                nr.RemovedByPersonId AS liPersonId, 
		                '' AS txtSubject, 
		                replace(replace(s.mString, '$1', nrt.BeginName), '$2', n.txtName) AS txtMsg,
		                90 AS DiaryKindStringId, 
		                NULL AS OldValue, 
		                NULL AS NewValue
                    FROM NodeRelation nr
                        join tString s on s.iStringId=92
                        join NodeRelationType nrt on nr.NodeRelationTypeId=nrt.id
                        join tblNode n on n.intNodeId=nr.EndNodeId
                    WHERE nr.RemovedDate is not null

                    UNION ALL

                    -- object relation custom field changes
                    select
						null AS lintDiaryKindId,
						rel.NodeId,
						ch.ChangeDate AS dteDate,
						ch.PersonId AS liPersonId,
                        '' AS txtSubject,
                     REPLACE(
                     REPLACE(
                     REPLACE(
                     REPLACE(
                     REPLACE(
                     s.mString, 
                         '$1', c.sTitle),
                         '$2', rel.Name),
                         '$3', n2.txtName),
                         '$4', {GetRelationFieldValueSql("Old")}
                     ),
                     '$5', {GetRelationFieldValueSql("New")}
                     ) AS txtMsg,
						90 AS DiaryKindStringId,
                        {GetRelationFieldValueSql("Old")} AS OldValue,       
                        {GetRelationFieldValueSql("New")} AS NewValue       
                    FROM 
                     NodeRelationCustChange ch
                    JOIN tColumn c ON ch.ColumnId = c.iColumnId
                    JOIN NodeRelation nr ON ch.NodeRelationId = nr.id
                    JOIN NodeRelationType nrt ON nr.NodeRelationTypeId = nrt.id
                    CROSS APPLY (
                     SELECT nr.EndNodeId AS NodeId, nr.BeginNodeId as NodeId2, nrt.EndName AS Name
                     UNION ALL
                     SELECT nr.BeginNodeId AS NodeId, nr.EndNodeId as NodeId2, nrt.BeginName AS Name
                    ) rel
                    JOIN tblNode n ON n.intNodeId = rel.NodeId
                    JOIN tblNode n2 ON n2.intNodeId = rel.NodeId2
                    JOIN tString s ON s.iStringId = 137
                    CROSS JOIN tDb db
                    JOIN tPerson p ON iPersonId = @personId
                    JOIN tProperty pZone ON pZone.sProperty = N'DefaultTimeZone'
                    JOIN tString yesText ON yesText.iStringId = 62 
                    JOIN tString noText ON noText.iStringId = 63 

                ) AS D
                    LEFT JOIN tblDict AS DICT ON DICT.lintDiaryKindId=D.lintDiaryKindId
                    LEFT JOIN tString AS S ON S.iStringId=D.DiaryKindStringId
                    LEFT JOIN(SELECT TOP 1 RP.liRolePersonPersonId PersonId
                            FROM tRolePerson AS RP
                                JOIN tRole AS R ON RP.liRolePersonRoleId=R.iRoleId
                            WHERE RP.liRolePersonPersonId=@personId AND R.RoleBehaviorId=8)AmAdmin ON AmAdmin.PersonId=@personId
                    CROSS JOIN tblSystemSetting SS
                WHERE (AmAdmin.PersonId IS NOT NULL 
	                OR exists (SELECT TOP 1 1 
			                FROM tRolePerson AS RP 
			                JOIN tRole AS R ON RP.liRolePersonRoleId=R.iRoleId
			                cross join tblSystemSetting ss
			                WHERE RP.liRolePersonPersonId=@personId 
				                AND R.RoleBehaviorId in (10, 11, 12, 13, 14, 15) 
				                and (ss.bolNode_Rights=0 or exists (select 1 from vPersonNodeRight_Read r where r.liPersonId=@personId and r.liNodeId=D.lintNodeId))))
            ) AllRows 
            WHERE {prms.SqlFilter?.Sql ?? "1=1"}
            ORDER BY [date] DESC
            OFFSET {prms.Skip} ROWS FETCH NEXT {prms.Top + 1} ROWS ONLY";
    }
}
