/*
 * Maps the dbo.tHdSection service row for Dapper and Dapper.Contrib, adds display helpers for
 * tiles and localized texts, and gathers the static queries the web app runs about services. Most
 * reads open ConnectionScope.Get() and query the localized view vHdSectionLoc filtered by the
 * current person's locale, so rows loaded that way carry the Localized* values, while rows read
 * from tHdSection itself leave them null. The new-ticket form is built from AllColumnsForUser,
 * ReguiredColumnsSetInEditor and AllColumnsOthers, combined with the required-column rules of
 * TicketType. CreateOrUpdate and RemoveOrRecoverSection begin and commit their own transaction and
 * write notifications, asset classes, mail subscriptions, names and custom columns in a fixed
 * order. The computed tile colors share one cached hex string.
 */
using Dapper;
using Dapper.Contrib.Extensions;
using Mimerex.API.Common.Model.Database;
using Mimerex.API.Utils;
using Mimerex.Global;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Infrastructure.Data;
using Mimerex.WebApp.Models;
using Mimerex.WebApp.Models.Admin.FormEditor;
using Mimerex.WebApp.Resources;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Data;
using System.Globalization;
using System.Linq;
using Mimerex.API.Internal;

namespace Mimerex.WebApp.Models.Database
{
    /// <summary>
    /// Dapper.Contrib uses this table name for Get, Insert, Update and Delete; the Query calls
    /// below name their tables and views in their own SQL.
    /// </summary>
    [Table("dbo.tHdSection")]
    public class tHdSection
    {
        public const int DefaultTileColor = 11957002;

        public virtual bool bHdSectionDefault { get; set; }
        /// <summary>
        /// Folder services are left out by the suggest queries that test bHdSectionFolder = 0
        /// unless folders are asked for.
        /// </summary>
        public virtual bool bHdSectionFolder { get; set; }
        public virtual bool bHdSectionHdTicketUserRead { get; set; }
        public virtual bool bHdSectionImapSsl { get; set; }
        public virtual bool bHdSectionMessageMarkRead { get; set; }
        public virtual bool bHdSectionMessageReadOnlyUnread { get; set; }
        public virtual bool bHdSectionMessageRemove { get; set; }
        public virtual bool CreateNewFollowingRequest { get; set; }
        public virtual int? CreateNewFollowingRequestToSection { get; set; }
        public virtual string CustomFeedbackUrl { get; set; }
        public virtual int? DefaultLanguageId { get; set; }
        public virtual int? DefaultTicketTemplateId { get; set; }
        public virtual string DefaultTimeZone { get; set; }
        public virtual string DescriptionFieldName { get; set; }
        public virtual string DescriptionHtml { get; set; }
        /// <summary>
        /// Removal is a soft delete: a non-null date marks the service removed, most queries here
        /// keep only rows where it is NULL, and RemoveOrRecoverSection sets or clears it.
        /// </summary>
        public virtual DateTime? dHdSectionRemoved { get; set; }
        public virtual string EwsClientId { get; set; }
        public virtual string EwsClientSecret { get; set; }
        public virtual string EwsServerName { get; set; }
        public virtual string EwsTenantId { get; set; }
        public virtual bool ForceUseSolverLicense { get; set; }
        public virtual bool GraphChangeNotificationEnabled { get; set; }
        public virtual bool GuestCanSeeTickets { get; set; }
        /// <summary>
        /// The home page service and its direct children are left out of template, knowledge-base
        /// and link-free suggestions.
        /// </summary>
        public virtual bool HomePage { get; set; }
        public virtual string IconName { get; set; }
        /// <summary>
        /// ExplicitKey tells Dapper.Contrib that the caller supplies the id rather than the
        /// database, so Get&lt;tHdSection&gt;(id) looks rows up by it and Insert writes it as
        /// given.
        /// </summary>
        [ExplicitKey]
        public virtual int iHdSectionId { get; set; }
        public virtual int? ImapPort { get; set; }
        public virtual string Keywords { get; set; }
        public virtual string KnowledgeSharepointFolders { get; set; }
        public virtual int LibraryIconId { get; set; }
        /// <summary>
        /// Parent service in the tree; NULL marks a root, which GetChildSections(null) lists.
        /// </summary>
        public virtual int? liHdSectionParentHdSectionId { get; set; }
        public virtual int MailServerConnectionTypeId { get; set; }
        public virtual string mHdSectionDesc { get; set; }
        /// <summary>
        /// Primary sort key in tree listings, with the localized name as the tie-breaker.
        /// </summary>
        public virtual double? nHdSectionOrder { get; set; }
        public virtual double? nHdSectionUserReopenDays { get; set; }
        public virtual string ObjectsFieldName { get; set; }
        public virtual string sHdSection { get; set; }
        public virtual string sHdSectionEmail { get; set; }
        public virtual string sHdSectionHdTicketCustomWorkflowUrl { get; set; }
        public virtual string sHdSectionImapServer { get; set; }
        public virtual string sHdSectionMailboxLogin { get; set; }
        public virtual string sHdSectionMailboxPassword { get; set; }
        public virtual string sHdSectionMessageFolder { get; set; }
        public virtual string sHdSectionMessageTagPrefix { get; set; }
        public virtual string sHdSectionMessageTagSuffix { get; set; }
        public virtual string sHdSectionNewHdTicketUrl { get; set; }
        public virtual string sHdSectionPhone { get; set; }
        public virtual string sHdSectionShort { get; set; }
        public virtual string sHdSectionUserShowFields { get; set; }
        public virtual bool ShowInServiceCatalog { get; set; }
        public virtual int SlaRightsSectionId { get; set; }
        /// <summary>
        /// When set, the service points at another service; CreateOrUpdate then skips message tags
        /// and custom columns, and SuggestForRights and link-free suggestions exclude such rows.
        /// </summary>
        public virtual int? TargetHdSectionId { get; set; }
        public virtual string TicketNameTemplate { get; set; }
        public virtual int TicketTypeId { get; set; }
        public virtual int? TileColor { get; set; }
        public virtual int TileType { get; set; }
        public virtual bool UseDescriptionFieldName { get; set; }
        public virtual bool UseFeedback { get; set; }
        public virtual bool UserManagerCanReadTickets { get; set; }
        [API.Utils.Ignore]
        public bool HasChildSections { get; set; }

        [API.Utils.Ignore]
        public CustomColumns CustomColumns => new CustomColumns(iHdSectionId, "tHdSectionCust");

        public void SaveCustomColumns(IEnumerable<ColumnValue> values)
        {
            // Works on a fresh helper for the current iHdSectionId, so the id must already be set.
            CustomColumns.UpdateValues(values);
        }

        /// <summary>
        /// Lazy cache for Type; when the lookup finds no ticket type it stays null and the query
        /// runs again on the next read.
        /// </summary>
        private TicketType _type;

        [API.Utils.Ignore]
        public TicketType Type
        {
            get
            {
                if (_type == null)
                {
                    _type = GetType(iHdSectionId);
                }

                return _type;
            }
        }

        [API.Utils.Ignore]
        public string sHdSectionNonLocalized { get; set; }

        /// <summary>
        /// Returns the service name in the service's own language: DefaultLanguageId when set, else
        /// the database default locale, looked up in vHdSectionLoc. SingleOrDefault gives null when
        /// that locale has no row and throws if the view yields more than one.
        /// </summary>
        public string SectionInSectionLanguage()
        {
            using (var scope = ConnectionScope.Get())
            {

                return scope.Connection.Query<string>(@"
                    select
	                    LocalizedSection
                    from vHdSectionLoc where iHdSectionId=@id and iHdSectionLocaleId=@sectionLocaleId", 
                    new { id = iHdSectionId, sectionLocaleId = DefaultLanguageId ?? tLocale.GetDefaultDbLocaleId() },
                    scope.Transaction
                ).SingleOrDefault();
            }
        }

        /// <summary>
        /// Tags each new-ticket form column with its source: User for form-configured,
        /// type-required and default columns, SLA for the SLA column added as a fallback, Others
        /// for the type's remaining columns. The methods in this class never assign System.
        /// </summary>
        public enum FormColumnType
        {
            User = 0,
            SLA = 1,
            System = 2,
            Others = 3
        }

        public enum TileTypes
        {
            Tile = 0,
            Banner = 1,
        }


        [API.Utils.Ignore]
        public TileTypes TileTypeEnum => (TileTypes)TileType;

        /// <summary>
        /// Hex color cache shared by TileColorHexaString, TileDarkerColorHexaString and DarkColor;
        /// once set it is never recomputed, so a later change to TileColor is not seen on this
        /// instance.
        /// </summary>
        private string _color;
        [API.Utils.Ignore]
        public string TileColorHexaString
        {
            get
            {
                if (_color != null)
                    return _color;

                // The conversion from the nullable TileColor is left to
                // StringExtensions.GetTileColorHexaString, and its result is stored for the other
                // two color properties.
                _color = StringExtensions.GetTileColorHexaString(TileColor);
                return _color;
            }
        }

