/*
 * Maps the dbo.tSla table for Dapper and Dapper.Contrib, and gathers the SQL that reads, suggests,
 * picks, creates and soft-removes SLAs. Each data method opens a ConnectionScope and passes
 * scope.Transaction to its commands, so statements run inside whatever transaction that scope
 * holds. Localized lookups read the vSlaLoc view, which fills LocalizedSla and LocalizedSlaDesc,
 * while raw tSla reads leave those null unless aliased. The nested SLADeadlines asks dbo.fDeadline
 * for the reaction and deadline times counted from the current UTC time. Deadlines caches it, and
 * DetailDescription and ToString turn it into display text.
 */
using Dapper;
using Dapper.Contrib.Extensions;
using Mimerex.API.Utils;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Infrastructure.Data;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Mimerex.WebApp;
using Localization = Mimerex.WebApp.Resources.Localization;
using System.Text;
using Mimerex.WebApp.Models.Slas;

namespace Mimerex.WebApp.Models.Database
{
    /// <summary>
    /// Dapper.Contrib uses this table name for Insert and Get&lt;tSla&gt;.
    /// </summary>
    [Table("dbo.tSla")]
    public class tSla
    {
        /// <summary>
        /// Null means the SLA is active. RemoveOrRecover sets or clears it, and GetLowest and
        /// SuggestAllAsync keep only rows where it is null.
        /// </summary>
        public virtual DateTime? dSlaRemoved { get; set; }
        /// <summary>
        /// Dapper.Contrib treats this as a database-generated key, so Insert leaves it out of the
        /// column list.
        /// </summary>
        [Key]
        public virtual int iSlaId { get; set; }
        /// <summary>
        /// Opening-hours calendar passed to dbo.fDeadline, and loaded as tOpeningHours by
        /// SLADeadlines when not null.
        /// </summary>
        public virtual int? liOpeningHoursId { get; set; }
        public virtual string mSlaDesc { get; set; }
        public virtual string mSlaNotes { get; set; }
        /// <summary>
        /// Null means the SLA has no deadline: HasDeadline returns false, DeadlineTill stays null
        /// and ToString prints Localization.NoDeadline.
        /// </summary>
        public virtual double? nSlaDeadlineHours { get; set; }
        public virtual double? nSlaQuality { get; set; }
        public virtual double? nSlaReactionHours { get; set; }
        /// <summary>
        /// Copied into SLADeadlines.SlaPause when deadlines are computed.
        /// </summary>
        public virtual bool Pause { get; set; }
        public virtual string sSla { get; set; }
        public virtual string sSlaContract { get; set; }

        /// <summary>
        /// Not written by Insert. It is filled only by queries that return a LocalizedSla column
        /// (vSlaLoc, or the alias in SuggestAllAsync); otherwise it stays null.
        /// </summary>
        [Ignore]
        public string LocalizedSla { get; private set; }
        [Ignore]
        public string LocalizedSlaDesc { get; private set; }

        /// <summary>
        /// Cached SLADeadlines for this instance, rebuilt by the Deadlines getter.
        /// </summary>
        private SLADeadlines _Deadlines;
        [System.Text.Json.Serialization.JsonIgnore]
        [Newtonsoft.Json.JsonIgnore]
        [Ignore]
        public SLADeadlines Deadlines
        {
            get
            {
                // The cache is rebuilt only when empty or when iSlaId changed since it was built.
                // Edits to the hour or opening-hours fields do not refresh it, and the cached
                // times stay fixed at the moment of construction.
                if (_Deadlines == null || _Deadlines._SlaId != this.iSlaId)
                {
                    // Each construction costs a database query, plus a tOpeningHours load when
                    // liOpeningHoursId is set.
                    _Deadlines = new SLADeadlines(this);
                }
                return _Deadlines;
            }
        }

