/*
 * Creates tickets from values posted on a web form, and turns single form fields back into
 * plain-text or HTML body lines. HdTicketCreator reads sectionId and personId from the request and
 * is then set up through its properties. CreateNewHdTicket then builds a tHdTicket and copies form
 * columns aimed at tHdTicket onto it by reflection. It passes the other custom columns and the
 * prepared body to Ticket.Create in one transaction, then reloads the stored ticket. The
 * SimpleFormControl classes give each field the same cycle: Init clears it, FetchFromRequest finds
 * its request key and parses the posted string, and AppendToBody or AppendToBodyHtml writes its
 * display text. Most parse failures raise ValidationException with the field name.
 */
using Mimerex.API.Common.Model;
using Mimerex.API.SD.Exceptions;
using Mimerex.API.SD.Model;
using Mimerex.API.SD;
using Mimerex.API.Utils;
using Mimerex.Global;
using Mimerex.WebApp.Infrastructure.Data;
using Mimerex.WebApp.Models;
using Mimerex.WebApp.Models.Database;
using Mimerex.WebApp.Mappers.Common;
using Mimerex.WebApp.Resources;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Localization;
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Text;

namespace Mimerex.WebApp.Infrastructure.Custom
{
    /// <summary>
    /// Collects ticket settings from the request and from property setters, then creates and
    /// commits the ticket in one call to CreateNewHdTicket. The instance keeps this state between
    /// calls, so a setting made for one ticket stays for the next unless it is set again or
    /// cleared.
    /// </summary>
    public class HdTicketCreator
    {
        private tSla? _sla = null!;
        private string? _subject = null!;
        private string? _text = null!;
        private tHdSection _section = null!;
        private HttpContext? _httpContext = null!;
        private tPerson? _subjectPerson = null!;
        private string? _deviceCode = null!;
        private Guid? _intextGuid = null!;
        private string? _htmltext = null;
        private bool _ignoreRequiredColumns = false;
        private bool _serviceCatalog = false;
        /// <summary>
        /// Copied as it is into the new ticket's RequestedForPersonId; stays 0 unless the
        /// RequestedForPersonId setter is used.
        /// </summary>
        private int _requestedForPersonId;

        /// <summary>
        /// A null context or request skips all parameter reading and makes the current person the
        /// subject; the section then stays unset until HdSectionId is assigned.
        /// </summary>
        public HdTicketCreator(HttpContext httpContext)
        {
            _httpContext = httpContext;
            if (_httpContext is not null && _httpContext.Request is not null)
            {
                // Int32.Parse throws on a non-numeric sectionId, so a malformed parameter fails
                // construction rather than leaving the section unset.
                if (_httpContext.Request.HttpContext.GetParam("sectionId") is not null)
                {
                    _section = tHdSection.Get(Int32.Parse(_httpContext.Request.HttpContext.GetParam("sectionId")!), false)!;
                }

                // An empty personId is treated like a missing one, so the logged-in person becomes
                // the subject instead of Int32.Parse failing on "".
                if (_httpContext.Request.HttpContext.GetParam("personId") is not null &&
                    _httpContext.Request.HttpContext.GetParam("personId") != "")
                {
                    _subjectPerson = tPerson.Get(Int32.Parse(_httpContext.Request.HttpContext.GetParam("personId")!));
                }
                else
                {
                    _subjectPerson = PersonPrincipal.CurrentPerson;
                }
            }
            else
            {
                _subjectPerson = PersonPrincipal.CurrentPerson;
            }
        }

