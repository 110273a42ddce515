/*
 * Holds the controls of one dynamically described form during a web request, keyed by name, and
 * turns posted request data into typed values, validation errors and a ticket body. Controls are
 * created on demand by a type-driven factory and stored in one shared dictionary. The dictionary
 * is read by the generic lookups, the typed accessors, the dynamic member access and the indexer.
 * FetchFromRequest reads a JSON list of form items from the request and binds and checks each
 * control in that order. Later, MakeBody or MakeBodyHtml walk the same list to render the chosen
 * values as plain text or HTML.
 */
using Mimerex.API.SD.Exceptions;
using Mimerex.Apps;
using Mimerex.Global;
using Mimerex.WebApp.Models;
using Mimerex.WebApp.Models.Database;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.AspNetCore.Mvc.ModelBinding;
using Microsoft.Extensions.Configuration;
using NLog;
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Dynamic;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;

namespace Mimerex.WebApp.Infrastructure.Custom
{
    /// <summary>
    /// Derives from DynamicObject so views can read registered controls as members, for example
    /// model.SomeName, through TryGetMember.
    /// </summary>
    public class DynamicModel : DynamicObject
    {
        /// <summary>
        /// Only set by SetCustomResources. GetResource dereferences it, so SetCustomResources must
        /// run before any resource lookup.
        /// </summary>
        public ResxResourceManager CustomResources;

        private enum ModelStage { Init, Page, Process }

        private HttpContext _httpContext;

        /// <summary>
        /// These prefixes are put into the CleanFormItemName patterns at call time. Changing one
        /// changes which posted names are unwrapped, for example "ColumnsControl[CER]" becoming
        /// "CER".
        /// </summary>
        public static string ColumnsControlRequestKeyPrefix = "ColumnsControl";
        public static string SectionRequestKeyPrefix = "Section";
        public static string AttachmentRequestKeyPrefix = "Attachment";

        public const string PrecompiledCustomAssemblyName = "Mimerex.WebApp.Custom.Precompiled";

        /// <summary>
        /// The single registry of controls keyed by their cleaned name. Every accessor, the factory
        /// and the body builders read or add entries here, so each name maps to at most one
        /// control.
        /// </summary>
        private Dictionary<string, object> _control;
        /// <summary>
        /// Stays null until FetchFromRequest deserializes the posted "__fields__" JSON. Until then,
        /// IsIncludedInBody returns false and both body builders write nothing.
        /// </summary>
        private IEnumerable<DynamicFormItem> _formItems;
        /// <summary>
        /// Starts as a fresh Guid for each new model. FetchFromRequest then replaces it with the
        /// posted "BodyHtmlUniqueidUploadId" value, or Guid.Empty when that value does not parse.
        /// </summary>
        public Guid TicketBodyGuid;

        /// <summary>
        /// The registry must exist before the typed accessors and GetControl are used. Building the
        /// FAQ wrapper creates and registers a section control named "HdSection1" through the
        /// factory and copies its SectionId.
        /// </summary>
        public DynamicModel(HttpContext httpContext)
        {
            this._httpContext = httpContext;
            _control = new Dictionary<string, object>();
            ColumnsControl = new TypedAccessor<ColumnsControl>(this);
            Section = new TypedAccessor<HdSection>(this);
            Attachment = new TypedAccessor<AttachmentsModel>(this);
            TicketBodyGuid = Guid.NewGuid();
            Cost = new TypedAccessor<WorkTimeCostModel>(this);

            FAQModelWrapper = new FAQModelWrapper()
            {
                SectionId = ((HdSection)this.GetControl<HdSection>("HdSection1")).SectionId
            };
        }

