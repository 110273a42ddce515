/*
 * Renders a person's organization tab from the account linked to the person. When Account is null,
 * the view writes only a newline. Otherwise it shows a fixed run of account fields in a general
 * block, using named display templates per field kind: StringField for text, EmailField for email
 * addresses and AddressField for address ids. Each field passes its localized label as
 * labelResource view data. After the fixed fields, custom column values are listed, but only when
 * the current person passes one of two permission checks.
 */
#pragma warning disable 1591

[assembly: global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemAttribute(typeof(AspNetCoreGeneratedDocument.Views_Person_Detail__Organization), @"mvc.1.0.view", @"/Views/Person/Detail/_Organization.cshtml")]
namespace AspNetCoreGeneratedDocument
{
    #line default
    using System.Net.Http;
    using System.Text.Encodings.Web;
    using System.Threading.Tasks;
    using Microsoft.AspNetCore.Mvc;
    using Microsoft.AspNetCore.Mvc.Localization;
    using Microsoft.AspNetCore.Mvc.Rendering;
    using Microsoft.AspNetCore.Mvc.ViewFeatures;
    using Microsoft.AspNetCore.Mvc.TagHelpers;
    using Mimerex.WebApp.Infrastructure;
    #nullable restore
    #line (1,2)-(1,29) 2 "Views/_ViewImports.cshtml"
using Mimerex.WebApp;

#line default
#line hidden
    #nullable disable
    #nullable restore
    #line (2,2)-(2,31) 3 "Views/_ViewImports.cshtml"

#line default
#line hidden
    #nullable disable
    #nullable restore
    #line (3,2)-(3,43) 4 "Views/_ViewImports.cshtml"

#line default
#line hidden
    #nullable disable
    #nullable restore
    #line (4,2)-(4,43) 5 "Views/_ViewImports.cshtml"
using Mimerex.WebApp.Models.Persons;

#line default
#line hidden
    #nullable disable
    #nullable restore
    #line (5,2)-(5,46) 6 "Views/_ViewImports.cshtml"
using Mimerex.WebApp.Models.Database;

#line default
#line hidden
    #nullable disable
    #nullable restore
    #line (6,2)-(6,37) 7 "Views/_ViewImports.cshtml"

#line default
#line hidden
    #nullable disable
    #nullable restore
    #line (7,2)-(7,34) 8 "Views/_ViewImports.cshtml"

#line default
#line hidden
    #nullable disable
    #nullable restore
    #line (8,2)-(8,31) 9 "Views/_ViewImports.cshtml"

#line default
#line hidden
    #nullable disable
    #nullable restore
    #line (9,2)-(9,31) 10 "Views/_ViewImports.cshtml"
using System.ComponentModel;

#line default
#line hidden
    #nullable disable
    #nullable restore
    #line (10,2)-(10,44) 11 "Views/_ViewImports.cshtml"

#line default
#line hidden
    #nullable disable
    #nullable restore
    #line (11,2)-(11,34) 12 "Views/_ViewImports.cshtml"
using Microsoft.AspNetCore.Mvc;

#line default
#line hidden
    #nullable disable
    #nullable restore
    #line (12,2)-(12,39) 13 "Views/_ViewImports.cshtml"
using Microsoft.AspNetCore.Routing;

#line default
#line hidden
    #nullable disable
    #nullable restore
    /// <summary>
    /// The page's Model is a PersonOrganizationTabModel. Every field below reads from its Account
    /// member.
    /// </summary>
    [Microsoft.AspNetCore.Razor.Hosting.RazorSourceChecksum(@"Sha256", @"3bd852dadd9a7672f7633e1750c1c9adbdbd4c6af18de37f71c6ac3c474cf444", @"/Views/Person/Detail/_Organization.cshtml")]
    [Microsoft.AspNetCore.Razor.Hosting.RazorSourceChecksum(@"Sha256", @"3c46c3baf2c536c263d1ec031a7f299845bdb0884230357533b772cc2c138e03", @"/Views/_ViewImports.cshtml")]
    [Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemMetadataAttribute("Identifier", "/Views/Person/Detail/_Organization.cshtml")]
    [System.Runtime.CompilerServices.CreateNewOnMetadataUpdateAttribute]
    internal sealed class Views_Person_Detail__Organization : global::Microsoft.AspNetCore.Mvc.Razor.RazorPage<Mimerex.WebApp.Models.PersonOrganizationTabModel>
    {
        #line hidden
        #pragma warning disable 0169
        /// <summary>
        /// Properties marked RazorInject are assigned by the view activator before ExecuteAsync
        /// runs. This view uses only Html.
        /// </summary>
        [Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.ViewFeatures.IModelExpressionProvider ModelExpressionProvider { get; private set; }
        #pragma warning restore 0169
        #pragma warning disable 0169
        [Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.IUrlHelper Url { get; private set; }
        #pragma warning restore 0169
        #pragma warning disable 0169
        [Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.IViewComponentHelper Component { get; private set; }
        #pragma warning restore 0169
        #pragma warning disable 0169
        [Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.Rendering.IJsonHelper Json { get; private set; }
        #pragma warning restore 0169
        #pragma warning disable 0169
        /// <summary>
        /// Html is typed to the tab model, and all fields, including custom values, are rendered
        /// through its DisplayFor calls.
        /// </summary>
        [Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.Rendering.IHtmlHelper<Mimerex.WebApp.Models.PersonOrganizationTabModel> Html { get; private set; }
        #pragma warning restore 0169
        #line hidden
        #pragma warning disable 1998
        /// <summary>
        /// Writes a leading newline, then either nothing more or the whole account block, depending
        /// on Account.
        /// </summary>
        public async override global::System.Threading.Tasks.Task ExecuteAsync()
        {
            // This newline is written even when Account is null, so the output is never fully
            // empty.
            WriteLiteral("\r\n");
#nullable restore
#line (2,2)-(52,2) 1374 "/Views/Person/Detail/_Organization.cshtml"
// Every Account access below sits inside this check, so a person without an account gets no field
// markup at all.
if (Model.Account != null)
{

#line default
#line hidden
#nullable disable

            WriteLiteral("    <div class=\"general\">\r\n        <div class=\"col-md-12 noLeftPadding\">\r\n            ");
#nullable restore
#line (5,13)-(5,155) 512 "/Views/Person/Detail/_Organization.cshtml"
       // The lambda ignores its parameter and reads Model.Account directly. The second argument
       // names the template, and the anonymous object supplies labelResource as view data.
       Write(Html.DisplayFor(m => Model.Account.sAccount, "StringField", new { labelResource = Mimerex.WebApp.Resources.Localization.Organization }));

#line default
#line hidden
#nullable disable

            WriteLiteral("\r\n            ");
#nullable restore
#line (6,13)-(6,149) 512 "/Views/Person/Detail/_Organization.cshtml"
       // Phone and Phone2 use the same StringField template and differ only in their labels.
       Write(Html.DisplayFor(m => Model.Account.Phone, "StringField", new { labelResource = Mimerex.WebApp.Resources.Localization.Phone }));

#line default
#line hidden
#nullable disable

            WriteLiteral("\r\n            ");
#nullable restore
#line (7,13)-(7,155) 512 "/Views/Person/Detail/_Organization.cshtml"
       Write(Html.DisplayFor(m => Model.Account.Phone2, "StringField", new { labelResource = Mimerex.WebApp.Resources.Localization.Phone2 }));

#line default
#line hidden
#nullable disable

            WriteLiteral("\r\n            ");
#nullable restore
#line (8,13)-(8,149) 512 "/Views/Person/Detail/_Organization.cshtml"
       // The two email fields use the EmailField template, unlike the plain text fields.
       Write(Html.DisplayFor(m => Model.Account.Email, "EmailField", new { labelResource = Mimerex.WebApp.Resources.Localization.Email }));

#line default
#line hidden
#nullable disable

            WriteLiteral("\r\n            ");
#nullable restore
#line (9,13)-(9,157) 512 "/Views/Person/Detail/_Organization.cshtml"
       Write(Html.DisplayFor(m => Model.Account.Email2, "EmailField", new { labelResource = Mimerex.WebApp.Resources.Localization.Email2 }));

#line default
#line hidden
#nullable disable

            WriteLiteral("\r\n            ");
#nullable restore
#line (10,13)-(10,147) 512 "/Views/Person/Detail/_Organization.cshtml"
       Write(Html.DisplayFor(m => Model.Account.Fax, "StringField", new { labelResource = Mimerex.WebApp.Resources.Localization.Fax }));

#line default
#line hidden
#nullable disable

            WriteLiteral("\r\n            ");
#nullable restore
#line (11,13)-(11,150) 512 "/Views/Person/Detail/_Organization.cshtml"
       // Web is the only field that also passes link = true to its template.
       Write(Html.DisplayFor(m => Model.Account.Web, "StringField", new { labelResource = Mimerex.WebApp.Resources.Localization.Web, link = true }));

#line default
#line hidden
#nullable disable

            WriteLiteral("\r\n            ");
#nullable restore
#line (12,13)-(12,150) 512 "/Views/Person/Detail/_Organization.cshtml"
       // The address ids, not address objects, are handed to the AddressField template.
       Write(Html.DisplayFor(m => Model.Account.AddressId, "AddressField", new { labelResource = Mimerex.WebApp.Resources.Localization.Address }));

#line default
#line hidden
#nullable disable

            WriteLiteral("\r\n            ");
#nullable restore
#line (13,13)-(13,155) 512 "/Views/Person/Detail/_Organization.cshtml"
       Write(Html.DisplayFor(m => Model.Account.Address2Id, "AddressField", new { labelResource = Mimerex.WebApp.Resources.Localization.Address2 }));

#line default
#line hidden
#nullable disable

            WriteLiteral("\r\n            ");
#nullable restore
#line (14,13)-(14,170) 512 "/Views/Person/Detail/_Organization.cshtml"
       // Identification and tax identification numbers are shown as plain text fields.
       Write(Html.DisplayFor(m => Model.Account.IdentificationNumber, "StringField", new { labelResource = Mimerex.WebApp.Resources.Localization.IdentificationNumber }));

#line default
#line hidden
#nullable disable

            WriteLiteral("\r\n            ");
#nullable restore
#line (15,13)-(15,184) 512 "/Views/Person/Detail/_Organization.cshtml"
       Write(Html.DisplayFor(m => Model.Account.TaxIdentificationNumber, "StringField", new { labelResource = Mimerex.WebApp.Resources.Localization.TaxIdentificationNumber }));

#line default
#line hidden
#nullable disable

            WriteLiteral("\r\n\r\n");
#nullable restore
#line (17,13)-(20,13) 1370 "/Views/Person/Detail/_Organization.cshtml"
            // Custom values are rendered only when the current person is a contacts reader or a
            // contact manager. Otherwise the block ends after the fixed fields.
            if (PersonPrincipal.CurrentPerson.IsContactsReader() || PersonPrincipal.CurrentPerson.IsContactManager())
            {
                // Each value from Account.Custom().GetValues() is rendered in turn with the
                // ColumnValue template. An empty sequence writes nothing.
                foreach (var cv in Model.Account.Custom().GetValues())
                {

#line default
#line hidden
#nullable disable

            WriteLiteral("                    ");
#nullable restore
#line (19,21)-(19,86) 512 "/Views/Person/Detail/_Organization.cshtml"
               // The lambda captures the loop variable cv, so each call renders the current value.
               Write(Html.DisplayFor(m => cv, "ColumnValue"));

#line default
#line hidden
#nullable disable

            WriteLiteral("\r\n");
#nullable restore
#line (20,13)-(45,13) 1370 "/Views/Person/Detail/_Organization.cshtml"
                }
            }

#line default
#line hidden
#nullable disable

            // Closes the column and general divs. These are written only on the non-null Account
            // path.
            WriteLiteral("        </div>\r\n    </div>\r\n");
#nullable restore
#line (46,1)-(47,1) 1373 "/Views/Person/Detail/_Organization.cshtml"
}

#line default
#line hidden
#nullable disable

        }
        #pragma warning restore 1998
    }
}
#pragma warning restore 1591