        /// <summary>
        /// Preconditions: a section must be set, and Text must be set unless HtmlText is; when
        /// HtmlText is set, ticketModel must not be null. Both out values are 0 until Ticket.Create
        /// succeeds, so a caller that catches an exception sees 0 for both.
        /// </summary>
        public tHdTicket? CreateNewHdTicket(tPerson? personContactsCtrl, Guid uniqueUploadId, out int hdTicketId, out int actId, DynamicModel? ticketModel = null)
        {
            hdTicketId = 0;
            actId = 0;
            // Everything from building the body to Ticket.Create runs inside this scope's
            // transaction; an exception leaves CommitTransaction unreached.
            using (ScopeInfo scope = ConnectionScope.Get())
            {
                scope.BeginTransaction();

                // The contact control's person, when given, becomes the requester object;
                // otherwise the subject from the constructor or Requester is used.
                tPerson ticketPersonCtrl = personContactsCtrl ?? _subjectPerson;

                // The user id comes from the contact person only when its id is positive. A
                // contact with id 0 still becomes RequesterPerson but leaves the subject's id on
                // the ticket.
                int personIdForTT = _subjectPerson.iPersonId;
                if (personContactsCtrl != null && personContactsCtrl.iPersonId > 0)
                    personIdForTT = personContactsCtrl.iPersonId;

                // A null _sla gives an SLA id of 0. Subject and device code are trimmed, and null
                // stays null.
                tHdTicket ticket = new()
                {
                    liHdTicketSlaId = _sla?.iSlaId ?? 0,
                    liHdTicketUserPersonId = personIdForTT,
                    sHdTicket = _subject?.Trim(),
                    sHdTicketDeviceCode = _deviceCode?.Trim(),
                    liHdTicketHdSectionId = _section!.iHdSectionId,
                    RequesterPerson = ticketPersonCtrl,
                    RequestedForPersonId = _requestedForPersonId
                };

                HtmlTextModel body;
                // HTML bodies need a stable body guid. If the model has none yet, one is created
                // and written back into ticketModel, so a later call with the same model reuses
                // it.
                if (_htmltext is not null)
                {
                    if (ticketModel!.TicketBodyGuid == Guid.Empty)
                    {
                        ticketModel.TicketBodyGuid = Guid.NewGuid();
                    }

                    body = _htmltext.PrepareHtmlMessageForAPI(uniqueUploadId, ticketModel.TicketBodyGuid);
                }
                else
                {
                    // Plain text is used only when no HtmlText was set. Both paths pass
                    // uniqueUploadId so that uploads tied to that id can be linked to the body.
                    body = _text!.PreparePlainTextMessageForAPI(uniqueUploadId);
                }

                
                // Only columns of controls that ticketModel marks as included in the body are
                // collected; a null model gives an empty list.
                var customColumns = GetColumnValuesFromColumnsControl(ticketModel);

                // Columns whose table is tHdTicket are written onto the ticket object before
                // ToApiTicket is called, so they reach the API as ticket fields rather than as
                // custom columns.
                UpdateTicketSystemColumns(ticket, customColumns);

                // The author of the first act is always the logged-in person, who can differ from
                // the ticket user set above. InsertToMainSolverServiceUsage is the reverse of
                // ServiceCatalog.
                NewTicketModel newTicketModel = new()
                {
                    Ticket = ticket.ToApiTicket(),
                    Description = body,

                    InitialActModel = new InitialActSettings()
                    {
                        ActAuthor = PersonPrincipal.CurrentPerson.ToApiPerson()
                    },
                    CustomColumns = GetTicketCustomColumns(customColumns),
                    NullColumnsNotSetOnProcess = false,
                    IgnoreRequiredColumns = _ignoreRequiredColumns,
                    InsertToMainSolverServiceUsage = !ServiceCatalog
                };

                // The comparison uses the user id chosen above, not ticketPersonCtrl's id;
                // ToPerson is still taken from ticketPersonCtrl.
                if (ticket.liHdTicketUserPersonId != newTicketModel.InitialActModel.ActAuthor.iPersonId) // nastaveni OnBehalf pokud neni author a Submitter stejny clovek
                {
                    newTicketModel.InitialActModel.ToPerson = ticketPersonCtrl.ToApiPerson();
                }

                Ticket.Create(newTicketModel);

                // The new ids are read from newTicketModel.Ticket after Ticket.Create, which fills
                // them in there; a missing starting act gives actId 0.
                hdTicketId = newTicketModel.Ticket.iHdTicketId;
                actId = newTicketModel.Ticket.liHdTicketStartingActId ?? 0;

                scope.CommitTransaction();

                // The ticket is loaded again by id after commit, so the caller gets the stored
                // record and not the object built above.
                return tHdTicket.Get(hdTicketId);
            }
        }

        /// <summary>
        /// Merges the API columns of every control in the body into one list. Union drops entries
        /// that equal ones already present under the default equality of CustomColumnsModel.
        /// </summary>
        private static IEnumerable<CustomColumnsModel> GetColumnValuesFromColumnsControl(DynamicModel? ticketModel)
        {
            var ccm = new List<CustomColumnsModel>();

            if (ticketModel != null)
            {
                foreach (var c in ticketModel.ColumnsControls)
                {
                    if (ticketModel.IsIncludedInBody(c.Name))
                        ccm = ccm.Union(c.ToApiCustomColumns()).ToList();
                }
            }

            return ccm;
        }

        /// <summary>
        /// Returns the first entry whose table is not tHdTicket, or null if there is none. Later
        /// entries with the same EntityId and table name have their ColumnValues unioned into it.
        /// Entries with another entity or table add nothing to the result.
        /// </summary>
        private static CustomColumnsModel? GetTicketCustomColumns(IEnumerable<CustomColumnsModel> ccm)
        {
            var cmc = ccm.Where((cc) => cc.CustomTableName != "tHdTicket");

            CustomColumnsModel? rubasek = null;
            foreach (var ccc in cmc)
            {
                if (rubasek == null)
                    rubasek = ccc;
                else
                {
                    if (ccc.EntityId == rubasek.EntityId && ccc.CustomTableName == rubasek.CustomTableName)
                    {
                        // This changes the first entry in place, so the object from the input
                        // sequence now holds the merged values.
                        rubasek.ColumnValues = rubasek.ColumnValues.Union(ccc.ColumnValues);
                    }
                }

            }

            return rubasek;
        }