        [System.Text.Json.Serialization.JsonIgnore]
        [Newtonsoft.Json.JsonIgnore]
        [Ignore]
        public string DetailDescription
        {
            get
            {
                // Produces the deadlines text, a blank line, then the localized "SLADescription: "
                // label and LocalizedSlaDesc on its own line. The description is empty when this
                // instance was not read through a localized query.
                StringBuilder SB = new StringBuilder();
                SB.AppendLine(this.Deadlines.ToString());
                SB.AppendLine();
                SB.AppendLine(Localization.SLADescription + ": ");
                SB.AppendLine(this.LocalizedSlaDesc);
                return SB.ToString();
            }
        }

        /// <summary>
        /// Snapshot of the SLA's hour settings and their computed due times, taken once in the
        /// constructor; all setters are private.
        /// </summary>
        public class SLADeadlines
        {
            /// <summary>
            /// Reaction time
            /// </summary>
            public DateTime? FirstReaction { get; private set; }

            /// <summary>
            /// Deadline
            /// </summary>
            public DateTime? DeadlineTill { get; private set; }

            public bool SlaPause { get; private set; }

            /// <summary>
            /// Reaction hours
            /// </summary>
            public double? ReactionHours { get; private set; }

            /// <summary>
            /// Deadline hours
            /// </summary>
            public double? DeadlineHours { get; private set; }

            /// <summary>
            /// Internal so the outer Deadlines getter can tell which SLA this snapshot belongs to.
            /// </summary>
            internal int _SlaId;

            public tOpeningHours OpeningHours { get; private set; }

            public SLADeadlines(tSla SLA)
            {
                using (var scope = ConnectionScope.Get())
                {
                    // dbo.fDeadline receives the stored row's hours and opening hours, not the
                    // values on the passed object. Unsaved edits therefore do not affect the
                    // computed times.
                    string sql = @"
                        SELECT dbo.fDeadline(tSla.liOpeningHoursId, GETUTCDATE(), tSla.nSlaReactionHours) AS dtReaction,
							dbo.fDeadline(tSla.liOpeningHoursId, GETUTCDATE(), tSla.nSlaDeadlineHours) AS dtDeadline
						FROM tSla WHERE iSlaId = @SlaId";
                    // With no matching row, for example an unsaved SLA whose id is 0, the
                    // anonymous default supplies null fields so both times become null instead of
                    // failing.
                    dynamic result = scope.Connection.Query(sql, new { SlaId = SLA.iSlaId }, scope.Transaction).FirstOrDefault(new
                    {
                        dtReaction = (DateTime?)null,
                        dtDeadline = (DateTime?)null
                    });

                    // A time is kept only if the in-memory object also has the hours set. If
                    // nSlaReactionHours is null here but set in the database, FirstReaction is
                    // still null. Kept times are converted with ToUserLocal.
                    FirstReaction = (SLA.nSlaReactionHours.HasValue && result.dtReaction != null) ? ((DateTime)result.dtReaction).ToUserLocal() : (DateTime?)null;
                    DeadlineTill = (SLA.nSlaDeadlineHours.HasValue && result.dtDeadline != null) ? ((DateTime)result.dtDeadline).ToUserLocal() : (DateTime?)null;
                    SlaPause = SLA.Pause;
                    _SlaId = SLA.iSlaId;
                    ReactionHours = SLA.nSlaReactionHours;
                    DeadlineHours = SLA.nSlaDeadlineHours;
                    // Loaded by key with Dapper.Contrib inside the same scope and transaction. It
                    // is null when the SLA has no opening hours or the id has no row.
                    OpeningHours = (SLA.liOpeningHoursId != null) ? scope.Connection.Get<tOpeningHours>(SLA.liOpeningHoursId, scope.Transaction) : null;
                }
            }

