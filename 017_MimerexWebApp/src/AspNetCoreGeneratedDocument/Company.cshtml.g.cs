#pragma warning disable 1591

[assembly: global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemAttribute(typeof(AspNetCoreGeneratedDocument.Views_Shared_EditorTemplates_Company), @"mvc.1.0.view", @"/Views/Shared/EditorTemplates/Company.cshtml")]
namespace AspNetCoreGeneratedDocument
{
    #line default
    using System;
    using System.Collections.Generic;
    using System.Threading.Tasks;
    using Microsoft.AspNetCore.Mvc;
    using Microsoft.AspNetCore.Mvc.Localization;
    using Microsoft.AspNetCore.Mvc.Rendering;
    using Microsoft.AspNetCore.Mvc.ViewFeatures;
    #nullable restore
    #line 1 "/src/src/Mimerex.WebApp/Views/Shared/EditorTemplates/Company.cshtml"
    using Mimerex.WebApp;

    #line default
    #line hidden
    #nullable disable
    #nullable restore
    #line 2 "/src/src/Mimerex.WebApp/Views/Shared/EditorTemplates/Company.cshtml"
    using Mimerex.WebApp.Models;

    #line default
    #line hidden
    #nullable disable
    #nullable restore
    #line 3 "/src/src/Mimerex.WebApp/Views/Shared/EditorTemplates/Company.cshtml"
    using Mimerex.WebApp.Models.Metadata;

    #line default
    #line hidden
    #nullable disable
    #nullable restore
    #line 4 "/src/src/Mimerex.WebApp/Views/Shared/EditorTemplates/Company.cshtml"
    using Mimerex.WebApp.Resources;

    #line default
    #line hidden
    #nullable disable
    #nullable restore
    #line 5 "/src/src/Mimerex.WebApp/Views/Shared/EditorTemplates/Company.cshtml"
    using Mimerex.WebApp.Infrastructure;

    #line default
    #line hidden
    #nullable disable
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorSourceChecksumAttribute(@"Sha256", @"c886399494f42908f5ae191183ba70b0fa016ebd8c616ad673da71c774223f52", @"/Views/Shared/EditorTemplates/Company.cshtml")]
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorSourceChecksumAttribute(@"Sha256", @"3c46c3baf2c536c263d1ec031a7f299845bdb0884230357533b772cc2c138e03", @"/Views/_ViewImports.cshtml")]
    #nullable restore
    internal sealed class Views_Shared_EditorTemplates_Company : global::Microsoft.AspNetCore.Mvc.Razor.RazorPage<