        /// <summary>
        /// Each tHdTicket column value is assigned to the ticket property whose name equals
        /// ColumnName. For example, a ColumnName of sHdTicketDeviceCode overwrites the device code
        /// set from SetSystemColumns.
        /// </summary>
        private static void UpdateTicketSystemColumns(tHdTicket ticket, IEnumerable<CustomColumnsModel> ccm)
        {
            var cmc = ccm.Where((cc) => cc.CustomTableName == "tHdTicket");

            if (cmc != null)
            {
                foreach (var ccc in cmc)
                {
                    foreach (var cv in ccc.ColumnValues)
                    {
                        try
                        {
                            // If no property has that name, GetProperty returns null and the call
                            // throws; a value of the wrong type throws too. The catch below
                            // swallows both, so the column is skipped without any error.
                            ticket.GetType().GetProperty(cv.ColumnName)!.SetValue(ticket, cv.Value);
                        }
                        catch (Exception) { }
                    }
                }
            }
        }

        /// <summary>
        /// Sets the device code for the next CreateNewHdTicket. A tHdTicket column in the form can
        /// still overwrite it through UpdateTicketSystemColumns.
        /// </summary>
        public void SetSystemColumns(string? deviceCode)
        {
            _deviceCode = deviceCode;
        }

        public void ClearSystemColumns()
        {
            _deviceCode = null;
        }

        /// <summary>
        /// Write-only; 0 clears the SLA, and any other id is loaded through tSla.Get when assigned.
        /// </summary>
        public int SlaId
        {
            set
            {
                if (value == 0)
                {
                    _sla = null;
                    return;
                }
                _sla = tSla.Get(value);
            }
        }

        public string? Subject
        {
            set { _subject = value; }
        }

        public string? Text
        {
            set { _text = value; }
        }

        public string? HtmlText
        {
            set { _htmltext = value; }
        }

        public Guid IntextGuid
        {
            set { _intextGuid = value; }
        }

        /// <summary>
        /// Setting this to a different section than the current one drops any SLA already chosen,
        /// so SlaId must be assigned after HdSectionId to last. Values of 0 or below throw
        /// ArgumentOutOfRangeException.
        /// </summary>
        public int HdSectionId
        {
            get
            {
                if (_section is null)
                {
                    return 0;
                }
                return _section.iHdSectionId;
            }

            set
            {
                if (value <= 0)
                {
                    throw new ArgumentOutOfRangeException();
                }

                if ((_section is not null) && (_section.iHdSectionId != value))
                {
                    _sla = null;
                }

                // The section is loaded even when the id has not changed, so the stored object is
                // always fetched again.
                _section = tHdSection.Get(value, false)!;
            }
        }

        /// <summary>
        /// The same field as the subject set by the constructor. Assigning null here makes
        /// CreateNewHdTicket fail when it reads iPersonId unless a contact person is passed in.
        /// </summary>
        public tPerson? Requester
        {
            get => _subjectPerson;
            set => _subjectPerson = value;
        }

        public int RequestedForPersonId
        {
            set => _requestedForPersonId = value;
        }

        public bool IgnoreRequiredColumns
        {
            set => _ignoreRequiredColumns = value;
        }

        /// <summary>
        /// Read by CreateNewHdTicket to decide InsertToMainSolverServiceUsage: true means the
        /// ticket is not inserted into the main solver service usage.
        /// </summary>
        public bool ServiceCatalog
        {
            get => _serviceCatalog;
            set => _serviceCatalog = value;
        }
    }

    /// <summary>
    /// A posted form field that can be cleared with Init, filled by FetchFromRequest and written
    /// into a message body. Subclasses fix the value type, parsing and display format. _requestKey
    /// is valid only after GuessRequestParamKey or, for date fields, after FetchFromRequest.
    /// </summary>
    public abstract class SimpleFormControl
    {
        protected string _name;
        protected HttpContext _httpContext;
        protected string _requestKey;

        public abstract object? Value { get; set; }
        public abstract bool HasValue { get; }
        public abstract void Init();
        public abstract void FetchFromRequest();
        public abstract void AppendToBody(StringBuilder sb);
        public abstract void AppendToBodyHtml(StringBuilder sb, bool appendBr = true);
        /// <summary>
        /// Gives the field's HTML text alone, with no trailing &lt;br&gt;, by calling
        /// AppendToBodyHtml on an empty builder.
        /// </summary>
        public virtual string HtmlValue
        {
            get
            {
                StringBuilder sb = new();
                AppendToBodyHtml(sb, false);
                return sb.ToString();
            }
        }

        /// <summary>
        /// True when the request holds a key for this field in its CustomFormHtml form. It is
        /// looked up again on every read, so it depends on the current request.
        /// </summary>
        public bool IsHtml => DynamicModel.GuessRequestParamKey(_httpContext, _name, "CustomFormHtml") != null;

