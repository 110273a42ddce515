/*
 * Renders the admin detail panel for one property definition as HTML: a header with the property
 * name, then sections for basic data, an optional value list, the value check, security and usage.
 * ExecuteAsync writes the markup from top to bottom. It first builds four action URLs from
 * Model.KindId, and each edit link reuses its URL in both href and onclick. ObjectKindSimpleData,
 * ObjectRuleSimpleData and SecurityBlock write their fragments into the same page output at the
 * point where ExecuteAsync calls them. Sections appear or drop out depending on the model's data
 * type, its IsUnique flag, its value check type and a module activation flag. Lists other than the
 * usage lists are cut to three entries, with a dots marker when there are more.
 */
#pragma warning disable 1591

[assembly: global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemAttribute(typeof(AspNetCoreGeneratedDocument.Views_Admin_PropertyDefinition__Detail), @"mvc.1.0.view", @"/Views/Admin/PropertyDefinition/_Detail.cshtml")]
namespace AspNetCoreGeneratedDocument
{
    #line default
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using Microsoft.AspNetCore.Builder;
    using Microsoft.AspNetCore.Hosting;
    using Microsoft.AspNetCore.Http;
    using Microsoft.AspNetCore.Mvc;
    using Microsoft.AspNetCore.Razor;
    using Microsoft.AspNetCore.Routing;
    using Microsoft.Extensions.Configuration;
    using Microsoft.Extensions.DependencyInjection;
    using Microsoft.Extensions.Localization;
    using Microsoft.Extensions.Logging;
    using Mimerex.API.Common.Model.Database;
    using Mimerex.WebApp;
    using Mimerex.WebApp.Controllers;
    using Mimerex.WebApp.Infrastructure;
    using Mimerex.WebApp.Models;
    using Mimerex.WebApp.Models.Common;
    using Mimerex.WebApp.Resources;
    using Mimerex.WebApp.ViewModels.Common;
    #nullable restore
    #line (1,2)-(7,1) "Views/Admin/PropertyDefinition/_Detail.cshtml"


#line default
#line hidden
#nullable disable
#nullable restore
#line 8 "Views/Admin/PropertyDefinition/_Detail.cshtml"
using Mimerex.WebApp.Infrastructure;

#line default
#line hidden
#nullable disable
    /// <summary>
    /// The two SHA-256 checksums tie this page to the view markup and to the shared view imports
    /// file, so Razor hosting can tell whether the page still matches both files.
    /// </summary>
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorSourceChecksumAttribute(@"Sha256", @"d4b3174bcf4cdaa4f8dc7a88baf320d7e2571692f393d3c1df466b183d881e91", @"/Views/Admin/PropertyDefinition/_Detail.cshtml")]
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorSourceChecksumAttribute(@"Sha256", @"3c46c3baf2c536c263d1ec031a7f299845bdb0884230357533b772cc2c138e03", @"/Views/_ViewImports.cshtml")]
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemMetadataAttribute("Identifier", "/Views/Admin/PropertyDefinition/_Detail.cshtml")]
    [global::System.Runtime.CompilerServices.CreateNewOnMetadataUpdateAttribute]
    internal sealed class Views_Admin_PropertyDefinition__Detail : global::Microsoft.AspNetCore.Mvc.Razor.RazorPage<Mimerex.WebApp.ViewModels.Admin.PropertyDefinitionDetailViewModel>
    {
        /// <summary>
        /// Holds the name="_Portrait" attribute for the partial tag helper in SecurityBlock. It
        /// never changes, so one static instance serves every role entry and every render.
        /// </summary>
        private static readonly global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute __tagHelperAttribute_0 = new global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute("name", "_Portrait", global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
        /// <summary>
        /// Holds the context of the tag helper currently running. SecurityBlock sets it from the
        /// scope manager's Begin and resets it from End for each role it renders.
        /// </summary>
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperExecutionContext __tagHelperExecutionContext;
        /// <summary>
        /// Runs the tag helpers registered in an execution context. One runner per page instance is
        /// reused for every portrait.
        /// </summary>
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperRunner __tagHelperRunner = new global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperRunner();
        private string __tagHelperStringValueBuffer;
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperScopeManager __backed__tagHelperScopeManager = null;
        /// <summary>
        /// Creates the scope manager lazily on first use, so a render that writes no portraits
        /// never allocates one.
        /// </summary>
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperScopeManager __tagHelperScopeManager
        {
            get
            {
                if (__backed__tagHelperScopeManager == null)
                {
                    // The scope manager gets the page's own begin and end writing-scope callbacks,
                    // so tag helper content is buffered apart from the main output until it is
                    // written.
                    __backed__tagHelperScopeManager = new global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperScopeManager(StartTagHelperWritingScope, EndTagHelperWritingScope);
                }
                return __backed__tagHelperScopeManager;
            }
        }
        /// <summary>
        /// Holds the partial tag helper for the portrait being rendered. It is replaced with a
        /// fresh instance for each role in SecurityBlock.
        /// </summary>
        private global::Microsoft.AspNetCore.Mvc.TagHelpers.PartialTagHelper __Microsoft_AspNetCore_Mvc_TagHelpers_PartialTagHelper;
        #pragma warning disable 1998
        public async override global::System.Threading.Tasks.Task ExecuteAsync()
        {
            WriteLiteral("\r\n");
#nullable restore
#line 11 "Views/Admin/PropertyDefinition/_Detail.cshtml"
 // All four URLs carry the same route value id = Model.KindId, so every edit link opens an action
 // for this property definition. Each URL is computed once and written twice: once as href and
 // once inside the onclick call.
 string editUrl = Url.DefaultAction("Edit", "PropertyDefinition", new { id = Model.KindId });                                                                               

#line default
#line hidden
#nullable disable
#nullable restore
#line 12 "Views/Admin/PropertyDefinition/_Detail.cshtml"
 string valueListUrl = Url.DefaultAction("ValueList", "PropertyDefinition", new { id = Model.KindId });                                                         

#line default
#line hidden
#nullable disable
#nullable restore
#line 13 "Views/Admin/PropertyDefinition/_Detail.cshtml"
 string valueCheckUrl = Url.DefaultAction("ValueCheck", "PropertyDefinition", new { id = Model.KindId });                                                                         

#line default
#line hidden
#nullable disable
#nullable restore
#line 14 "Views/Admin/PropertyDefinition/_Detail.cshtml"
 string securityUrl = Url.DefaultAction("Security", "PropertyDefinition", new { id = Model.KindId });                                                               

#line default
#line hidden
#nullable disable
            // Write HTML-encodes string values, so a property name containing markup characters
            // shows as text rather than becoming tags.
            WriteLiteral(@"
<div class=""detail-header"">
    <div class=""detail-header-info-no-icon"">
        <div class=""detail-header-info-large detail-header-info-two-line mimerex-text-title-detail"">");
#nullable restore
#line 18 "Views/Admin/PropertyDefinition/_Detail.cshtml"
                                                                                                Write(Model.PropertyName);

#line default
#line hidden
#nullable disable
            WriteLiteral("</div>\r\n    </div>\r\n</div>\r\n<div class=\"detail-body\">\r\n    <div class=\"detail-section\">\r\n        <div class=\"detail-section-edit\">\r\n");
#nullable restore
#line 23 "Views/Admin/PropertyDefinition/_Detail.cshtml"
             // The edit link for the basic data is left out only when the data type is UIElement.
             // For every other data type, the pencil icon and its link are written.
             if (Model.KindDataType != KindDataType.KindDataTypeIdEnum.UIElement)
            {

#line default
#line hidden
#nullable disable
            WriteLiteral("                <a tabindex=\"1\"");
            // The numeric arguments are character offsets and lengths in the view markup, used
            // only to track attributes. The last argument is the number of WriteAttributeValue
            // calls that follow before EndWriteAttribute.
            BeginWriteAttribute("href", " href=\"", 1216, "\"", 1238, 1);
#nullable restore
#line 24 "Views/Admin/PropertyDefinition/_Detail.cshtml"
// The final false marks the value as not literal, so the URL is HTML-encoded as it is written into
// the attribute.
WriteAttributeValue("", 1223, editUrl, 1223, 15, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            // The five parts join into one handler. With a URL of /a/b the result is
            // onclick="return openPopup(event, '/a/b');". Because the handler returns openPopup's
            // result, a false result cancels the browser following href.
            BeginWriteAttribute("onclick", " onclick=\"", 1239, "\"", 1292, 5);
            WriteAttributeValue("", 1249, "return", 1249, 6, true);
            WriteAttributeValue(" ", 1255, "openPopup(event,", 1256, 17, true);
            WriteAttributeValue(" ", 1272, "\'", 1273, 2, true);
#nullable restore
#line 24 "Views/Admin/PropertyDefinition/_Detail.cshtml"
WriteAttributeValue("", 1274, editUrl, 1274, 15, false);

#line default
#line hidden
#nullable disable
            WriteAttributeValue("", 1289, "\');", 1289, 3, true);
            EndWriteAttribute();
            WriteLiteral(">\r\n                    <div");
            // The third part has an empty prefix, so it joins the second part with no space. The
            // result is class="detail-section-edit__icon icon-ic_fluent_edit_20_regular", a
            // two-class value.
            BeginWriteAttribute("class", " class=\"", 1320, "\"", 1388, 3);
            WriteAttributeValue("", 1328, "detail-section-edit__icon", 1328, 25, true);
            WriteAttributeValue(" ", 1353, "icon-ic_fluent_", 1354, 16, true);
            WriteAttributeValue("", 1369, "edit_20_regular", 1369, 19, false);
            EndWriteAttribute();
            BeginWriteAttribute("title", " title=\"", 1389, "\"", 1415, 1);
#nullable restore
#line 26 "Views/Admin/PropertyDefinition/_Detail.cshtml"
// The tooltip text comes from the localized resources, so it follows the current UI culture.
WriteAttributeValue("", 1397, Localization.Edit, 1397, 18, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral("></div>\r\n                </a>\r\n");
#nullable restore
#line 28 "Views/Admin/PropertyDefinition/_Detail.cshtml"
            }

#line default
#line hidden
#nullable disable
            // Each field is written as a label div followed by a body div. The layout styling
            // relies on this pairing.
            WriteLiteral("        </div>\r\n        <div class=\"detail-section-name mimerex-text-label-detail\">");
#nullable restore
#line 31 "Views/Admin/PropertyDefinition/_Detail.cshtml"
                                                              Write(Localization.Name);

#line default
#line hidden
#nullable disable
            WriteLiteral("</div>\r\n        <div class=\"detail-section-body\">");
#nullable restore
#line 32 "Views/Admin/PropertyDefinition/_Detail.cshtml"
                                     Write(Model.PropertyName);

#line default
#line hidden
#nullable disable
            WriteLiteral(" <br /></div>\r\n        <div class=\"detail-section-name mimerex-text-label-detail\">");
#nullable restore
#line 33 "Views/Admin/PropertyDefinition/_Detail.cshtml"
                                                              Write(Localization.DataType);

#line default
#line hidden
#nullable disable
            WriteLiteral("</div>\r\n        <div class=\"detail-section-body\">");
#nullable restore
#line 34 "Views/Admin/PropertyDefinition/_Detail.cshtml"
                                     // DataType is the display text of the type, while
                                     // KindDataType is the enum value used for the branches below.
                                     Write(Model.DataType);

#line default
#line hidden
#nullable disable
            WriteLiteral(" <br /></div>\r\n");
#nullable restore
#line 35 "Views/Admin/PropertyDefinition/_Detail.cshtml"
         // The decimal places row appears only for the Real data type. For any other type,
         // Precision is not shown at all.
         if (Model.KindDataType == KindDataType.KindDataTypeIdEnum.Real)
        {

#line default
#line hidden
#nullable disable
            WriteLiteral("            <div class=\"detail-section-name mimerex-text-label-detail\">");
#nullable restore
#line 37 "Views/Admin/PropertyDefinition/_Detail.cshtml"
                                                              Write(Localization.DecimalPlaces);

#line default
#line hidden
#nullable disable
            WriteLiteral("</div>\r\n            <div class=\"detail-section-body\">");
#nullable restore
#line 38 "Views/Admin/PropertyDefinition/_Detail.cshtml"
                                         Write(Model.Precision);

#line default
#line hidden
#nullable disable
            WriteLiteral(" <br /></div>\r\n");
#nullable restore
#line 39 "Views/Admin/PropertyDefinition/_Detail.cshtml"
        }

#line default
#line hidden
#nullable disable
            WriteLiteral("        <div class=\"detail-section-name mimerex-text-label-detail\">");
#nullable restore
#line 40 "Views/Admin/PropertyDefinition/_Detail.cshtml"
                                                          Write(Localization.Category);

#line default
#line hidden
#nullable disable
            WriteLiteral("</div>\r\n        <div class=\"detail-section-body\">");
#nullable restore
#line 41 "Views/Admin/PropertyDefinition/_Detail.cshtml"
                                     Write(Model.Category);

#line default
#line hidden
#nullable disable
            WriteLiteral(" <br /></div>\r\n    </div>\r\n");
#nullable restore
#line 43 "Views/Admin/PropertyDefinition/_Detail.cshtml"
     // The whole value list section, including the value list, the source list of properties and
     // the selection-only flag, is left out when the property is unique.
     if (!Model.IsUnique)
    {

#line default
#line hidden
#nullable disable
            WriteLiteral("\t\t<div class=\"detail-section detail-section-border\">\r\n\t\t\t<div class=\"detail-section-edit\">\r\n");
#nullable restore
#line 46 "Views/Admin/PropertyDefinition/_Detail.cshtml"
                // Only Enumeration properties get an edit link for the value list. Other
                // non-unique properties still show the section, but it cannot be opened from here.
                if (Model.KindDataType == KindDataType.KindDataTypeIdEnum.Enumeration)
                {

#line default
#line hidden
#nullable disable
            WriteLiteral("\t\t\t\t\t<a tabindex=\"1\"");
            BeginWriteAttribute("href", " href=\"", 2546, "\"", 2570, 1);
#nullable restore
#line 48 "Views/Admin/PropertyDefinition/_Detail.cshtml"
WriteAttributeValue("", 2553, valueListUrl, 2553, 17, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            BeginWriteAttribute("onclick", " onclick=\"", 2571, "\"", 2626, 5);
            WriteAttributeValue("", 2581, "return", 2581, 6, true);
            WriteAttributeValue(" ", 2587, "openPopup(event,", 2588, 17, true);
            WriteAttributeValue(" ", 2604, "\'", 2605, 2, true);
#nullable restore
#line 48 "Views/Admin/PropertyDefinition/_Detail.cshtml"
WriteAttributeValue("", 2606, valueListUrl, 2606, 17, false);

#line default
#line hidden
#nullable disable
            WriteAttributeValue("", 2623, "\');", 2623, 3, true);
            EndWriteAttribute();
            WriteLiteral(">\r\n\t\t\t\t\t\t<div");
            BeginWriteAttribute("class", " class=\"", 2640, "\"", 2708, 3);
            WriteAttributeValue("", 2648, "detail-section-edit__icon", 2648, 25, true);
            WriteAttributeValue(" ", 2673, "icon-ic_fluent_", 2674, 16, true);
            WriteAttributeValue("", 2689, "edit_20_regular", 2689, 19, false);
            EndWriteAttribute();
            BeginWriteAttribute("title", " title=\"", 2709, "\"", 2735, 1);
#nullable restore
#line 50 "Views/Admin/PropertyDefinition/_Detail.cshtml"
WriteAttributeValue("", 2717, Localization.Edit, 2717, 18, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral("></div>\r\n\t\t\t\t\t</a>\r\n");
#nullable restore
#line 52 "Views/Admin/PropertyDefinition/_Detail.cshtml"
                }

#line default
#line hidden
#nullable disable
            WriteLiteral("\t\t\t</div>\r\n\t\t\r\n\t\t\t<div class=\"detail-section-name mimerex-text-label-detail\">");
#nullable restore
#line 55 "Views/Admin/PropertyDefinition/_Detail.cshtml"
                                                          Write(Localization.ValueList);

#line default
#line hidden
#nullable disable
            WriteLiteral("</div>\r\n\t\t\t<div class=\"detail-section-body\">\r\n");
#nullable restore
#line 57 "Views/Admin/PropertyDefinition/_Detail.cshtml"
                // Up to three values are shown. With five values, three member divs are written
                // and then the dots text. With exactly three, there are no dots. With none, a
                // single "-" placeholder appears instead.
                if (Model.ValueList.Any())
                {
                    
                    // Take(3) stops after three items, so a long list writes at most three member
                    // divs here.
                    foreach (var item in Model.ValueList.Take(3))
                    {

#line default
#line hidden
#nullable disable
            WriteLiteral("\t\t\t\t\t\t<div class=\"member\">\r\n\t\t\t\t\t\t\t<div class=\"member-name\">");
#nullable restore
#line 61 "Views/Admin/PropertyDefinition/_Detail.cshtml"
                                                   Write(item);

#line default
#line hidden
#nullable disable
            WriteLiteral("</div>\r\n\t\t\t\t\t\t</div>\r\n");
#nullable restore
#line 63 "Views/Admin/PropertyDefinition/_Detail.cshtml"
                    }
                    
                    // Count() walks the list again. The dots are written only when a fourth entry
                    // exists beyond the three already shown.
                    if (Model.ValueList.Count() > 3)
                    {

#line default
#line hidden
#nullable disable
#nullable restore
#line 65 "Views/Admin/PropertyDefinition/_Detail.cshtml"
               // Unlike SecurityBlock, the dots are written here without a wrapping div, directly
               // after the last member div.
               Write(Localization.Dots);

#line default
#line hidden
#nullable disable
#nullable restore
#line 66 "Views/Admin/PropertyDefinition/_Detail.cshtml"
                    }
                }
                else
                {

#line default
#line hidden
#nullable disable
            // An empty value list shows a dash, so the section body never renders blank.
            WriteLiteral("\t\t\t\t\t<div class=\"member\">\r\n\t\t\t\t\t\t<div class=\"member-name\">-</div>\r\n\t\t\t\t\t</div>\r\n");
#nullable restore
#line 71 "Views/Admin/PropertyDefinition/_Detail.cshtml"
                }

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n\t\t\t</div>\r\n\r\n\t\t\t<div class=\"detail-section-name mimerex-text-label-detail\">");
#nullable restore
#line 75 "Views/Admin/PropertyDefinition/_Detail.cshtml"
                                                          Write(Localization.UsingListOfProperty);

#line default
#line hidden
#nullable disable
            WriteLiteral("</div>\r\n\t\t\t<div class=\"detail-section-body\">\r\n\t\t\t\t<div class=\"member\">\r\n\t\t\t\t\t<div class=\"member-name\">\r\n\t\t\t\t\t\t");
#nullable restore
#line 78 "Views/Admin/PropertyDefinition/_Detail.cshtml"
                   // Both null and empty names fall back to "-", so the field never appears blank.
                   Write(string.IsNullOrEmpty(Model.UsingListOfPropertyName) ? "-" : Model.UsingListOfPropertyName);

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n\t\t\t\t\t</div>\r\n\t\t\t\t</div>\r\n\t\t\t</div>\r\n\t\t\t<div class=\"detail-section-name mimerex-text-label-detail\">");
#nullable restore
#line 82 "Views/Admin/PropertyDefinition/_Detail.cshtml"
                                                          Write(Localization.SelectionOnly);

#line default
#line hidden
#nullable disable
            WriteLiteral("</div>\r\n\t\t\t<div class=\"detail-section-body\">\r\n\t\t\t\t<div class=\"member\">\r\n\t\t\t\t\t<div class=\"member-name\">\r\n\t\t\t\t\t\t");
#nullable restore
#line 85 "Views/Admin/PropertyDefinition/_Detail.cshtml"
                   // The boolean is written as the localized Yes or No text rather than as True or
                   // False.
                   Write(Model.SelectionOnly ? Localization.Yes : Localization.No);

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n\t\t\t\t\t</div>\r\n\t\t\t\t</div>\r\n\t\t\t</div>\r\n\t\t</div>\r\n");
#nullable restore
#line 89 "Views/Admin/PropertyDefinition/_Detail.cshtml"
    }

#line default
#line hidden
#nullable disable
            // The value check section is always written, and its edit link is unconditional,
            // unlike the basic data and value list links.
            WriteLiteral("    <div class=\"detail-section detail-section-border\">\r\n        <div class=\"detail-section-edit\">\r\n            <a tabindex=\"1\"");
            BeginWriteAttribute("href", " href=\"", 4084, "\"", 4109, 1);
#nullable restore
#line 92 "Views/Admin/PropertyDefinition/_Detail.cshtml"
WriteAttributeValue("", 4091, valueCheckUrl, 4091, 18, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            BeginWriteAttribute("onclick", " onclick=\"", 4110, "\"", 4166, 5);
            WriteAttributeValue("", 4120, "return", 4120, 6, true);
            WriteAttributeValue(" ", 4126, "openPopup(event,", 4127, 17, true);
            WriteAttributeValue(" ", 4143, "\'", 4144, 2, true);
#nullable restore
#line 92 "Views/Admin/PropertyDefinition/_Detail.cshtml"
WriteAttributeValue("", 4145, valueCheckUrl, 4145, 18, false);

#line default
#line hidden
#nullable disable
            WriteAttributeValue("", 4163, "\');", 4163, 3, true);
            EndWriteAttribute();
            WriteLiteral(">\r\n                <div");
            BeginWriteAttribute("class", " class=\"", 4190, "\"", 4258, 3);
            WriteAttributeValue("", 4198, "detail-section-edit__icon", 4198, 25, true);
            WriteAttributeValue(" ", 4223, "icon-ic_fluent_", 4224, 16, true);
            WriteAttributeValue("", 4239, "edit_20_regular", 4239, 19, false);
            EndWriteAttribute();
            BeginWriteAttribute("title", " title=\"", 4259, "\"", 4285, 1);
#nullable restore
#line 94 "Views/Admin/PropertyDefinition/_Detail.cshtml"
WriteAttributeValue("", 4267, Localization.Edit, 4267, 18, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral("></div>\r\n            </a>\r\n        </div>\r\n        <div class=\"detail-section-name mimerex-text-label-detail\">");
#nullable restore
#line 97 "Views/Admin/PropertyDefinition/_Detail.cshtml"
                                                          Write(Localization.ValueCheck);

#line default
#line hidden
#nullable disable
            WriteLiteral("</div>\r\n        <div class=\"detail-section-body\">\r\n");
#nullable restore
#line 99 "Views/Admin/PropertyDefinition/_Detail.cshtml"
             // Only the SomeRequired check type lists objects. The title shows the check text
             // followed by the count, for example "… (4)". Then the first three object kinds are
             // listed, and the dots follow because 4 is more than 3.
             if (Model.ValueCheckType == KindValueCheckType.SomeRequired)
            {

#line default
#line hidden
#nullable disable
            WriteLiteral("                <div class=\"detail-section-info-title\">");
#nullable restore
#line 101 "Views/Admin/PropertyDefinition/_Detail.cshtml"
                                                Write(Model.GetValueCheckString());

#line default
#line hidden
#nullable disable
            WriteLiteral(" (");
#nullable restore
#line 101 "Views/Admin/PropertyDefinition/_Detail.cshtml"
                                                                                 Write(Model.ValueCheckRequiredObjects.Count());

#line default
#line hidden
#nullable disable
            WriteLiteral(")</div>\r\n");
#nullable restore
#line 102 "Views/Admin/PropertyDefinition/_Detail.cshtml"
                foreach (var item in Model.ValueCheckRequiredObjects.Take(3))
                {


#line default
#line hidden
#nullable disable
#nullable restore
#line 104 "Views/Admin/PropertyDefinition/_Detail.cshtml"
          // Passing false writes each required object kind as plain text with its icon, without a
          // link to its template page.
          ObjectKindSimpleData(item, false);

#line default
#line hidden
#nullable disable
#nullable restore
#line 104 "Views/Admin/PropertyDefinition/_Detail.cshtml"
                                             
                }
                // Count() is evaluated again here. It gives the same result as the count in the
                // title only as long as ValueCheckRequiredObjects yields the same sequence each
                // time it is enumerated.
                if (Model.ValueCheckRequiredObjects.Count() > 3)
                {
                    

#line default
#line hidden
#nullable disable
#nullable restore
#line 107 "Views/Admin/PropertyDefinition/_Detail.cshtml"
                       Write(Localization.Dots);

#line default
#line hidden
#nullable disable
#nullable restore
#line 107 "Views/Admin/PropertyDefinition/_Detail.cshtml"
                                          
                }
            }
            else
            {
                

#line default
#line hidden
#nullable disable
#nullable restore
#line 111 "Views/Admin/PropertyDefinition/_Detail.cshtml"
             // Every other check type shows only the descriptive text, with no count and no object
             // list.
             Write(Model.GetValueCheckString());

#line default
#line hidden
#nullable disable
#nullable restore
#line 111 "Views/Admin/PropertyDefinition/_Detail.cshtml"
                                              
            }

#line default
#line hidden
#nullable disable
            // The security section is always written. Its edit link opens the Security action for
            // the same KindId.
            WriteLiteral("        </div>\r\n    </div>\r\n    <div class=\"detail-section detail-section-border\">\r\n        <div class=\"detail-section-edit\">\r\n            <a tabindex=\"1\"");
            BeginWriteAttribute("href", " href=\"", 5269, "\"", 5292, 1);
#nullable restore
#line 116 "Views/Admin/PropertyDefinition/_Detail.cshtml"
WriteAttributeValue("", 5276, securityUrl, 5276, 16, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            BeginWriteAttribute("onclick", " onclick=\"", 5293, "\"", 5347, 5);
            WriteAttributeValue("", 5303, "return", 5303, 6, true);
            WriteAttributeValue(" ", 5309, "openPopup(event,", 5310, 17, true);
            WriteAttributeValue(" ", 5326, "\'", 5327, 2, true);
#nullable restore
#line 116 "Views/Admin/PropertyDefinition/_Detail.cshtml"
WriteAttributeValue("", 5328, securityUrl, 5328, 16, false);

#line default
#line hidden
#nullable disable
            WriteAttributeValue("", 5344, "\');", 5344, 3, true);
            EndWriteAttribute();
            WriteLiteral(">\r\n                <div");
            BeginWriteAttribute("class", " class=\"", 5371, "\"", 5439, 3);
            WriteAttributeValue("", 5379, "detail-section-edit__icon", 5379, 25, true);
            WriteAttributeValue(" ", 5404, "icon-ic_fluent_", 5405, 16, true);
            WriteAttributeValue("", 5420, "edit_20_regular", 5420, 19, false);
            EndWriteAttribute();
            BeginWriteAttribute("title", " title=\"", 5440, "\"", 5466, 1);
#nullable restore
#line 118 "Views/Admin/PropertyDefinition/_Detail.cshtml"
WriteAttributeValue("", 5448, Localization.Edit, 5448, 18, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral("></div>\r\n            </a>\r\n        </div>\r\n        <div class=\"detail-section-name mimerex-text-label-detail\">");
#nullable restore
#line 121 "Views/Admin/PropertyDefinition/_Detail.cshtml"
                                                          Write(Localization.Security);

#line default
#line hidden
#nullable disable
            WriteLiteral("</div>\r\n        <div class=\"detail-section-body\">\r\n");
#nullable restore
#line 123 "Views/Admin/PropertyDefinition/_Detail.cshtml"
              // The two filters split roles by right. CanRead without CanModify goes under the
              // read block, and any CanModify goes under the change block. A role with both rights
              // appears only under change, and a role with neither appears in no block. The read
              // block is always written first.
              await SecurityBlock(Model.KindSecurity.Where(x => x.CanRead && !x.CanModify), Localization.ReadRight);

#line default
#line hidden
#nullable disable
#nullable restore
#line 124 "Views/Admin/PropertyDefinition/_Detail.cshtml"
               // Because this filter ignores CanRead, a role that can modify is counted here
               // whether or not its read flag is set.
               await SecurityBlock(Model.KindSecurity.Where(x => x.CanModify), Localization.Change);

#line default
#line hidden
#nullable disable
            WriteLiteral("        </div>\r\n    </div>\r\n    <div class=\"detail-section detail-section-border\">\r\n        <div class=\"detail-section-name mimerex-text-label-detail\">");
#nullable restore
#line 127 "Views/Admin/PropertyDefinition/_Detail.cshtml"
                                                          // The usage header shows the object kind count in
                                                          // brackets. The header's onclick calls
                                                          // showHideSections to toggle the area below it.
                                                          Write(Localization.Usage);

#line default
#line hidden
#nullable disable
            WriteLiteral("</div>\r\n        <div class=\"detail-section-body\">\r\n\t\t\t<div class=\"detail-section-info-margin admin-detail-section\">\r\n                <div class=\"detail-section-info-title custom-item-sections-header\" onclick=\"showHideSections(this);\">\r\n                    ");
#nullable restore
#line 130 "Views/Admin/PropertyDefinition/_Detail.cshtml"
               Write(Localization.ObjectKinds);

#line default
#line hidden
#nullable disable
            WriteLiteral(" (");
#nullable restore
#line 130 "Views/Admin/PropertyDefinition/_Detail.cshtml"
                                              Write(Model.UsedInObjectKinds.Count());

#line default
#line hidden
#nullable disable
            WriteLiteral(")\r\n");
#nullable restore
#line 131 "Views/Admin/PropertyDefinition/_Detail.cshtml"
                     // The chevron arrow is drawn only when at least one object kind uses the
                     // property, so an empty list shows the header and count without the toggle
                     // icon.
                     if (Model.UsedInObjectKinds.Any())
                    {

#line default
#line hidden
#nullable disable
            WriteLiteral("                        <div");
            BeginWriteAttribute("class", " class=\"", 6500, "\"", 6578, 3);
            WriteAttributeValue("", 6508, "admin-form-section-arrow", 6508, 24, true);
            WriteAttributeValue(" ", 6532, "icon-ic_fluent_", 6533, 16, true);
            WriteAttributeValue("", 6548, "chevron_double_up_20_regular", 6548, 30, false);
            EndWriteAttribute();
            WriteLiteral("></div>\r\n");
#nullable restore
#line 133 "Views/Admin/PropertyDefinition/_Detail.cshtml"
                    }

#line default
#line hidden
#nullable disable
            WriteLiteral("                </div>\r\n                <div class=\"admin-detail-section-area\">\r\n");
#nullable restore
#line 135 "Views/Admin/PropertyDefinition/_Detail.cshtml"
                      // Unlike the other lists, usage lists every object kind with no three-item
                      // cap, and each name links to its template page.
                      foreach (var item in Model.UsedInObjectKinds)
                        {
                        
#line default
#line hidden
#nullable disable
#nullable restore
#line 137 "Views/Admin/PropertyDefinition/_Detail.cshtml"
                   // Passing true makes each object kind name a link that opens in a new tab.
                   ObjectKindSimpleData(item, true);

#line default
#line hidden
#nullable disable
#nullable restore
#line 137 "Views/Admin/PropertyDefinition/_Detail.cshtml"
                                            
                        }

#line default
#line hidden
#nullable disable
            WriteLiteral("                </div>\r\n            </div>\r\n");
#nullable restore
#line 140 "Views/Admin/PropertyDefinition/_Detail.cshtml"
             // The whole object rules block, with its header, count and list, is written only when
             // this activation flag is true. Otherwise the usage section ends after the object
             // kinds.
             if (ActivationHelper.ObjectRulesModulesActivated)
            {

#line default
#line hidden
#nullable disable
            WriteLiteral("\t\t\t    <div class=\"detail-section-info-margin admin-detail-section\">\r\n\t\t\t\t    <div class=\"detail-section-info-title custom-item-sections-header\" onclick=\"showHideSections(this);\">\r\n\t\t\t\t\t    ");
#nullable restore
#line 142 "Views/Admin/PropertyDefinition/_Detail.cshtml"
                   Write(Localization.ObjectRules);

#line default
#line hidden
#nullable disable
            WriteLiteral(" (");
#nullable restore
#line 142 "Views/Admin/PropertyDefinition/_Detail.cshtml"
                                                    // The count is taken from the full UsedInObjectRules
                                                    // sequence, and every rule is then listed below, so
                                                    // the number matches the entries shown.
                                                    Write(Model.UsedInObjectRules.Count());

#line default
#line hidden
#nullable disable
            WriteLiteral(")\r\n");
#nullable restore
#line 143 "Views/Admin/PropertyDefinition/_Detail.cshtml"
                         // As with object kinds, the toggle arrow is drawn only when at least one
                         // rule exists.
                         if (Model.UsedInObjectRules.Any())
                            {

#line default
#line hidden
#nullable disable
            WriteLiteral("\t\t\t\t\t\t\t    <div");
            BeginWriteAttribute("class", " class=\"", 7300, "\"", 7378, 3);
            WriteAttributeValue("", 7308, "admin-form-section-arrow", 7308, 24, true);
            WriteAttributeValue(" ", 7332, "icon-ic_fluent_", 7333, 16, true);
            WriteAttributeValue("", 7348, "chevron_double_up_20_regular", 7348, 30, false);
            EndWriteAttribute();
            WriteLiteral("></div>\r\n");
#nullable restore
#line 145 "Views/Admin/PropertyDefinition/_Detail.cshtml"
                            }

#line default
#line hidden
#nullable disable
            WriteLiteral("\t\t\t\t    </div>\r\n\t\t\t\t    <div class=\"detail-section-info-title custom-item-sections-header object-rule\" onclick=\"showHideSections(this);\">\r\n\t\t\t\t    </div>\r\n\t\t\t\t    <div class=\"admin-detail-section-area\">\r\n");
#nullable restore
#line 148 "Views/Admin/PropertyDefinition/_Detail.cshtml"
                          foreach (var item in Model.UsedInObjectRules)
                        {
                        
#line default
#line hidden
#nullable disable
#nullable restore
#line 150 "Views/Admin/PropertyDefinition/_Detail.cshtml"
                 // Each rule is rendered as a link built from the rule's Id. It uses the same list
                 // item type as object kinds.
                 ObjectRuleSimpleData(item);

#line default
#line hidden
#nullable disable
#nullable restore
#line 150 "Views/Admin/PropertyDefinition/_Detail.cshtml"
                                          
                        }

#line default
#line hidden
#nullable disable
            WriteLiteral("\t\t\t\t    </div>\r\n\t\t\t    </div>\r\n");
#nullable restore
#line 153 "Views/Admin/PropertyDefinition/_Detail.cshtml"
            }

#line default
#line hidden
#nullable disable
            // Closes the usage section, the detail body and the outer container opened near the
            // top of the page.
            WriteLiteral("        </div>\r\n    </div>\r\n</div>\r\n\r\n");
        }
        #pragma warning restore 1998
#nullable restore
#line 157 "Views/Admin/PropertyDefinition/_Detail.cshtml"
                
    /// <summary>
    /// Writes one object rule as a name linking to the ObjectRule Index action with the rule's Id.
    /// target="_blank" opens the rule in a new browser tab and leaves this panel in place.
    /// </summary>
    private void ObjectRuleSimpleData(Mimerex.WebApp.Models.Admin.PropertyDefinitions.ObjectKindListItem item)
    {

#line default
#line hidden
#nullable disable
            WriteLiteral("\t\t<div class=\"custom-item-sections\">\r\n\t\t\t<div class=\"custom-item-sections-text\">\r\n\t\t\t\t<a");
            BeginWriteAttribute("href", " href=\"", 7945, "\"", 8015, 1);
#nullable restore
#line 161 "Views/Admin/PropertyDefinition/_Detail.cshtml"
WriteAttributeValue("", 7952, Url.DefaultAction("Index", "ObjectRule", new { id = item.Id }), 7952, 63, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral(" target=\"_blank\">");
#nullable restore
#line 161 "Views/Admin/PropertyDefinition/_Detail.cshtml"
                                                                                                // The name is HTML-encoded like every other Write of
                                                                                                // a string, so rule names show as plain text inside
                                                                                                // the link.
                                                                                                Write(item.Name);

#line default
#line hidden
#nullable disable
            WriteLiteral("</a>\r\n\t\t\t</div>\r\n\t\t</div>\r\n");
#nullable restore
#line 164 "Views/Admin/PropertyDefinition/_Detail.cshtml"
    }

#line default
#line hidden
#nullable disable
#nullable restore
#line 166 "Views/Admin/PropertyDefinition/_Detail.cshtml"
    
    /// <summary>
    /// Writes one object kind as an icon slot plus a text slot. The icon slot is always written,
    /// even when there is no image, so rows stay aligned. showLink picks between a template link
    /// and plain text.
    /// </summary>
    private void ObjectKindSimpleData(Mimerex.WebApp.Models.Admin.PropertyDefinitions.ObjectKindListItem item, bool showLink = true)
    {

#line default
#line hidden
#nullable disable
            WriteLiteral("        <div class=\"custom-item-sections\">\r\n            <div class=\"custom-item-sections-icon\">\r\n");
#nullable restore
#line 169 "Views/Admin/PropertyDefinition/_Detail.cshtml"
                 // default(int) is 0, so an IconId of 0 leaves the icon div empty. Any other value
                 // writes an img tag pointing at the Icon action.
                 if (item.IconId != default(int))
                {

#line default
#line hidden
#nullable disable
            WriteLiteral("                    <img class=\"custom-item-sections-icon-img\"");
            BeginWriteAttribute("src", " src=\"", 8370, "\"", 8479, 1);
#nullable restore
#line 171 "Views/Admin/PropertyDefinition/_Detail.cshtml"
WriteAttributeValue("", 8376, Url.DefaultAction("Icon", "Object", new { id = item.IconId, version = Mimerex.WebApp.Infrastructure.CacheParams.ObjectIcons.Value }), 8376, 103, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral(" />\r\n");
#nullable restore
#line 172 "Views/Admin/PropertyDefinition/_Detail.cshtml"
                  }

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n            </div>\r\n            <div class=\"custom-item-sections-text\">\r\n");
#nullable restore
#line 175 "Views/Admin/PropertyDefinition/_Detail.cshtml"
                   // When showLink is true, the name links to the ObjectTemplates Index action for
                   // this kind in a new tab. When it is false, only the encoded name is written.
                   // The value check list passes false, and the usage list passes true.
                   if (showLink)
                    {

#line default
#line hidden
#nullable disable
            WriteLiteral("                    <a");
            BeginWriteAttribute("href", " href=\"", 8652, "\"", 8727, 1);
#nullable restore
#line 177 "Views/Admin/PropertyDefinition/_Detail.cshtml"
WriteAttributeValue("", 8659, Url.DefaultAction("Index", "ObjectTemplates", new { id = item.Id }), 8659, 68, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral(" target=\"_blank\">");
#nullable restore
#line 177 "Views/Admin/PropertyDefinition/_Detail.cshtml"
                                                                                                  Write(item.Name);

#line default
#line hidden
#nullable disable
            WriteLiteral("</a>\r\n");
#nullable restore
#line 178 "Views/Admin/PropertyDefinition/_Detail.cshtml"
                    }
                    else
                    {

#line default
#line hidden
#nullable disable
#nullable restore
#line 181 "Views/Admin/PropertyDefinition/_Detail.cshtml"
               Write(item.Name);

#line default
#line hidden
#nullable disable
#nullable restore
#line 182 "Views/Admin/PropertyDefinition/_Detail.cshtml"
                    }

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n            </div>\r\n        </div>\r\n");
#nullable restore
#line 185 "Views/Admin/PropertyDefinition/_Detail.cshtml"
    }

#line default
#line hidden
#nullable disable
#nullable restore
#line 186 "Views/Admin/PropertyDefinition/_Detail.cshtml"
    
    /// <summary>
    /// Writes one security block: a title with blockName and the role count, up to three roles each
    /// with a portrait and a name, and a dots div when there are more. Callers pass a deferred
    /// Where query, so each Count() and the Take(3) re-run that filter over Model.KindSecurity.
    /// </summary>
    private async Task SecurityBlock(IEnumerable<Mimerex.WebApp.Models.Admin.PropertyDefinitions.ObjectKindSecurityListItem> list, string blockName)
    {


#line default
#line hidden
#nullable disable
            WriteLiteral("        <div class=\"detail-section-info-title\">");
#nullable restore
#line 189 "Views/Admin/PropertyDefinition/_Detail.cshtml"
                                            Write(blockName);

#line default
#line hidden
#nullable disable
            WriteLiteral(" (");
#nullable restore
#line 189 "Views/Admin/PropertyDefinition/_Detail.cshtml"
                                                     // The count covers every role passed in, while at
                                                     // most three are listed. A block with seven roles
                                                     // shows "(7)" above three entries and the dots.
                                                     Write(list.Count());

#line default
#line hidden
#nullable disable
            WriteLiteral(")</div>\r\n");
#nullable restore
#line 190 "Views/Admin/PropertyDefinition/_Detail.cshtml"
         // For each of the first three roles, a portrait partial is rendered and then the role
         // name, inside one member div.
         foreach (var item in list.Take(3))
        {

#line default
#line hidden
#nullable disable
            WriteLiteral("            <div class=\"member member-with-icon\">\r\n                ");
            // Opens a tag helper scope for a self-closing partial tag. The long string argument is
            // a unique id for this tag location, and the body delegate is empty because the tag
            // has no child content.
            __tagHelperExecutionContext = __tagHelperScopeManager.Begin("partial", global::Microsoft.AspNetCore.Razor.TagHelpers.TagMode.SelfClosing, "d4b3174bcf4cdaa4f8dc7a88baf320d7e2571692f393d3c1df466b183d881e9138347", async() => {
            }
            );
            // A new PartialTagHelper is created for every role and registered in the current
            // context, so no state carries over from one role's portrait to the next.
            __Microsoft_AspNetCore_Mvc_TagHelpers_PartialTagHelper = CreateTagHelper<global::Microsoft.AspNetCore.Mvc.TagHelpers.PartialTagHelper>();
            __tagHelperExecutionContext.Add(__Microsoft_AspNetCore_Mvc_TagHelpers_PartialTagHelper);
            // Points the partial at the view named "_Portrait", read from the shared static
            // attribute, and records that attribute in the context.
            __Microsoft_AspNetCore_Mvc_TagHelpers_PartialTagHelper.Name = (string)__tagHelperAttribute_0.Value;
            __tagHelperExecutionContext.AddTagHelperAttribute(__tagHelperAttribute_0);
            // Builds the portrait model from the role name and the fixed arguments shown, with
            // isPerson set to false for a role rather than a person.
            __Microsoft_AspNetCore_Mvc_TagHelpers_PartialTagHelper.Model = new Mimerex.WebApp.Models.Common.PortraitModel(item.RoleName, false, 0, isPerson: false);
            __tagHelperExecutionContext.AddTagHelperAttribute("model", __Microsoft_AspNetCore_Mvc_TagHelpers_PartialTagHelper.Model, global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
            // Runs the partial tag helper, which renders the _Portrait view into the context's
            // output.
            await __tagHelperRunner.RunAsync(__tagHelperExecutionContext);
            // If no tag helper set the content itself, the default child content is produced
            // instead. Here it is empty because the tag is self-closing.
            if (!__tagHelperExecutionContext.Output.IsContentModified)
            {
                await __tagHelperExecutionContext.SetOutputContentAsync();
            }
            // Writes the finished tag helper output into the page at this point, between the
            // member div's opening tag and the name.
            Write(__tagHelperExecutionContext.Output);
            // End closes the scope opened by Begin and restores the enclosing context. Begin and
            // End must pair up for each role, or the scope stack would be left unbalanced.
            __tagHelperExecutionContext = __tagHelperScopeManager.End();
            WriteLiteral("\r\n                <div class=\"member-name\">");
#nullable restore
#line 193 "Views/Admin/PropertyDefinition/_Detail.cshtml"
                                   Write(item.RoleName);

#line default
#line hidden
#nullable disable
            WriteLiteral("</div>\r\n            </div>\r\n");
#nullable restore
#line 195 "Views/Admin/PropertyDefinition/_Detail.cshtml"
        }
        // The list is counted once more. The dots appear only when a fourth role exists beyond the
        // three already rendered.
        if (list.Count() > 3)
        {

#line default
#line hidden
#nullable disable
            // Unlike the value list, the dots here are wrapped in their own div, so they appear on
            // a separate line below the roles.
            WriteLiteral("            <div>");
#nullable restore
#line 197 "Views/Admin/PropertyDefinition/_Detail.cshtml"
             Write(Localization.Dots);

#line default
#line hidden
#nullable disable
            WriteLiteral("</div>\r\n");
#nullable restore
#line 198 "Views/Admin/PropertyDefinition/_Detail.cshtml"
        }

#line default
#line hidden
#nullable disable
#nullable restore
#line 199 "Views/Admin/PropertyDefinition/_Detail.cshtml"
    }

#line default
#line hidden
#nullable disable
        #line hidden
        /// <summary>
        /// The RazorInject properties are filled by the view activator before rendering starts. The
        /// null! initializers only satisfy nullable analysis until then. Url is the one used here,
        /// to build every link and icon address.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.ViewFeatures.IModelExpressionProvider ModelExpressionProvider { get; private set; } = null!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.IUrlHelper Url { get; private set; } = null!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.IViewComponentHelper Component { get; private set; } = null!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.Rendering.IJsonHelper Json { get; private set; } = null!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.Rendering.IHtmlHelper<Mimerex.WebApp.ViewModels.Admin.PropertyDefinitionDetailViewModel> Html { get; private set; } = null!;
    }
}
#pragma warning restore 1591