        /// <summary>
        /// Chooses where the resx resources for the calling class are read from. For the
        /// precompiled custom assembly it uses embedded resources named from the last namespace
        /// segment and the class name. For example, a class Order in namespace X.Y.Forms gives
        /// "Forms.Resources.Order".
        /// </summary>
        public void SetCustomResources(object creator)
        {
            var type = creator.GetType();
            var className = type.Name;
            var assemblyName = type.Assembly.GetName().Name;
            if (assemblyName == PrecompiledCustomAssemblyName)
            {
                var folderName = type.Namespace.Split('.').Last();
                var resourceName = folderName + ".Resources." + className;
                CustomResources = new ResxResourceManager(resourceName, type.Assembly);
            }
            else
            {
                // Otherwise the resources are read from a folder on disk. The folder is the
                // application base directory with "\bin" removed, then a fixed-length leading part
                // of the namespace is dropped, the rest is turned into backslash-separated
                // folders, and "\Resources" is appended.
                string dir = AppDomain.CurrentDomain.BaseDirectory.ToString().Replace("\\bin", "") + type.Namespace.Replace(".", "\\").Substring(13) + "\\Resources";
                CustomResources = new ResxResourceManager(className, dir);
            }
        }

        public string GetResource(string resourceName, CultureInfo cultureInfo = null)
        {
            return CustomResources.GetCurrentCultureString(resourceName, cultureInfo);
        }