        public SimpleFormControl(string name, HttpContext httpContext)
        {
            _name = name;
            _httpContext = httpContext;
        }

        /// <summary>
        /// Must run before _requestKey is read; the key found depends on which name variant the
        /// request actually contains.
        /// </summary>
        protected void GuessRequestParamKey()
        {
            _requestKey = DynamicModel.GuessRequestParamKey(_httpContext, _name);
        }
    }

    /// <summary>
    /// Only int and bool are parsed and displayed; for any other struct type, FetchFromRequest
    /// leaves the value as it was and the Append methods write only the line end.
    /// </summary>
    public class SimpleNonnullableFormControl<T> : SimpleFormControl where T : struct
    {
        private object? _value;

        public SimpleNonnullableFormControl(string name, HttpContext httpContext)
            : base(name, httpContext)
        {
            _value = null!;
        }

        public override object? Value
        {
            get
            {
                return (T?)_value;
            }

            // A boxed nullable is either a boxed T or null, so both checks match the same values.
            // Null matches neither and throws ArgumentException, so the value can be cleared only
            // through FetchFromRequest.
            set
            {
                if (value is T || value is T?)
                {
                    _value = value;
                }
                else
                {
                    throw new ArgumentException(nameof(Value));
                }
            }
        }

        public override void Init()
        {
        }

        /// <summary>
        /// A missing key clears the value. A present key is parsed as described below, so a field
        /// that is absent from the request never raises a validation error.
        /// </summary>
        public override void FetchFromRequest()
        {
            GuessRequestParamKey();

            if (_httpContext.GetParam(_requestKey) is null)
            {
                _value = null;
                return;
            }

            string? sval = _httpContext.GetParam(_requestKey);

            // For int: "12" gives 12, "" or spaces give null, and "12a" throws ValidationException
            // with the field name.
            if (typeof(T) == typeof(int))
            {
                if (!int.TryParse(sval, out int t) && !string.IsNullOrWhiteSpace(sval))
                {
                    throw new ValidationException(_name, Localization.EnterNumberInRightFormatSentence, "");
                }
                _value = string.IsNullOrWhiteSpace(sval) ? (object?)null : t;
            }
            else if (typeof(T) == typeof(bool))
            {
                // Only the text before the first comma is parsed, so a posted "true,false" gives
                // true. Anything that does not parse leaves r false, so the value ends up false
                // rather than null.
                if (!bool.TryParse(StringExtensions.GetFirstInSplit(sval!, ','), out bool r))
                {
                    _value = false;
                }
                _value = r;
            }
        }

        public override bool HasValue
        {
            get
            {
                return ((T?)_value).HasValue;
            }
        }

        /// <summary>
        /// An int is written as posted and a bool as the localized Yes or No. The line ends even
        /// when there is no value, so each field keeps its own line in the body.
        /// </summary>
        public override void AppendToBody(StringBuilder sb)
        {
            if (HasValue)
            {
                if (typeof(T) == typeof(int))
                {
                    sb.Append(((T?)_value)!.Value);
                }
                else if (typeof(T) == typeof(bool))
                {
                    if (((bool?)_value)!.Value)
                    {
                        sb.Append(Localization.Yes);
                    }
                    else
                    {
                        sb.Append(Localization.No);
                    }
                }
            }
            sb.AppendLine();
        }

        /// <summary>
        /// The same as AppendToBody, but the line end is a &lt;br&gt; that the caller can leave
        /// out, which HtmlValue does.
        /// </summary>
        public override void AppendToBodyHtml(StringBuilder sb, bool appendBr = true)
        {
            if (HasValue)
            {
                if (typeof(T) == typeof(int))
                {
                    sb.Append(((T?)_value)!.Value);
                }
                else if (typeof(T) == typeof(bool))
                {
                    if (((bool?)_value)!.Value)
                    {
                        sb.Append(Localization.Yes);
                    }
                    else
                    {
                        sb.Append(Localization.No);
                    }
                }
            }

            if (appendBr)
            {
                sb.AppendLine("<br>");
            }
        }

    }

    /// <summary>
    /// A nullable double field. Parsing uses the current person's culture, so decimal and group
    /// separators follow that person's locale.
    /// </summary>
    public class SimpleDoubleFormControl : SimpleFormControl
    {
        private double? _value;

        public SimpleDoubleFormControl(string name, HttpContext httpContext)
            : base(name, httpContext)
        {
            _value = default(double?);
        }

        public override object? Value
        {
            get
            {
                return _value;
            }

            // Null and boxed doubles pass, since null matches double?; any other type, even an
            // int, throws ArgumentException.
            set
            {
                if (value is double?)
                {
                    _value = (double?)value;
                }
                else
                {
                    throw new ArgumentException(nameof(Value));
                }
            }
        }