        [API.Utils.Ignore]
        public string TileDarkerColorHexaString
        {
            get
            {
                // Fills the shared cache through TileColorHexaString when this getter is read
                // first.
                if (_color == null)
                    _color = TileColorHexaString;

                // Reads characters 0 to 5 as red, green and blue hex pairs, so the cached string
                // must start with six hex digits.
                string h = "" + _color[0] + _color[1];
                int r = Int32.Parse(h, System.Globalization.NumberStyles.HexNumber);
                // Each channel loses its value divided by 2.5, truncated, keeping about 60
                // percent: for C86432, red 200 becomes 120, green 100 becomes 60 and blue 50
                // becomes 30.
                r = r - (int)(r / 2.5);

                h = "" + _color[2] + _color[3];
                int g = Int32.Parse(h, System.Globalization.NumberStyles.HexNumber);
                g = g - (int)(g / 2.5);

                h = "" + _color[4] + _color[5];
                int b = Int32.Parse(h, System.Globalization.NumberStyles.HexNumber);
                b = b - (int)(b / 2.5);

                // X2 pads each channel to two upper-case digits, so the example gives 783C1E as a
                // bare six-digit string.
                var result = r.ToString("X2") + g.ToString("X2") + b.ToString("X2");
                return result;
            }
        }

        [API.Utils.Ignore]
        public bool DarkColor
        {
            get
            {
                if (_color == null)
                    _color = TileColorHexaString;

                // Parses the same three pairs as the darker color, from the shared cache.
                string h = "" + _color[0] + _color[1];
                int r = Int32.Parse(h, System.Globalization.NumberStyles.HexNumber);

                h = "" + _color[2] + _color[3];
                int g = Int32.Parse(h, System.Globalization.NumberStyles.HexNumber);

                h = "" + _color[4] + _color[5];
                int b = Int32.Parse(h, System.Globalization.NumberStyles.HexNumber);

                // Weighted brightness with 0.3, 0.59 and 0.11 per channel: FFFFFF scores 255 and
                // returns true, while C86432 scores 60 + 59 + 5.5 = 124.5 and returns false, so
                // true marks a light tile.
                double result = r * 0.3 + g * 0.59 + b * 0.11;
                if (result > 200)
                    return true;

                return false;
            }
        }

        [API.Utils.Ignore]
        public string sHdSectionShortShortend
        {
            get
            {
                // Cuts the localized short name to 36 characters plus an ellipsis, so a
                // 40-character name comes back as 39 characters; a null or empty name gives an
                // empty string.
                if (String.IsNullOrEmpty(LocalizedSectionShort))
                    return "";
                else if (LocalizedSectionShort.Length > 36)
                {
                    return LocalizedSectionShort.Substring(0, 36) + "...";
                }
                return LocalizedSectionShort;
            }

        }

        [API.Utils.Ignore]
        public string mHdSectionDescShortend
        {
            get
            {
                // Trims the localized description so that it and the localized short name share a
                // budget of 75 characters; a null or empty description gives an empty string.
                if (String.IsNullOrEmpty(LocalizedSectionDesc))
                    return "";
                else if (LocalizedSectionShort.Length > 75)
                {
                    // When the short name alone is over 75 characters, the description is cut to
                    // 20 characters plus an ellipsis.
                    if (LocalizedSectionDesc.Length > 20)
                    {
                        return LocalizedSectionDesc.Substring(0, 20) + "...";
                    }
                    return LocalizedSectionDesc;
                }
                else if (LocalizedSectionDesc.Length + LocalizedSectionShort.Length > 75)
                    return LocalizedSectionDesc.Substring(0, 75 - LocalizedSectionShort.Length) + "...";
                return LocalizedSectionDesc;
            }

        }