        /// <summary>
        /// Binds every control listed in the posted form description and records problems in the
        /// model state. Two cases stop the method with InvalidOperationException: "__fields__" is
        /// missing or empty, or it deserializes to no items. Work-time and travel fields are not
        /// checked one by one. They are collected during the loop and validated together
        /// afterwards.
        /// </summary>
        public void FetchFromRequest(ModelStateDictionary state)
        {
            string fields = _httpContext.GetParam("__fields__");
            if (string.IsNullOrEmpty(fields))
            {
                throw new InvalidOperationException();
            }

            // TryParse leaves TicketBodyGuid as Guid.Empty on failure. The explicit assignment
            // keeps that result when the parameter is missing or malformed.
            if (!Guid.TryParse(_httpContext.GetParam("BodyHtmlUniqueidUploadId"), out TicketBodyGuid))
            {
                TicketBodyGuid = Guid.Empty;
            }

            _formItems = JsonConvert.DeserializeObject<IEnumerable<DynamicFormItem>>(fields.ToString());
            if (_formItems == null || _formItems.Count() == 0)
            {
                throw new InvalidOperationException();
            }

            // These collect the work-time, travel-time and distance inputs across the loop,
            // because they belong to one WorkTimeCostModel. keySubstring is the bracketed key
            // taken from the work-time field name.
            string WorkTimeText = "";
            string TravelTimeText = "";
            double? TravelDistance = null;
            string keySubstring = "";
            
            //proces input
            foreach (DynamicFormItem item in _formItems)
            {
                // Each item is wrapped on its own, so a ValidationException from one control
                // becomes a model error and the remaining items are still processed.
                try
                {
                    if (item.type == DynamicFormItem.Types.Control)
                    {
                        switch (item.ctrl)
                        {
                            case "text":
                                // GetControl returns an existing registration under this name
                                // whatever its type. Otherwise it creates one of the requested
                                // type, so the first type used for a name decides its control
                                // class.
                                SimpleFormControl scText = GetControl<string>(CleanFormItemName(item.name));
                                scText.FetchFromRequest();
                                // Work-time and travel-time text skip the simple required check
                                // and are validated later through the cost model.
                                if (item.name.Contains("WorkTimeText"))
                                {
                                    WorkTimeText = scText.Value.ToString();
                                    // Takes the text between the first "[" and the first "]". For
                                    // "WorkTimeText[42]": start 12, end 15, length 3, so
                                    // Substring(13, 2) gives "42".
                                    int keySubstringStartIndex = item.name.IndexOf("[");
                                    int keySubstringEndIndex = item.name.IndexOf("]");
                                    int keySubstringLenght = keySubstringEndIndex - keySubstringStartIndex;
                                    keySubstring = item.name.Substring(keySubstringStartIndex + 1, keySubstringLenght - 1);
                                }
                                else if (item.name.Contains("TravelTimeText"))
                                {
                                    TravelTimeText = scText.Value.ToString();
                                }
                                else
                                {
                                    CheckSimpleRequired(item, scText, state);
                                }
                                break;
                            case "number":
                                SimpleFormControl scInt = GetControl<int>(CleanFormItemName(item.name));
                                scInt.FetchFromRequest();
                                CheckSimpleRequired(item, scInt, state);
                                break;
                            case "double":
                                SimpleDoubleFormControl scDouble = GetControl<double>(CleanFormItemName(item.name));
                                scDouble.FetchFromRequest();
                                if (item.name.Contains("TravelDistance"))
                                {
                                    // A missing distance stays null, so together with the two
                                    // texts it decides below whether a cost model is validated at
                                    // all.
                                    TravelDistance = scDouble.HasValue ? Convert.ToDouble(scDouble.Value) : (double?)null;
                                }
                                else
                                {
                                    CheckSimpleRequired(item, scDouble, state);
                                }
                                break;
                            case "datetime":
                                SimpleFormControl scDate = GetControl<DateTime>(CleanFormItemName(item.name));
                                scDate.FetchFromRequest();
                                CheckSimpleRequired(item, scDate, state);
                                break;
                            case "columns-control":
                                // The columns control checks its own required columns. Its
                                // validation and format errors are caught here so one faulty
                                // column does not end the loop.
                                ColumnsControl ccc = (ColumnsControl)GetControl<ColumnsControl>(CleanFormItemName(item.name));
                                try
                                {
                                    ccc.FetchFromRequest(state, item.visibleFields);
                                    ccc.CheckRequired();
                                }
                                catch (ValidationException ex)
                                {
                                    state.AddModelError(ex.Field, ex.Message);
                                }
                                catch (FormatException ex)
                                {
                                    // Format errors are added under the empty key, so they count
                                    // as model-level errors rather than errors of one field.
                                    state.AddModelError("", ex.Message);
                                }
                                break;
                            case "checkbox-list":
                                CheckBoxListControl ctr = GetControl<CheckBoxListControl>(CleanFormItemName(item.name));
                                ctr.FetchFromRequest();
                                // The allowed options come from the posted item description. They
                                // are assigned after reading the request value.
                                ctr.PossibleValues = item.controls;
                                CheckSimpleRequired(item, ctr, state);
                                break;
                            case "custom-values":
                                SimpleFormControl cvt = GetControl<CustomValuesControl>(CleanFormItemName(item.name));
                                cvt.FetchFromRequest();
                                CheckSimpleRequired(item, cvt, state);
                                break;

                            case "checkbox":
                                SimpleFormControl cbl = GetControl<bool>(CleanFormItemName(item.name));
                                cbl.FetchFromRequest();
                                CheckSimpleRequired(item, cbl, state);
                                break;

                            case "radio-list":
                                RadioButtonListControl rlc = GetControl<RadioButtonListControl>(CleanFormItemName(item.name));
                                rlc.FetchFromRequest();
                                // RadioButtonListControl is already fetched once inside
                                // ControlFactory when first created. This call fetches it again
                                // before the options are set.
                                rlc.PossibleValues = item.controls;
                                CheckSimpleRequired(item, rlc, state);
                                break;
                            case "upload":
                                // Only registers the attachments model under the cleaned name so
                                // later code can find it. Nothing is read from the request here.
                                AttachmentsModel attachmentsModel = GetControl<AttachmentsModel>(CleanFormItemName(item.name));
                                break;

                            case "section":
                                HdSection hs = GetControl<HdSection>(CleanFormItemName(item.name));
                                hs.FetchFromRequest();
                                break;
                        }
                    }

                }
                catch (ValidationException ex)
                {
                    // Maps the exception's field to the key actually posted, plain or
                    // square-bracketed, so the error shows next to the right input.
                    state.AddModelError(GuessRequestParamKey(ex.Field), ex.Message);
                }  
            }

            // The cost model is validated only if at least one work-time, travel-time or distance
            // value was posted. If no work-time field was seen, keySubstring is still empty and
            // the model is looked up under the empty name.
            if (!string.IsNullOrEmpty(WorkTimeText) || !string.IsNullOrEmpty(TravelTimeText) || TravelDistance != null)
            {
                WorkTimeCostModel cost = GetControl<WorkTimeCostModel>(keySubstring);
                cost.TravelTimeText = TravelTimeText;
                cost.WorkTimeText = WorkTimeText;
                cost.TravelDistance = TravelDistance;
                try
                {
                    // Validate is called only when TryValidate returns true. Its
                    // ValidationException is turned into a model error below.
                    if (cost.TryValidate())
                    {
                        cost.Validate();
                    }
                }
                catch (ValidationException ex)
                {
                    // Only two-part fields are reported. The key is put back in brackets, so with
                    // key "42" a field "Cost.WorkTimeText" becomes "Cost[42].WorkTimeText". Fields
                    // of any other shape add no error.
                    string[] field = ex.Field.Split('.');
                    if (field.Length == 2)
                    {
                        state.AddModelError(field[0] + "[" + keySubstring + "]." + field[1], ex.Message);
                    }
                }
            }
        }