        /// <summary>
        /// Unlike HtmlValue, this passes precision and locale through to the formatting, so the
        /// caller decides how the number is shown.
        /// </summary>
        public virtual string HtmlLocalizedValue(int? precision = null, int? localeId = null)
        {
            StringBuilder sb = new();
            AppendToBodyHtmlLocalized(sb, false, precision, localeId);
            return sb.ToString();
        }

        public virtual string ToLocalizedString(int? precision = null, int? localeId = null)
        {
            if (!_value.HasValue)
                return string.Empty;

            return ((double)_value.Value).ToLocalizedString(precision, localeId);
        }

        public override void Init()
        {
            _value = default(double?);
        }

        public override void FetchFromRequest()
        {
            GuessRequestParamKey();

            if (_httpContext.GetParam(_requestKey) is null)
            {
                _value = default(double?);
                return;
            }

            string? sval = _httpContext.GetParam(_requestKey);
            if (string.IsNullOrWhiteSpace(sval))
            {
                _value = default(double?);
                return;
            }

            // The culture comes from the current person's LocaleId, or 1033 when there is no
            // current person. In a culture whose decimal separator is a comma, "1,5" reads as 1.5.
            if (!double.TryParse(sval, NumberStyles.Number, CultureInfo.GetCultureInfo(PersonPrincipal.CurrentPerson?.LocaleId() ?? 1033), out double t)
                && !_requestKey.Contains("TravelDistance") && !string.IsNullOrWhiteSpace(sval))
            {
                throw new ValidationException(_name, Localization.EnterNumberInRightFormatSentence, "");
            }

            _value = t;
        }

        public override bool HasValue
        {
            get
            {
                return _value.HasValue;
            }
        }

        /// <summary>
        /// Uses ToLocalizedString with default arguments; callers that need a given precision or
        /// locale use AppendToBodyHtmlLocalized or HtmlLocalizedValue.
        /// </summary>
        public override void AppendToBody(StringBuilder sb)
        {
            if (this.HasValue)
            {
                sb.Append(((double)_value!).ToLocalizedString());
            }
            sb.AppendLine();
        }

        public override void AppendToBodyHtml(StringBuilder sb, bool appendBr = true)
        {
            if (HasValue)
            {
                sb.Append(((double)_value!).ToLocalizedString());
            }
            if (appendBr)
            {
                sb.AppendLine("<br>");
            }
        }

        /// <summary>
        /// Like AppendToBodyHtml, but formats with the given precision and locale, where null
        /// leaves the default of ToLocalizedString.
        /// </summary>
        public virtual void AppendToBodyHtmlLocalized(StringBuilder sb, bool appendBr = true, int? precision = null, int? localeId = null)
        {
            if (HasValue)
            {
                sb.Append(((double)_value!).ToLocalizedString(precision, localeId));
            }
            if (appendBr)
            {
                sb.AppendLine("<br>");
            }
        }
    }

    /// <summary>
    /// A text field whose posted string is stored unparsed. HTML output encodes it unless the
    /// request marks the field as HTML.
    /// </summary>
    public class SimpleStringFormControl : SimpleFormControl
    {
        protected string? _value;

        public SimpleStringFormControl(string name, HttpContext httpContext)
            : base(name, httpContext)
        {
            _value = null!;
        }
        public override object? Value
        {
            get
            {
                return _value;
            }

            set
            {
                if (value is string)
                {
                    _value = (string)value;
                }
                else
                {
                    throw new ArgumentException(nameof(Value));
                }
            }
        }

        /// <summary>
        /// Plain fields count an empty string as a value; HTML fields treat only the empty string
        /// as having no value.
        /// </summary>
        public override bool HasValue
        {
            get
            {
                return (!IsHtml && _value is not null) || (IsHtml && _value != "");
            }
        }

        public override void Init()
        {
            _value = null;
        }

        /// <summary>
        /// A missing key is read through GetParam, so the value holds whatever GetParam returns for
        /// it.
        /// </summary>
        public override void FetchFromRequest()
        {
            GuessRequestParamKey();
            _value = _httpContext.GetParam(_requestKey);
        }

        /// <summary>
        /// A null value writes nothing at all, not even a line end, unlike the number fields.
        /// </summary>
        public override void AppendToBody(StringBuilder sb)
        {
            if (_value is null)
                return;

            // Multi-line text is made to start on its own line: if the builder does not already
            // end with a newline, one is added first.
            bool containsNewLines = _value.Contains(Environment.NewLine);
            if (containsNewLines && !sb.ToString().EndsWith(Environment.NewLine))
            {
                sb.AppendLine();
            }

            sb.AppendLine(_value);
        }

