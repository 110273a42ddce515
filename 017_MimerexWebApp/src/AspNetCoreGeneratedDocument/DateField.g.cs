#pragma warning disable 1591

[assembly: global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemAttribute(typeof(AspNetCoreGeneratedDocument.Views_Shared_EditorTemplates_DateField), @"mvc.1.0.view", @"/Views/Shared/EditorTemplates/DateField.cshtml")]
namespace AspNetCoreGeneratedDocument
{
        using System;
        using System.Collections.Generic;
        using System.IO;
        using System.Linq;
        using System.Net.Http;
        using System.Net.Http.Headers;
        using System.Threading.Tasks;
        using Microsoft.AspNetCore;
        using Microsoft.AspNetCore.Hosting;
        using Microsoft.AspNetCore.Http;
        using Microsoft.AspNetCore.Http.Features;
        using Microsoft.AspNetCore.Mvc;
        using Microsoft.AspNetCore.Mvc.Localization;
        using Microsoft.AspNetCore.Mvc.ModelBinding;
        using Microsoft.AspNetCore.Mvc.Rendering;
        using Microsoft.AspNetCore.Mvc.Routing;
        using Microsoft.AspNetCore.Mvc.TagHelpers;
        using Microsoft.AspNetCore.Mvc.ViewFeatures;
        using Mimerex.WebApp.Infrastructure;