            /// <summary>
            /// With opening hours "Mon-Fri", reaction 4 and no deadline, the result is
            /// "OpeningHours: Mon-Fri", then "ReactionHours: 4 HoursFromTicketCreation", then
            /// "DeadlineHours: NoDeadline", using the localized texts. Numbers use default double
            /// formatting, so 4.5 prints as 4.5 in the current culture. There is no trailing
            /// newline.
            /// </summary>
            public override string ToString()
            {
                StringBuilder SB = new StringBuilder();
                if (this.OpeningHours != null)
                {
                    SB.AppendLine($"{Localization.OpeningHours}: {OpeningHours.sOpeningHours}");
                }
                SB.Append(Localization.ReactionHours + ": ");
                if (this.ReactionHours.HasValue)
                {
                    SB.Append(this.ReactionHours);
                    SB.Append(" ");
                    SB.Append(Localization.HoursFromTicketCreation);
                }
                else
                {
                    SB.Append(Localization.NoDeadline);
                }
                SB.AppendLine();
                SB.Append(Localization.DeadlineHours + ": ");
                if (this.DeadlineHours.HasValue)
                {
                    SB.Append(this.DeadlineHours);
                    SB.Append(" ");
                    SB.Append(Localization.HoursFromTicketCreation);
                }
                else
                {
                    SB.Append(Localization.NoDeadline);
                }
                return SB.ToString();
            }
        }

        /// <summary>
        /// Checks only the in-memory value; the static overload checks the stored row.
        /// </summary>
        public bool HasDeadline()
        {
            return this.nSlaDeadlineHours != null;
        }

        public static bool HasDeadline(int id)
        {
            using (var scope = ConnectionScope.Get())
            {
                // Returns false both when the SLA id does not exist and when its deadline hours
                // are null.
                return scope.Connection.Query<dynamic>("select nSlaDeadlineHours from tSla where iSlaId = @id and nSlaDeadlineHours is not null", new { id }, scope.Transaction).FirstOrDefault() != null;
            }
        }

        /// <summary>
        /// Forwards to the static overload with this SLA's id. Both paths end in
        /// CustomColumns.UpdateValues on tSlaCust.
        /// </summary>
        public void SaveCustomColumns(IEnumerable<ColumnValueWithCustom> values)
        {
            tSla.SaveCustomColumns(this.iSlaId, values);
        }

        [Ignore]
        public CustomColumns CustomColumns
        {
            get
            {
                // A new CustomColumns bound to this id and the tSlaCust table is created on every
                // access.
                return new CustomColumns(this.iSlaId, "tSlaCust");
            }
        }

        public void SaveCustomColumns(IEnumerable<ColumnValue> values)
        {
            CustomColumns.UpdateValues(values);
        }

        /// <summary>
        /// Uses the localized fields, which are null unless this instance came from a localized
        /// query.
        /// </summary>
        public SuggestSlaModel GetSuggestModel()
        {
            return new SuggestSlaModel(this.iSlaId, this.LocalizedSla, this.LocalizedSlaDesc);
        }

        /// <summary>
        /// Uses the current person's locale. It returns null when the SLA has no vSlaLoc row in
        /// that locale, even though the SLA exists. Removed SLAs are not filtered out here.
        /// </summary>
        public static tSla Get(int id)
        {
            using (var scope = ConnectionScope.Get())
            {
                return scope.Connection.Query<tSla>(@"
                SELECT *
                FROM vSlaLoc
                WHERE iSlaId = @id AND SlaLocaleId = @iLocaleId", new
                {
                    id = id,
                    iLocaleId = PersonPrincipal.CurrentPerson.LocaleId()
                },
                    scope.Transaction).FirstOrDefault();
            }
        }

        /// <summary>
        /// Smallest id among SLAs not removed; null when every SLA is removed or the table is
        /// empty.
        /// </summary>
        public static tSla GetLowest()
        {
            using (var scope = ConnectionScope.Get())
            {
                return scope.Connection.Query<tSla>(@"
                SELECT TOP 1 * 
                FROM tSla 
                WHERE dSlaRemoved IS NULL
                ORDER BY iSlaId ASC", null,
                    scope.Transaction).FirstOrDefault();
            }
        }