        /// <summary>
        /// The same layout as AppendToBody. In HTML mode the break text also goes onto the extra
        /// leading line, and each text line ends with &lt;br&gt; only when appendBr is set.
        /// </summary>
        public override void AppendToBodyHtml(StringBuilder sb, bool appendBr = true)
        {
            if (_value is null)
                return;

            string br = appendBr ? "<br>" : string.Empty;
            bool containsNewLines = _value.Contains(Environment.NewLine);
            if (containsNewLines && !sb.ToString().EndsWith(Environment.NewLine))
            {
                sb.AppendLine(br);
            }
            // HTML posted in its HTML form is written as sent; any other text is encoded first.
            if (IsHtml)
            {
                sb.AppendLine(_value + br);
            }
            else
            {
                sb.AppendLine((StringLib.HtmlEncode2(_value, true) + br));
            }
        }

    }

    /// <summary>
    /// A date or date-time field stored in a CustomDateTimeModel. The value is converted to the
    /// user's local time when written, and parsing failures are reported through
    /// ValidationException.
    /// </summary>
    public class SimpleDateTimeFormControl : SimpleFormControl
    {
        private CustomDateTimeModel _value;

        public SimpleDateTimeFormControl(string name, HttpContext httpContext)
            : base(name, httpContext)
        {
            _value = new CustomDateTimeModel();
        }

        /// <summary>
        /// Read gives the model's Value when HasValue is set, otherwise null.
        /// </summary>
        public override object? Value
        {
            get
            {
                if (_value.HasValue)
                {
                    return _value.Value;
                }

                return null;
            }

            // DateTime, DateTime? and CustomDateTimeModel are accepted. Any other type is ignored
            // without an exception, so the earlier value stays.
            set
            {
                if (value is DateTime)
                {
                    _value.Value = (DateTime)value;
                }
                else if (value is DateTime?)
                {
                    _value.Value = (DateTime?)value;
                }
                else if (value is CustomDateTimeModel)
                {
                    _value.Value = ((CustomDateTimeModel)value).Value;
                }
            }
        }

        public override bool HasValue
        {
            get
            {
                return _value.HasValue;
            }
        }

        public override void Init()
        {
            _value = new CustomDateTimeModel();
        }

        /// <summary>
        /// Tries the field name as it stands, then the name in square brackets; for a field named
        /// Due, the keys tried are Due and [Due]. The first key that yields a value becomes
        /// _requestKey.
        /// </summary>
        public override void FetchFromRequest()
        {
            _value = null;

            CustomDateTimeModel dtCtrl;
            //try 1: format without parantheses
            dtCtrl = new CustomDateTimeModel(_httpContext, _name);
            // Validate runs only once a value was found, so a malformed date that still produced a
            // value throws ValidationException with the field name.
            if (dtCtrl.HasValue)
            {
                _requestKey = _name;
                _value = dtCtrl;
                Validate();
                return;
            }

            //try 2: format in parantheses
            dtCtrl = new CustomDateTimeModel(_httpContext, $"[{_name}]");
            if (dtCtrl.HasValue)
            {
                _requestKey = "[" + _name + "]";
                _value = dtCtrl;
                Validate();
                return;
            }

            // When neither form gave a value, _value is still null at this point, so this call
            // returns without checking. An empty model then replaces null, so later calls do not
            // find null.
            Validate();
            _requestKey = _name;
            _value = new CustomDateTimeModel(); //null values are expected and they are validated in other code
        }

        /// <summary>
        /// An invalid model writes nothing at all, an empty one writes a blank line, and a set one
        /// writes a single line.
        /// </summary>
        public override void AppendToBody(StringBuilder sb)
        {
            if (!_value.Validate())
                return;

            if (!_value.HasValue)
            {
                sb.AppendLine();
                return;
            }

            // The stored time is converted to the user's local time; ShowOnlyDate drops the time
            // part through the short date format.
            DateTime dt = _value.Value!.Value.ToUserLocal();
            string? str = _value.ShowOnlyDate ? dt.ToShortDateString() : dt.ToString();
            sb.AppendLine(str);
        }

        public override void AppendToBodyHtml(StringBuilder sb, bool appendBr = true)
        {
            if (!_value.Validate())
                return;

            if (_value.HasValue)
            {
                DateTime dt = _value.Value!.Value.ToUserLocal();
                string? str = _value.ShowOnlyDate ? dt.ToShortDateString() : dt.ToString();
                sb.AppendLine(StringLib.HtmlEncode2(str, true));
            }

            if (appendBr)
            {
                sb.AppendLine("<br>");
            }
        }

        /// <summary>
        /// A null model counts as nothing to check; only a model that exists and fails its own
        /// Validate throws.
        /// </summary>
        private void Validate()
        {
            if (_value is null)
                return;

            if (!_value.Validate())
            {
                throw new ValidationException(_name, Localization.EnterDateInRightFormat, "");
            }
        }

    }

    /// <summary>
    /// A multi-choice field posted as comma-separated keys. Display text comes from PossibleValues,
    /// which must be set before the field is written whenever it has a value.
    /// </summary>
    public class CheckBoxListControl : SimpleFormControl
    {
        public List<string> _value;

