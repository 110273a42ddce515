/*
 * Renders the loading-messages settings panel of the section edit form for a SectionEditModel. The
 * panel is an expandable, initially collapsed form-section tag helper. Its body holds the
 * mail-loading method, IMAP server, port and SSL, the EwsAuthType radio pair, login and password,
 * client, tenant, secret and email fields, GraphChangeNotificationEnabled, and the read, mark,
 * move and remove options. ExecuteAsync writes two hidden inputs, then opens the tag helper scope
 * with the body as a deferred lambda. It sets Title, Expandable and Expanded, runs the helper, and
 * fills its content from the lambda only if the helper left the content untouched. Several blocks
 * carry classes such as imapServer or exchangeOperations, and some start hidden; nothing in this
 * view changes that.
 */
[assembly: global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemAttribute(typeof(AspNetCoreGeneratedDocument.Views_Section__EditLoadingMessages), @"mvc.1.0.view", @"/Views/Section/_EditLoadingMessages.cshtml")]
namespace AspNetCoreGeneratedDocument
{
    using Mimerex.WebApp.Models;
    using Mimerex.WebApp.Resources;
    using Mimerex.WebApp.TagHelpers;
    using System;
    using System.Threading.Tasks;
    using Microsoft.AspNetCore.Mvc;
    using Microsoft.AspNetCore.Mvc.ViewFeatures;
    using Microsoft.AspNetCore.Razor;
    using Microsoft.AspNetCore.Mvc.TagHelpers;
    using Microsoft.AspNetCore.Mvc.Razor.TagHelpers;
#nullable restore
#line (1,9)-(1,18) "/Views/Section/_EditLoadingMessages.cshtml"
using System;

#line default
#line hidden
#nullable disable
#nullable restore
#line (2,9)-(2,20) "/Views/Section/_EditLoadingMessages.cshtml"

#line default
#line hidden
#nullable disable
#nullable restore
#line (1,1)-(3,2) "/Views/_ViewImports.cshtml"
using Microsoft.AspNetCore.Mvc.Rendering;

#line default
#line hidden
#nullable disable
#nullable restore
#line (4,1)-(4,44) "/Views/_ViewImports.cshtml"
using Microsoft.Extensions.Localization;

#line default
#line hidden
#nullable disable
#nullable restore
#line 1 "/Views/Section/_EditLoadingMessages.cshtml"
using Mimerex.WebApp.TagHelpers;

#line default
#line hidden
#nullable disable
#nullable restore
#line 2 "/Views/Section/_EditLoadingMessages.cshtml"
using Mimerex.WebApp.Resources;

#line default
#line hidden
#nullable disable
    // The checksums of the view and of _ViewImports let the runtime tell whether either source
    // file has changed since this class was built.
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorSourceChecksumAttribute(@"Sha256", @"c56c39c76a3d1fcb239eb3fa6a49df65963ab24941f435c896ce288c27c05279", @"/Views/Section/_EditLoadingMessages.cshtml")]
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorSourceChecksumAttribute(@"Sha256", @"3c46c3baf2c536c263d1ec031a7f299845bdb0884230357533b772cc2c138e03", @"/Views/_ViewImports.cshtml")]
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemMetadataAttribute("Identifier", "/Views/Section/_EditLoadingMessages.cshtml")]
    [global::System.Runtime.CompilerServices.CreateNewOnMetadataUpdateAttribute]
    #nullable restore
    internal sealed class Views_Section__EditLoadingMessages : global::Microsoft.AspNetCore.Mvc.Razor.RazorPage<Mimerex.WebApp.Models.SectionEditModel>
    #nullable disable
    {
        /// <summary>
        /// Shared by every render: a class="hideOnSectionShortcut" attribute whose value is an
        /// HtmlString, so it is written without encoding. It is attached to the form section's
        /// output in ExecuteAsync.
        /// </summary>
        private static readonly global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute __tagHelperAttribute_0 = new global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute("class", new global::Microsoft.AspNetCore.Html.HtmlString("hideOnSectionShortcut"), global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
        /// <summary>
        /// Context of the tag helper element being rendered. Begin in ExecuteAsync sets it, and End
        /// replaces it with the enclosing context.
        /// </summary>
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperExecutionContext __tagHelperExecutionContext;
        /// <summary>
        /// Runs the process step of every tag helper registered in the current execution context.
        /// </summary>
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperRunner __tagHelperRunner = new global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperRunner();
        /// <summary>
        /// Receives the Title text captured between BeginWriteTagHelperAttribute and
        /// EndWriteTagHelperAttribute.
        /// </summary>
        private string __tagHelperStringValueBuffer;
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperScopeManager __backed__tagHelperScopeManager = null;
        /// <summary>
        /// Created on first use and then reused. It is bound to StartTagHelperWritingScope and
        /// EndTagHelperWritingScope, so the tag helper's child content can be written into a buffer
        /// instead of straight to the page.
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
        /// A fresh instance is created on each render through CreateTagHelper, then given Title,
        /// Expandable and Expanded before it runs.
        /// </summary>
        private global::Mimerex.WebApp.TagHelpers.FormSection __Mimerex_WebApp_TagHelpers_FormSection;
        #pragma warning disable 1998
        /// <summary>
        /// Writes the page in document order. The form-section body is not run here directly; it
        /// runs only when the tag helper asks for child content or when SetOutputContentAsync is
        /// called after the run.
        /// </summary>
        public async override global::System.Threading.Tasks.Task ExecuteAsync()
        {
            WriteLiteral("\r\n");
#nullable restore
#line 4 "/Views/Section/_EditLoadingMessages.cshtml"
  
    // Bootstrap grid classes reused by the class attribute of several divs in the body. The lambda
    // captures this local, so it is still in scope when the body runs later.
    string twoColumnsClass = "col-sm-6 col-md-6 no-col-padding form-group two-column-editor";
    bool sectionMessageFolder = !string.IsNullOrEmpty(Model.sHdSectionMessageFolder);

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n");
            // Two invisible inputs, one of type password, placed ahead of the real login and
            // password fields. Browser credential autofill looks for such inputs.
            WriteLiteral("<input style=\"display:none\">\r\n<input type=\"password\" style=\"display:none;\">\r\n\r\n");
            // Registers the mimerex-formsection element with both start and end tags. The lambda
            // passed here is the element's child content.
            __tagHelperExecutionContext = __tagHelperScopeManager.Begin("mimerex-formsection", global::Microsoft.AspNetCore.Razor.TagHelpers.TagMode.StartTagAndEndTag, "c56c39c76a3d1fcb239eb3fa6a49df65963ab24941f435c896ce288c27c052794757", async() => {
                WriteLiteral("\r\n    <div class=\"col-md-12 no-col-padding form-col\">\r\n        <div class=\"admin-setting-block\">\r\n            <div");
                // Builds a class attribute from two value parts, as the final argument states. The
                // first part is the non-literal twoColumnsClass, which is HTML-encoded. The second
                // is a literal written with a leading space. The result is class="col-sm-6
                // col-md-6 no-col-padding form-group two-column-editor
                // admin-setting-block-name-margin-left".
                BeginWriteAttribute("class", " class=\"", 659, "\"", 720, 2);
                WriteAttributeValue("", 667, twoColumnsClass, 667, 16, false);
                WriteAttributeValue(" ", 683, "admin-setting-block-name-margin-left", 684, 37, true);
                EndWriteAttribute();
                WriteLiteral(">\r\n                ");
                Write(
#nullable restore
#line 12 "/Views/Section/_EditLoadingMessages.cshtml"
                 Html.LabelFor(m => m.MailServerConnectionTypeId, Localization.Source)

#line default
#line hidden
#nullable disable
                );
                WriteLiteral("\r\n                ");
                // Lists Model.LoadEmailMethod as options. The option whose value matches the
                // current MailServerConnectionTypeId is marked selected, and the select posts back
                // under that property's name.
                Write(
#nullable restore
#line 13 "/Views/Section/_EditLoadingMessages.cshtml"
                 Html.DropDownListFor(m => m.MailServerConnectionTypeId, Model.LoadEmailMethod, new { @class = "custom-select form-control" })

#line default
#line hidden
#nullable disable
                );
                WriteLiteral("\r\n            </div>\r\n            <div class=\"clearBoth\"></div>\r\n        </div>\r\n        <div class=\"admin-setting-block imapServer\">\r\n            <div class=\"row admin-row form-group\">\r\n                ");
                // EditorFor picks the StringField editor template and hands it the anonymous
                // object as additional view data. How labelResource and html are used is up to
                // that template.
                Write(
#nullable restore
#line 18 "/Views/Section/_EditLoadingMessages.cshtml"
                 Html.EditorFor(m => m.sHdSectionImapServer, "StringField", new { labelResource = Localization.ServerAddress, html = new {autofocus = "autofocus" } })

#line default
#line hidden
#nullable disable
                );
                WriteLiteral("\r\n            </div>\r\n            <div class=\"row admin-row form-group shortInputField\">\r\n                ");
                Write(
#nullable restore
#line 21 "/Views/Section/_EditLoadingMessages.cshtml"
                 Html.LabelFor(m => m.ImapPort, Localization.ImapPort)

#line default
#line hidden
#nullable disable
                );
                WriteLiteral("\r\n                <div class=\"shortInputField\">\r\n                    ");
                // Uses the NumberField template. The type, autofocus and selectOnFocus values
                // reach it only through view data.
                Write(
#nullable restore
#line 23 "/Views/Section/_EditLoadingMessages.cshtml"
                     Html.EditorFor(m => m.ImapPort, "NumberField", new { html = new { type = "number", autofocus = "autofocus", selectOnFocus = true } })

#line default
#line hidden
#nullable disable
                );
                WriteLiteral("\r\n                </div>\r\n            </div>\r\n            <div class=\"row admin-row form-group\">\r\n                ");
                Write(
#nullable restore
#line 27 "/Views/Section/_EditLoadingMessages.cshtml"
                 Html.EditorFor(m => m.bHdSectionImapSsl, "BoolField", new { resource = Localization.SSL })

#line default
#line hidden
#nullable disable
                );
                WriteLiteral("\r\n            </div>\r\n        </div>\r\n        <div class=\"admin-setting-block authentication-type\" style=\"margin-top: 5px\" ;>\r\n            <div class=\"admin-setting-block-name-margin-left\">");
                // Write HTML-encodes the localized string before output.
                Write(Localization.LoadingMessagesAuthentication);
                WriteLiteral("</div>\r\n            <div class=\"radio float-left no-top-margin-important marginBottomSmall\">\r\n                ");
                // Both radios bind to EwsAuthType and so share one name; only one can be chosen,
                // and its value posts back under that name. This one is checked when the model
                // value's string form equals OAuth's. The id and the changeAuthType argument both
                // use that same string form.
                Write(
#nullable restore
#line 32 "/Views/Section/_EditLoadingMessages.cshtml"
           Html.RadioButtonFor(m => m.EwsAuthType, SectionEditModel.EwsAuthenticationType.OAuth, new { id = SectionEditModel.EwsAuthenticationType.OAuth, onclick = $"changeAuthType('{SectionEditModel.EwsAuthenticationType.OAuth}')" })

#line default
#line hidden
#nullable disable
                );
                WriteLiteral("\r\n                ");
                // The for attribute is set to the radio's id, so clicking the label selects the
                // OAuth radio.
                Write(
#nullable restore
#line 33 "/Views/Section/_EditLoadingMessages.cshtml"
           Html.LabelFor(m => m.EwsAuthType, Localization.EwsOAuthDeprecated, new { @for = SectionEditModel.EwsAuthenticationType.OAuth })

#line default
#line hidden
#nullable disable
                );
                WriteLiteral("\r\n            </div>\r\n            <div class=\"radio float-left no-top-margin-important marginBottomSmall\">\r\n                ");
                // Same binding as the OAuth radio, with the Basic value and a 20px left margin.
                // Its id and onclick argument come from Basic's string form.
                Write(
#nullable restore
#line 36 "/Views/Section/_EditLoadingMessages.cshtml"
           Html.RadioButtonFor(m => m.EwsAuthType, SectionEditModel.EwsAuthenticationType.Basic, new { id = SectionEditModel.EwsAuthenticationType.Basic, onclick = $"changeAuthType('{SectionEditModel.EwsAuthenticationType.Basic}')", style = "margin-left: 20px;" })

#line default
#line hidden
#nullable disable
                );
                WriteLiteral("\r\n                ");
                Write(
#nullable restore
#line 37 "/Views/Section/_EditLoadingMessages.cshtml"
           Html.LabelFor(m => m.EwsAuthType, Localization.BasicAuthentication, new { @for = SectionEditModel.EwsAuthenticationType.Basic })

#line default
#line hidden
#nullable disable
                );
                WriteLiteral("\r\n            </div>\r\n            <div class=\"clearBoth\"></div>\r\n        </div>\r\n        <div class=\"admin-setting-block row admin-row form-group ews-server-name\">\r\n            ");
                // The example server text appears twice: as the input placeholder through view
                // data, and as the help span written just after.
                Write(
#nullable restore
#line 41 "/Views/Section/_EditLoadingMessages.cshtml"
       Html.EditorFor(m => m.EwsServerName, "StringField", new { labelResource = Localization.ServerAddress, placeholder = Localization.EgEwsServer, html = new { autofocus = "autofocus" } })

#line default
#line hidden
#nullable disable
                );
                WriteLiteral("\r\n            <span class=\"help-block column-description\">");
                Write(Localization.EgEwsServer);
                WriteLiteral("</span>\r\n        </div>\r\n        <div class=\"admin-setting-block authentication-basic\">\r\n            <div class=\"admin-setting-block-name-margin-left\">");
                Write(Localization.LoadingMessagesLogin);
                WriteLiteral("</div>\r\n            <div class=\"row admin-row\">\r\n                <div");
                // A class attribute with one value part, twoColumnsClass. Because that local is a
                // non-null constant, the attribute is always written.
                BeginWriteAttribute("class", " class=\"", 3861, "\"", 3885, 1);
                WriteAttributeValue("", 3869, twoColumnsClass, 3869, 16, false);
                EndWriteAttribute();
                WriteLiteral(">\r\n                    ");
                // Login field of the authentication-basic block, which sits beside the password
                // column.
                Write(
#nullable restore
#line 46 "/Views/Section/_EditLoadingMessages.cshtml"
               Html.EditorFor(m => m.sHdSectionMailboxLogin, "StringField", new { labelResource = Localization.LoginName, html = new { autofocus = "autofocus" } })

#line default
#line hidden
#nullable disable
                );
                WriteLiteral("\r\n                </div>\r\n                <div");
                BeginWriteAttribute("class", " class=\"", 4113, "\"", 4137, 1);
                WriteAttributeValue("", 4121, twoColumnsClass, 4121, 16, false);
                EndWriteAttribute();
                WriteLiteral(">\r\n                    ");
                Write(
#nullable restore
#line 49 "/Views/Section/_EditLoadingMessages.cshtml"
               Html.LabelFor(m => m.sHdSectionMailboxPassword, Localization.Password)

#line default
#line hidden
#nullable disable
                );
                WriteLiteral("\r\n                    ");
                Write(
#nullable restore
#line 50 "/Views/Section/_EditLoadingMessages.cshtml"
               Html.PasswordFor(m => m.sHdSectionMailboxPassword, new { @class = "form-control", @autocomplete = "off", autofocus = "autofocus", @Value = Model.sHdSectionMailboxPassword })

#line default
#line hidden
#nullable disable
                );
                WriteLiteral("\r\n                    ");
                // Renders the ModelState error recorded for sHdSectionMailboxPassword. When there
                // is none, it renders an empty validation element.
                Write(
#nullable restore
#line 51 "/Views/Section/_EditLoadingMessages.cshtml"
               Html.ValidationMessageFor(m => m.sHdSectionMailboxPassword)

#line default
#line hidden
#nullable disable
                );
                // The no-colon class is on the label that carries the GraphApi description text.
                WriteLiteral("\r\n                </div>\r\n            </div>\r\n        </div>\r\n        <div class=\"admin-setting-block authentication-graphi-api-description\">\r\n            <div class=\"row admin-row form-group\">\r\n                <label class=\"no-colon\">");
                Write(Localization.LoadingMessagesGraphApiDescription);
                WriteLiteral("</label>\r\n            </div>\r\n        </div>\r\n        <div class=\"admin-setting-block authentication-oauth\">\r\n            <div class=\"row admin-row\">\r\n                <div");
                BeginWriteAttribute("class", " class=\"", 4986, "\"", 5010, 1);
                WriteAttributeValue("", 4994, twoColumnsClass, 4994, 16, false);
                EndWriteAttribute();
                WriteLiteral(">\r\n                    ");
                // Client id and tenant id both use the EgClientTenantId placeholder.
                Write(
#nullable restore
#line 59 "/Views/Section/_EditLoadingMessages.cshtml"
               Html.EditorFor(m => m.EwsClientId, "StringField", new { labelResource = Localization.ApplicationClientId, html = new { autofocus = "autofocus" }, placeholder = Localization.EgClientTenantId })

#line default
#line hidden
#nullable disable
                );
                WriteLiteral("\r\n                </div>\r\n                <div");
                BeginWriteAttribute("class", " class=\"", 5275, "\"", 5299, 1);
                WriteAttributeValue("", 5283, twoColumnsClass, 5283, 16, false);
                EndWriteAttribute();
                WriteLiteral(">\r\n                    ");
                Write(
#nullable restore
#line 62 "/Views/Section/_EditLoadingMessages.cshtml"
               Html.EditorFor(m => m.EwsTenantId, "StringField", new { labelResource = Localization.TenantId, html = new { autofocus = "autofocus" }, placeholder = Localization.EgClientTenantId })

#line default
#line hidden
#nullable disable
                );
                WriteLiteral("\r\n                </div>\r\n            </div>\r\n            <div class=\"row admin-row\">\r\n                <div");
                BeginWriteAttribute("class", " class=\"", 5614, "\"", 5638, 1);
                WriteAttributeValue("", 5622, twoColumnsClass, 5622, 16, false);
                EndWriteAttribute();
                WriteLiteral(">\r\n                    ");
                // Label for the secret input rendered next by PasswordFor with autocomplete turned
                // off.
                Write(
#nullable restore
#line 66 "/Views/Section/_EditLoadingMessages.cshtml"
               Html.LabelFor(m => m.EwsClientSecret, Localization.AppSecret)

#line default
#line hidden
#nullable disable
                );
                WriteLiteral("\r\n                    ");
                Write(
#nullable restore
#line 67 "/Views/Section/_EditLoadingMessages.cshtml"
               Html.PasswordFor(m => m.EwsClientSecret, new { @class = "form-control", @autocomplete = "off", autofocus = "autofocus", @Value = Model.EwsClientSecret })

#line default
#line hidden
#nullable disable
                );
                WriteLiteral("\r\n                </div>\r\n                <div");
                BeginWriteAttribute("class", " class=\"", 5968, "\"", 5992, 1);
                WriteAttributeValue("", 5976, twoColumnsClass, 5976, 16, false);
                EndWriteAttribute();
                WriteLiteral(">\r\n                    ");
                // EwsLogin is labelled with the Email resource, not a login name.
                Write(
#nullable restore
#line 70 "/Views/Section/_EditLoadingMessages.cshtml"
               Html.EditorFor(m => m.EwsLogin, "StringField", new { labelResource = Localization.Email, html = new { autofocus = "autofocus" } })

#line default
#line hidden
#nullable disable
                );
                // The msGraphApiOperations block is hidden by its inline style when the page
                // loads.
                WriteLiteral("\r\n                </div>\r\n            </div>\r\n        </div>\r\n\r\n        <div class=\"msGraphApiOperations\" style=\"display: none\">\r\n            <div class=\"row admin-row\">\r\n                <div");
                BeginWriteAttribute("class", " class=\"", 6348, "\"", 6372, 1);
                WriteAttributeValue("", 6356, twoColumnsClass, 6356, 16, false);
                EndWriteAttribute();
                WriteLiteral(">\r\n                    ");
                Write(
#nullable restore
#line 77 "/Views/Section/_EditLoadingMessages.cshtml"
               Html.EditorFor(m => m.GraphChangeNotificationEnabled, "BoolField", new { resource = Localization.UseMsGraphApiChangeNotifications })

#line default
#line hidden
#nullable disable
                );
                // The exchangeOperations block holds the read-only-unread, mark-read and
                // move-to-folder options, and also starts hidden.
                WriteLiteral("\r\n                </div>\r\n            </div>\r\n        </div>\r\n\r\n        <div class=\"exchangeOperations\" style=\"display: none\">\r\n            <div class=\"row admin-row form-group\">\r\n                ");
                Write(
#nullable restore
#line 83 "/Views/Section/_EditLoadingMessages.cshtml"
           Html.EditorFor(m => m.bHdSectionMessageReadOnlyUnread, "BoolField", new { resource = Localization.ReadOnlyUnreadMessages })

#line default
#line hidden
#nullable disable
                );
                WriteLiteral("\r\n            </div>\r\n            <div class=\"row admin-row form-group\">\r\n                ");
                Write(
#nullable restore
#line 86 "/Views/Section/_EditLoadingMessages.cshtml"
           Html.EditorFor(m => m.bHdSectionMessageMarkRead, "BoolField", new { resource = Localization.MarkReadMessages })

#line default
#line hidden
#nullable disable
                );
                WriteLiteral("\r\n            </div>\r\n            <div class=\"row admin-row form-group\">\r\n                ");
                // onchange="messageFolderShow(this);" reaches the BoolField template only as view
                // data. Whether it lands on the checkbox depends on that template.
                Write(
#nullable restore
#line 89 "/Views/Section/_EditLoadingMessages.cshtml"
           Html.EditorFor(m => m.UseMessageFolder, "BoolField", new { onchange="messageFolderShow(this);", resource = Localization.MoveReadMessagesTo })

#line default
#line hidden
#nullable disable
                );
                // The folder input's wrapper starts hidden in the markup whatever the model's
                // UseMessageFolder or folder value is.
                WriteLiteral("\r\n                <div class=\"messagesFolder\" style=\"display:none;\">\r\n                    ");
                Write(
#nullable restore
#line 91 "/Views/Section/_EditLoadingMessages.cshtml"
               Html.EditorFor(m => m.sHdSectionMessageFolder, "StringField", new { html = new { autofocus = "autofocus" } })

#line default
#line hidden
#nullable disable
                );
                // The remove-read-messages option is outside the hidden blocks and has no inline
                // display style.
                WriteLiteral("\r\n                </div>\r\n            </div>\r\n        </div>\r\n        <div class=\"exImapDeleteOperation row admin-row form-group\">\r\n            ");
                Write(
#nullable restore
#line 96 "/Views/Section/_EditLoadingMessages.cshtml"
       Html.EditorFor(m => m.bHdSectionMessageRemove, "BoolField", new { resource = Localization.RemoveReadMessages })

#line default
#line hidden
#nullable disable
                );
                WriteLiteral("\r\n        </div>\r\n    </div>\r\n");
            }
            );
            // The activator creates the helper, and adding it to the context lets the runner
            // process it.
            __Mimerex_WebApp_TagHelpers_FormSection = CreateTagHelper<global::Mimerex.WebApp.TagHelpers.FormSection>();
            __tagHelperExecutionContext.Add(__Mimerex_WebApp_TagHelpers_FormSection);
            // Redirects writes into a buffer so the localized text becomes the attribute's string
            // value instead of page output.
            BeginWriteTagHelperAttribute();
#nullable restore
#line 3 "/Views/Section/_EditLoadingMessages.cshtml"
// WriteLiteral writes the text without HTML encoding, into the attribute buffer opened above.
WriteLiteral(Localization.LoadingMessages);

#line default
#line hidden
#nullable disable
            __tagHelperStringValueBuffer = EndWriteTagHelperAttribute();
            __Mimerex_WebApp_TagHelpers_FormSection.Title = __tagHelperStringValueBuffer;
            // Records the attribute in the context's attribute list so the tag helper can read it
            // alongside its bound property.
            __tagHelperExecutionContext.AddTagHelperAttribute("title", __Mimerex_WebApp_TagHelpers_FormSection.Title, global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
            __Mimerex_WebApp_TagHelpers_FormSection.Expandable = true;
            // Minimized style means the attribute is written as a bare name, with no value.
            __tagHelperExecutionContext.AddTagHelperAttribute("expandable", __Mimerex_WebApp_TagHelpers_FormSection.Expandable, global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.Minimized);
            __Mimerex_WebApp_TagHelpers_FormSection.Expanded = false;
            __tagHelperExecutionContext.AddTagHelperAttribute("expanded", __Mimerex_WebApp_TagHelpers_FormSection.Expanded, global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
            __tagHelperExecutionContext.AddHtmlAttribute(__tagHelperAttribute_0);
            // Runs FormSection's processing. The helper may read the child content, which executes
            // the body lambda, and may reshape the tag and its attributes.
            await __tagHelperRunner.RunAsync(__tagHelperExecutionContext);
            // When the helper did not set content itself, the body lambda runs now and its output
            // becomes the element's content. Either way, the body is written once.
            if (!__tagHelperExecutionContext.Output.IsContentModified)
            {
                await __tagHelperExecutionContext.SetOutputContentAsync();
            }
            // Writes the finished element: the tag as FormSection left it, its attributes, its
            // content and its end tag.
            Write(__tagHelperExecutionContext.Output);
            // Closes this element's scope and restores the enclosing execution context.
            __tagHelperExecutionContext = __tagHelperScopeManager.End();
        }
        #pragma warning restore 1998
        /// <summary>
        /// Properties with RazorInject are filled in by view activation before ExecuteAsync runs.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.ViewFeatures.IModelExpressionProvider ModelExpressionProvider { get; private set; }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.IUrlHelper Url { get; private set; }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.IViewComponentHelper Component { get; private set; }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.Rendering.IJsonHelper Json { get; private set; }
        /// <summary>
        /// Typed helper behind every Html call in the body. Its expressions resolve against
        /// SectionEditModel to build field names, ids and current values.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.Rendering.IHtmlHelper<Mimerex.WebApp.Models.SectionEditModel> Html { get; private set; }
    }
}
#pragma warning restore 1591