#nullable restore
object
#line default
#line hidden
#nullable disable
    >
    {
        #pragma warning disable 1998
        public override async global::System.Threading.Tasks.Task ExecuteAsync()
        {
#nullable restore
#line 7 "/src/src/Mimerex.WebApp/Views/Shared/EditorTemplates/Company.cshtml"
            string label = (string)ViewData["label"];

#line default
#line hidden
#nullable disable
#nullable restore
#line 9 "/src/src/Mimerex.WebApp/Views/Shared/EditorTemplates/Company.cshtml"
            if (String.IsNullOrEmpty(label)) { label = ViewData.ModelMetadata.DisplayName; }

#line default
#line hidden
#nullable disable
#nullable restore
#line 10 "/src/src/Mimerex.WebApp/Views/Shared/EditorTemplates/Company.cshtml"
            if (String.IsNullOrEmpty(label)) { label = ViewData.ModelMetadata.PropertyName; }

#line default
#line hidden
#nullable disable
#nullable restore
#line 11 "/src/src/Mimerex.WebApp/Views/Shared/EditorTemplates/Company.cshtml"
             

            string forcePrefix = (string)ViewData["forcePrefix"];

            if (forcePrefix != null)
            {
                ViewData.TemplateInfo.HtmlFieldPrefix = forcePrefix;
            }

            object container = ViewData["container"];

            bool show = TicketMetadataProvider.ShouldDisplay(ViewData.ModelMetadata, container, true);
            string labelSuffix = ViewData["labelSuffix"] != null ? (string)ViewData["labelSuffix"] : "";
            show = ViewData["forceShow"] == null ? show : (bool)ViewData["forceShow"];
            string help = (string)ViewData["help"];
            bool required = ViewData.ModelMetadata.IsRequired;
            bool autofocus = ((string)ViewData["autofocus"] == "autofocus") ? true : false;

            bool showSuggestionsOnClick = !ViewData.ContainsKey("showSuggestionsOnClick");

            string type = "company";

            if (ViewData["required"] != null)
            {
                required |= (bool)ViewData["required"];
            }

            bool disabled = ViewData.ContainsKey("disabled") ? (bool)ViewData["disabled"] : false;
            bool readOnly = ViewData.ContainsKey("readOnly") ? (bool)ViewData["readOnly"] : false;

            bool editable = ViewData.ContainsKey("editable") ? (bool)ViewData["editable"] : false;
            bool autoRefresh = ViewData.ContainsKey("autoRefresh") ? (bool)ViewData["autoRefresh"] : false;
            bool createEnabled = ViewData.ContainsKey("createFunction");

            string source = ViewData.ContainsKey("source") ? (string)ViewData["source"] : Url.DefaultAction("SuggestCompany", "Company");

            Dictionary<string, object> htmlAttributes = new Dictionary<string, object>
            {
                { "class", "form-control" },
                { "placeholder", ViewData["placeholder"] },
                { "data-type", type },
                { "data-column", ViewData["columnId"] },
                { "tabindex", "1" },
                { "data-data", source },
                { "data-showSuggestionsOnClick", JsonHelper.Encode(showSuggestionsOnClick) },
                { "autocomplete", "off" },
                { "data-newEntityFunction", (createEnabled ? (string)ViewData["createFunction"] : null) },
                { "data-newEntityName", Localization.NewVendor }
            };

            if (disabled)
            {
                htmlAttributes.Add("disabled", true);
            }
            if (readOnly)
            {
                htmlAttributes.Add("data-readonly", JsonHelper.Encode(true));
            }

            if (required)
            {
                htmlAttributes.Add("data-val", "true");
                htmlAttributes.Add("data-val-required", Localization.FillInThisField);
            }

            if (autofocus)
            {
                htmlAttributes.Add("autofocus", "autofocus");
            }
            if (editable)
            {
                string editUrl = ViewData.ContainsKey("editUrl") ? (string)ViewData["editUrl"] : Url.DefaultAction("Edit", "Company");
                htmlAttributes.Add("data-editEntityFunction", "openPopup(event, '" + editUrl + "/#data');");
            }
            if (autoRefresh)
            {
                htmlAttributes.Add("data-autoRefreshValue", "companyssuggest");
            }

            if (show)
            {

#line default
#line hidden
#nullable disable
            WriteLiteral("    <div class=\"suggestbox-wrapper\">\r\n\r\n        <label");
            BeginWriteAttribute("for", " for=\"", 3376, "\"", 3432, 2);
#nullable restore
#line 143 "/src/src/Mimerex.WebApp/Views/Shared/EditorTemplates/Company.cshtml"
WriteAttributeValue("", 3382, ViewData.TemplateInfo.HtmlFieldPrefix, 3382, 38, false);

#line default
#line hidden
#nullable disable
#nullable restore
#line 143 "/src/src/Mimerex.WebApp/Views/Shared/EditorTemplates/Company.cshtml"
WriteAttributeValue("", 3420, labelSuffix, 3420, 12, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral(">");
#nullable restore
#line 143 "/src/src/Mimerex.WebApp/Views/Shared/EditorTemplates/Company.cshtml"
                                    Write(label);

#line default
#line hidden
#nullable disable
            WriteLiteral("</label>");
#nullable restore
#line 143 "/src/src/Mimerex.WebApp/Views/Shared/EditorTemplates/Company.cshtml"
                                             Write(required ? " *" : "");

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n\r\n        ");
#nullable restore
#line 145 "/src/src/Mimerex.WebApp/Views/Shared/EditorTemplates/Company.cshtml"
   Write(Html.TextBox("", Model, htmlAttributes));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n        ");
#nullable restore
#line 146 "/src/src/Mimerex.WebApp/Views/Shared/EditorTemplates/Company.cshtml"
   Write(Html.ValidationMessage(""));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n");
#nullable restore
#line 148 "/src/src/Mimerex.WebApp/Views/Shared/EditorTemplates/Company.cshtml"
            if (!String.IsNullOrEmpty(help))
            {

#line default
#line hidden
#nullable disable
            WriteLiteral("            <span class=\"help-block\">");
#nullable restore
#line 150 "/src/src/Mimerex.WebApp/Views/Shared/EditorTemplates/Company.cshtml"
                                Write(help);

#line default
#line hidden
#nullable disable
            WriteLiteral("</span>\r\n");
#nullable restore
#line 151 "/src/src/Mimerex.WebApp/Views/Shared/EditorTemplates/Company.cshtml"
            }

#line default
#line hidden
#nullable disable
            WriteLiteral("    </div>\r\n");
#nullable restore
#line 153 "/src/src/Mimerex.WebApp/Views/Shared/EditorTemplates/Company.cshtml"
            }

#line default
#line hidden
#nullable disable
        }
        #pragma warning restore 1998
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public Microsoft.AspNetCore.Mvc.ViewFeatures.IModelExpressionProvider ModelExpressionProvider { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public Microsoft.AspNetCore.Mvc.IUrlHelper Url { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public Microsoft.AspNetCore.Mvc.IViewComponentHelper Component { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public Microsoft.AspNetCore.Mvc.Rendering.IJsonHelper Json { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public Microsoft.AspNetCore.Mvc.Rendering.IHtmlHelper<object> Html { get; private set; } = default!;
    }
}
#pragma warning restore 1591