        public CheckBoxListControl(string name, HttpContext httpContext)
            : base(name, httpContext)
        {
            _value = new List<string>();
        }

        public override object? Value
        {
            get
            {
                return _value;
            }

            // A string is split on commas, so "3,7" becomes the keys "3" and "7". Any string
            // sequence is copied, and other types throw ArgumentException.
            set
            {
                if (value is string)
                {
                    _value = new List<string>(((string)value).Split(','));
                }
                else if (value is IEnumerable<string>)
                {
                    _value = new List<string>((IEnumerable<string>)value);
                }
                else
                {
                    throw new ArgumentException(nameof(Value));
                }
            }
        }

        public IDictionary<string, string>? PossibleValues { get; set; }

        public override bool HasValue
        {
            get
            {
                return _value.Count > 0;
            }
        }

        public override void Init()
        {
            _value = new List<string>();
        }

        /// <summary>
        /// A missing or empty parameter gives an empty list. A value of "3,7" gives two keys, and
        /// empty parts between commas stay in the list as empty keys.
        /// </summary>
        public override void FetchFromRequest() //we cannot use ModelBinder because the name is not static (depends on column ID)
        {
            GuessRequestParamKey();
            string? sval = _httpContext.GetParam(_requestKey);
            if (string.IsNullOrEmpty(sval))
            {
                _value = new List<string>();
            }
            else
            {
                _value = new List<string>(sval.Split(','));
            }
        }

        /// <summary>
        /// Writes a line end first, then one "- label" line per chosen key. Newlines are taken out
        /// of labels and spaces trimmed, and keys not found in PossibleValues are skipped. With
        /// nothing chosen, nothing is written, not even a line end.
        /// </summary>
        public override void AppendToBody(StringBuilder sb)
        {
            if (this.HasValue)
            {
                sb.AppendLine();
                foreach (string key in _value)
                {
                    if (PossibleValues!.ContainsKey(key))
                    {
                        sb.Append("- ");
                        sb.AppendLine(PossibleValues[key].Replace("\n", "").Trim());
                    }
                }
            }
        }

        /// <summary>
        /// Here the leading line break is a &lt;br&gt; and is left out when appendBr is false, but
        /// each item still ends with its own &lt;br&gt;.
        /// </summary>
        public override void AppendToBodyHtml(StringBuilder sb, bool appendBr = true)
        {
            if (this.HasValue)
            {
                if (appendBr)
                    sb.AppendLine("<br>");

                foreach (string key in _value)
                {
                    if (PossibleValues!.ContainsKey(key))
                    {
                        sb.Append("- ");
                        sb.AppendLine(StringLib.HtmlEncode2(PossibleValues[key].Replace("\n", "").Trim(), true) + "<br>");
                    }
                }
            }
        }
    }

    /// <summary>
    /// A single-choice field whose posted string is a key into PossibleValues; fetching and
    /// HasValue come from the string field.
    /// </summary>
    public class RadioButtonListControl : SimpleStringFormControl
    {
        public RadioButtonListControl(string name, HttpContext httpContext)
            : base(name, httpContext)
        {
        }

        public IDictionary<string, string>? PossibleValues { get; set; }

        /// <summary>
        /// A key missing from PossibleValues writes a blank line, just as an empty field does, so
        /// the raw key never reaches the body.
        /// </summary>
        public override void AppendToBody(StringBuilder sb)
        {
            if (this.HasValue && PossibleValues!.ContainsKey(_value!))
            {
                sb.AppendLine(PossibleValues[_value!].Replace("\n", "").Trim());
            }
            else
            {
                sb.AppendLine();
            }
        }

        /// <summary>
        /// An unknown or empty key writes no label, only the optional &lt;br&gt;.
        /// </summary>
        public override void AppendToBodyHtml(StringBuilder sb, bool appendBr = true)
        {
            if (this.HasValue && PossibleValues!.ContainsKey(_value!))
            {
                sb.AppendLine(StringLib.HtmlEncode2(PossibleValues[_value].Replace("\n", "").Trim(), true));
            }

            if (appendBr)
            {
                sb.AppendLine("<br>");
            }
        }
    }

    /// <summary>
    /// A field bound to a database column, with a value that is an int or a string. The type is
    /// taken from the column's DbType when a column id is known, and otherwise from the first value
    /// assigned.
    /// </summary>
    public class CustomValuesControl : SimpleFormControl
    {
        private Type? _determinedType;
        private object? _value;
        private int _columnId;

        public CustomValuesControl(string name, HttpContext httpContext)
            : base(name, httpContext)
        {
            ColumnId = 0;
        }

