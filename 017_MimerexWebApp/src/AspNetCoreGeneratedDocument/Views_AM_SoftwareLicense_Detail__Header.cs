/*
 * Renders the header of a software license detail page from a SoftwareLicenseDetailHeaderModel and
 * writes it straight to the page output. ExecuteAsync first picks a warning text, then writes the
 * icon, the license name as a page title, the product, the license type and the quantity line in
 * fixed order. The title and the warning go through the Text tag helper, which is run inside
 * contexts opened and closed by the lazily built scope manager. The warning bar appears only when
 * the license is exceeded or assigned to a disabled account. The output ends with a script that
 * creates one client helper for this license once jQuery has loaded.
 */
#pragma warning disable 1591

[assembly: global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemAttribute(typeof(AspNetCoreGeneratedDocument.Views_AM_SoftwareLicense_Detail__Header), @"mvc.1.0.view", @"/Views/AM/SoftwareLicense/Detail/_Header.cshtml")]
namespace AspNetCoreGeneratedDocument
{
    #line default
    using Mimerex.Apps;
    using Mimerex.Context;
    using Mimerex.WebApp.TagHelpers;
    using Microsoft.AspNetCore.Http;
    using Microsoft.AspNetCore.Html;
    using Microsoft.AspNetCore.Identity;
    using Microsoft.AspNetCore.Localization;
    using Microsoft.AspNetCore.Mvc;
    using Microsoft.AspNetCore.Mvc.Localization;
    using Microsoft.AspNetCore.Mvc.Rendering;
    using Microsoft.AspNetCore.Routing;
    using Microsoft.AspNetCore.Mvc.ViewFeatures;
    using Microsoft.AspNetCore.Mvc.Infrastructure;
    using Microsoft.Extensions.Localization;
    using Microsoft.Extensions.Logging;
    using Microsoft.Extensions.Options;
    #nullable restore
    #line (1,2)-(5,1) "D:\VisualStudioProjects\!v32\Source\Mimerex.WebApp\Views\_ViewImports.cshtml"
using Mimerex.WebApp.Models;

#line default
#line hidden
#nullable disable
#nullable restore
#line (7,2)-(7,54) "D:\VisualStudioProjects\!v32\Source\Mimerex.WebApp\Views\_ViewImports.cshtml"
using Microsoft.AspNetCore.Http;

#line default
#line hidden
#nullable disable
#nullable restore
#line (8,2)-(8,31) "D:\VisualStudioProjects\!v32\Source\Mimerex.WebApp\Views\_ViewImports.cshtml"

#line default
#line hidden
#nullable disable
#nullable restore
#line (9,2)-(9,62) "D:\VisualStudioProjects\!v32\Source\Mimerex.WebApp\Views\_ViewImports.cshtml"

#line default
#line hidden
#nullable disable
#nullable restore
#line (10,2)-(10,32) "D:\VisualStudioProjects\!v32\Source\Mimerex.WebApp\Views\_ViewImports.cshtml"

#line default
#line hidden
#nullable disable
#nullable restore
#line (11,2)-(11,32) "D:\VisualStudioProjects\!v32\Source\Mimerex.WebApp\Views\_ViewImports.cshtml"
using Mimerex.WebApp.TagHelpers;

#line default
#line hidden
#nullable disable
#nullable restore
#line (12,2)-(12,32) "D:\VisualStudioProjects\!v32\Source\Mimerex.WebApp\Views\_ViewImports.cshtml"

#line default
#line hidden
#nullable disable
#nullable restore
#line (13,2)-(13,34) "D:\VisualStudioProjects\!v32\Source\Mimerex.WebApp\Views\_ViewImports.cshtml"

#line default
#line hidden
#nullable disable
    // Pairs the imports view path with a SHA-256 checksum of its content, stored as metadata on
    // the page class.
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorSourceChecksumAttribute(@"Sha256", @"3c46c3baf2c536c263d1ec031a7f299845bdb0884230357533b772cc2c138e03", @"/Views/_ViewImports.cshtml")]
    #nullable restore
    internal sealed class Views_AM_SoftwareLicense_Detail__Header : global::Microsoft.AspNetCore.Mvc.Razor.RazorPage<Mimerex.WebApp.Models.AM.SoftwareLicenses.SoftwareLicenseDetailHeaderModel>
    #nullable disable
    {
        /// <summary>
        /// Created once and shared by every render; its value is copied into the title helper's
        /// Class property and also added to the element's attributes, so the rendered title carries
        /// this class.
        /// </summary>
        private static readonly global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute __tagHelperAttribute_0 = new global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute("class", "item-detail__detail_info__text", global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
        /// <summary>
        /// Current execution context, replaced by each Begin call and restored by the matching End
        /// call, so a helper's output is always read from its own context.
        /// </summary>
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperExecutionContext __tagHelperExecutionContext;
        private string __tagHelperStringValueBuffer;
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperScopeManager __backed__tagHelperScopeManager = null;
        /// <summary>
        /// Created on first use only; the start and end writing-scope delegates let the scope
        /// manager capture a helper's child content into a buffer instead of the page output.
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
        /// <summary>
        /// One field serves both Text helpers; the second CreateTagHelper call replaces the first
        /// instance only after the title's output has been written.
        /// </summary>
        private global::Mimerex.WebApp.TagHelpers.Text __Mimerex_WebApp_TagHelpers_Text;
        #pragma warning disable 1998
        public async override global::System.Threading.Tasks.Task ExecuteAsync()
        {
            WriteLiteral("\r\n");
#nullable restore
#line (4,9)-(4,198) "D:\VisualStudioProjects\!v32\Source\Mimerex.WebApp\Views\AM\SoftwareLicense\Detail\_Header.cshtml"
// Exceeded takes priority over the disabled-account case: with both flags true the text is
// LicenseIsExceeded, with only the disabled flag set it is LicenseAssignedToDisabledAccount, and
// with neither it is empty, which is harmless because the warning bar below is then skipped.
string warningMessage = Model.IsExceeded ? Mimerex.WebApp.Resources.Localization.LicenseIsExceeded : Model.IsAssignedToDissabledAccount ? Mimerex.WebApp.Resources.Localization.LicenseAssignedToDisabledAccount : string.Empty;

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n<div class=\"software-license-detail-header\">\r\n    <div class=\"software-license-detail-header-icon\">\r\n        <div");
            // Builds the class attribute from three parts. The two fixed parts have empty
            // prefixes, so they join into "icon-ic_fluent_certificate_20_regular", and IconColor
            // follows after a space as a separate class. The numbers are positions and lengths
            // used to map back to the view source.
            BeginWriteAttribute("class", " class=\"", 476, "\"", 538, 3);
            WriteAttributeValue("", 484, "icon-ic_fluent_", 484, 15, true);
            WriteAttributeValue("", 499, "certificate_20_regular", 499, 22, false);
#nullable restore
#line (7,45)-(7,69) "D:\VisualStudioProjects\!v32\Source\Mimerex.WebApp\Views\AM\SoftwareLicense\Detail\_Header.cshtml"
WriteAttributeValue(" ", 521, Model.IconColor, 522, 16, false);

#line default
#line hidden
#nullable disable
            // Closes the class attribute with its suffix quote before the rest of the tag is
            // written.
            EndWriteAttribute();
            WriteLiteral("></div>\r\n    </div>\r\n    <div class=\"software-license-detail-header-info\">\r\n        ");
            // The delegate that writes Model.Name is the element's child content; it runs only
            // when the helper asks for it or when the fallback below fills the content.
            __tagHelperExecutionContext = __tagHelperScopeManager.Begin("mimerex-text", global::Microsoft.AspNetCore.Razor.TagHelpers.TagMode.StartTagAndEndTag, "b823f8445fd5f5c72b90af588bff68bc808cb9ebcfc4c135b2505fd15d6b81895985", async() => {
#nullable restore
#line (9,12)-(9,27) "D:\VisualStudioProjects\!v32\Source\Mimerex.WebApp\Views\AM\SoftwareLicense\Detail\_Header.cshtml"
                Write(Model.Name);

#line default
#line hidden
#nullable disable
            }
            );
            __Mimerex_WebApp_TagHelpers_Text = CreateTagHelper<global::Mimerex.WebApp.TagHelpers.Text>();
            __tagHelperExecutionContext.Add(__Mimerex_WebApp_TagHelpers_Text);
#nullable restore
#line (9,12)-(9,27) "D:\VisualStudioProjects\!v32\Source\Mimerex.WebApp\Views\AM\SoftwareLicense\Detail\_Header.cshtml"
// The title uses the pageTitle intent, and the same value is added as an "intent" attribute so it
// shows on the helper's output attributes.
__Mimerex_WebApp_TagHelpers_Text.Intent = Mimerex.WebApp.TagHelpers.TextIntent.pageTitle;

#line default
#line hidden
#nullable disable
            __tagHelperExecutionContext.AddTagHelperAttribute("intent", __Mimerex_WebApp_TagHelpers_Text.Intent, global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
            __Mimerex_WebApp_TagHelpers_Text.Class = (string)__tagHelperAttribute_0.Value;
            __tagHelperExecutionContext.AddTagHelperAttribute(__tagHelperAttribute_0);
            await __tagHelperRunner.RunAsync(__tagHelperExecutionContext);
            // If the helper did not set its own content, the captured child content, here the
            // license name, becomes the element's content.
            if (!__tagHelperExecutionContext.Output.IsContentModified)
            {
                await __tagHelperExecutionContext.SetOutputContentAsync();
            }
            Write(__tagHelperExecutionContext.Output);
            // Restores the enclosing context; without it the next Begin would nest inside the
            // finished title.
            __tagHelperExecutionContext = __tagHelperScopeManager.End();
            WriteLiteral("\r\n        <div class=\"software-license-detail-header-info-description\">\r\n            <span>\r\n                <span>");
#nullable restore
#line (12,23)-(12,59) "D:\VisualStudioProjects\!v32\Source\Mimerex.WebApp\Views\AM\SoftwareLicense\Detail\_Header.cshtml"
                 // Write HTML-encodes the value, so markup in the product name is shown as text.
                 Write(Model.SoftwareLicenseDetail.Product);

#line default
#line hidden
#nullable disable
            WriteLiteral("</span>\r\n            </span>\r\n        </div>\r\n        <div class=\"software-license-detail-header-info-description\">\r\n            <span>\r\n                ");
#nullable restore
#line (17,17)-(17,52) "D:\VisualStudioProjects\!v32\Source\Mimerex.WebApp\Views\AM\SoftwareLicense\Detail\_Header.cshtml"
            // The label comes from the localized resource class, so its wording follows the
            // current culture.
            Write(Mimerex.WebApp.Resources.Localization.LicenseType);

#line default
#line hidden
#nullable disable
            WriteLiteral(": <span>");
#nullable restore
#line (17,86)-(17,129) "D:\VisualStudioProjects\!v32\Source\Mimerex.WebApp\Views\AM\SoftwareLicense\Detail\_Header.cshtml"
          Write(Model.SoftwareLicenseDetail.LicenseType);

#line default
#line hidden
#nullable disable
            WriteLiteral("</span>\r\n            </span>\r\n            <span>\r\n                ");
#nullable restore
#line (20,17)-(20,47) "D:\VisualStudioProjects\!v32\Source\Mimerex.WebApp\Views\AM\SoftwareLicense\Detail\_Header.cshtml"
            // The quantity line is written as label, unit, bracket label and then CountString in
            // its own span, each separated by one space; with unit "pcs" it reads as the Quantity
            // label, "pcs", the AvailableTotalBrackets label and then the count.
            Write(Mimerex.WebApp.Resources.Localization.Quantity);

#line default
#line hidden
#nullable disable
            WriteLiteral(" ");
#nullable restore
#line (20,49)-(20,88) "D:\VisualStudioProjects\!v32\Source\Mimerex.WebApp\Views\AM\SoftwareLicense\Detail\_Header.cshtml"
                              Write(Model.SoftwareLicenseDetail.QuantityUnit);

#line default
#line hidden
#nullable disable
            WriteLiteral(" ");
#nullable restore
#line (20,90)-(20,129) "D:\VisualStudioProjects\!v32\Source\Mimerex.WebApp\Views\AM\SoftwareLicense\Detail\_Header.cshtml"
                                             Write(Mimerex.WebApp.Resources.Localization.AvailableTotalBrackets);

#line default
#line hidden
#nullable disable
            WriteLiteral(" <span>");
#nullable restore
#line (20,150)-(20,168) "D:\VisualStudioProjects\!v32\Source\Mimerex.WebApp\Views\AM\SoftwareLicense\Detail\_Header.cshtml"
                                                                    Write(Model.CountString);

#line default
#line hidden
#nullable disable
            WriteLiteral("</span>\r\n            </span>\r\n        </div>\r\n    </div>\r\n</div>\r\n\r\n");
#nullable restore
#line (26,2)-(26,64) "D:\VisualStudioProjects\!v32\Source\Mimerex.WebApp\Views\AM\SoftwareLicense\Detail\_Header.cshtml"
 // Uses the same two flags as warningMessage, so the bar is written only when that text is not
 // empty.
 if (Model.IsAssignedToDissabledAccount || Model.IsExceeded){

#line default
#line hidden
#nullable disable
            WriteLiteral("    <fluent-message-bar intent=\"warning\">\r\n        <div slot=\"icon\" class=\"fluent-message-bar__icon--warning\">\r\n            <div");
            // Joins the two fixed parts into the single class "icon-ic_fluent_warning_20_filled".
            BeginWriteAttribute("class", " class=\"", 1547, "\"", 1590, 2);
            WriteAttributeValue("", 1555, "icon-ic_fluent_", 1555, 15, true);
            WriteAttributeValue("", 1570, "warning_20_filled", 1570, 20, false);
            EndWriteAttribute();
            WriteLiteral("></div>\r\n        </div>\r\n        ");
            // A second context for the warning text; it follows the same Begin, run, fallback,
            // write and End steps as the title.
            __tagHelperExecutionContext = __tagHelperScopeManager.Begin("mimerex-text", global::Microsoft.AspNetCore.Razor.TagHelpers.TagMode.StartTagAndEndTag, "b823f8445fd5f5c72b90af588bff68bc808cb9ebcfc4c135b2505fd15d6b818910957", async() => {
#nullable restore
#line (30,12)-(30,28) "D:\VisualStudioProjects\!v32\Source\Mimerex.WebApp\Views\AM\SoftwareLicense\Detail\_Header.cshtml"
                Write(warningMessage);

#line default
#line hidden
#nullable disable
            }
            );
            __Mimerex_WebApp_TagHelpers_Text = CreateTagHelper<global::Mimerex.WebApp.TagHelpers.Text>();
            __tagHelperExecutionContext.Add(__Mimerex_WebApp_TagHelpers_Text);
#nullable restore
#line (30,12)-(30,28) "D:\VisualStudioProjects\!v32\Source\Mimerex.WebApp\Views\AM\SoftwareLicense\Detail\_Header.cshtml"
// The warning uses the normal intent and, unlike the title, gets no Class.
__Mimerex_WebApp_TagHelpers_Text.Intent = Mimerex.WebApp.TagHelpers.TextIntent.normal;

#line default
#line hidden
#nullable disable
            __tagHelperExecutionContext.AddTagHelperAttribute("intent", __Mimerex_WebApp_TagHelpers_Text.Intent, global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
            await __tagHelperRunner.RunAsync(__tagHelperExecutionContext);
            if (!__tagHelperExecutionContext.Output.IsContentModified)
            {
                await __tagHelperExecutionContext.SetOutputContentAsync();
            }
            Write(__tagHelperExecutionContext.Output);
            __tagHelperExecutionContext = __tagHelperScopeManager.End();
            WriteLiteral("\r\n    </fluent-message-bar>\r\n");
#nullable restore
#line (32,1)-(32,3) "D:\VisualStudioProjects\!v32\Source\Mimerex.WebApp\Views\AM\SoftwareLicense\Detail\_Header.cshtml"
}

#line default
#line hidden
#nullable disable
            // The script checks every 10 ms whether $ is defined; once it is, it creates
            // softwareLicensesHelper only if the window has none yet and then stops polling either
            // way, so a page with the helper already set keeps the existing one.
            WriteLiteral("\r\n<script language=\"javascript\">\r\n    var waitForJQuery = setInterval(function () {\r\n        if (\"undefined\" !== typeof $) {\r\n            if (window.softwareLicensesHelper === undefined) {\r\n                window.softwareLicensesHelper = new SoftwareLicensesHelper(null, true, ");
#nullable restore
#line (41,87)-(41,116) "D:\VisualStudioProjects\!v32\Source\Mimerex.WebApp\Views\AM\SoftwareLicense\Detail\_Header.cshtml"
// The license id is written into the script as the third constructor argument, without quotes.
Write(Model.SoftwareLicenseId);

#line default
#line hidden
#nullable disable
            WriteLiteral(@");
            }
            clearInterval(waitForJQuery);
        }
    }, 10);
</script>");
        }
        #pragma warning restore 1998
        /// <summary>
        /// The properties marked for injection are filled in when the page is activated, before
        /// ExecuteAsync runs.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.ViewFeatures.IModelExpressionProvider ModelExpressionProvider { get; private set; }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.IUrlHelper Url { get; private set; }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.IViewComponentHelper Component { get; private set; }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.Rendering.IJsonHelper Json { get; private set; }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.Rendering.IHtmlHelper<Mimerex.WebApp.Models.AM.SoftwareLicenses.SoftwareLicenseDetailHeaderModel> Html { get; private set; }
        /// <summary>
        /// Each page instance has its own runner, which runs the helpers added to an execution
        /// context.
        /// </summary>
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperRunner __tagHelperRunner = new global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperRunner();
    }
}
#pragma warning restore 1591
