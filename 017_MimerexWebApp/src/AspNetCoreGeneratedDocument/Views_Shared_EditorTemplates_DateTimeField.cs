/*
 * Renders an editor for one date-time field. It reads its options from ViewData, wraps the model
 * in a CustomDateTimeModel, and writes two parallel input sets: native date, month and time inputs
 * in a "datetime-local-supported" block, and text inputs in a "datetime-local-unsupported" block
 * whose data-options JSON carries the culture's date and time patterns. ExecuteAsync first works
 * out every flag and attribute dictionary. It then writes markup only when the field should
 * display and either has a value or empty fields are allowed. The lazily created scope manager and
 * the tag helper runner serve only the optional help partial.
 */
#pragma warning disable 1591

[assembly: global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemAttribute(typeof(AspNetCoreGeneratedDocument.Views_Shared_EditorTemplates_DateTimeField), @"mvc.1.0.view", @"/Views/Shared/EditorTemplates/DateTimeField.cshtml")]
namespace AspNetCoreGeneratedDocument
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using Microsoft.AspNetCore;
    using Microsoft.AspNetCore.Mvc;
    using Microsoft.AspNetCore.Mvc.ModelBinding;
    using Microsoft.AspNetCore.Mvc.Rendering;
    using Microsoft.AspNetCore.Mvc.ViewFeatures;
    using Mimerex.WebApp.Infrastructure;

    [global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemMetadata("Identifier", "/Views/Shared/EditorTemplates/DateTimeField.cshtml")]
    internal sealed class Views_Shared_EditorTemplates_DateTimeField : global::Microsoft.AspNetCore.Mvc.Razor.RazorPage<dynamic>
    {
        /// <summary>
        /// Static, so one instance is shared by every render; its Value is cast to string and
        /// becomes the partial's Name.
        /// </summary>
        private static readonly global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute __tagHelperAttribute_0 = new global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute("name", "_Help", global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
        /// <summary>
        /// Holds the tag helper context between the scope manager's Begin and End calls; it is set
        /// only while the help partial is being rendered.
        /// </summary>
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperExecutionContext __tagHelperExecutionContext;
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperRunner __tagHelperRunner = new global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperRunner();
        /// <summary>
        /// Backing field for the lazily built scope manager, which stays null on renders that never
        /// reach the help partial.
        /// </summary>
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperScopeManager __backed__tagHelperScopeManager = null;
        private global::Microsoft.AspNetCore.Mvc.TagHelpers.PartialTagHelper __Microsoft_AspNetCore_Mvc_TagHelpers_PartialTagHelper;

        /// <summary>
        /// Built on first use around the page's own Start/End writing-scope methods, so tag helper
        /// output is captured into this page's buffer.
        /// </summary>
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperScopeManager __tagHelperScopeManager
        {
            get
            {
                if (__backed__tagHelperScopeManager == null)
                {
                    __backed__tagHelperScopeManager = new global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperScopeManager(StartTagHelperWritingScope, EndTagHelperWritingScope);
                }
                return __backed__tagHelperScopeManager;
            }
        }

        public override async Task ExecuteAsync()
        {
            WriteLiteral("\r\n");

            // showSeconds defaults to true and dateOnly to false when the key is absent; a present
            // but non-bool value throws when unboxed.
            bool showSeconds = (ViewData["showSeconds"] == null) || (bool)ViewData["showSeconds"];
            bool dateOnly = ViewData["dateOnly"] != null && (bool)ViewData["dateOnly"];
            Mimerex.WebApp.Models.CustomDateTimeModel uiModel;
            // Picks the model in three cases: an existing CustomDateTimeModel is used as is; a
            // null model with a ModelState entry under this field's prefix is rebuilt from the
            // current HttpContext; anything else is wrapped together with showSeconds and
            // dateOnly.
            if (Model is Mimerex.WebApp.Models.CustomDateTimeModel)
            {
                uiModel = (Mimerex.WebApp.Models.CustomDateTimeModel)Model;
            }
            else if (Model == null && this.ViewContext.ViewData.ModelState.ContainsKey(ViewData.TemplateInfo.HtmlFieldPrefix))
            {
                uiModel = new Mimerex.WebApp.Models.CustomDateTimeModel(this.ViewContext.HttpContext, ViewData.TemplateInfo.HtmlFieldPrefix);
            }
            else
            {
                uiModel = new Mimerex.WebApp.Models.CustomDateTimeModel(Model, showSeconds, dateOnly);
            }

            // Label falls back from the ViewData override to the display name, then the property
            // name; it may still be null, and then no label is written.
            var label = (string)ViewData["label"] ?? ViewData.ModelMetadata.DisplayName ?? ViewData.ModelMetadata.PropertyName;

            string inputClass = "form-control";
            // Adds the error class when the model reports itself invalid or ModelState holds any
            // entry keyed by this field's prefix.
            if (!uiModel.Valid || this.ViewContext.ViewData.ModelState.ContainsKey(ViewData.TemplateInfo.HtmlFieldPrefix))
            {
                inputClass += " input-validation-error";
            }

            // Both showLabel and showEmpty default to true, so callers must pass false explicitly
            // to suppress the label or hide valueless fields.
            bool showLabel = ViewData["showLabel"] != null ? (bool)ViewData["showLabel"] : true;
            bool showEmpty = ViewData["showEmpty"] != null ? (bool)ViewData["showEmpty"] : true;
            bool required = ViewData.ModelMetadata.IsRequired;
            // The |= means ViewData can only add the requirement: passing required=false cannot
            // clear a [Required]-style metadata flag.
            if (ViewData["required"] != null)
            {
                required |= (bool)ViewData["required"];
            }
            bool disabled = ViewData["disabled"] != null ? (bool)ViewData["disabled"] : false;
            bool readOnly = ViewData["readOnly"] != null ? (bool)ViewData["readOnly"] : false;
            string labelSuffix = ViewData["labelSuffix"] != null ? (string)ViewData["labelSuffix"] : "";
            bool monthOnly = ViewData["monthOnly"] != null && (bool)ViewData["monthOnly"];
            bool forceShow = ViewData["forceShow"] != null && (bool)ViewData["forceShow"];
            // preSetDate must be a DateTime. It is formatted with the invariant culture, so the ':'
            // in the custom format is a literal colon.
            string selectedDate = ViewData["preSetDate"] == null ? "" : ((DateTime)ViewData["preSetDate"]).ToString("yyyy-MM-ddTHH:mm:ss", System.Globalization.CultureInfo.InvariantCulture);
            string externalHasValueId = (string)ViewData["externalHasValueId"];
            bool customFormDatetime = ViewData["customFormDatetime"] != null && (bool)ViewData["customFormDatetime"];
            bool newTicketFormDatetime = ViewData["newTicketFormDatetime"] != null ? (bool)ViewData["newTicketFormDatetime"] : false;
            // string.Contains is ordinal and case-sensitive, so only a path containing that exact
            // text counts.
            bool isChangingTicketState = this.ViewContext.HttpContext.Request.Path.Value.Contains("ChangeTicketState");

            // Attributes for the native input; monthOnly switches the HTML input type from date to
            // month.
            var attrs = new Dictionary<string, object>
            {
                { "class", inputClass },
                { "type", monthOnly ? "month" : "date" }
            };

            // Required fields with no value are given the current UTC time. Custom forms,
            // new-ticket forms and change-state requests are left empty. This runs before Date and
            // the Rfc values are read below, so the default reaches every rendered input.
            if (required)
            {
                attrs.Add("required", "");
                if (uiModel.Value is null && !customFormDatetime && !newTicketFormDatetime && !isChangingTicketState)
                {
                    uiModel.Value = DateTime.UtcNow;
                }
            }

            attrs.Add("tabindex", "1");

            // Local copy taken after the default fill; the HiddenFor lambdas below refer to it, so
            // their field name comes out as "Date" under the current prefix.
            string Date = uiModel.Date;
            // These patterns are not used to format server values; they travel to the client only
            // inside the data-options JSON.
            var pattern = System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.JqueryShortDatePattern();
            var monthPattern = System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.JqueryLongMonthDatePattern();
            // For example, under en-US this gives "h:mm:ss tt" with seconds and "h:mm tt" without;
            // the same format writes the hidden midnight Time value, e.g. "12:00 AM".
            string timeFormat = showSeconds ? System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.LongTimePattern : System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.ShortTimePattern;
            string timeFormatAM = System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.AMDesignator;
            string timeFormatPM = System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.PMDesignator;

            string help = (string)ViewData["help"];
            var container = ViewData["container"];
            bool shouldDisplay = false;

            // Attributes for the text inputs in the checkbox variant of the fallback block; the
            // placeholder may be null, and the disabled flag only adds a styling class.
            var parameters = new Dictionary<string, object>
            {
                { "class", disabled ? inputClass + " date-selection-disabled" : inputClass },
                { "placeholder", ViewData["placeholder"] },
                { "tabindex", "1" },
                { "autocomplete", "off" }
            };

            // ReadOnly is added only when readOnly and disabled are both true; readOnly alone
            // changes nothing here.
            if (readOnly & disabled)
            {
                parameters.Add("ReadOnly", true);
            }

            // forceShow skips the metadata provider's visibility check entirely.
            if (forceShow)
            {
                shouldDisplay = true;
            }
            else
            {
                shouldDisplay = Mimerex.WebApp.Models.Metadata.TicketMetadataProvider.ShouldDisplay(ViewData.ModelMetadata, container, true);
            }

            bool showValidatorMessage = ViewData["showValidatorMessage"] != null && (bool)ViewData["showValidatorMessage"];
            WriteLiteral("\r\n");

            // Nothing but the leading line breaks is written when the field is hidden. The same
            // happens when showEmpty is false and the model has no value.
            if (shouldDisplay && (uiModel.HasValue | showEmpty))
            {
                if (showLabel)
                {
                    if (!string.IsNullOrEmpty(label))
                    {
                        WriteLiteral("            <label");
                        // The for value is the field prefix with labelSuffix appended directly,
                        // with no separator between them.
                        BeginWriteAttribute("for", " for=\"", 4567, "\"", 4623, 2);
                        WriteAttributeValue("", 4573, ViewData.TemplateInfo.HtmlFieldPrefix, 4573, 38, false);
                        WriteAttributeValue("", 4611, labelSuffix, 4611, 12, false);
                        EndWriteAttribute();
                        WriteLiteral(">");
                        Write(label);
                        WriteLiteral("</label> ");
                        // The asterisk for required fields is written after the closing label tag,
                        // outside the label element.
                        Write(required ? " *" : "");
                    }
                    if (!string.IsNullOrEmpty(help))
                    {
                        // A fresh ViewData with empty metadata and model state, so the help
                        // partial sees only helpTitle and onclick and none of this template's
                        // keys.
                        var viewData = new ViewDataDictionary(new EmptyModelMetadataProvider(), new ModelStateDictionary())
                        {
                            { "helpTitle", help },
                            { "onclick", "ShowOrHideColumnDesription(this); return false;" }
                        };

                        WriteLiteral("            ");
                        // Begin opens a writing scope that must be closed by the matching End
                        // below; the tag is self-closing, so its child content is empty.
                        __tagHelperExecutionContext = __tagHelperScopeManager.Begin("partial", global::Microsoft.AspNetCore.Razor.TagHelpers.TagMode.SelfClosing, "d2ef7370980e8810e5fe31d40d6900b4956163dd7406465c84c9216d57d1aceb11282", async () =>
                        {
                        }
                        );
                        __Microsoft_AspNetCore_Mvc_TagHelpers_PartialTagHelper = CreateTagHelper<global::Microsoft.AspNetCore.Mvc.TagHelpers.PartialTagHelper>();
                        __tagHelperExecutionContext.Add(__Microsoft_AspNetCore_Mvc_TagHelpers_PartialTagHelper);
                        __Microsoft_AspNetCore_Mvc_TagHelpers_PartialTagHelper.Name = (string)__tagHelperAttribute_0.Value;
                        __tagHelperExecutionContext.AddTagHelperAttribute(__tagHelperAttribute_0);
                        __Microsoft_AspNetCore_Mvc_TagHelpers_PartialTagHelper.ViewData = viewData;
                        __tagHelperExecutionContext.AddTagHelperAttribute("view-data", __Microsoft_AspNetCore_Mvc_TagHelpers_PartialTagHelper.ViewData, global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
                        await __tagHelperRunner.RunAsync(__tagHelperExecutionContext);
                        // When the partial tag helper leaves the content unmodified, the (empty)
                        // child content is set as output before it is written.
                        if (!__tagHelperExecutionContext.Output.IsContentModified)
                        {
                            await __tagHelperExecutionContext.SetOutputContentAsync();
                        }
                        Write(__tagHelperExecutionContext.Output);
                        __tagHelperExecutionContext = __tagHelperScopeManager.End();
                        WriteLiteral("\r\n");
                    }
                }

                var errorRequired = "";
                // The required message and data-val="true" are emitted only for required
                // custom-form fields. For all others both attributes are written empty, since
                // Write(null) writes nothing.
                if (required & customFormDatetime)
                {
                    errorRequired = Mimerex.WebApp.Resources.Localization.FillInThisField;
                }

                WriteLiteral("    <div class=\"datetime-control\" data-property=\"");
                Write(ViewData.TemplateInfo.HtmlFieldPrefix);
                WriteLiteral("\" data-val=\"");
                Write(required & customFormDatetime ? "true" : null);
                WriteLiteral("\" data-val-required=\"");
                Write(errorRequired);
                WriteLiteral("\">\r\n        ");
                // Html helpers prefix these names with HtmlFieldPrefix, so they post back
                // alongside the field's other inputs.
                Write(Html.Hidden("MonthOnly", monthOnly));
                WriteLiteral("\r\n        ");
                Write(Html.Hidden("dateOnly", dateOnly));
                WriteLiteral("\r\n        ");
                Write(Html.Hidden("NoTimezoneConversion", uiModel.NoTimezoneConversion));
                WriteLiteral("\r\n\r\n        <div class=\"datetime-local-supported\" data-type=\"datetime\">\r\n");
                // The externalHasValue hidden input is written in both blocks when set, so the
                // request carries it twice under the same name.
                if (!string.IsNullOrEmpty(externalHasValueId))
                {
                    Write(Html.Hidden("externalHasValue", externalHasValueId));
                }

                if (monthOnly)
                {
                    // The native input uses attrs, which holds the error class, the required flag
                    // and the month or date type.
                    Write(Html.TextBox("RfcLocalDateMonth", uiModel.RfcLocalDateMonth, attrs));
                }
                else
                {
                    Write(Html.TextBox("RfcLocalDate", uiModel.RfcLocalDate, attrs));
                }
                WriteLiteral("\r\n");
                if (!dateOnly && !monthOnly)
                {
                    // This time input always carries required, whatever the required flag says.
                    Write(Html.TextBox("RfcLocalTime", uiModel.RfcLocalTime, new { @class = "form-control " + inputClass, @required = "True", type = "time", tabindex = "1" }));
                }
                else
                {
                    // Date-only and month-only fields post a fixed midnight time so the native
                    // time value is never missing.
                    Write(Html.Hidden("RfcLocalTime", "00:00"));
                }
                WriteLiteral("\r\n            ");
                // Written unconditionally.
                Write(Html.Hidden("UseRfcDateTime", true));
                WriteLiteral("\r\n            <div class=\"clearfix\"></div>\r\n        </div>\r\n        <div class=\"datetime-local-unsupported col-xs-12 no-col-padding\" data-type=\"datetime\" data-options=\"");
                // selectedDate is empty unless preSetDate was supplied; the object is JSON-encoded
                // into the data-options attribute.
                Write(Mimerex.WebApp.Infrastructure.JsonHelper.Encode(new
                {
                    pattern = pattern,
                    monthpattern = monthPattern,
                    monthOnly = monthOnly,
                    timeFormat = timeFormat,
                    selectedDate = selectedDate,
                    timeFormatAM = timeFormatAM,
                    timeFormatPM = timeFormatPM
                }));
                WriteLiteral("\">\r\n");
                // Two variants of the fallback block. With an external id, HasValue is a hidden
                // copy of the model's flag and no checkbox is shown. Otherwise an input group with
                // a checkbox controls HasValue.
                if (!string.IsNullOrEmpty(externalHasValueId))
                {
                    Write(Html.Hidden("externalHasValue", externalHasValueId));
                    Write(Html.Hidden("HasValue", uiModel.HasValue));
                    WriteLiteral("                <span");
                    BeginWriteAttribute("class", " class=\"", 7094, "\"", 7144, 3);
                    WriteAttributeValue("", 7102, "date", 7102, 4, true);
                    WriteAttributeValue(" ", 7106, monthOnly ? "month" : "", 7107, 27, false);
                    WriteAttributeValue(" ", 7134, "pull-left", 7135, 10, true);
                    EndWriteAttribute();
                    WriteLiteral(">\r\n");
                    if (monthOnly)
                    {
                        Write(Html.TextBox("DateMonth", uiModel.DateMonth, new { @class = inputClass, tabindex = "1" }));
                        // Alongside the month text box, the Date value is also posted as a hidden
                        // field.
                        Write(Html.HiddenFor(m => Date));
                    }
                    else
                    {
                        Write(Html.TextBox("Date", uiModel.Date, new { @class = inputClass, tabindex = "1" }));
                    }
                    WriteLiteral("                </span>\r\n");
                    if (!dateOnly && !monthOnly)
                    {
                        WriteLiteral("                    <span class=\"time pull-left\">\r\n                        ");
                        Write(Html.TextBox("Time", uiModel.Time, new { @class = inputClass, tabindex = "1" }));
                        WriteLiteral("\r\n                    </span>\r\n");
                    }
                    else
                    {
                        // DateTime.Today has a zero time of day, so this posts midnight in the
                        // current culture's time format.
                        Write(Html.Hidden("Time", DateTime.Today.ToString(timeFormat)));
                    }
                    WriteLiteral("                <div class=\"clearfix\"></div>\r\n");
                }
                else
                {
                    WriteLiteral("                <div class=\"input-group\">\r\n");
                    // Uses the same exclusions as the default fill above. Such required fields get
                    // a disabled, checked checkbox for display. Disabled inputs are not submitted,
                    // so the hidden HasValue=true supplies the posted value.
                    if (required && !customFormDatetime && !newTicketFormDatetime && !isChangingTicketState)
                    {
                        WriteLiteral("                        <span class=\"input-group-addon\">\r\n                            <input");
                        BeginWriteAttribute("id", " id=\"", 8373, "\"", 8425, 2);
                        WriteAttributeValue("", 8378, "required_", 8378, 9, true);
                        WriteAttributeValue("", 8387, ViewData.TemplateInfo.HtmlFieldPrefix, 8387, 38, false);
                        EndWriteAttribute();
                        WriteLiteral(" type=\"checkbox\" disabled checked style=\"margin-right: 0px;\" />\r\n                            ");
                        Write(Html.Hidden("HasValue", true));
                        WriteLiteral("\r\n                        </span>\r\n");
                    }
                    else
                    {
                        WriteLiteral("                        <span class=\"input-group-addon\">\r\n                            ");
                        // Html.CheckBox also writes a hidden false input, so an unchecked box
                        // still posts HasValue=false.
                        Write(Html.CheckBox("HasValue", uiModel.HasValue, new { @style = "margin-right: 0px;", tabindex = "1" }));
                        WriteLiteral("\r\n                        </span>\r\n");
                    }
                    WriteLiteral("                    <div class=\"controls\">\r\n                        <div");
                    BeginWriteAttribute("class", " class=\"", 8970, "\"", 9055, 3);
                    WriteAttributeValue("", 8978, "date", 8978, 4, true);
                    WriteAttributeValue(" ", 8982, monthOnly ? "month" : "", 8983, 27, false);
                    WriteAttributeValue(" ", 9010, disabled ? "date-selection-disabled" : "", 9011, 44, false);
                    EndWriteAttribute();
                    WriteLiteral(">\r\n");
                    if (monthOnly)
                    {
                        Write(Html.TextBox("DateMonth", uiModel.DateMonth, new { @class = inputClass, tabindex = "1" }));
                        Write(Html.HiddenFor(m => Date));
                    }
                    else
                    {
                        // Unlike the external variant, these inputs use parameters, which adds the
                        // placeholder, autocomplete off, the disabled class and the optional
                        // ReadOnly.
                        Write(Html.TextBox("Date", uiModel.Date, parameters));
                    }
                    WriteLiteral("\r\n                        </div>\r\n");
                    if (!dateOnly && !monthOnly)
                    {
                        WriteLiteral("                            <div class=\"time\">\r\n                                ");
                        Write(Html.TextBox("Time", uiModel.Time, parameters));
                        WriteLiteral("\r\n                            </div>\r\n");
                    }
                    else
                    {
                        Write(Html.Hidden("Time", DateTime.Today.ToString(timeFormat)));
                    }
                    WriteLiteral("                    </div>\r\n                </div>");
                }
                WriteLiteral("        </div>\r\n    </div>\r\n");
                // An empty expression makes the message target the ModelState entry for the
                // current field prefix.
                if (showValidatorMessage | customFormDatetime)
                {
                    Write(Html.ValidationMessage(""));
                }
                // The help text is also written as a plain span under the control. This happens
                // even when the label, and with it the help partial, is hidden.
                if (!string.IsNullOrEmpty(help))
                {
                    WriteLiteral("        <span class=\"help-block column-description\">");
                    Write(help);
                    WriteLiteral("</span>\r\n");
                }
            }
        }

        /// <summary>
        /// Set by the Razor page activator before ExecuteAsync runs; Html supplies every hidden
        /// field, text box and validation helper used above.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInject]
        public global::Microsoft.AspNetCore.Mvc.ViewFeatures.IModelExpressionProvider ModelExpressionProvider { get; private set; }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInject]
        public global::Microsoft.AspNetCore.Mvc.IUrlHelper Url { get; private set; }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInject]
        public global::Microsoft.AspNetCore.Mvc.IViewComponentHelper Component { get; private set; }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInject]
        public global::Microsoft.AspNetCore.Mvc.Rendering.IJsonHelper Json { get; private set; }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInject]
        public global::Microsoft.AspNetCore.Mvc.Rendering.IHtmlHelper<dynamic> Html { get; private set; }
    }
}
#pragma warning restore 1591