        [API.Utils.Ignore]
        public string TimeZoneWithFallback
        {
            get
            {
                // Returns the service's own time zone; when it is empty, the database supplies
                // one, falling back to the DefaultTimeZone value in tProperty.
                var timezone = DefaultTimeZone;
                if (String.IsNullOrEmpty(DefaultTimeZone))
                {
                    using (var scope = ConnectionScope.Get())
                    {

                        timezone = scope.Connection.Query<string>(@"
                            select
	                            case when DefaultTimeZone is null 
		                            then (select sPropertyValue from tProperty where sProperty='DefaultTimeZone') 
		                            else DefaultTimeZone
	                            end TimeZone
                            from tHdSection where iHdSectionId=@id", new { id = iHdSectionId }, scope.Transaction).SingleOrDefault();
                        // Stores the answer in DefaultTimeZone so later reads skip the query; if
                        // the database has none either, the value stays null and the query runs
                        // again next time.
                        DefaultTimeZone = timezone;
                    }
                }

                return timezone;
            }
            // Setting writes straight to the stored DefaultTimeZone column.
            set => DefaultTimeZone = value;
        }

        [API.Utils.Ignore]
        public string LocalizedSection { get; set; }

        [API.Utils.Ignore]
        public string LocalizedSectionShort { get; private set; }

        [API.Utils.Ignore]
        public string LocalizedSectionDesc { get; private set; }

        [API.Utils.Ignore]
        public string LocalizedSectionDescriptionHtml { get; private set; }

        public DateTime ConvertUtcDateToLocal(DateTime date)
        {
            try
            {
                // The zone id comes from TimeZoneWithFallback, which may query the database; an id
                // the system does not know makes FindSystemTimeZoneById throw
                // TimeZoneNotFoundException.
                TimeZoneInfo tzi = TimeZoneInfo.FindSystemTimeZoneById(TimeZoneWithFallback);
                return TimeZoneInfo.ConvertTimeFromUtc(date, tzi);
            }
            catch (TimeZoneNotFoundException)
            {
                // An unknown zone returns the date unchanged, still in UTC.
                return date;
            }
        }

        /// <summary>
        /// Culture for the section's texts: DefaultLanguageId is used only when it is one of the
        /// six listed culture identifiers (LCIDs) passed to CultureInfo.GetCultureInfo. Any other
        /// value, or no value, falls back to the database default culture.
        /// </summary>
        public CultureInfo SectionLanguage()
        {
            if (!DefaultLanguageId.HasValue)
            {
                return tLocale.GetDefaultDbCultureInfo();
            }
            else
            {
                return DefaultLanguageId.GetValueOrDefault() switch
                {
                    1029 or 1031 or 1033 or 1045 or 1051 or 1038 => CultureInfo.GetCultureInfo(DefaultLanguageId.Value),
                    _ => tLocale.GetDefaultDbCultureInfo(),
                };
            }
        }

        /// <summary>
        /// Packs the section into the model used by service suggestions. With localized true the
        /// name, description and HTML come from the Localized* fields, so the row must come from
        /// vHdSectionLoc; false uses the stored fields. The icon URL carries the icon cache
        /// version, and an empty new-ticket URL becomes null instead of a resolved content path.
        /// </summary>
        public SuggestSectionModel GetSuggestModel(bool localized = true)
        {
            return new SuggestSectionModel(iHdSectionId, localized ? LocalizedSection : sHdSection, localized ? LocalizedSectionDesc : mHdSectionDesc, localized ? LocalizedSectionDescriptionHtml : DescriptionHtml, (int?)TileType, TileColorHexaString,
                UrlHelper.Action("Icon", "Section", new { id = LibraryIconId, version = CacheParams.SectionIcons.Value }), string.IsNullOrEmpty(sHdSectionNewHdTicketUrl) ? null : UrlHelper.Content(sHdSectionNewHdTicketUrl),
                TargetHdSectionId, DefaultTicketTemplateId);
        }

        public IEnumerable<object> GetNewTicketTypeColumns()
        {
            // Builds the form columns for this section: configured and type-required columns
            // first, then the type's remaining columns.
            var type = TicketType.GetTicketTypeBySectionId(iHdSectionId);
            var cols = AllColumnsForUser(iHdSectionId, type.id);
            var requiredCols = type.RequiredColumns(TicketStateBehavior.BehaviorId.Create);
            var requiredColumnsSetInEditor = ReguiredColumnsSetInEditor(iHdSectionId);

            var columns = new List<NewTicketFormColumnExtended>();

            foreach (var col in cols)
            {
                // Skips columns whose name is in NewTicketFormColumnExtended.UniqueColumnsName;
                // the static NewTicketTypeColumns keeps them.
                if (!NewTicketFormColumnExtended.UniqueColumnsName.Contains(col.sColumn))
                {
                    // A column is required when the ticket type demands it for the Create
                    // behavior, when the form editor marks it required, or when it is the SLA
                    // column liHdTicketSlaId; a missing Order counts as 0.
                    columns.Add(new NewTicketFormColumnExtended
                    {
                        DbColumn = col,
                        Required = requiredCols.Any(reqCol => col.iColumnId == reqCol.iColumnId) || requiredColumnsSetInEditor.Any(reqCol => col.iColumnId == reqCol.iColumnId) || col.sColumn == "liHdTicketSlaId",
                        ColumnType = FormColumnType.User,
                        Order = col.Order ?? 0,
                        ColumnId = col.iColumnId,
                        Column = col.Column
                    });
                }
            }
            // Passes the ids already on the form, so the type's other columns come back without
            // duplicates, all optional and tagged Others.
            var otherColumns = AllColumnsOthers(columns.Select(x => x.ColumnId), type.id);
            foreach (var col in otherColumns)
            {
                columns.Add(new NewTicketFormColumnExtended
                {
                    DbColumn = col,
                    Required = false,
                    ColumnType = FormColumnType.Others,
                    Order = col.Order ?? 0,
                    ColumnId = col.iColumnId,
                    Column = col.Column
                });
            }

            // Sorts by form Order, then by the column's own nOrder to settle ties, such as the
            // Others columns that default to 0. The result is a deferred LINQ query over the built
            // list.
            return  columns
                .OrderBy(x => x.Order)
                .ThenBy(x => x.DbColumn.nOrder);
        }

        /// <summary>
        /// Looks up an active service by its stored name in tHdSection, not the localized view, so
        /// the Localized* fields stay null; TOP 1 picks a single row when names repeat.
        /// </summary>
        public static tHdSection GetByName(string sectionName)
        {
            using (var scope = ConnectionScope.Get())
            {
                return scope.Connection.Query<tHdSection>(@"SELECT TOP 1 * FROM tHdSection WHERE sHdSection = @HdSection AND dHdSectionRemoved IS NULL",
                    new { HdSection = sectionName }, scope.Transaction).FirstOrDefault();
            }
        }

        /// <summary>
        /// Returns the service flagged as default without filtering out removed rows; null when
        /// none is flagged.
        /// </summary>
        public static tHdSection Default()
        {
            using (var scope = ConnectionScope.Get())
            {
                return scope.Connection.Query<tHdSection>(@"SELECT * FROM tHdSection where bHdSectionDefault=@def",
                    new { def = true }, scope.Transaction).FirstOrDefault();
            }
        }

        /// <summary>
        /// Loads one service in the current person's locale, with HasChildSections computed in SQL.
        /// With includeRemoved false, both the service and the counted children must be unremoved;
        /// true drops both filters. Returns null when the id has no row in that locale.
        /// </summary>
        public static tHdSection Get(int id, bool includeRemoved = false)
        {
            using (var scope = ConnectionScope.Get())
            {
                // The bool only picks fixed SQL fragments spliced into the text; the id and the
                // locale stay as parameters.
                return scope.Connection.Query<tHdSection>($@"
                        SELECT *, case when exists(select top 1 1 from tHdSection where liHdSectionParentHdSectionId = @id {(includeRemoved ? "" : "and dHdSectionRemoved IS NULL")}) 
	                    then 1 else 0 end as HasChildSections
                        FROM vHdSectionLoc 
                        WHERE {(includeRemoved ? "" : "dHdSectionRemoved IS NULL and")} iHdSectionLocaleId = @LocaleId and iHdSectionId = @id
                        ORDER BY nHdSectionOrder, LocalizedSection", 
                        new { LocaleId = PersonPrincipal.CurrentPerson.LocaleId(), id = id }, scope.Transaction).FirstOrDefault();
            }
        }

        /// <summary>
        /// Static variant keyed by section id; an id of 0 or less returns an empty list without a
        /// query. Unlike GetNewTicketTypeColumns, it keeps unique columns, adds default fields and
        /// the SLA column when needed, and sorts by Order only.
        /// </summary>
        public static IEnumerable<NewTicketFormColumnExtended> NewTicketTypeColumns(int iHdSectionId)
        {
            if (iHdSectionId > 0)
            {
                var type = TicketType.GetTicketTypeBySectionId(iHdSectionId);
                var cols = AllColumnsForUser(iHdSectionId, type.id);
                var requiredCols = type.RequiredColumns(TicketStateBehavior.BehaviorId.Create);
                var requiredColumnsSetInEditor = ReguiredColumnsSetInEditor(iHdSectionId);

                var columns = new List<NewTicketFormColumnExtended>();
                foreach (var col in cols)
                {
                    columns.Add(new NewTicketFormColumnExtended
                    {
                        DbColumn = col,
                        Required = requiredCols.Any(reqCol => col.iColumnId == reqCol.iColumnId) || requiredColumnsSetInEditor.Any(reqCol => col.iColumnId == reqCol.iColumnId) || col.sColumn == "liHdTicketSlaId",
                        ColumnType = FormColumnType.User,
                        Order = col.Order ?? 0,
                        ColumnId = col.iColumnId,
                        Column = col.Column
                    });
                }

                // Adds the default fields when the form has no columns or none at position 0:
                // requested-for person, ticket name, description and attachments, at positions 0
                // to 3 when the column has no stored Order. A form whose first column sits at 1
                // also gets them, since only Order is tested.
                if (columns.Count == 0 || !columns.Any(x => x.Order == 0))
                {
                    var col = tColumn.GetByTableName("RequestedForPersonId", "tHdTicket");
                    columns.Add(new NewTicketFormColumnExtended
                    {
                        DbColumn = col,
                        Required = false,
                        ColumnType = FormColumnType.User,
                        Order = col.Order ?? 0,
                        ColumnId = col.iColumnId,
                        Column = col.Column
                    });
                    // Of the default fields, only the ticket name is marked required.
                    col = tColumn.GetByTableName("sHdTicket", "tHdTicket");
                    columns.Add(new NewTicketFormColumnExtended
                    {
                        DbColumn = col,
                        Required = true,
                        ColumnType = FormColumnType.User,
                        Order = col.Order ?? 1,
                        ColumnId = col.iColumnId,
                        Column = col.Column
                    });
                    // Description and attachments take positions 2 and 3 when tColumn stores no
                    // Order for them.
                    col = tColumn.GetByTableName("@Description", "tHdTicket");
                    columns.Add(new NewTicketFormColumnExtended
                    {
                        DbColumn = col,
                        Required = false,
                        ColumnType = FormColumnType.User,
                        Order = col.Order ?? 2,
                        ColumnId = col.iColumnId,
                        Column = col.Column
                    });
                    col = tColumn.GetByTableName("@Attachments", "tHdTicket");
                    columns.Add(new NewTicketFormColumnExtended
                    {
                        DbColumn = col,
                        Required = false,
                        ColumnType = FormColumnType.User,
                        Order = col.Order ?? 3,
                        ColumnId = col.iColumnId,
                        Column = col.Column
                    });
                }
                // The SLA column is added, required and tagged SLA, only when neither the form nor
                // the defaults already contain it.
                if (!columns.Any(x => x.DbColumn.sColumn == "liHdTicketSlaId"))
                {
                    var col = tColumn.GetByTableName("liHdTicketSlaId", "tHdTicket");
                    columns.Add(new NewTicketFormColumnExtended
                    {
                        DbColumn = col,
                        Required = true,
                        ColumnType = FormColumnType.SLA,
                        Order = col.Order ?? 0,
                        ColumnId = col.iColumnId,
                        Column = col.Column
                    });
                }

                // Every id added so far, defaults and SLA included, is kept out of the type's
                // other columns.
                var otherColumns = AllColumnsOthers(columns.Select(x => x.ColumnId), type.id);
                foreach (var col in otherColumns)
                {
                    columns.Add(new NewTicketFormColumnExtended
                    {
                        DbColumn = col,
                        Required = false,
                        ColumnType = FormColumnType.Others,
                        Order = col.Order ?? 0,
                        ColumnId = col.iColumnId,
                        Column = col.Column
                    });
                }

                // Sorts only on Order; LINQ OrderBy is stable, so ties keep the order in which
                // columns were added.
                return columns.OrderBy(x => x.Order);
            }
            return new List<NewTicketFormColumnExtended>();
        }

        /// <summary>
        /// Returns the union of two sets in the current locale. The first holds the columns
        /// configured on the section's form, with their form Order and Column. The second holds
        /// columns required on the transition form of the type's Create state and not already on
        /// the form; it gets Column 0 and an Order after the form: the largest configured Order (3
        /// if none) plus the column's nOrder, so largest Order 5 and nOrder 2 give 7.
        /// </summary>
        public static IEnumerable<tColumn> AllColumnsForUser(int sectionId, int typeId)
        {
            using (var scope = ConnectionScope.Get())
            {
                return scope.Connection.Query<tColumn>(@"
select CL.*, NTFC.[Order], NTFC.[Column] from NewTicketFormColumn NTFC
	left join vColumnLoc CL on CL.iColumnId = NTFC.ColumnId
where SectionId = @sectionId AND CL.ColumnLocaleId = @localeId and CL.Removed is NULL 

union all

SELECT CL.*, (ISNULL((select max([Order]) from NewTicketFormColumn where SectionId = @sectionId ), 3)+ CL.nOrder) as [Order], 0 as [Column]
FROM tColumn
    INNER JOIN TicketStatusTransitionFormColumn Req ON Req.ColumnId=tColumn.iColumnId and Req.[Required] = 1
	left join vColumnLoc CL on CL.iColumnId = tColumn.iColumnId
WHERE   Req.StatusId=(
            SELECT id FROM TicketState 
            WHERE TicketTypeId=@typeId AND TicketStateBehaviorId=@behavior AND Removed IS NULL
        )  AND CL.ColumnLocaleId = @localeId and CL.iColumnId NOT IN (select ColumnId from NewTicketFormColumn where SectionId = @sectionId)
order by [Order]", new { typeId, sectionId, localeId = PersonPrincipal.CurrentPerson.LocaleId(), behavior = TicketStateBehavior.BehaviorId.Create }, scope.Transaction);
            }
        }

        /// <summary>
        /// Returns only ids: ColumnId is aliased to iColumnId, so each tColumn carries just the id
        /// of a column the editor marked required and its other fields keep their defaults.
        /// </summary>
        public static IEnumerable<tColumn> ReguiredColumnsSetInEditor(int sectionId)
        {
            using (var scope = ConnectionScope.Get())
            {
                return scope.Connection.Query<tColumn>(@"select ColumnId as iColumnId from NewTicketFormColumn where SectionId = @sectionId and Required = 1", new { sectionId }, scope.Transaction);
            }
        }

        public static IEnumerable<tColumn> AllColumnsOthers(IEnumerable<int> columnsId, int typeId)
        {
            using (var scope = ConnectionScope.Get())
            {
                return scope.Connection.Query<tColumn>(@"
select  CL.* from TicketTypeColumn TTC
	left join vColumnLoc CL on CL.iColumnId = TTC.ColumnId
where CL.ColumnLocaleId = @localeId and CL.Removed is NULL AND TTC.TicketTypeId = @typeId
AND CL.iColumnId NOT IN @columnsId", new { typeId, columnsId, localeId = PersonPrincipal.CurrentPerson.LocaleId() }, scope.Transaction);
            }
        }

        /// <summary>
        /// Like Get, but it keeps removed services and does not compute HasChildSections; id 0
        /// returns null without a query.
        /// </summary>
        public static tHdSection GetWithRemoved(int id)
        {
            if (id == 0) return null;
            using (var scope = ConnectionScope.Get())
            {
                return scope.Connection.Query<tHdSection>(@"
                        SELECT *
                        FROM vHdSectionLoc 
                        WHERE iHdSectionLocaleId = @LocaleId and iHdSectionId = @id
                        ORDER BY nHdSectionOrder, LocalizedSection",
                    new {LocaleId = PersonPrincipal.CurrentPerson.LocaleId(), id}, scope.Transaction).FirstOrDefault();
            }
        }

        /// <summary>
        /// Loads through Get, so only unremoved services in the current locale, then overwrites the
        /// stored name, short name, description and HTML with their localized texts. The stored
        /// name is kept in sHdSectionNonLocalized, and the other stored fields on the object no
        /// longer hold stored values.
        /// </summary>
        public static tHdSection GetLocalizedSection(int id)
        {
            tHdSection section = Get(id);
            if (section != null)
            {
                section.sHdSectionNonLocalized = section.sHdSection;
                section.sHdSection = section.LocalizedSection;
                section.sHdSectionShort = section.LocalizedSectionShort;
                section.mHdSectionDesc = section.LocalizedSectionDesc;
                section.DescriptionHtml = section.LocalizedSectionDescriptionHtml;
            }

            return section;
        }

        /// <summary>
        /// Lists active services in the current locale where the person is a solver, operator or
        /// manager. UNION removes duplicate pairs, so a person with several roles gets each service
        /// once; the filter text from StringLib.LikeFilterWoDiacritics is spliced into the WHERE
        /// clause.
        /// </summary>
        public static IEnumerable<tHdSection> SuggestInTeam(string query, int personId)
        {
            using (var scope = ConnectionScope.Get())
            {
                return scope.Connection.Query<tHdSection>($@"
SELECT S.*
FROM vHdSectionLoc S
    INNER JOIN (
	    SELECT HdSectionId AS sectionId, PersonId AS personId FROM HdSectionSolver
	    UNION
	    SELECT HdSectionId AS sectionId, PersonId AS personId FROM vHdSectionOperator
	    UNION
	    SELECT HdSectionId AS sectionId, PersonId AS personId FROM HdSectionManager
    ) SectionTeam ON SectionTeam.sectionId = S.iHdSectionId AND SectionTeam.personId=@person
WHERE S.dHdSectionRemoved IS NULL {StringLib.LikeFilterWoDiacritics("LocalizedSection", query)}
AND S.iHdSectionLocaleId = @LocaleId
ORDER BY S.LocalizedSection", new { person = personId, LocaleId = PersonPrincipal.CurrentPerson.LocaleId() }, scope.Transaction);
            }
        }

        /// <summary>
        /// Reads tHdSection directly and aliases the stored name as LocalizedSection, so callers
        /// reading LocalizedSection get the unlocalized name. Services pointing at a target service
        /// are left out, and no person or locale filter applies.
        /// </summary>
        public static IEnumerable<tHdSection> SuggestForRights(string query)
        {
            using (var scope = ConnectionScope.Get())
            {
                return scope.Connection.Query<tHdSection>($@"
select hds.sHdSection as LocalizedSection, hds.*, '' as sIcon, SWO.TreeSorting as sHdSectionSort from tHdSection hds 
left join vSectionWithTreeOrder SWO on SWO.iHdSectionId = hds.iHdSectionId 
where hds.dHdSectionRemoved IS NULL {StringLib.LikeFilterWoDiacritics("hds.sHdSection", query)} AND hds.TargetHdSectionId IS NULL
ORDER BY LocalizedSection", null, scope.Transaction);
            }
        }

        /// <summary>
        /// Lists services usable for ticket templates in the current locale, excluding folders, the
        /// home page service and its direct children.
        /// </summary>
        public static IEnumerable<tHdSection> SuggestForTicketTemplate(string query, int personId)
        {
            using (var scope = ConnectionScope.Get())
            {
                var whereSyntax = "";
                // Joining ftHdSectionAccess keeps only the services the function returns for the
                // person with the ticket-template right; its last argument is fixed at 0.
                var sectionAccessJoin = $"join ftHdSectionAccess(@person, @requiredRoles, 0) SectionAccess on S.iHdSectionId=SectionAccess.SectionId";
                // Built with an empty connector, so the name and keyword conditions can be joined
                // with OR below; when the name condition comes back empty, no text filter is
                // added.
                var qCond = StringLib.LikeFilterWoDiacritics("LocalizedSection", query, string.Empty);
                var kwCond = StringLib.LikeFilterWoDiacritics("LocalizedKeywords", query, string.Empty);

                if (!string.IsNullOrEmpty(qCond))
                {
                    whereSyntax = $"AND ( {qCond} OR {kwCond})";
                }

                // Ticket-template admins skip the access join and see every matching service.
                if (PersonPrincipal.CurrentPerson.IsTicketTemplatesAdmin())
                {
                    sectionAccessJoin = "";
                }

                // A child is kept when its parent is not the home page service, when it has no
                // parent, or when no home page service exists; the last two are spelled out
                // because a comparison with NULL is never true in SQL.
                return scope.Connection.Query<tHdSection>($@"
select * from vHdSectionLoc S {sectionAccessJoin}
WHERE S.dHdSectionRemoved IS NULL {whereSyntax} AND bHdSectionFolder = 0
AND S.iHdSectionLocaleId = @LocaleId
AND S.HomePage != 1 
AND (S.liHdSectionParentHdSectionId != (SELECT top 1 HPsec.iHdSectionId from vHdSectionLoc HPsec WHERE HPsec.HomePage = 1) or S.liHdSectionParentHdSectionId is null or (SELECT top 1 HPsec.iHdSectionId from vHdSectionLoc HPsec WHERE HPsec.HomePage = 1) is null)
ORDER BY S.LocalizedSection
",
                    new
                    {
                        person = personId,
                        LocaleId = PersonPrincipal.CurrentPerson.LocaleId(),
                        requiredRoles = (int) TicketEditRight.SectionTicketTemplates
                    },
                    scope.Transaction
                );
            }
        }

        /// <summary>
        /// Lists the services a requester can file tickets in, choosing one of three queries.
        /// </summary>
        public static IEnumerable<tHdSection> SuggestSectionForRequester(string query, int personId, bool forNewTicketByOperator, bool isForMoveToService = false)
        {
            var ftsEnabled = PersonPrincipal.CurrentPerson.GetCachedFTSEnabled();
            using var scope = ConnectionScope.Get();
            // When an operator files for someone, a stored procedure runs the search with the
            // filter, a default of 100 results, the operator, the requester and the move flag, and
            // the branches below are skipped.
            if (forNewTicketByOperator)
            {
                return scope.Connection.Query<tHdSection>(
                    "spHdSectionForRequesterSearch",
                    new
                    {
                        filter = query,
                        defaultResults = 100,
                        currentStaff = PersonPrincipal.CurrentPersonId,
                        requester = personId,
                        moveToService = isForMoveToService
                    },
                    scope.Transaction, commandType: CommandType.StoredProcedure);
            }

            // With full-text search on, a service matches on its localized name or, through
            // HdSectionLoc, on full-text keywords; DISTINCT collapses several SLA access rows for
            // the same service.
            if (ftsEnabled)
            {
                return scope.Connection.Query<tHdSection>($@"
                        SELECT DISTINCT S.* 
                        FROM vSlaAccess SA
	                        INNER JOIN vHdSectionLoc S ON S.iHdSectionId = SA.liSlaAccessHdSectionId AND S.iHdSectionLocaleId = @LocaleId
                            INNER JOIN HdSectionLoc SL ON SL.HdSectionId = S.iHdSectionId AND SL.LocaleId=S.iHdSectionLocaleId
                        WHERE liSlaAccessPersonId = @person AND S.dHdSectionRemoved IS NULL AND S.bHdSectionFolder = 0
	                        AND (1 = 1 {StringLib.LikeFilterWoDiacritics("LocalizedSection", query)} OR ({SqlHelpers.FTSBuildCondition(query, new[] { "SL.HdSectionKeywords" }, null)}))
                        ORDER BY S.LocalizedSection", 
                    new
                    {
                        person = personId,
                        LocaleId = PersonPrincipal.CurrentPerson.LocaleId()
                    },
                    scope.Transaction
                );
            }

            // Without full-text search, name and keywords are both matched with LIKE, the keyword
            // filter joined by OR inside the 1 = 1 group.
            return scope.Connection.Query<tHdSection>($@"
                            SELECT DISTINCT S.* 
                            FROM vSlaAccess SA
	                            INNER JOIN vHdSectionLoc S ON S.iHdSectionId = SA.liSlaAccessHdSectionId AND S.iHdSectionLocaleId = @LocaleId
                            WHERE liSlaAccessPersonId = @person AND S.dHdSectionRemoved IS NULL AND S.bHdSectionFolder = 0
	                            AND (1 = 1 {StringLib.LikeFilterWoDiacritics("LocalizedSection", query)} {StringLib.LikeFilterWoDiacritics("LocalizedKeywords", query, "OR")})
                            ORDER BY S.LocalizedSection",
                new
                {
                    person = personId,
                    LocaleId = PersonPrincipal.CurrentPerson.LocaleId()
                },
                scope.Transaction
            );
        }

        /// <summary>
        /// Lists active services in the current locale that match the query, with folders only when
        /// includeFolders is true. With showLinks false it also drops the home page service, its
        /// direct children and services pointing at a target; the full-text branch differs only in
        /// matching keywords through HdSectionLoc.
        /// </summary>
        public static IEnumerable<tHdSection> SuggestAllSections(string query, bool includeFolders = false, bool showLinks = true)
        {
            using (var scope = ConnectionScope.Get())
            {
                var ftsEnabled = PersonPrincipal.CurrentPerson.GetCachedFTSEnabled();
                
                if (ftsEnabled)
                {
                    return scope.Connection.Query<tHdSection>($@"
                        SELECT DISTINCT S.* from  
                            vHdSectionLoc S 
                        INNER JOIN HdSectionLoc SL ON SL.HdSectionId = S.iHdSectionId AND SL.LocaleId=@LocaleId
                        WHERE  S.dHdSectionRemoved IS NULL AND (@includeFolders=1 OR S.bHdSectionFolder = 0)
                            AND (1 = 1 {StringLib.LikeFilterWoDiacritics("LocalizedSection", query)} OR ({SqlHelpers.FTSBuildCondition(query, new[] { "SL.HdSectionKeywords" }, null)}))
                            AND S.iHdSectionLocaleId = @LocaleId
                            {(showLinks ? string.Empty : " AND S.HomePage != 1 AND (S.liHdSectionParentHdSectionId != (SELECT top 1 HPsec.iHdSectionId from tHdSection HPsec WHERE HPsec.HomePage = 1) or S.liHdSectionParentHdSectionId is null or (SELECT top 1 HPsec.iHdSectionId from tHdSection HPsec WHERE HPsec.HomePage = 1) is null) AND TargetHdSectionId IS NULL ")}
                        ORDER BY S.LocalizedSection", new { LocaleId = PersonPrincipal.CurrentPerson.LocaleId(), includeFolders }, scope.Transaction);
                }

                return scope.Connection.Query<tHdSection>($@"
                        SELECT DISTINCT S.* from  
                            vHdSectionLoc S 
                        WHERE  S.dHdSectionRemoved IS NULL AND (@includeFolders=1 OR S.bHdSectionFolder = 0)
                            AND (1 = 1 {StringLib.LikeFilterWoDiacritics("LocalizedSection", query)} {StringLib.LikeFilterWoDiacritics("LocalizedKeywords", query, "OR")})
                            AND S.iHdSectionLocaleId = @LocaleId
                            {(showLinks ? string.Empty : " AND S.HomePage != 1 AND (S.liHdSectionParentHdSectionId != (SELECT top 1 HPsec.iHdSectionId from tHdSection HPsec WHERE HPsec.HomePage = 1) or S.liHdSectionParentHdSectionId is null or (SELECT top 1 HPsec.iHdSectionId from tHdSection HPsec WHERE HPsec.HomePage = 1) is null) AND TargetHdSectionId IS NULL ")}
                        ORDER BY S.LocalizedSection", new { LocaleId = PersonPrincipal.CurrentPerson.LocaleId(), includeFolders }, scope.Transaction);
            }
        }

        /// <summary>
        /// Lists knowledge-base services: active, in the current locale, matching the query, where
        /// the person is manager, operator, solver, exceptional solver or reader or has SLA access,
        /// excluding the home page service and its direct children. EXISTS stops at the first
        /// match, so the UNION ALL branches never repeat a row.
        /// </summary>
        public static IEnumerable<tHdSection> SuggestSectionForKB(string query, int personId)
        {
            using (var scope = ConnectionScope.Get())
            {
                var ftsEnabled = PersonPrincipal.CurrentPerson.GetCachedFTSEnabled();
                
                if (ftsEnabled)
                {
                    return scope.Connection.Query<tHdSection>($@"
                        SELECT * 
                        FROM vHdSectionLoc as S
                        INNER JOIN HdSectionLoc SL ON SL.HdSectionId = S.iHdSectionId AND SL.LocaleId=S.iHdSectionLocaleId
                        WHERE S.dHdSectionRemoved IS NULL
	                        AND (1 = 1 {StringLib.LikeFilterWoDiacritics("LocalizedSection", query)} OR ({SqlHelpers.FTSBuildCondition(query, new[] { "SL.HdSectionKeywords" }, null)}))
                            AND S.iHdSectionLocaleId = @LocaleId
	                        AND exists (
			                        SELECT HdSectionId AS SectionId FROM HdSectionManager vsa
			                        WHERE PersonId = @userId AND vsa.HdSectionId = S.iHdSectionId
			                        UNION ALL
			                        SELECT HdSectionId AS SectionId FROM vHdSectionOperator vsa
			                        WHERE PersonId = @userId AND vsa.HdSectionId = S.iHdSectionId
			                        UNION ALL
			                        SELECT HdSectionId AS SectionId FROM HdSectionSolver vsa
			                        WHERE PersonId = @userId AND vsa.HdSectionId = S.iHdSectionId
			                        UNION ALL
			                        SELECT SectionId AS SectionId FROM vHdSectionExceptionalSolver vsa
			                        WHERE PersonId = @userId AND vsa.SectionId = S.iHdSectionId
			                        UNION ALL
			                        SELECT HdSectionId FROM HdSectionReader vsa
			                        WHERE PersonId = @userId AND vsa.HdSectionId = S.iHdSectionId
			                        UNION ALL
			                        SELECT liSlaAccessHdSectionId FROM vSlaAccess vsa
			                        WHERE vsa.liSlaAccessPersonId = @userId AND vsa.liSlaAccessHdSectionId  = S.iHdSectionId
	                        )
                            AND S.HomePage != 1 
                            AND (S.liHdSectionParentHdSectionId != (SELECT top 1 HPsec.iHdSectionId from vHdSectionLoc HPsec WHERE HPsec.HomePage = 1) or S.liHdSectionParentHdSectionId is null or (SELECT top 1 HPsec.iHdSectionId from vHdSectionLoc HPsec WHERE HPsec.HomePage = 1) is null)
                        ORDER BY S.LocalizedSection", 
                        new
                        {
                            userId = personId,
                            LocaleId = PersonPrincipal.CurrentPerson.LocaleId()
                        },
                        scope.Transaction
                    );
                }

                return scope.Connection.Query<tHdSection>($@"
                        SELECT * 
                        FROM vHdSectionLoc as S
                        WHERE S.dHdSectionRemoved IS NULL
	                        AND (1 = 1 {StringLib.LikeFilterWoDiacritics("LocalizedSection", query)} {StringLib.LikeFilterWoDiacritics("LocalizedKeywords", query, "OR")})
                            AND S.iHdSectionLocaleId = @LocaleId
	                        AND exists (
			                        SELECT HdSectionId AS SectionId FROM HdSectionManager vsa
			                        WHERE PersonId = @userId AND vsa.HdSectionId = S.iHdSectionId
			                        UNION ALL
			                        SELECT HdSectionId AS SectionId FROM vHdSectionOperator vsa
			                        WHERE PersonId = @userId AND vsa.HdSectionId = S.iHdSectionId
			                        UNION ALL
			                        SELECT HdSectionId AS SectionId FROM HdSectionSolver vsa
			                        WHERE PersonId = @userId AND vsa.HdSectionId = S.iHdSectionId
			                        UNION ALL
			                        SELECT SectionId AS SectionId FROM vHdSectionExceptionalSolver vsa
			                        WHERE PersonId = @userId AND vsa.SectionId = S.iHdSectionId
			                        UNION ALL
			                        SELECT HdSectionId FROM HdSectionReader vsa
			                        WHERE PersonId = @userId AND vsa.HdSectionId = S.iHdSectionId
			                        UNION ALL
			                        SELECT liSlaAccessHdSectionId FROM vSlaAccess vsa
			                        WHERE vsa.liSlaAccessPersonId = @userId AND vsa.liSlaAccessHdSectionId  = S.iHdSectionId
	                        )
                            AND S.HomePage != 1 
                            AND (S.liHdSectionParentHdSectionId != (SELECT top 1 HPsec.iHdSectionId from vHdSectionLoc HPsec WHERE HPsec.HomePage = 1) or S.liHdSectionParentHdSectionId is null or (SELECT top 1 HPsec.iHdSectionId from vHdSectionLoc HPsec WHERE HPsec.HomePage = 1) is null)
                        ORDER BY S.LocalizedSection", 
                    new { userId = personId, LocaleId = PersonPrincipal.CurrentPerson.LocaleId() }, scope.Transaction);
            }
        }

        /// <summary>
        /// Loads through Get, so nothing is saved for a removed service or one with no row in the
        /// current locale.
        /// </summary>
        public static void SaveCustomColumns(int id, IEnumerable<ColumnValue> values)
        {
            tHdSection section = Get(id);
            section?.CustomColumns.UpdateValues(values);
        }

        /// <summary>
        /// Returns the ticket type of a service through TicketTypeId; null when the service or the
        /// type has no row.
        /// </summary>
        public static TicketType GetType(int id)
        {
            using (var scope = ConnectionScope.Get())
            {
                return scope.Connection.Query<TicketType>(@"
SELECT TicketType.* 
FROM tHdSection
    INNER JOIN TicketType on TicketTypeId=id
WHERE iHdSectionId=@sectionId", new { sectionId = id }, scope.Transaction).FirstOrDefault();
            }
        }

        /// <summary>
        /// Lists the active children of a service in the current locale, or the root services when
        /// id is null, ordered by nHdSectionOrder, then localized name.
        /// </summary>
        public static IEnumerable<tHdSection> GetChildSections(int? id)
        {
            IEnumerable<tHdSection> sections = null;
            using (var scope = ConnectionScope.Get())
            {
                if (id.HasValue)
                {
                    sections = scope.Connection.Query<tHdSection>(@"
SELECT *
FROM vHdSectionLoc 
WHERE dHdSectionRemoved IS NULL and liHdSectionParentHdSectionId=@id and iHdSectionLocaleId = @LocaleId
ORDER BY nHdSectionOrder, LocalizedSection
", new { id, LocaleId = PersonPrincipal.CurrentPerson.LocaleId() }, scope.Transaction);
                }
                else
                {
                    sections = scope.Connection.Query<tHdSection>(@"
SELECT *
FROM vHdSectionLoc 
WHERE dHdSectionRemoved IS NULL and liHdSectionParentHdSectionId IS NULL and iHdSectionLocaleId = @LocaleId
ORDER BY nHdSectionOrder, LocalizedSection", new { LocaleId = PersonPrincipal.CurrentPerson.LocaleId() }, scope.Transaction);
                }
            }

            return sections;
        }

        public static bool HasSomeExceptionalSolvers(int sectionId)
        {
            using (var scope = ConnectionScope.Get())
            {
                // Counts the exceptional-solver rows of the section; any count above zero gives
                // true.
                int solversCount = scope.Connection.Query<int>(@"select count(PersonId) cnt from vHdSectionExceptionalSolver where SectionId = @sectionId", new { sectionId }, scope.Transaction).FirstOrDefault();
                return solversCount > 0;
            }
        }

        /// <summary>
        /// Counts the section's exceptional solvers that match every given ticket: one AND EXISTS
        /// is added per id, each asking for an exceptional-solver row for the same person whose
        /// requester role is held by that ticket's user. Ids 4 and 9 add two such clauses.
        /// ToIntList turns the ids into integers before they are written into the SQL text, and an
        /// empty list leaves the plain count.
        /// </summary>
        public static bool HasSomeExceptionalSolversForTickets(int sectionId, string ids)
        {
            List<int> ticketIDs = StringExtensions.ToIntList(ids);
            string query = "select count(PersonId) cnt from vHdSectionExceptionalSolver es where es.SectionId = @sectionId \n";
            foreach (var id in ticketIDs)
            {
                string whereClause = $@" AND EXISTS (SELECT 1 FROM vHdSectionExceptionalSolver WHERE SectionId = @sectionId
				                        AND RequesterRoleId IN (select liRolePersonRoleId
				                            from tRolePerson rp
				                            inner join tHdTicket t on t.liHdTicketUserPersonId = rp.liRolePersonPersonId
				                            where iHdTicketId = {id} and PersonId = es.PersonId))";
                query += whereClause + "\n";
            }

            using (var scope = ConnectionScope.Get())
            {
                int solversCount = scope.Connection.Query<int>(query, new { sectionId }, scope.Transaction).FirstOrDefault();
                return solversCount > 0;
            }
        }

        /// <summary>
        /// Single-ticket form: true when some exceptional solver of the section has a requester
        /// role held by the ticket's user.
        /// </summary>
        public static bool HasSomeExceptionalSolvers(int sectionId, int ticketId)
        {
            using (var scope = ConnectionScope.Get())
            {
                int solversCount = scope.Connection.Query<int>(@"
                    select count(PersonId) cnt 
                    from vHdSectionExceptionalSolver 
                    where SectionId = @sectionId
                    and RequesterRoleId IN (select liRolePersonRoleId from tRolePerson rp 
						inner join tHdTicket t on t.liHdTicketUserPersonId = rp.liRolePersonPersonId 
						where iHdTicketId = @ticketId)", new { sectionId, ticketId }, scope.Transaction).FirstOrDefault();
                return solversCount > 0;
            }
        }

        /// <summary>
        /// True when any rights row of the section is marked as a solver group; the CAST to bit
        /// lets Dapper read a bool.
        /// </summary>
        public static bool HasSolverGroups(int sectionId)
        {
            using (var scope = ConnectionScope.Get())
            {
                return scope.Connection.Query<bool>(@"
                    SELECT CAST(CASE WHEN (EXISTS(
                        SELECT *
                        FROM tHdSectionRights as sr
                        WHERE sr.liHdSectionRightsHdSectionId = @sectionId AND sr.SolverGroup = 1
                    )) THEN 1 ELSE 0 END AS bit)", new { sectionId }, scope.Transaction).FirstOrDefault();
            }
        }

        /// <summary>
        /// Reads the row through Dapper.Contrib by its explicit key; the id must exist, because the
        /// property is read straight from the result.
        /// </summary>
        public static bool GetShowInServiceCatalog(int sectionId)
        {
            using (var scope = ConnectionScope.Get())
            {
                tHdSection section = scope.Connection.Get<tHdSection>(sectionId);
                return section.ShowInServiceCatalog;
            }
        }

        /// <summary>
        /// A missing section reads as false, the default that FirstOrDefault returns.
        /// </summary>
        public static bool IsItSectionFolder(int sectionId)
        {
            using (var scope = ConnectionScope.Get())
            {
                var isFolder = scope.Connection.Query<bool>(@"
                     select bHdSectionFolder from tHdSection where iHdSectionId = @sectionId", new { sectionId }, scope.Transaction).FirstOrDefault();
                return isFolder;
            }
        }

        /// <summary>
        /// Null when the section has no default template or does not exist.
        /// </summary>
        public static int? GetDefaultTemplateId(int sectionId)
        {
            int? templateId;
            using (var scope = ConnectionScope.Get())
            {
                templateId = scope.Connection.Query<int?>(@"
                     select DefaultTicketTemplateId from tHdSection where iHdSectionId = @sectionId", 
                    new { sectionId }, scope.Transaction).FirstOrDefault();
            }

            return templateId;
        }

        /// <summary>
        /// Returns the service of a ticket in the current locale; because the WHERE tests the
        /// locale, a ticket without a service, or without a localized row, gives null.
        /// </summary>
        public static tHdSection GetByTicket(int ticketId)
        {
            using (var scope = ConnectionScope.Get())
            {
                return scope.Connection.Query<tHdSection>(@"
                        SELECT S.*
                        FROM tHdTicket T
                        LEFT JOIN vHdSectionLoc S ON S.iHdSectionId = T.liHdTicketHdSectionId
                        WHERE S.iHdSectionLocaleId = @LocaleId and T.iHdTicketId = @id
                        ORDER BY S.nHdSectionOrder, S.LocalizedSection",
                    new { LocaleId = PersonPrincipal.CurrentPerson.LocaleId(), id = ticketId }, scope.Transaction)
                    .FirstOrDefault();
            }
        }

        /// <summary>
        /// Returns the id of the active home page service, or 0 when there is none; if several are
        /// flagged, the first row returned is used.
        /// </summary>
        public static int GetHomePageSectionId()
        {
            using (var scope = ConnectionScope.Get())
            {
                return scope.Connection.QueryFirstOrDefault<int>(@"
                        SELECT iHdSectionId
                        FROM tHdSection 
                        WHERE HomePage = 1 and dHdSectionRemoved is null", null, scope.Transaction);
            }
        }

        /// <summary>
        /// Works out how many characters the full service path would exceed the sHdSection column
        /// by, for the error raised after spHdSection_UpdateName fails; the result can be zero or
        /// negative.
        /// </summary>
        private static int GetPathOversizeLength(SectionEditModel model, bool create)
        {
            using (var scope = ConnectionScope.Get())
            {
                string sql = @"
                    DECLARE @maxColumnLength INT
                    DECLARE @maxPathLength INT
                    DECLARE @maxLocalizedPathLength INT";

                // On create, the new name is appended to the parent's full name with one extra
                // character, so delta is the name length plus 1 and only the parent's own lengths
                // count: a 250-character parent and a 10-character name give 261.
                if (create)
                {
                    sql += @"
                    DECLARE @deltaLength INT = @newNameLength + 1

                    SELECT @maxPathLength = MAX(LEN(s.sHdSection)), @maxLocalizedPathLength = MAX(LEN(sl.HdSection))
                    FROM tHdSection AS s
                    INNER JOIN HdSectionLoc AS sl ON sl.HdSectionId = s.iHdSectionId
                    WHERE s.iHdSectionId = @sectionId";
                }
                else
                {
                    // On update, delta is the new short name length minus the stored one, and the
                    // recursive CTE walks the section and all its descendants, since each of their
                    // full names grows by that amount: changing a 10-character name to 25 adds 15.
                    sql += @"
                    DECLARE @currentLength INT = ISNULL((SELECT LEN(sHdSectionShort) FROM tHdSection WHERE iHdSectionId = @sectionId), 0)
                    DECLARE @deltaLength INT = @newNameLength - @currentLength

                    ;WITH cte
                    AS
                    (
	                    SELECT s.iHdSectionId, LEN(s.sHdSection) AS [Length], LEN(sl.HdSection) AS [LocalizedLength]
	                    FROM tHdSection AS s
	                    INNER JOIN HdSectionLoc AS sl ON sl.HdSectionId = s.iHdSectionId
	                    WHERE s.iHdSectionId = @sectionId

	                    UNION ALL

	                    SELECT s.iHdSectionId, LEN(s.sHdSection) AS [Length], LEN(sl.HdSection) AS [LocalizedLength]
	                    FROM cte
	                    INNER JOIN tHdSection AS s ON s.liHdSectionParentHdSectionId = cte.iHdSectionId
	                    INNER JOIN HdSectionLoc AS sl ON sl.HdSectionId = s.iHdSectionId
                    )
                    SELECT @maxPathLength = MAX(cte.[Length]), @maxLocalizedPathLength = MAX(cte.[LocalizedLength])
                    FROM cte";
                }

                // The longer of the stored and localized lengths is used, and the column size
                // comes from INFORMATION_SCHEMA: a longest path of 250, delta 15 and a
                // 255-character column give 10, and the create example gives 6.
                sql +=@"
                    IF ISNULL(@maxPathLength, 0) < @maxLocalizedPathLength
	                    SET @maxPathLength = @maxLocalizedPathLength

                    SELECT @maxColumnLength = CHARACTER_MAXIMUM_LENGTH
                    FROM INFORMATION_SCHEMA.COLUMNS
                    WHERE TABLE_NAME = 'tHdSection' AND COLUMN_NAME = 'sHdSection'

                    SELECT @maxPathLength + @deltaLength - @maxColumnLength AS [OversizeLength]";
                // Create measures from the parent id, update from the section itself.
                return scope.Connection.ExecuteScalar<int>(sql,
                    new
                    {
                        sectionId = create ? model.liHdSectionParentHdSectionId : model.iHdSectionId,
                        newNameLength = model.sHdSectionShort.Length
                    },
                    scope.Transaction);
            }
        }

        private static void ChangeNeedsUpdate(int id, string atributName)
        {
            using (var scope = ConnectionScope.Get())
            {
                // Sets NeedsUpdate on the tLocalization rows for this attribute of the section.
                scope.Connection.Execute(@"UPDATE tLocalization SET NeedsUpdate = 1 WHERE (sTable = 'tHdSection' AND sAttribute = @sAttribute AND iRecordId= @sectionId)",
                    new { sAttribute = atributName, sectionId = id },
                    scope.Transaction);
            }
        }

        /// <summary>
        /// Saves a service from the edit form in one transaction: id 0 creates it through
        /// API.SD.Section.Create; any other id reads the stored row first, then updates it. Both
        /// paths then add message tags, rebuild the full name, save custom columns and flag changed
        /// texts before the commit. The AI assistant is told only after the commit, and only when
        /// the short name, description or keywords changed.
        /// </summary>
        public static void CreateOrUpdate(SectionEditModel model)
        {
            using (var scope = ConnectionScope.Get())
            {
                // Begins the transaction that CommitTransaction closes after the name, custom
                // columns and translation flags are written.
                scope.BeginTransaction();

                // A blank or whitespace time zone is stored as null, which TimeZoneWithFallback
                // treats as unset.
                if(string.IsNullOrWhiteSpace(model.DefaultTimeZone))
                {
                    model.DefaultTimeZone = null;
                }

                // Previous texts default to empty, so on create any non-empty short name, keywords
                // or description counts as changed.
                string beforeUpdateSectionShort = "";
                string beforeUpdateSectionKeywords = "";
                string beforeUpdateSectionDescription = "";

                bool isNew = model.iHdSectionId == 0;
                if (!isNew)
                {
                    // Reads the previous state inside the transaction before anything is written.
                    var before = scope.Connection.Get<tHdSection>(model.iHdSectionId, scope.Transaction);
                    beforeUpdateSectionShort = before.sHdSectionShort;
                    beforeUpdateSectionKeywords = before.Keywords;
                    beforeUpdateSectionDescription = before.DescriptionHtml;
                    // The ticket name template is never taken from the form; the stored value is
                    // carried over.
                    model.TicketNameTemplate = before.TicketNameTemplate;
                    // Choosing a different library icon clears the custom icon name.
                    if (model.LibraryIconId != before.LibraryIconId)
                    {
                        model.IconName = null;
                    }

                    // A null folder list keeps the stored one.
                    model.KnowledgeSharepointFolders = model.KnowledgeSharepointFolders ?? before.KnowledgeSharepointFolders;
                    // Writes every mapped field of the model back to the tHdSection row through
                    // Dapper.Contrib.
                    scope.Connection.Update((tHdSection)model, scope.Transaction);
                    // Pointing the service at a new target section makes it take that section's rights.
                    if (model.TargetHdSectionId.HasValue && model.TargetHdSectionId.Value != before.TargetHdSectionId)
                    {
                        API.SD.Section.EnableInheritance(model.iHdSectionId, false);
                    }

                    if (model.UpdateMyAssetClasses)
                    {
                        // Syncs the my-asset classes only when the form asks for it.
                        UpdateMyAsssetClasses(model.iHdSectionId, model.MyAssetClasses);
                    }

                    // An existing notification settings row is deleted when the form holds default
                    // values and updated otherwise; when no row exists, one is inserted only for
                    // non-default values.
                    if (model.NotificationSettings.iHdSectionPersonId > 0)
                    {
                        if (model.NotificationSettingsDefault())
                            scope.Connection.Delete(model.NotificationSettings, scope.Transaction);
                        else
                            scope.Connection.Update(model.NotificationSettings, scope.Transaction);

                        // Each NotificationKind turns its section email template on or off;
                        // CustomNotifications is indexed by the enum's integer value, so it needs
                        // an entry for every value.
                        foreach (NotificationKind kind in Enum.GetValues(typeof(NotificationKind)))
                        {
                            scope.Connection.Execute(@"update tEmailTemplate
                                set bActive = @Active
                                where liHdSectionId = @SectionId and sNotificationKind = @Kind;",
                                new
                                {
                                    Active = model.CustomNotifications[(int)kind].UseCustom,
                                    SectionId = model.iHdSectionId,
                                    Kind = kind.ToString()
                                },
                                scope.Transaction);
                        }
                    }
                    else
                    {
                        //new notif. settings
                        if (!model.NotificationSettingsDefault())
                            scope.Connection.Insert(model.NotificationSettings, scope.Transaction);
                    }

                    // Changing the ticket type triggers a recalculation of SLA paused hours for
                    // the section.
                    if (model.TicketTypeId != before.TicketTypeId)
                    {
                        API.Internal.Ticket.RecalcSlaPausedHoursForSection(model.iHdSectionId);
                    }

                    // Pushes the mail subscription settings when change notifications are
                    // switched, or, while they are on, when the client, tenant, mailbox login or
                    // unread-only flag differs.
                    if(model.GraphChangeNotificationEnabled != before.GraphChangeNotificationEnabled ||
                       (model.GraphChangeNotificationEnabled && 
                        (model.EwsClientId != before.EwsClientId ||
                            model.EwsTenantId != before.EwsTenantId ||
                            model.sHdSectionMailboxLogin != before.sHdSectionMailboxLogin ||
                            model.bHdSectionMessageReadOnlyUnread != before.bHdSectionMessageReadOnlyUnread)))
                    {
                        API.Internal.GraphSubscriptionSectionSettings.Update(model.ToApiModel());
                    }
                }
                else
                {
                    // Create returns the new id, which is written back to the model and used by
                    // every later step.
                    model.iHdSectionId = API.SD.Section.Create(model.ToApiModel());

                    model.NotificationSettings.liHdSectionPersonHdSectionId = model.iHdSectionId;
                    if (!model.NotificationSettingsDefault())
                        scope.Connection.Insert(model.NotificationSettings, scope.Transaction);

                    // On create only missing classes are inserted, since there is nothing to
                    // delete yet.
                    if (model.UpdateMyAssetClasses)
                    {
                        var classesList = StringExtensions.ToIntList(model.MyAssetClasses);
                        scope.Connection.Query(@"insert into HdSectionNodeClassMyAssets select @id as HdSectionId,intClassId as NodeClassId from tblClass where intClassId in @classes and intClassId not in (select NodeClassId from HdSectionNodeClassMyAssets where HdSectionId = @id)", new { id = model.iHdSectionId, classes = classesList }, scope.Transaction);
                    }
                }

                // Message tags here and custom columns below are handled only for services without
                // a target service.
                if(!model.TargetHdSectionId.HasValue)
                {
                    API.Internal.Section.AddMessageTags(model.sHdSectionMessageTagPrefix, model.sHdSectionMessageTagSuffix);
                }

                try
                {
                    // Rebuilds the stored full name; an over-long path surfaces here as a SQL
                    // error.
                    scope.Connection.Execute("exec spHdSection_UpdateName @SectionId", new { SectionId = model.iHdSectionId }, scope.Transaction);
                }
                catch (Microsoft.Data.SqlClient.SqlException ex)
                {
                    // Rolls back before the cause is looked for, so no part of the save persists.
                    scope.RollbackTransaction();

                    // "String or binary data would be truncated." or "String or buffer length is not sufficient. Truncated value: '%.*ls'."
                    if (ex.Number == 2628 || ex.Number == 8152)
                    {
                        // spHdSection_UpdateName fails -> find the cause
                        var oversizeLength = GetPathOversizeLength(model, isNew);
                        // The oversize count goes into the ValidationException for the short name
                        // field.
                        throw new API.SD.Exceptions.ValidationException(nameof(model.sHdSectionShort), Localization.FullServiceNameTooLong, oversizeLength);
                    }
                    else
                    {
                        // Any other SQL error is rethrown after the rollback.
                        throw;
                    }
                }

                if (!model.TargetHdSectionId.HasValue)
                {
                    // A new service's custom columns take the freshly created id before saving.
                    if (model.CustomCols.Id == 0)
                        model.CustomCols.Id = model.iHdSectionId;
                    model.CustomCols.UpdateValues();
                }

                // These run before the commit, so the flags persist together with the save.
                if (model.sHdSectionShort != beforeUpdateSectionShort) ChangeNeedsUpdate(model.iHdSectionId, "sHdSectionShort");
                if (model.Keywords != beforeUpdateSectionKeywords) ChangeNeedsUpdate(model.iHdSectionId, "Keywords");
                if (model.DescriptionHtml != beforeUpdateSectionDescription) ChangeNeedsUpdate(model.iHdSectionId, "DescriptionHtml");

                scope.CommitTransaction();

                // Runs after the commit, only when one of the three texts changed.
                if (model.sHdSectionShort != beforeUpdateSectionShort || 
                    model.DescriptionHtml != beforeUpdateSectionDescription ||
                    model.Keywords != beforeUpdateSectionKeywords)
                    API.AI.Assistant.OnServiceChange(model.iHdSectionId);
            }
        }

        /// <summary>
        /// Makes the section's my-asset classes match the list: rows not in it are deleted, then
        /// listed classes that exist in tblClass and are still missing are inserted. Query is used
        /// here for statements that return no rows.
        /// </summary>
        private static void UpdateMyAsssetClasses(int id, string myAssetClasses)
        {
            using (var scope = ConnectionScope.Get())
            {
                var classesList = StringExtensions.ToIntList(myAssetClasses);
                scope.Connection.Query(@"delete from HdSectionNodeClassMyAssets where HdSectionId = @id and NodeClassId not in @classes", new { id, classes = classesList }, scope.Transaction);
                scope.Connection.Query(@"insert into HdSectionNodeClassMyAssets select @id as HdSectionId,intClassId as NodeClassId from tblClass where intClassId in @classes and intClassId not in (select NodeClassId from HdSectionNodeClassMyAssets where HdSectionId = @id)", new { id, classes = classesList}, scope.Transaction);
            }
        }

        /// <summary>
        /// Removes or restores a service together with all its descendants in one transaction.
        /// </summary>
        public static void RemoveOrRecoverSection(int sectionId, bool removeSection)
        {
            using (var scope = ConnectionScope.Get())
            {
                scope.BeginTransaction();
                // The recursive CTE starts at the section and follows parent links downward,
                // taking removed descendants too; DISTINCT returns each id once.
                var recursiveIds = scope.Connection.Query<int>(@"
                with SectionTree(ParentId, SectionId) as 
		        ( 
		            select iHdSectionId, iHdSectionId 
		            from tHdSection 
		            where iHdSectionId = @sectionId
		            union all 
		            select SectionId, iHdSectionId 
		            from tHdSection S 
		            join SectionTree ST on S.liHdSectionParentHdSectionId = ST.SectionId 
		            where S.liHdSectionParentHdSectionId = ST.SectionId
                )
                select distinct SectionId from SectionTree", new { sectionId }, scope.Transaction);

                // For every collected id, sets the removal date to the current UTC time or clears
                // it, and turns change notifications off, on restore as well. Their mail
                // subscriptions get the inactive status, and their GraphMailInfo rows are deleted.
                scope.Connection.Query(@"
		        UPDATE tHdSection
                SET dHdSectionRemoved = (CASE WHEN @removed = 1 THEN GETUTCDATE() ELSE NULL END),
                    GraphChangeNotificationEnabled = 0
		        WHERE iHdSectionId IN @processSectionIds

                UPDATE GraphSubscription
                SET GraphSubscriptionStatusId = @graphSubscriptionStatusId
                WHERE Id IN (
                    SELECT GraphSubscriptionId
                    FROM GraphSubscriptionSectionSettings
                    WHERE SectionId IN @processSectionIds
                )

                DELETE FROM GraphMailInfo
                WHERE GraphSubscriptionId IN (
                    SELECT GraphSubscriptionId
                    FROM GraphSubscriptionSectionSettings
                    WHERE SectionId IN @processSectionIds
                )"
                , new { processSectionIds = recursiveIds,

                        // GraphSubscriptionDTO.StatusInactive
                        graphSubscriptionStatusId = 3,
                        removed = removeSection
                }, scope.Transaction);

                // Only a restore recalculates rights inheritance, once per restored id, before the
                // commit.
                if (!removeSection)
                {
                    foreach (var id in recursiveIds)
                    {
                        API.SD.Section.RecalculateInheritance(id, false);
                    }
                }

                scope.CommitTransaction();
            }
        }

        /// <summary>
        /// Null when the section sends new tickets to its own URL, since the template is read only
        /// when sHdSectionNewHdTicketUrl is null.
        /// </summary>
        public static int? GetDefaultTicketTemplateId(int sectionId)
        {
            int? templateId;
            using (var scope = ConnectionScope.Get())
            {
                templateId = scope.Connection.Query<int?>(@"select DefaultTicketTemplateId from tHdSection where iHdSectionId = @Id and sHdSectionNewHdTicketUrl is null", new { Id = sectionId }, scope.Transaction).FirstOrDefault();
            }
            return templateId;
        }

        /// <summary>
        /// Returns a template id only when every given section without a new-ticket URL shares one:
        /// templates 4 and 4 give 4; 4 and 7 give null; 4 with a section lacking one gives null,
        /// since NULL counts as its own distinct value.
        /// </summary>
        public static int? GetDefaultTicketTemplateId(List<int> sectionIds)
        {
            int? templateId;
            using (var scope = ConnectionScope.Get())
            {
                var templatesIds = scope.Connection.Query<int?>(@"select distinct DefaultTicketTemplateId from tHdSection 
                        where iHdSectionId in @Ids and sHdSectionNewHdTicketUrl is null", new { Ids = sectionIds }, scope.Transaction);

                templateId = templatesIds.Count() == 1 ? templatesIds.First() : null;
            }
            return templateId;
        }

        /// <summary>
        /// Heading for the new-ticket form: without a ticket type it uses the generic request word,
        /// with one the type's name in the current locale; a linked ticket adds the Linked word
        /// after New.
        /// </summary>
        public static string GetFormHeading(int? ticketTypeId, bool linkedTicket)
        {
            if (!ticketTypeId.HasValue)
            {
                if (!linkedTicket)
                {
                    return Localization.New + " - " + Localization.Request;

                }
                else
                {
                    return Localization.New + " " + Localization.Linked + " - " + Localization.Request;
                }
            }

            var ticketType = "";
            using (var scope = ConnectionScope.Get())
            {
                var query = scope.Connection.Query<string>(@"
                            SELECT c.LocalizedType TicketType FROM vTicketTypeLoc c
                            where id=@id AND TicketTypeLocaleId = @iLocaleId", new { id = ticketTypeId.Value, @iLocaleId = PersonPrincipal.CurrentPerson.LocaleId() }, scope.Transaction);
                // The result is cast to List<string> and its first entry read, so the type must
                // have a localized row in the person's locale.
                var list = (List<string>)query;
                ticketType = list[0];
            }

            if (!linkedTicket)
            {
                return Localization.New + " - " + ticketType;

            }
            else
            {
                return Localization.New + " " + Localization.Linked + " - " + ticketType;
            }
        }

        /// <summary>
        /// True when the Impact or Urgency ticket column is on the section's new-ticket form or
        /// attached to the section's ticket type; with no match no row comes back and
        /// FirstOrDefault gives false.
        /// </summary>
        public static bool IsShowingImpactOrUrgency(int sectionId)
        {
            using (var scope = ConnectionScope.Get())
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
                    )", new { sectionId }, scope.Transaction).FirstOrDefault();
            }
        }
    }
}