    [global::Microsoft.AspNetCore.Razor.Hosting.RazorSourceChecksumAttribute("Sha256", "e0c5e7f7b641f365f0c6a94c3832e41cc27d9d6586e3ada18ccda1bb82e94a0d", "/Views/Shared/EditorTemplates/DateField.cshtml")]
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorSourceChecksumAttribute("Sha256", "3c46c3baf2c536c263d1ec031a7f299845bdb0884230357533b772cc2c138e03", "/Views/_ViewImports.cshtml")]
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemMetadataAttribute("Identifier", "/Views/Shared/EditorTemplates/DateField.cshtml")]
    [global::System.Runtime.CompilerServices.CreateNewOnMetadataUpdateAttribute]
    internal sealed class Views_Shared_EditorTemplates_DateField : global::Microsoft.AspNetCore.Mvc.Razor.RazorPage<dynamic>
    {
        private static readonly global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute __tagHelperAttribute_0 = new global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute("name", "_Help", global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperExecutionContext __tagHelperExecutionContext;
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperRunner __tagHelperRunner = new global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperRunner();
        private string __tagHelperStringValueBuffer;
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperScopeManager __backed__tagHelperScopeManager = null;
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
        private global::Microsoft.AspNetCore.Mvc.TagHelpers.PartialTagHelper __Microsoft_AspNetCore_Mvc_TagHelpers_PartialTagHelper;

        #pragma warning disable 1998
        public override async global::System.Threading.Tasks.Task ExecuteAsync()
        {
    bool dateOnly = true;

    var uiModel = Model is Mimerex.WebApp.Models.CustomDateTimeModel ? (Mimerex.WebApp.Models.CustomDateTimeModel)Model : (Model == null && this.ViewContext.ViewData.ModelState.ContainsKey(ViewData.TemplateInfo.HtmlFieldPrefix)) ? new Mimerex.WebApp.Models.CustomDateTimeModel(ViewContext.HttpContext, ViewData.TemplateInfo.HtmlFieldPrefix) : new Mimerex.WebApp.Models.CustomDateTimeModel(Model, false, dateOnly);
    var label = (string)ViewData["label"] ?? ViewData.ModelMetadata.DisplayName ?? ViewData.ModelMetadata.PropertyName;
    var fieldClass = "form-control";
    if (!uiModel.Valid || ViewContext.ViewData.ModelState.ContainsKey(ViewData.TemplateInfo.HtmlFieldPrefix))
    {
        fieldClass += " input-validation-error";
    }
    var showLabel = ViewData["showLabel"] != null ? (bool)ViewData["showLabel"] : true;
    var showEmpty = ViewData["showEmpty"] != null ? (bool)ViewData["showEmpty"] : true;
    var required = ViewData.ModelMetadata.IsRequired || (ViewData["required"] != null && (bool)ViewData["required"]);
    var disabled = ViewData["disabled"] != null ? (bool)ViewData["disabled"] : false;
    var readOnly = ViewData["readOnly"] != null ? (bool)ViewData["readOnly"] : false;
    var labelSuffix = ViewData["labelSuffix"] != null ? (string)ViewData["labelSuffix"] : "";
    var selectedDate = ViewData["preSetDate"] == null ? "" : ((DateTime)ViewData["preSetDate"]).ToString("yyyy-MM-ddTHH:mm:ss", System.Globalization.CultureInfo.InvariantCulture);
    var customFormDatetime = ViewData["customFormDatetime"] != null && (bool)ViewData["customFormDatetime"];
    var newTicketFormDatetime = ViewData["newTicketFormDatetime"] != null ? (bool)ViewData["newTicketFormDatetime"] : false;
    var isChangingTicketState = Context.Request.Path.Value.Contains("ChangeTicketState");
    var attrs = new Dictionary<string, object>() { { "class", fieldClass }, {"type", "date"} };

    if (required)
    {
        attrs.Add("required", "");

        if (!uiModel.Value.HasValue && !customFormDatetime && !newTicketFormDatetime && !isChangingTicketState)
        {
            uiModel.Value = DateTime.UtcNow;
        }
    }
    attrs.Add("tabindex", "1");

    var datePattern = uiModel.Date;
    var jqueryDatePattern = System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.JqueryShortDatePattern();

    var help = (string)ViewData["help"];

    var container = ViewData["container"];

    bool show = false;

    var parameters = new Dictionary<string, object>() { { "class", (disabled ? fieldClass + " date-selection-disabled" : fieldClass) }, { "placeholder", ViewData["placeholder"] }, { "tabindex", "1" }, { "autocomplete", "off" } };

    if( readOnly && disabled)
    {
        parameters.Add("ReadOnly", true);
    }

    show = Mimerex.WebApp.Models.Metadata.TicketMetadataProvider.ShouldDisplay(ViewData.ModelMetadata, container, true);

    var showValidatorMessage = ViewData["showValidatorMessage"] != null && (bool)ViewData["showValidatorMessage"];

    if (show && (uiModel.HasValue || showEmpty))
    {
        if (showLabel)
        {
            if (!String.IsNullOrEmpty(label))
            {
                WriteLiteral("            <label");
                BeginWriteAttribute("for", " for=\"", 3648, "\"", 3704, 2);
                WriteAttributeValue("", 3654, ViewData.TemplateInfo.HtmlFieldPrefix, 3654, 38, false);
                WriteAttributeValue("", 3692, labelSuffix, 3692, 12, false);
                EndWriteAttribute();
                WriteLiteral(">");
                Write(label);
                WriteLiteral("</label> ");
                Write(required ? " *" : "");
            }
            if (!String.IsNullOrEmpty(help))
            {
                WriteLiteral("            ");
                __tagHelperExecutionContext = __tagHelperScopeManager.Begin("partial", global::Microsoft.AspNetCore.Razor.TagHelpers.TagMode.SelfClosing, "e0c5e7f7b641f365f0c6a94c3832e41cc27d9d6586e3ada18ccda1bb82e94a0d10075", async() => {
                }
                );
                __Microsoft_AspNetCore_Mvc_TagHelpers_PartialTagHelper = CreateTagHelper<global::Microsoft.AspNetCore.Mvc.TagHelpers.PartialTagHelper>();
                __tagHelperExecutionContext.Add(__Microsoft_AspNetCore_Mvc_TagHelpers_PartialTagHelper);
                __Microsoft_AspNetCore_Mvc_TagHelpers_PartialTagHelper.Name = (string)__tagHelperAttribute_0.Value;
                __tagHelperExecutionContext.AddTagHelperAttribute(__tagHelperAttribute_0);
                __Microsoft_AspNetCore_Mvc_TagHelpers_PartialTagHelper.ViewData =  new ViewDataDictionary(new EmptyModelMetadataProvider() , new ModelStateDictionary())
                {
                    { "helpTitle", help },
                    { "onclick", "ShowOrHideColumnDesription(this); return false;" }
                };
                __tagHelperExecutionContext.AddTagHelperAttribute("view-data", __Microsoft_AspNetCore_Mvc_TagHelpers_PartialTagHelper.ViewData, global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
                await __tagHelperRunner.RunAsync(__tagHelperExecutionContext);
                if (!__tagHelperExecutionContext.Output.IsContentModified)
                {
                    await __tagHelperExecutionContext.SetOutputContentAsync();
                }
                Write(__tagHelperExecutionContext.Output);
                __tagHelperExecutionContext = __tagHelperScopeManager.End();
                WriteLiteral("\r\n");
            }
        }

    string requiredMsg = "";
    if (required && customFormDatetime)
    {
        requiredMsg = Mimerex.WebApp.Resources.Localization.FillInThisField;
    }

                WriteLiteral("    <div class=\"datetime-control\" data-property=\"");
Write(ViewData.TemplateInfo.HtmlFieldPrefix);
                WriteLiteral("\" data-val=\"");
Write(required && customFormDatetime ? "true" : null);
                WriteLiteral("\" data-val-required=\"");
Write(requiredMsg);
                WriteLiteral("\">\r\n        ");
Write(Html.Hidden("dateOnly", dateOnly));
                WriteLiteral("\r\n\t\t");
Write(Html.Hidden("NoTimezoneConversion", uiModel.NoTimezoneConversion));
                WriteLiteral("\r\n\r\n        <div class=\"datetime-local-supported\" data-type=\"datetime\">\r\n            ");
Write(Html.TextBox("RfcLocalDate", uiModel.RfcLocalDate, attrs));
                WriteLiteral("\r\n\r\n");
Html.Hidden("RfcLocalTime", "00:00");
                WriteLiteral("\r\n            ");
Write(Html.Hidden("UseRfcDateTime", true));
                WriteLiteral("\r\n            <div class=\"clearfix\"></div>\r\n        </div>\r\n        <div class=\"datetim" +
"e-local-unsupported col-xs-12 no-col-padding\" data-type=\"datetime\" data-options=" +
"\"");
Write(JsonHelper.Encode(new { format = jqueryDatePattern, value = selectedDate }));
                WriteLiteral("\">\r\n                <div class=\"input-group\">\r\n");
                    if (required && !customFormDatetime && !newTicketFormDatetime && !isChangingTicketState)
                    {
                WriteLiteral("                        <span class=\"input-group-addon\">\r\n                            <input");
    BeginWriteAttribute("id", " id=\"", 5328, "\"", 5380, 2);
    WriteAttributeValue("", 5333, "required_", 5333, 9, true);
WriteAttributeValue("", 5342, ViewData.TemplateInfo.HtmlFieldPrefix, 5342, 38, false);
    EndWriteAttribute();
    WriteLiteral(" type=\"checkbox\" disabled checked style=\"margin-right: 0px;\" />\r\n                            ");
                        Write(Html.Hidden("HasValue", true));
                WriteLiteral("\r\n                        </span>\r\n");
                    }
                    else
                    {
                WriteLiteral("                        <span class=\"input-group-addon\">\r\n                            ");
                        Write(Html.CheckBox("HasValue", uiModel.HasValue, new { style = "margin-right: 0px;", tabindex = "1" }));
                WriteLiteral("\r\n                        </span>\r\n");
                    }
                WriteLiteral("                    <div class=\"controls\">\r\n                        <div");
    BeginWriteAttribute("class", " class=\"", 5925, "\"", 5982, 2);
    WriteAttributeValue("", 5933, "date", 5933, 4, true);
WriteAttributeValue(" ", 5937, (disabled ? "date-selection-disabled" : ""), 5938, 44, false);
    EndWriteAttribute();
    WriteLiteral(">\r\n\r\n                            ");
                        Write(Html.TextBox("Date", uiModel.Date, parameters));
                WriteLiteral("\r\n                            \r\n\r\n                        </div>\r\n");
Write(Html.Hidden("Time", System.DateTime.Today.ToString()));
                WriteLiteral("                    </div>\r\n            </div>");
                WriteLiteral("        </div>\r\n    </div>\r\n");
        if (showValidatorMessage || customFormDatetime)
        {
       Write(Html.ValidationMessage(""));
        }

        if (!String.IsNullOrEmpty(help))
        {
                WriteLiteral("        <span class=\"help-block column-description\">");
Write(help);
                WriteLiteral("</span>\r\n");
        }
    }

        }
        #pragma warning restore 1998
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.ViewFeatures.IModelExpressionProvider ModelExpressionProvider { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.IUrlHelper Url { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.IViewComponentHelper Component { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.Rendering.IJsonHelper Json { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.Rendering.IHtmlHelper<dynamic> Html { get; private set; } = default!;
    }
}
#pragma warning restore 1591
