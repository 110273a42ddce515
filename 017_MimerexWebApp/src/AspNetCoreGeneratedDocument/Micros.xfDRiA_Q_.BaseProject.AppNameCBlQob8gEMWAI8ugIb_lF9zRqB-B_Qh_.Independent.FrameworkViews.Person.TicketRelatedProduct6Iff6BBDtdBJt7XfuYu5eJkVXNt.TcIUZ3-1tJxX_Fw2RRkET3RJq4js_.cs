/*
 * Renders a tAccount as detail markup: a heading with the account name, a first column of labelled
 * contact, address and identification fields, and a second column of the account's custom values.
 * Each standard field goes through a named display template, with a localized label passed as
 * extra view data. Custom values are written only when a check on the current person passes. The
 * loop over them starts a new column at most once, at a point chosen from how many values there
 * are. The final closing tag ends whichever column is open after the loop.
 */
#pragma warning disable 1591

[assembly: global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemAttribute(typeof(AspNetCoreGeneratedDocument.Views_Person_TicketRelatedAccountDetail), @"mvc.1.0.view", @"/Views/Person/TicketRelatedAccountDetail.cshtml")]
namespace AspNetCoreGeneratedDocument
{
    using Microsoft.AspNetCore.Mvc.Rendering;
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorSourceChecksumAttribute(@"Sha256", @"6dcf099aff8df3572f605a9475ca00c2d1417e9dd72fbc17a79b7297d4f43d24", @"/Views/Person/TicketRelatedAccountDetail.cshtml")]
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorSourceChecksumAttribute(@"Sha256", @"3c46c3baf2c536c263d1ec031a7f299845bdb0884230357533b772cc2c138e03", @"/Views/_ViewImports.cshtml")]
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemMetadataAttribute("Identifier", "/Views/Person/TicketRelatedAccountDetail.cshtml")]
    #nullable restore
    internal sealed class Views_Person_TicketRelatedAccountDetail : global::Microsoft.AspNetCore.Mvc.Razor.RazorPage<Mimerex.API.Common.Model.Database.tAccount>
    #nullable disable
    {
        #pragma warning disable 1998
        /// <summary>
        /// Writes the markup to the output in source order, and nothing in it is awaited. Model
        /// must not be null, because the first statement dereferences it.
        /// </summary>
        public async override global::System.Threading.Tasks.Task ExecuteAsync()
        {
WriteLiteral("\r\n");
  
    ViewBag.Title = Model.sAccount;

#line default
#line hidden
#nullable disable
WriteLiteral("\r\n<h1 class=\"modal-title\">\r\n    ");
Write(Model.sAccount);
WriteLiteral("\r\n</h1>\r\n<br />\r\n<div class=\"col-lg-4 col-md-12\">    \r\n    ");
// The anonymous object becomes extra ViewData for the StringField template, which reads label and
// raw from there; the same pattern repeats for each field below.
Write(Html.DisplayFor(m => m.Phone, "StringField", new { label = Mimerex.WebApp.Resources.Localization.Phone, raw = true }));
WriteLiteral("\r\n    ");
Write(Html.DisplayFor(m => m.Phone2, "StringField", new { label = Mimerex.WebApp.Resources.Localization.Phone2, raw = true }));
WriteLiteral("\r\n    ");
Write(Html.DisplayFor(m => m.Email, "EmailField", new { label = Mimerex.WebApp.Resources.Localization.Email }));
WriteLiteral("\r\n    ");
Write(Html.DisplayFor(m => m.Email2, "EmailField", new { label = Mimerex.WebApp.Resources.Localization.Email2 }));
WriteLiteral("\r\n    ");
Write(Html.DisplayFor(m => m.Fax, "StringField", new { label = Mimerex.WebApp.Resources.Localization.Fax, raw = true }));
WriteLiteral("\r\n    ");
Write(Html.DisplayFor(m => m.Web, "StringField", new { label = Mimerex.WebApp.Resources.Localization.Web, raw = true }));
WriteLiteral("\r\n    ");
// AddressId and Address2Id are handed to the AddressField template rather than street text, so
// that template turns the id into what is shown.
Write(Html.DisplayFor(m => m.AddressId, "AddressField", new { label = Mimerex.WebApp.Resources.Localization.Address }));
WriteLiteral("\r\n    ");
Write(Html.DisplayFor(m => m.Address2Id, "AddressField", new { label = Mimerex.WebApp.Resources.Localization.Address2 }));
WriteLiteral("\r\n    ");
Write(Html.DisplayFor(m => m.IdentificationNumber, "StringField", new { label = Mimerex.WebApp.Resources.Localization.IdentificationNumber, raw = true }));
WriteLiteral("\r\n    ");
Write(Html.DisplayFor(m => m.TaxIdentificationNumber, "StringField", new { label = Mimerex.WebApp.Resources.Localization.TaxIdentificationNumber, raw = true }));
// Closes the first column and opens the second one for custom values; if the check below fails,
// this column stays empty but is still closed at the end.
WriteLiteral("\r\n</div>\r\n<div class=\"col-lg-4 col-md-12\">\r\n");
#nullable restore
#line 22 "/Views/Person/TicketRelatedAccountDetail.cshtml"
     // When HaveAnySectionAnyRole() returns false, the whole custom-value block is skipped and
     // only the closing tag at the end is written.
     if (Mimerex.WebApp.Infrastructure.PersonPrincipal.CurrentPerson.HaveAnySectionAnyRole())
    {
        int iterator = 0;
        bool columnSplitted = false;

        var cvs = Model.Custom().GetValues();
        int cvsCount = cvs.Count();

        foreach (var cv in cvs)
        {

            // Above 19 values the split falls at the midpoint: with 25 values cvsCount / 2 is 12,
            // so 12 stay in the current column and 13 move to the new one.
            if (cvsCount > 19)
            {
                // columnSplitted keeps the layout to a single column break.
                if (iterator == cvsCount / 2 && iterator != 0 && !columnSplitted)
                {
                    

#line default
#line hidden
#nullable disable
// Ends the current column just before the raw opening tag starts the next one; the two writes must
// stay paired or the div nesting breaks.
WriteLiteral(" </div>");
#nullable restore
#line 28 "/Views/Person/TicketRelatedAccountDetail.cshtml"
             Write(Html.Raw("<div class=\"col-lg-4 col-md-12 modal-col\">"));

#line default
#line hidden
#nullable disable
#nullable restore
#line 28 "/Views/Person/TicketRelatedAccountDetail.cshtml"
                                                                         ;
                    columnSplitted = true;
                }
            }
            else
            {
                // With 19 or fewer values the break comes before the eleventh value: 15 values
                // give ten and five, and ten or fewer values never split.
                if (iterator % 10 == 0 && iterator != 0 && !columnSplitted)
                {
                    

#line default
#line hidden
#nullable disable
WriteLiteral(" </div>");
#nullable restore
#line 35 "/Views/Person/TicketRelatedAccountDetail.cshtml"
             Write(Html.Raw("<div class=\"col-lg-4 col-md-12\">"));

#line default
#line hidden
#nullable disable
#nullable restore
#line 35 "/Views/Person/TicketRelatedAccountDetail.cshtml"
                                                     ;
                    columnSplitted = true;
                }
            }

            

#line default
#line hidden
#nullable disable
#nullable restore
#line 40 "/Views/Person/TicketRelatedAccountDetail.cshtml"
       // Each value goes through the ColumnValue template with readOnly set in its ViewData.
       Write(Html.DisplayFor(m => cv, "ColumnValue", new { readOnly = true }));

#line default
#line hidden
#nullable disable
#nullable restore
#line 40 "/Views/Person/TicketRelatedAccountDetail.cshtml"
                                                                             
            // Incremented after writing, so the checks above always test the index of the value
            // about to be written.
            iterator++;
        }
    }

#line default
#line hidden
#nullable disable
// Closes the column left open: the second column if no split happened, otherwise the one opened
// inside the loop.
WriteLiteral("</div>");
        }
        #pragma warning restore 1998
        /// <summary>
        /// The Razor page activator sets these properties before rendering; Html is typed to
        /// tAccount, which lets the m =&gt; m.Field lambdas resolve against the model.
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
        public global::Microsoft.AspNetCore.Mvc.Rendering.IHtmlHelper<Mimerex.API.Common.Model.Database.tAccount> Html { get; private set; }
    }
}
#pragma warning restore 1591