        /// <summary>
        /// Reads tSla directly, so LocalizedSla and LocalizedSlaDesc stay null. Removed SLAs are
        /// returned too.
        /// </summary>
        public static tSla GetWithoutLoc(int id)
        {
            using (var scope = ConnectionScope.Get())
            {
                return scope.Connection.Query<tSla>(@"
                SELECT *
                FROM tSla
                WHERE iSlaId = @id",
                    new { id = id },
                    scope.Transaction).FirstOrDefault();
            }
        }

        /// <summary>
        /// Same as Get(id) but with an explicit locale id; SlaCalculator uses it to look up the
        /// computed SLA.
        /// </summary>
        public static tSla Get(int id, int lcid)
        {
            using (var scope = ConnectionScope.Get())
            {
                return scope.Connection.Query<tSla>(@"
                SELECT *
                FROM vSlaLoc
                WHERE iSlaId = @id AND SlaLocaleId = @iLocaleId", new
                {
                    id,
                    iLocaleId = lcid
                },
                    scope.Transaction).FirstOrDefault();
            }
        }

        /// <summary>
        /// Writes custom column values for any SLA id without loading the SLA.
        /// </summary>
        public static void SaveCustomColumns(int id, IEnumerable<ColumnValue> values)
        {
            new CustomColumns(id, "tSlaCust").UpdateValues(values);
        }

        /// <summary>
        /// Asynchronously retrieves all Service Level Agreements (SLAs) based on a search query.
        /// </summary>
        /// <param name="query">The search text to filter the SLAs by. Can be null to retrieve all available options.</param>
        /// <returns>A collection of SLAs (tSla) matching the specified query.</returns>
        public static async Task<IEnumerable<tSla>> SuggestAsync(int personId, string query, int? includeRequesterId, CancellationToken cancellationToken)
        {
            // Matches SLAs the person, or the optional requester, has access to. A null
            // includeRequesterId matches nothing, because "= NULL" is never true. DISTINCT
            // collapses several access rows for one SLA. The name filter is a case- and
            // accent-insensitive substring match; a null query returns every accessible SLA.
            using (var scope = ConnectionScope.Get())
            {
                return await scope.Connection.QueryAsync<tSla>(new CommandDefinition(@"
                    SELECT DISTINCT vSlaLoc.* 
                    FROM vSlaLoc
                        INNER JOIN vSlaAccess ON liSlaAccessSlaId=iSlaId
                    WHERE SlaLocaleId = @iLocaleId 
                        AND (liSlaAccessPersonId=@personId OR liSlaAccessPersonId=@includeRequesterId)
                        AND (@query IS NULL OR sSla like '%' + @query + '%' COLLATE Latin1_General_CI_AI)
                    ", new {
                        personId = personId,
                        includeRequesterId = includeRequesterId,
                        query = query,
                        iLocaleId = PersonPrincipal.CurrentPerson.LocaleId()
                    }, scope.Transaction, cancellationToken: cancellationToken));
            }
        }