        /// <summary>
        /// Compares against cleaned item names, so both "[PER]" and "PER" in the description match
        /// the name "PER".
        /// </summary>
        internal bool IsIncludedInBody(string name)
        {
            if (_formItems == null) return false;
            return _formItems.Any(dfi => CleanFormItemName(dfi.name) == name && dfi.includeInBody);
        }

        /// <summary>
        /// Adds an error only for required items. A control without a value, or with an empty
        /// string value, counts as missing. The error is filed under the raw item name, with the
        /// item's required text as the message.
        /// </summary>
        private static void CheckSimpleRequired(DynamicFormItem item, SimpleFormControl fc, ModelStateDictionary state)
        {
            if (item.IsRequired)
            {
                if (!fc.HasValue || (fc.Value.GetType() == typeof(string) && string.IsNullOrEmpty(fc.Value.ToString())))
                {
                    state.AddModelError(item.name, item.required);
                }
            }
        }

        /// <summary>
        /// Renders the included items in the posted order as HTML. Labels and the titles of simple
        /// controls are followed by ": ". Each value of a columns control becomes "Title:
        /// value&lt;br&gt;". Every control listed for the body must already be registered, usually
        /// by FetchFromRequest, otherwise InvalidOperationException is thrown.
        /// </summary>
        internal void MakeBodyHtml(StringBuilder sb)
        {
            if (_formItems != null)
            {
                foreach (DynamicFormItem item in _formItems)
                {
                    if (item.includeInBody)
                    {
                        if (item.type == DynamicFormItem.Types.Label)
                        {
                            // Text is encoded with HtmlEncode2 before appending, so posted label
                            // text is not emitted as markup.
                            sb.Append(item.text.Trim().HtmlEncode2(true));
                            sb.Append(": ");
                        }
                        else if (item.type == DynamicFormItem.Types.Control)
                        {
                            if (!_control.ContainsKey(CleanFormItemName(item.name)))
                            {
                                throw new InvalidOperationException();
                            }

                            object control = _control[CleanFormItemName(item.name)];
                            if (control is SimpleFormControl)
                            {
                                if (!string.IsNullOrEmpty(item.text))
                                {
                                    // Line breaks are removed from the control's caption so the
                                    // label stays on one line before its value.
                                    sb.Append(item.text.Replace("\n", "").Trim().HtmlEncode2(true));
                                    sb.Append(": ");
                                }
                                ((SimpleFormControl)control).AppendToBodyHtml(sb, true);
                            }
                            else if (control is ColumnsControl)
                            {
                                List<ColumnValue> values = ((ColumnsControl)control).Values;
                                foreach (ColumnValue value in values)
                                {
                                    sb.Append((value.Column.LocalizedTitle + ": ").HtmlEncode2(true));
                                    string s = "";
                                    // Account, device and custom-value columns carry their own
                                    // display text and skip the type-based formatting below.
                                    if (value is Mimerex.WebApp.Models.ColumnsControl.TicketRelatedAccountColumnValue)
                                    {
                                        s = ((Mimerex.WebApp.Models.ColumnsControl.TicketRelatedAccountColumnValue)value).stringValue;
                                    }
                                    else if (value is Mimerex.WebApp.Models.ColumnsControl.DeviceColumnValue)
                                    {
                                        s = ((Mimerex.WebApp.Models.ColumnsControl.DeviceColumnValue)value).stringValue;
                                    }
                                    else if (value is ColumnValueWithCustom)
                                    {
                                        s = ((ColumnValueWithCustom)value).DisplayValue;
                                    }
                                    else
                                    {
                                        if (value != null)
                                        {
                                            if (value.Value != null)
                                            {
                                                // Order matters here. User ids are turned into the
                                                // person's display name. Date columns are checked
                                                // before the general DateTime case, so they print
                                                // only the short date pattern "d" with no conversion
                                                // to user-local time. Other DateTime values are
                                                // converted to user-local time and printed in full.
                                                if (value.Column?.ColumnType == tColumn.ColumnTypeValue.User)
                                                {
                                                    s = tPerson.Get((int)value.Value)?.sPerson;
                                                }
                                                else if (value.Column?.ColumnType == tColumn.ColumnTypeValue.Date)
                                                {
                                                    s = ((DateTime)value.Value).ToString("d");
                                                }
                                                else if (value.Value is DateTime)
                                                {
                                                    s = ((DateTime)value.Value).ToUserLocal().ToString();
                                                }
                                                else if (value.Column?.ColumnType == tColumn.ColumnTypeValue.Float)
                                                {
                                                    // Float columns are formatted with the column's
                                                    // configured precision through ToLocalizedString.
                                                    s = ((double)value.Value).ToLocalizedString(value.Column?.Precision);
                                                }
                                                else
                                                {
                                                    s = value.Value.ToString();
                                                }
                                            }
                                            else
                                            {
                                                s = "";
                                            }
                                        }
                                    }
                                    // Bit columns print localized Yes only when the text equals
                                    // "true" ignoring case. Any other text, including an empty
                                    // one, prints No.
                                    if (value.Column.ColumnType == tColumn.ColumnTypeValue.Bit)
                                    {
                                        if (s.ToLower() == "true")
                                        {
                                            s = Mimerex.WebApp.Resources.Localization.Yes;
                                        }
                                        else
                                        {
                                            s = Mimerex.WebApp.Resources.Localization.No;
                                        }
                                    }
                                    sb.Append(s.HtmlEncode2(true) + "<br>");
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The plain-text twin of MakeBodyHtml. It uses the same item order, lookup rules and value
        /// formatting, but does not encode anything and ends each column value with CRLF instead of
        /// "&lt;br&gt;".
        /// </summary>
        internal void MakeBody(StringBuilder sb)
        {
            if (_formItems != null)
            {
                foreach (DynamicFormItem item in _formItems)
                {
                    if (item.includeInBody)
                    {
                        if (item.type == DynamicFormItem.Types.Label)
                        {
                            sb.Append(item.text.Trim());
                            sb.Append(": ");
                        }
                        else if (item.type == DynamicFormItem.Types.Control)
                        {
                            // Throws when an item marked for the body has no registered control,
                            // the same rule as in the HTML version.
                            if (!_control.ContainsKey(CleanFormItemName(item.name)))
                            {
                                throw new InvalidOperationException();
                            }

                            object control = _control[CleanFormItemName(item.name)];
                            if (control is SimpleFormControl)
                            {
                                if (!string.IsNullOrEmpty(item.text))
                                {
                                    sb.Append(item.text.Replace("\n", "").Trim());
                                    sb.Append(": ");
                                }
                                ((SimpleFormControl)control).AppendToBody(sb);
                            }
                            else if (control is ColumnsControl)
                            {
                                List<ColumnValue> values = ((ColumnsControl)control).Values;
                                foreach (ColumnValue value in values)
                                {
                                    sb.Append(value.Column.LocalizedTitle + ": ");
                                    string s = "";
                                    if (value is Mimerex.WebApp.Models.ColumnsControl.TicketRelatedAccountColumnValue)
                                    {
                                        s = ((Mimerex.WebApp.Models.ColumnsControl.TicketRelatedAccountColumnValue)value).stringValue;
                                    }
                                    else if (value is Mimerex.WebApp.Models.ColumnsControl.DeviceColumnValue)
                                    {
                                        s = ((Mimerex.WebApp.Models.ColumnsControl.DeviceColumnValue)value).stringValue;
                                    }
                                    else if (value is ColumnValueWithCustom)
                                    {
                                        s = ((ColumnValueWithCustom)value).DisplayValue;
                                    }
                                    else
                                    {
                                        if (value != null)
                                        {
                                            if (value.Value != null)
                                            {
                                                // This formatting chain must stay in step with
                                                // MakeBodyHtml so the text and HTML bodies show the
                                                // same values.
                                                if (value.Column?.ColumnType == tColumn.ColumnTypeValue.User)
                                                {
                                                    s = tPerson.Get((int)value.Value)?.sPerson;
                                                }
                                                else if (value.Column?.ColumnType == tColumn.ColumnTypeValue.Date)
                                                {
                                                    s = ((DateTime)value.Value).ToString("d");
                                                }
                                                else if (value.Value is DateTime)
                                                {
                                                    s = ((DateTime)value.Value).ToUserLocal().ToString();
                                                }
                                                else if (value.Column?.ColumnType == tColumn.ColumnTypeValue.Float)
                                                {
                                                    s = ((double)value.Value).ToLocalizedString(value.Column?.Precision);
                                                }
                                                else
                                                {
                                                    s = value.Value.ToString();
                                                }
                                            }
                                            else
                                            {
                                                s = "";
                                            }
                                        }
                                    }

                                    // The same Bit rule as the HTML body: only case-insensitive
                                    // "true" maps to Yes, and everything else to No.
                                    if (value.Column.ColumnType == tColumn.ColumnTypeValue.Bit)
                                    {
                                        if (s.ToLower() == "true")
                                        {
                                            s = Mimerex.WebApp.Resources.Localization.Yes;
                                        }
                                        else
                                        {
                                            s = Mimerex.WebApp.Resources.Localization.No;
                                        }
                                    }
                                    sb.Append(s + "\r\n");
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Reduces a posted item name to its registry key by taking the text inside the first
        /// brackets, when the name starts with "[", "ColumnsControl[", "Section[" or "Attachment[".
        /// For example, "Section[A].x" gives "A". Any other name, and null or empty input, is
        /// returned unchanged.
        /// </summary>
        private static string CleanFormItemName(string itemName)
        {
            if(string.IsNullOrEmpty(itemName)) return itemName;

            Match m = null;
            if ((m = Regex.Match(itemName, @"^\[(?<name>[^\]]+)\]")).Success) //"[PER]" (user control)
            {
                return m.Groups["name"].Value;
            }
            else if ((m = Regex.Match(itemName, @"^" + ColumnsControlRequestKeyPrefix + @"\[(?<name>[^\]]+)\]")).Success) //"ColumnsControl[CER]" (columns control)
            {
                return m.Groups["name"].Value;
            }
            else if ((m = Regex.Match(itemName, @"^" + SectionRequestKeyPrefix + @"\[(?<name>[^\]]+)\]")).Success) //"Section[CER]"
            {
                return m.Groups["name"].Value;
            }
            else if ((m = Regex.Match(itemName, @"^" + AttachmentRequestKeyPrefix + @"\[(?<name>[^\]]+)\]")).Success) //"Attachment[CER]"
            {
                return m.Groups["name"].Value;
            }
            else
            {
                return itemName;
            }
        }


        /// <summary>
        /// Returns dynamic, so callers can assign the result straight to a typed variable. A type
        /// mismatch with an existing registration only shows up at run time.
        /// </summary>
        public dynamic GetControl<T>(string name)
        {
            return GetControl(typeof(T), name);
        }

        /// <summary>
        /// Looks up before creating, which keeps registrations unique. The requested type is
        /// ignored when the name already exists.
        /// </summary>
        public object GetControl(Type t, string name)
        {
            if (_control.ContainsKey(name))
            {
                return _control[name];
            }
            return ControlFactory(t, name);
        }

        /// <summary>
        /// Creates the control that matches the requested type and registers it under the name.
        /// Simple, string, double, date, list and custom-value controls get Init. Columns, section,
        /// attachment and cost models are only constructed. Callers check that the name is free,
        /// because Dictionary.Add throws on a duplicate key. Types without a branch throw
        /// NotSupportedException carrying the type name.
        /// </summary>
        private dynamic ControlFactory(Type t, string name)
        {
            // IsSimpleType is true only for int and bool, so one of the two branches below always
            // assigns c.
            if (IsSimpleType(t))
            {
                SimpleFormControl c = null;
                if (t == typeof(int))
                {
                    c = new SimpleNonnullableFormControl<int>(name, _httpContext);
                }
                else if (t == typeof(bool))
                {
                    c = new SimpleNonnullableFormControl<bool>(name, _httpContext);
                }
                c.Init();
                _control.Add(name, c);
                return c;
            }

            if (t == typeof(String))
            {
                SimpleFormControl c = new SimpleStringFormControl(name, _httpContext);
                c.Init();
                _control.Add(name, c);
                return c;
            }

            if (t == typeof(double))
            {
                SimpleDoubleFormControl c = new SimpleDoubleFormControl(name, _httpContext);
                c.Init();
                _control.Add(name, c);
                return c;
            }

            if (t == typeof(DateTime))
            {
                SimpleFormControl c = new SimpleDateTimeFormControl(name, _httpContext);
                c.Init();
                _control.Add(name, c);
                return c;
            }


            if (t == typeof(ColumnsControl))
            {
                ColumnsControl c = new ColumnsControl(name, _httpContext);
                _control.Add(name, c);
                return c;
            }

            if (t == typeof(HdSection))
            {
                
                // The section model is built with the flag set to true, and it is not initialised
                // here.
                HdSection sectionModel = new HdSection(name, _httpContext, true);
                _control.Add(name, sectionModel);
                return sectionModel;
            }

            if (t == typeof(AttachmentsModel))
            {
                AttachmentsModel c = new AttachmentsModel(name, _httpContext);
                _control.Add(name, c);
                return c;
            }

            if (t == typeof(RadioButtonListControl))
            {
                SimpleFormControl c = new RadioButtonListControl(name, _httpContext);
                c.Init();
                // The radio list reads its posted value as soon as it is created, unlike the other
                // list controls.
                c.FetchFromRequest();
                _control.Add(name, c);
                return c;
            }

            if (t == typeof(CheckBoxListControl))
            {
                SimpleFormControl c = new CheckBoxListControl(name, _httpContext);
                c.Init();
                _control.Add(name, c);
                return c;
            }

            if (t == typeof(CustomValuesControl))
            {
                SimpleFormControl c = new CustomValuesControl(name, _httpContext);
                c.Init();
                _control.Add(name, c);
                return c;
            }

            // The cost model does not use the HttpContext. Its values are set later by
            // FetchFromRequest.
            if (t == typeof(WorkTimeCostModel))
            {
                WorkTimeCostModel workTimeModel = new WorkTimeCostModel();
                _control.Add(name, workTimeModel);
                return workTimeModel;
            }

            throw new NotSupportedException(t.Name);
        }

        /// <summary>
        /// Gives simple controls' bound Value, and the control object itself for complex controls.
        /// Unknown names give null, and nothing is created here.
        /// </summary>
        public object this[string idx]
        {
            get
            {
                if (_control.ContainsKey(idx))
                {
                    object ctrl = _control[idx];
                    if (ctrl is SimpleFormControl)
                    {
                        return ((SimpleFormControl)ctrl).Value;
                    }
                    else
                    {
                        return ctrl;
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// Unlike the indexer, this returns the control object even for simple controls. Returning
        /// false for an unknown name makes the runtime binder report a missing member.
        /// </summary>
        public override bool TryGetMember(GetMemberBinder binder, out object result)
        {
            string name = binder.Name;
            if (_control.ContainsKey(name))
            {
                result = _control[name];
                return true;
            }

            result = null;
            return false;
        }

        /// <summary>
        /// A filtered view over the registry that is evaluated on each enumeration, so it reflects
        /// controls added later.
        /// </summary>
        internal IEnumerable<ColumnsControl> ColumnsControls
        {
            get
            {
                return _control.Values.Where(o => o is ColumnsControl).Select(o => (ColumnsControl)o);
            }
        }


        /// <summary>
        /// These indexers create a control on first access by name and return the same instance
        /// afterwards, for example Section["x"].
        /// </summary>
        public TypedAccessor<AttachmentsModel> Attachment { get; private set; }
        public TypedAccessor<ColumnsControl> ColumnsControl { get; private set; }
        public TypedAccessor<HdSection> Section { get; private set; }
        public TypedAccessor<WorkTimeCostModel> Cost { get; private set; }
        public FAQModelWrapper FAQModelWrapper { get; private set; }

        private static bool IsSimpleType(Type t)
        {
            return t == typeof(int) || t == typeof(bool);
        }

        /// <summary>
        /// Resolves the request key against this model's own HttpContext.
        /// </summary>
        public string GuessRequestParamKey(string name)
        {
            return GuessRequestParamKey(_httpContext, name);
        }

        /// <summary>
        /// Returns the name as is when the request has it. Otherwise it returns "[name]" when that
        /// key is posted or a query key "[name].Date" exists. If neither is found, it falls back to
        /// the plain name.
        /// </summary>
        public static string GuessRequestParamKey(HttpContext httpContext, string name)
        {
            if (httpContext.GetParam(name) != null)
            {
                return name;
            }
            else
            {
                string squareBracketedName = "[" + name + "]";
                if (httpContext.GetParam(squareBracketedName) != null || httpContext.Request.Query.Keys.Contains(squareBracketedName + ".Date"))
                {
                    return squareBracketedName;
                }
            }
            return name;
        }

        /// <summary>
        /// Returns "[name]" only when the sub-parameter "[name].param" is posted, and null
        /// otherwise, so callers can tell that nothing was found.
        /// </summary>
        public static string GuessRequestParamKey(HttpContext httpContext, string name, string param)
        {

            if (httpContext.GetParam("[" + name + "]." + param) != null)
            {
                return "[" + name + "]";
            }
            return null;
        }

        /// <summary>
        /// Typed, name-indexed access to one kind of control. Existing entries are returned only if
        /// they are of type T, otherwise InvalidCastException is thrown. Missing names are created
        /// through ControlFactory and registered.
        /// </summary>
        public class TypedAccessor<T> where T : class
        {
            private DynamicModel _m;
            public TypedAccessor(DynamicModel m)
            {
                _m = m;
            }

            public T this[string idx]
            {
                get
                {
                    if (_m._control.ContainsKey(idx))
                    {
                        if (_m._control[idx] is T)
                        {
                            return _m._control[idx] as T;
                        }
                        throw new InvalidCastException();
                    }
                    else
                    {
                        // The factory's dynamic result is converted to T on return. This works
                        // because the factory builds exactly type T for each type it supports.
                        return _m.ControlFactory(typeof(T), idx);
                    }
                }
            }
        }
    }
}