        /// <summary>
        /// Only positive ids of existing columns set the type: an Int column gives int and any
        /// other column gives string. Other ids keep the earlier type, which may still be
        /// undetermined.
        /// </summary>
        public int ColumnId
        {
            get
            {
                return _columnId;
            }

            set
            {
                _columnId = value;
                if (_columnId > 0)
                {
                    tColumn? column = tColumn.GetById(_columnId, false);
                    if (column != null)
                    {
                        if (column.DbType == SqlDbType.Int)
                        {
                            _determinedType = typeof(int);
                        }
                        else
                        {
                            _determinedType = typeof(string);
                        }
                    }
                }
            }
        }

        public override object? Value
        {
            get
            {
                return _value;
            }

            set
            {
                // An undetermined type is fixed by the first int or string assigned; other values
                // are ignored and the type stays unknown. Once the type is fixed, values of
                // another type are ignored without an exception. Null is accepted only when the
                // type is already known.
                if (_determinedType is null) //determined type is empty - try to guess
                {
                    if (value is int)
                    {
                        _determinedType = typeof(int);
                        _value = (int)value;
                    }
                    else if (value is int?)
                    {
                        _determinedType = typeof(int);
                        _value = (int?)value;
                    }
                    else if (value is string)
                    {
                        _determinedType = typeof(string);
                        _value = (string)value;
                    }
                }
                else if (_determinedType == typeof(int) && (value is int || value is null))
                {
                    _value = (int?)value;
                }
                else if (_determinedType == typeof(string) && (value is string || value is null))
                {
                    _value = (string?)value;
                }
            }
        }

        /// <summary>
        /// A field whose type is not yet known counts as having a value. Otherwise a string needs
        /// to be non-empty and an int needs to be non-null.
        /// </summary>
        public override bool HasValue
        {
            get
            {
                if (_determinedType is null)
                {
                    return true;
                }
                if (_determinedType == typeof(string))
                {
                    return !string.IsNullOrEmpty((string?)_value);
                }

                return ((int?)_value).HasValue;
            }
        }

        /// <summary>
        /// The type is cleared as well, so the next ColumnId or first assigned value decides it
        /// again.
        /// </summary>
        public override void Init()
        {
            _value = null;
            _determinedType = null;
        }

        /// <summary>
        /// The column id is posted under the field key with .ColumnId added. If it is missing or
        /// not a number, the field keeps its earlier value and type.
        /// </summary>
        public override void FetchFromRequest() //we cannot use ModelBinder because the name is not static (depends on column ID)
        {
            GuessRequestParamKey();

            string? t = _httpContext.GetParam(_requestKey + ".ColumnId");
            if (!string.IsNullOrEmpty(t) && int.TryParse(t, out int cid))
            {
                ColumnId = cid;
                t = _httpContext.GetParam(_requestKey);

                // For an int column, an empty post gives null and "42" gives 42; text that is not
                // a number throws FormatException with the column id. Any other column stores the
                // posted string as it is, including null.
                if (_determinedType == typeof(int))
                {
                    if (string.IsNullOrEmpty(t))
                    {
                        _value = null;
                    }
                    else if (int.TryParse(t, out int r))
                    {
                        _value = r;
                    }
                    else
                        throw new FormatException($"Received data format not supported for column ID {ColumnId}");
                }
                else
                {
                    _value = t;
                }
            }
        }

        /// <summary>
        /// Ints are written through ColumnValueWithCustom.GetIndexedValue and strings through
        /// GetStringValue for this column id, and the text they return is what goes into the body.
        /// A field with no value writes a blank line.
        /// </summary>
        public override void AppendToBody(StringBuilder sb)
        {
            if (HasValue)
            {
                // When the type is still undetermined, HasValue is true but _value may be null,
                // and the string branch then passes null to GetStringValue.
                if (_determinedType == typeof(int))
                {
                    tColumn? column = tColumn.GetById(_columnId, false);
                    sb.AppendLine(ColumnValueWithCustom.GetIndexedValue(((int?)_value)!.Value, null));
                }
                else
                {
                    sb.AppendLine(ColumnValueWithCustom.GetStringValue(((string)_value!), _columnId, null));
                }
            }
            else
            {
                sb.AppendLine();
            }
        }

        /// <summary>
        /// The same lookups as AppendToBody with the text HTML-encoded. With no value, only the
        /// optional &lt;br&gt; is written.
        /// </summary>
        public override void AppendToBodyHtml(StringBuilder sb, bool appendBr = true)
        {
            if (HasValue)
            {
                if (_determinedType == typeof(int))
                {
                    tColumn? column = tColumn.GetById(_columnId, false);
                    sb.AppendLine(StringLib.HtmlEncode2(ColumnValueWithCustom.GetIndexedValue(((int?)_value)!.Value, null), true));
                }
                else
                {
                    sb.AppendLine(StringLib.HtmlEncode2(ColumnValueWithCustom.GetStringValue(((string)_value!), _columnId, null), true));
                }
            }

            if (appendBr)
            {
                sb.AppendLine("<br>");
            }
        }
    }
}
