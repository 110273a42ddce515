/*
 * Renders an account as the content of a modal dialog. The output has a shared header partial
 * titled with the account name, a first column of contact, address and identification fields, a
 * second column of custom values, and a close button. The header goes through the partial tag
 * helper, which relies on the lazily built scope manager and the execution context field to
 * capture its output. Phone, email and address fields are written inline with a dash for missing
 * data, while fax, web and identification numbers go through display templates. Custom values
 * appear only when the current person passes a reader or manager check, and they may spill into
 * one further column.
 */
#pragma warning disable 1591

[assembly: global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemAttribute(typeof(AspNetCoreGeneratedDocument.Views_Person__OrganizationDetailModal), @"mvc.1.0.view", @"/Views/Person/_OrganizationDetailModal.cshtml")]
namespace AspNetCoreGeneratedDocument
{
    using Microsoft.AspNetCore.Mvc.Rendering;
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorSourceChecksumAttribute(@"Sha256", @"95ff8fdfb094a45034a5b720b9b3b0e1d37f97ebd75d54c5104db121cf1ff8d7", @"/Views/Person/_OrganizationDetailModal.cshtml")]
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorSourceChecksumAttribute(@"Sha256", @"3c46c3baf2c536c263d1ec031a7f299845bdb0884230357533b772cc2c138e03", @"/Views/_ViewImports.cshtml")]
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemMetadataAttribute("Identifier", "/Views/Person/_OrganizationDetailModal.cshtml")]
    #nullable restore
    internal sealed class Views_Person__OrganizationDetailModal : global::Microsoft.AspNetCore.Mvc.Razor.RazorPage<Mimerex.API.Common.Model.Database.tAccount>
    #nullable disable
    {
        /// <summary>
        /// Holds the context of the tag helper being rendered; Begin sets it and End replaces it,
        /// so the two scope-manager calls must stay paired.
        /// </summary>
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperExecutionContext __tagHelperExecutionContext;
        private string __tagHelperStringValueBuffer;
        /// <summary>
        /// Runs the processing of every tag helper added to an execution context.
        /// </summary>
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperRunner __tagHelperRunner = new global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperRunner();
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperScopeManager __backed__tagHelperScopeManager = null;
        /// <summary>
        /// Built on first use, binding this page's writing-scope callbacks only when a tag helper
        /// actually renders.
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
        private global::Microsoft.AspNetCore.Mvc.TagHelpers.PartialTagHelper __Microsoft_AspNetCore_Mvc_TagHelpers_PartialTagHelper;
        /// <summary>
        /// Static and shared by every render: the name attribute whose value selects the
        /// _ModalHeader partial.
        /// </summary>
        private static readonly global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute __tagHelperAttribute_0 = new global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute("name", "_ModalHeader", global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
        #pragma warning restore 1998
        /// <summary>
        /// Writes the modal in source order, awaiting only the header partial. Model must not be
        /// null, because the first statement dereferences it.
        /// </summary>
        public async override global::System.Threading.Tasks.Task ExecuteAsync()
        {
#nullable restore
#line 2 "/Views/Person/_OrganizationDetailModal.cshtml"
  
    ViewBag.Title = Model.sAccount;

#line default
#line hidden
#nullable disable
            // Opens a scope for a self-closing partial tag; the string is a unique id for this
            // tag, and the empty lambda is its child content.
            __tagHelperExecutionContext = __tagHelperScopeManager.Begin("partial", global::Microsoft.AspNetCore.Razor.TagHelpers.TagMode.SelfClosing, "95ff8fdfb094a45034a5b720b9b3b0e1d37f97ebd75d54c5104db121cf1ff8d74927", async() => {
            }
            );
            __Microsoft_AspNetCore_Mvc_TagHelpers_PartialTagHelper = CreateTagHelper<global::Microsoft.AspNetCore.Mvc.TagHelpers.PartialTagHelper>();
            __tagHelperExecutionContext.Add(__Microsoft_AspNetCore_Mvc_TagHelpers_PartialTagHelper);
            // Name decides which partial view renders, here _ModalHeader.
            __Microsoft_AspNetCore_Mvc_TagHelpers_PartialTagHelper.Name = (string)__tagHelperAttribute_0.Value;
            __tagHelperExecutionContext.AddTagHelperAttribute(__tagHelperAttribute_0);
            // The partial receives a new dictionary seeded from this page's ViewData plus
            // modalTitle, so adding the title leaves this page's own ViewData as it was.
            __Microsoft_AspNetCore_Mvc_TagHelpers_PartialTagHelper.ViewData = new global::Microsoft.AspNetCore.Mvc.ViewFeatures.ViewDataDictionary(ViewData){{"modalTitle", Model.sAccount}};
            __tagHelperExecutionContext.AddTagHelperAttribute("view-data", __Microsoft_AspNetCore_Mvc_TagHelpers_PartialTagHelper.ViewData, global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
            // Lets the partial tag helper render into the context's output.
            await __tagHelperRunner.RunAsync(__tagHelperExecutionContext);
            // The child content, empty here, is used as output only when no tag helper set the
            // content itself.
            if (!__tagHelperExecutionContext.Output.IsContentModified)
            {
                await __tagHelperExecutionContext.SetOutputContentAsync();
            }
            Write(__tagHelperExecutionContext.Output);
            // Ends the scope and restores the context of any enclosing tag helper.
            __tagHelperExecutionContext = __tagHelperScopeManager.End();
WriteLiteral("\r\n\r\n<div class=\"modal-dialog__content__wrapper\">\r\n    <div class=\"multiple-columns__wrapper modal-body__content\">\r\n        <div class=\"col-lg-4 col-md-12 modal-col\">\r\n            <div class=\"details-field\">\r\n                <div class=\"label\">");
#nullable restore
#line 9 "/Views/Person/_OrganizationDetailModal.cshtml"
                              Write(Mimerex.WebApp.Resources.Localization.Phone);

#line default
#line hidden
#nullable disable
WriteLiteral("</div>\r\n");
#nullable restore
#line 10 "/Views/Person/_OrganizationDetailModal.cshtml"
                 // Phone and Phone2 are each written in their own value div when not null; an
                 // empty string still counts as present and yields an empty div.
                 if (Model.Phone != null)
                {

#line default
#line hidden
#nullable disable
WriteLiteral("<div class=\"value\">");
#nullable restore
#line 11 "/Views/Person/_OrganizationDetailModal.cshtml"
                                   Write(Model.Phone);

#line default
#line hidden
#nullable disable
WriteLiteral("</div>");
#nullable restore
#line 11 "/Views/Person/_OrganizationDetailModal.cshtml"
                                                   
                }
                
#line default
#line hidden
#nullable disable
#nullable restore
#line 13 "/Views/Person/_OrganizationDetailModal.cshtml"
                 if (Model.Phone2 != null)
                {

#line default
#line hidden
#nullable disable
WriteLiteral("<div class=\"value\">");
#nullable restore
#line 14 "/Views/Person/_OrganizationDetailModal.cshtml"
                                   Write(Model.Phone2);

#line default
#line hidden
#nullable disable
WriteLiteral("</div>");
#nullable restore
#line 14 "/Views/Person/_OrganizationDetailModal.cshtml"
                                                    
                }
                
#line default
#line hidden
#nullable disable
#nullable restore
#line 16 "/Views/Person/_OrganizationDetailModal.cshtml"
                 // A dash is written only when both numbers are null, so the field never ends up
                 // with no value line at all.
                 if (Model.Phone == null && Model.Phone2 == null)
                {

#line default
#line hidden
#nullable disable
WriteLiteral("<div class=\"value\">-</div>");
#nullable restore
#line 18 "/Views/Person/_OrganizationDetailModal.cshtml"
                                                
                }

#line default
#line hidden
#nullable disable
WriteLiteral("            </div>\r\n            <div class=\"details-field\">\r\n                <div class=\"label\">");
#nullable restore
#line 21 "/Views/Person/_OrganizationDetailModal.cshtml"
                              Write(Mimerex.WebApp.Resources.Localization.Email);

#line default
#line hidden
#nullable disable
WriteLiteral("</div>\r\n");
#nullable restore
#line 22 "/Views/Person/_OrganizationDetailModal.cshtml"
                 if (Model.Email != null)
                {

#line default
#line hidden
#nullable disable
WriteLiteral("<div class=\"value\"><a class=\"email\"");
                    // The count argument announces two parts for the href attribute: the literal
                    // mailto: prefix and the address itself.
                    BeginWriteAttribute("href", " href=\"", 1109, "\"", 1135, 2);
                    // true marks this part as literal text that is written as is.
                    WriteAttributeValue("", 1116, "mailto:", 1116, 7, true);
#nullable restore
#line 23 "/Views/Person/_OrganizationDetailModal.cshtml"
// false means Model.Email is treated as a value and HTML-encoded before it lands in the href.
WriteAttributeValue("", 1123, Model.Email, 1123, 12, false);

#line default
#line hidden
#nullable disable
                    // Writes the closing quote of href before the tag is ended.
                    EndWriteAttribute();
                    WriteLiteral(">");
#nullable restore
#line 23 "/Views/Person/_OrganizationDetailModal.cshtml"
                                                   // The link text repeats the address, encoded by
                                                   // Write.
                                                   Write(Model.Email);

#line default
#line hidden
#nullable disable
                    WriteLiteral("</a></div>");
#nullable restore
#line 23 "/Views/Person/_OrganizationDetailModal.cshtml"
                                                                   
                }
                
#line default
#line hidden
#nullable disable
#nullable restore
#line 25 "/Views/Person/_OrganizationDetailModal.cshtml"
                 // Email2 follows the same pattern, and both links appear when both are set.
                 if (Model.Email2 != null)
                {

#line default
#line hidden
#nullable disable
WriteLiteral("<div class=\"value\"><a class=\"email\"");
                    BeginWriteAttribute("href", " href=\"", 1258, "\"", 1285, 2);
                    WriteAttributeValue("", 1265, "mailto:", 1265, 7, true);
#nullable restore
#line 26 "/Views/Person/_OrganizationDetailModal.cshtml"
WriteAttributeValue("", 1272, Model.Email2, 1272, 13, false);

#line default
#line hidden
#nullable disable
                    EndWriteAttribute();
                    WriteLiteral(">");
#nullable restore
#line 26 "/Views/Person/_OrganizationDetailModal.cshtml"
                                                    Write(Model.Email2);

#line default
#line hidden
#nullable disable
                    WriteLiteral("</a></div>");
#nullable restore
#line 26 "/Views/Person/_OrganizationDetailModal.cshtml"
                                                                    
                }
                
#line default
#line hidden
#nullable disable
#nullable restore
#line 28 "/Views/Person/_OrganizationDetailModal.cshtml"
                 // The dash appears only when neither address is set.
                 if (Model.Email == null && Model.Email2 == null)
                {

#line default
#line hidden
#nullable disable
WriteLiteral("<div class=\"value\">-</div>");
#nullable restore
#line 30 "/Views/Person/_OrganizationDetailModal.cshtml"
                                                
                }

#line default
#line hidden
#nullable disable
WriteLiteral("            </div>\r\n            ");
#nullable restore
#line 32 "/Views/Person/_OrganizationDetailModal.cshtml"
       // Fax and Web use the shared StringField template with its label and raw flag, unlike the
       // inline phone and email fields above.
       Write(Html.DisplayFor(m => m.Fax, "StringField", new { label = Mimerex.WebApp.Resources.Localization.Fax, raw = true }));

#line default
#line hidden
#nullable disable
WriteLiteral("\r\n            ");
#nullable restore
#line 33 "/Views/Person/_OrganizationDetailModal.cshtml"
       Write(Html.DisplayFor(m => m.Web, "StringField", new { label = Mimerex.WebApp.Resources.Localization.Web, raw = true }));

#line default
#line hidden
#nullable disable
WriteLiteral("\r\n            <div class=\"details-field\">\r\n                <div class=\"label\">");
#nullable restore
#line 35 "/Views/Person/_OrganizationDetailModal.cshtml"
                              Write(Mimerex.WebApp.Resources.Localization.Address);

#line default
#line hidden
#nullable disable
WriteLiteral("</div>\r\n");
#nullable restore
#line 36 "/Views/Person/_OrganizationDetailModal.cshtml"
                 // The address line depends on AddressId having a value, not on its text parts.
                 // With Street1 = S, ZIP1 = Z and City1 = C it reads "S; Z C;", and null parts
                 // leave only the separators.
                 if (Model.AddressId.HasValue)
                {

#line default
#line hidden
#nullable disable
WriteLiteral("                    <div class=\"value\">");
#nullable restore
#line 38 "/Views/Person/_OrganizationDetailModal.cshtml"
                                   Write(Model.Street1);

#line default
#line hidden
#nullable disable
WriteLiteral("; ");
#nullable restore
#line 38 "/Views/Person/_OrganizationDetailModal.cshtml"
                                                  Write(Model.ZIP1);

#line default
#line hidden
#nullable disable
WriteLiteral(" ");
#nullable restore
#line 38 "/Views/Person/_OrganizationDetailModal.cshtml"
                                                            Write(Model.City1);

#line default
#line hidden
#nullable disable
WriteLiteral(";</div>\r\n");
#nullable restore
#line 39 "/Views/Person/_OrganizationDetailModal.cshtml"
                }
                else
                {

#line default
#line hidden
#nullable disable
WriteLiteral("                    <div class=\"value\">-</div>\r\n");
#nullable restore
#line 42 "/Views/Person/_OrganizationDetailModal.cshtml"
                }

#line default
#line hidden
#nullable disable
WriteLiteral("            </div>\r\n            <div class=\"details-field\">\r\n                <div class=\"label\">");
#nullable restore
#line 45 "/Views/Person/_OrganizationDetailModal.cshtml"
                              Write(Mimerex.WebApp.Resources.Localization.Address2);

#line default
#line hidden
#nullable disable
WriteLiteral("</div>\r\n");
#nullable restore
#line 46 "/Views/Person/_OrganizationDetailModal.cshtml"
                 // The second address follows the same rule, keyed on Address2Id.
                 if (Model.Address2Id.HasValue)
                {

#line default
#line hidden
#nullable disable
WriteLiteral("                    <div class=\"value\">");
#nullable restore
#line 48 "/Views/Person/_OrganizationDetailModal.cshtml"
                                   Write(Model.Street2);

#line default
#line hidden
#nullable disable
WriteLiteral("; ");
#nullable restore
#line 48 "/Views/Person/_OrganizationDetailModal.cshtml"
                                                  Write(Model.ZIP2);

#line default
#line hidden
#nullable disable
WriteLiteral(" ");
#nullable restore
#line 48 "/Views/Person/_OrganizationDetailModal.cshtml"
                                                            Write(Model.City2);

#line default
#line hidden
#nullable disable
WriteLiteral(";</div>\r\n");
#nullable restore
#line 49 "/Views/Person/_OrganizationDetailModal.cshtml"
                }
                else
                {

#line default
#line hidden
#nullable disable
WriteLiteral("                    <div class=\"value\">-</div>\r\n");
#nullable restore
#line 52 "/Views/Person/_OrganizationDetailModal.cshtml"
                }

#line default
#line hidden
#nullable disable
WriteLiteral("            </div>\r\n            ");
#nullable restore
#line 54 "/Views/Person/_OrganizationDetailModal.cshtml"
       Write(Html.DisplayFor(m => m.IdentificationNumber, "StringField", new { label = Mimerex.WebApp.Resources.Localization.IdentificationNumber, raw = true }));

#line default
#line hidden
#nullable disable
WriteLiteral("\r\n            ");
#nullable restore
#line 55 "/Views/Person/_OrganizationDetailModal.cshtml"
       Write(Html.DisplayFor(m => m.TaxIdentificationNumber, "StringField", new { label = Mimerex.WebApp.Resources.Localization.TaxIdentificationNumber, raw = true }));

#line default
#line hidden
#nullable disable
// Closes the first column and opens the second one for custom values; if the check below fails,
// this column stays empty but is still closed later.
WriteLiteral("\r\n        </div>\r\n\r\n        <div class=\"col-lg-4 col-md-12 modal-col\">\r\n");
#nullable restore
#line 59 "/Views/Person/_OrganizationDetailModal.cshtml"
             // Custom values are rendered only when IsContactsReader() or IsContactManager()
             // returns true for the current person.
             if (Mimerex.WebApp.Infrastructure.PersonPrincipal.CurrentPerson.IsContactsReader() || Mimerex.WebApp.Infrastructure.PersonPrincipal.CurrentPerson.IsContactManager())
            {
                int iterator = 0;
                bool columnSplitted = false;

                var cvs = Model.Custom().GetValues();
                int cvsCount = cvs.Count();

                foreach (var cv in cvs)
                {

                    // Above 17 values the split is at the midpoint: with 20 values cvsCount / 2 is
                    // 10, so ten values stay and ten move to the new column.
                    if (cvsCount > 17)
                    {
                        // columnSplitted limits the layout to one extra column.
                        if (iterator == cvsCount / 2 && iterator != 0 && !columnSplitted)
                        {
                            

#line default
#line hidden
#nullable disable
// Closes the running column right before the raw tag opens the next one; writing either without
// the other leaves the divs unbalanced.
WriteLiteral(" </div>");
#nullable restore
#line 65 "/Views/Person/_OrganizationDetailModal.cshtml"
                     Write(Html.Raw("<div class=\"col-lg-4 col-md-12 modal-col\">"));

#line default
#line hidden
#nullable disable
#nullable restore
#line 65 "/Views/Person/_OrganizationDetailModal.cshtml"
                                                                 ;
                            columnSplitted = true;
                        }
                    }
                    else
                    {
                        // With 17 or fewer values the break comes before the tenth value: 12
                        // values give nine and three, and nine or fewer values never split.
                        if (iterator % 9 == 0 && iterator != 0 && !columnSplitted)
                        {
                            

#line default
#line hidden
#nullable disable
WriteLiteral(" </div>");
#nullable restore
#line 72 "/Views/Person/_OrganizationDetailModal.cshtml"
                     Write(Html.Raw("<div class=\"col-lg-4 col-md-12 modal-col\">"));

#line default
#line hidden
#nullable disable
#nullable restore
#line 72 "/Views/Person/_OrganizationDetailModal.cshtml"
                                                                 ;
                            columnSplitted = true;
                        }
                    }

                    

#line default
#line hidden
#nullable disable
#nullable restore
#line 77 "/Views/Person/_OrganizationDetailModal.cshtml"
               // Each value goes through the ColumnValue template with no extra view data.
               Write(Html.DisplayFor(m => cv, "ColumnValue"));

#line default
#line hidden
#nullable disable
#nullable restore
#line 77 "/Views/Person/_OrganizationDetailModal.cshtml"
                                                          
                    // Advanced after writing, so the checks above test the index of the value
                    // about to be written.
                    iterator++;
                }
            }

#line default
#line hidden
#nullable disable
// Closes whichever column is open together with the body and content wrappers, then starts the
// action button, which passes itself to closeModalDialog on click.
WriteLiteral("        </div>\r\n    </div>\r\n</div>\r\n\r\n<fluent-button slot=\"action\" onclick=\"closeModalDialog(this);\">");
#nullable restore
#line 86 "/Views/Person/_OrganizationDetailModal.cshtml"
                                                                                         // The button caption is the localized Close text.
                                                                                         Write(Mimerex.WebApp.Resources.Localization.Close);

#line default
#line hidden
#nullable disable
WriteLiteral("</fluent-button>\r\n");
        }
        #pragma warning restore 1998
        /// <summary>
        /// The Razor page activator fills these properties before rendering; Html is typed to
        /// tAccount, so the m =&gt; m.Field lambdas resolve against the model.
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