        /// <summary>
        /// Returns active SLAs whose ids are not in the comma-separated list. Dapper expands slaIds
        /// into the NOT IN list. The aliases copy the raw name and description into the localized
        /// fields so results look like localized rows, and rows are sorted by that name.
        /// </summary>
        public static async Task<IEnumerable<tSla>> SuggestAllAsync(string ids, string query, CancellationToken cancellationToken)
        {
            var slaIds = ids.ToIntList(',');
            using (var scope = ConnectionScope.Get())
            {
                return await scope.Connection.QueryAsync<tSla>(new CommandDefinition(@"
select *, sSla as LocalizedSla, mSlaDesc as LocalizedSlaDesc from tSla
where dSlaRemoved is null and iSlaId not in @slaIds
and (@query IS NULL OR sSla like '%' + @query + '%' COLLATE Latin1_General_CI_AI)
order by LocalizedSla", new { 
                        slaIds = slaIds,
                        query = query
                    }, scope.Transaction, cancellationToken: cancellationToken));
            }
        }

        /// <summary>
        /// Suggests SLA options based on personId/sectionId tables.
        /// </summary>
        public static async Task<IEnumerable<tSla>> SuggestPersonSectionAsync(int? personId, int sectionId, string query, CancellationToken cancellationToken)
        {
            // With a person, only that person's access rows in the section count. Without one, any
            // access row for the section counts, and DISTINCT removes SLAs granted to several
            // people.
            using (var scope = ConnectionScope.Get())
            {
                if (personId != null)
                {
                    return await scope.Connection.QueryAsync<tSla>(new CommandDefinition(@"
                        SELECT vSlaLoc.* 
                        FROM vSlaLoc
	                        INNER JOIN vSlaAccess ON liSlaAccessSlaId=iSlaId 
                        WHERE SlaLocaleId = @iLocaleId 
                            AND liSlaAccessPersonId=@personId AND liSlaAccessHdSectionId = @sectionId
	                        AND (@query IS NULL OR sSla LIKE '%' + @query + '%' COLLATE Latin1_General_CI_AI)
                        ", new
                    {
                        personId = personId.Value,
                        sectionId = sectionId,
                        query = query,
                        iLocaleId = PersonPrincipal.CurrentPerson.LocaleId()
                    }, scope.Transaction, cancellationToken: cancellationToken));
                }

                return await scope.Connection.QueryAsync<tSla>(new CommandDefinition(@"
                        SELECT DISTINCT vSlaLoc.* 
                        FROM vSlaLoc
	                        INNER JOIN vSlaAccess ON liSlaAccessSlaId=iSlaId 
                        WHERE SlaLocaleId = @iLocaleId 
                            AND liSlaAccessHdSectionId = @sectionId
	                        AND (@query IS NULL OR sSla LIKE '%' + @query + '%' COLLATE Latin1_General_CI_AI)
                        ", new
                {                    
                    sectionId = sectionId,
                    query = query,
                    iLocaleId = PersonPrincipal.CurrentPerson.LocaleId()
                }, scope.Transaction, cancellationToken: cancellationToken));
            }
        }

        /// <summary>
        /// Priority 1 keeps currentSlaId when the person still has access to it in this section.
        /// Priority 2 is the SLA chosen by dbo.DefaultSlaId. The differing priority values stop
        /// UNION from merging the two rows, so ORDER BY plus FirstOrDefault picks the current SLA
        /// first. The LEFT JOIN keeps an SLA with null localized fields when it has no translation
        /// in the locale. SlaCalculator passes 0 here, leaving the choice to the second branch
        /// unless an access row names SLA id 0.
        /// </summary>
        public static tSla GetDefaultSla(int personId, int sectionId, int currentSlaId)
        {
            using (var scope = ConnectionScope.Get())
            {
                return scope.Connection.Query<tSla>($@"
                SELECT *
                FROM
                (
                    SELECT S.*, L.LocalizedSla, L.LocalizedSlaDesc, L.SlaLocaleId, 1 AS [priority]
                    FROM vSlaAccess SA
	                INNER JOIN tSla S ON S.iSlaId = SA.liSlaAccessSlaId
	                LEFT JOIN vSlaLoc L ON S.iSlaId = L.iSlaId AND L.SlaLocaleId = @localeId
                    WHERE SA.liSlaAccessSlaId = @currentSlaId 
                        AND SA.liSlaAccessPersonId = @personId AND SA.liSlaAccessHdSectionId = @sectionId

                    UNION
 
                    SELECT s.*, L.LocalizedSla, L.LocalizedSlaDesc, L.SlaLocaleId, 2 as [priority] 
                    from tSla s 
	                LEFT JOIN vSlaLoc L ON s.iSlaId = L.iSlaId AND L.SlaLocaleId = @localeId
                    where s.iSlaId=dbo.DefaultSlaId(@sectionId, @personId)
                ) AUX
                ORDER BY [priority]
                ",
                    new
                    {
                        personId = personId,
                        sectionId = sectionId,
                        currentSlaId = currentSlaId,
                        localeId = PersonPrincipal.CurrentPerson.LocaleId()
                    },
                scope.Transaction).FirstOrDefault();
            }
        }

        /// <summary>
        /// Asks dbo.fnGetSlaByImpactUrgency for an SLA id; a null result becomes 0. Example: the
        /// function returns null, slaId is 0, Get(0, locale) finds no row, and
        /// GetDefaultSla(personId, sectionId, 0) supplies the section default. It also falls back
        /// when the computed SLA lacks a row in the user's locale.
        /// </summary>
        public static tSla SlaCalculator(int personId, int sectionId, int impactColumnValueId, int urgencyColumnValueId)
        {
            int slaId = 0;
            using (var scope = ConnectionScope.Get())
            {
                slaId = scope.Connection.ExecuteScalar<int?>(@"select dbo.fnGetSlaByImpactUrgency(@impactColumnValueId, @urgencyColumnValueId, @sectionId, @personId)", new
                {
                    impactColumnValueId = impactColumnValueId,
                    urgencyColumnValueId = urgencyColumnValueId,
                    sectionId = sectionId,
                    personId = personId,
                }, scope.Transaction) ?? 0;
            }

            return tSla.Get(slaId, PersonPrincipal.CurrentPerson.LocaleId()) ?? tSla.GetDefaultSla(personId, sectionId, 0);
        }

        /// <summary>
        /// True when the section's new-ticket form, or the ticket type of the section, has an
        /// Impact or Urgency column of tHdTicket. If either column is missing or removed, its
        /// variable is NULL and drops out of the IN list. If both are missing, the result is false.
        /// </summary>
        public static bool IsImpactOrUrgencyOn(int sectionId)
        {
            using (var scope = ConnectionScope.Get())
            {
                dynamic result = scope.Connection.Query(@"
declare @ImpactId int = (SELECT iColumnId FROM tColumn WHERE sColumn = 'Impact' and sTable = 'tHdTicket' and Removed IS NULL)
declare @UrgencyId int = (SELECT iColumnId FROM tColumn WHERE sColumn = 'Urgency' and sTable = 'tHdTicket' and Removed IS NULL)

select id from NewTicketFormColumn where SectionId = @sectionId and ColumnId IN (@ImpactId, @UrgencyId)
union
select id from TicketTypeColumn where TicketTypeId = (SELECT TOP 1 TicketTypeId FROM tHdSection WHERE iHdSectionId = @sectionId)
	AND ColumnId IN (@ImpactId, @UrgencyId)
                    ", new
                {
                    sectionId = sectionId
                }, scope.Transaction).FirstOrDefault();

                return result != null;
            }
        }

        /// <summary>
        /// The insert, default alert rules and localization flags run inside one transaction begun
        /// on this scope. CommitTransaction is reached only if every earlier step succeeds.
        /// Changing the name or description from its old value marks the matching tLocalization
        /// rows as needing an update.
        /// </summary>
        public static void Create(Models.Slas.SlaEditModel model)
        {
            using (var scope = ConnectionScope.Get())
            {
                scope.BeginTransaction();
                scope.Connection.Insert((tSla)model, scope.Transaction);
                CreateDefaultRule(model.iSlaId);
                if(model.sSlaOld != model.sSla)
                {
                    scope.Connection.Execute("UPDATE tLocalization SET NeedsUpdate = 1 WHERE (sTable = 'tSla' AND sAttribute = 'sSla' and iRecordId= @slaId)",
                        new { slaId = model.iSlaId },
                        scope.Transaction);
                }
                if(model.mSlaDescOld != model.mSlaDesc)
                {
                    scope.Connection.Execute("UPDATE tLocalization SET NeedsUpdate = 1 WHERE (sTable = 'tSla' AND sAttribute = 'mSlaDesc' and iRecordId= @slaId)",
                        new { slaId = model.iSlaId },
                        scope.Transaction);
                }
                scope.CommitTransaction();
            }
        }

        /// <summary>
        /// An empty id list returns without touching the database. When modelSlaId is positive,
        /// tickets and SLA rights on the listed SLAs move to that SLA before the listed ones are
        /// removed or recovered; this happens in both modes. No transaction is begun here.
        /// </summary>
        public static void RemoveOrRecover(string ids, bool removeSla, int modelSlaId)
        {
            var slaIds = ids.ToIntList(',');
            if (slaIds.Count() == 0)
            {
                return;
            }

            using (var scope = ConnectionScope.Get())
            {
                if (modelSlaId > 0)
                {
                    scope.Connection.Execute("UPDATE tHdTicket SET liHdTicketSlaId = @target WHERE liHdTicketSlaId IN @slaIds",
                        new { target = modelSlaId, slaIds = slaIds }, scope.Transaction);

                    scope.Connection.Execute("UPDATE tSlaRights SET liSlaRightsSlaId = @target WHERE liSlaRightsSlaId IN @slaIds",
                        new { target = modelSlaId, slaIds = slaIds }, scope.Transaction);
                }

                // Removal stamps the current UTC time; recovery clears the stamp back to null.
                scope.Connection.Execute(@"UPDATE tSla SET dSlaRemoved = (CASE WHEN @remove = 1 THEN GETUTCDATE() ELSE NULL END) WHERE iSlaId IN @slaIds",
                    new { remove = removeSla, slaIds = slaIds }, scope.Transaction);
            }
        }

        /// <summary>
        /// Alerts that point at the rules are detached, and the rules' receivers deleted, before
        /// the rules themselves are deleted. An empty list does nothing.
        /// </summary>
        public static void RemoveRule(string ids)
        {
            var ruleIds = ids.ToIntList(',');
            if (ruleIds.Count() == 0)
            {
                return;
            }
            using (var scope = ConnectionScope.Get())
            {
                scope.Connection.Execute(@"update tSlaAlert set liSlaAlertRuleId = null where liSlaAlertRuleId in @ruleIds",
                    new { ruleIds = ruleIds }, scope.Transaction);
                scope.Connection.Execute(@"delete from SlaAlertRuleReceiver where SlaAlertRuleId in @ruleIds",
                    new { ruleIds = ruleIds }, scope.Transaction);
                scope.Connection.Execute(@"delete from tSlaAlertRule where id in @ruleIds",
                    new { ruleIds = ruleIds }, scope.Transaction);
            }
        }

        /// <summary>
        /// Inserts six alert rules for the SLA, one pair for each of the deadline, first-reaction
        /// and internal-target expiry columns. Each pair is an expiry of 0 hours at severity 1 and
        /// 8 hours at severity 3, with email sending off. Each insert leaves the other two expiry
        /// columns unset.
        /// </summary>
        public static void CreateDefaultRule(int slaId)
        {
            using (var scope = ConnectionScope.Get())
            {
                // deadline = 0, 8, 1, 3
                scope.Connection.Execute(@"INSERT INTO tSlaAlertRule (liSlaId, fDeadlineExpireHours, TicketAlertSeverityId, SendByEmail)
VALUES(@slaId, 0, 1, 0), (@slaId, 8, 3, 0)", new
                {
                    slaId = slaId
                }, scope.Transaction);
                // reaction = 0, 8, 1, 3
                scope.Connection.Execute(@"INSERT INTO tSlaAlertRule (liSlaId, FirstReactionExpireHours, TicketAlertSeverityId, SendByEmail)
VALUES(@slaId, 0, 1, 0), (@slaId, 8, 3, 0)", new
                {
                    slaId = slaId
                }, scope.Transaction);
                // internal = 0, 8, 1, 3
                scope.Connection.Execute(@"INSERT INTO tSlaAlertRule (liSlaId, InternalTargetExpireHours, TicketAlertSeverityId, SendByEmail)
VALUES(@slaId, 0, 1, 0), (@slaId, 8, 3, 0)", new
                {
                    slaId = slaId
                }, scope.Transaction);
            }
        }

        /// <summary>
        /// Returns the raw stored name, not LocalizedSla.
        /// </summary>
        public override string ToString()
        {
            return this.sSla;
        }
    }
}
