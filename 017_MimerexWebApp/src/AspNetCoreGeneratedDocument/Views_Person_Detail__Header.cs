/*
 * Renders the header of a person's detail page. It shows a portrait through the _Portrait partial
 * at Size96, the name as a page title, an optional account line, a position and department line,
 * an optional chat button, and a warning bar when the person has unconfirmed assets or documents.
 * ExecuteAsync writes everything in one pass, in document order: markup goes out as literals, and
 * model values go through Write, which HTML-encodes them. The two tag helper elements share one
 * execution context field and one lazily built scope manager, so each Begin must be closed by End
 * before the next element starts. The chat and warning blocks emit inline scripts that rely on
 * page-level functions such as CreateUrl and ShowModalWindow.
 */
#pragma warning disable 1591

[assembly: global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemAttribute(typeof(AspNetCoreGeneratedDocument.Views_Person_Detail__Header), @"mvc.1.0.view", @"/Views/Person/Detail/_Header.cshtml")]
namespace AspNetCoreGeneratedDocument
{
    #line default
    using System;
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
    /// The attributes register the view path and the hashes of its sources. The class renders with
    /// Model typed as PersonDetailHeaderModel, so every Model access below reads that type's
    /// members.
    /// </summary>
    [Microsoft.AspNetCore.Razor.Hosting.RazorSourceChecksum(@"Sha256", @"1784749aca01e8de0203724fc558ee4adeba6a896b9242736aca96abc875a991", @"/Views/Person/Detail/_Header.cshtml")]
    [Microsoft.AspNetCore.Razor.Hosting.RazorSourceChecksum(@"Sha256", @"3c46c3baf2c536c263d1ec031a7f299845bdb0884230357533b772cc2c138e03", @"/Views/_ViewImports.cshtml")]
    [Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemMetadataAttribute("Identifier", "/Views/Person/Detail/_Header.cshtml")]
    [System.Runtime.CompilerServices.CreateNewOnMetadataUpdateAttribute]
    internal sealed class Views_Person_Detail__Header : global::Microsoft.AspNetCore.Mvc.Razor.RazorPage<Mimerex.WebApp.Models.PersonDetailHeaderModel>
    {
        /// <summary>
        /// Holds the context of whichever tag helper element is being rendered. Begin replaces it
        /// for each element and End restores the outer one, so it is only valid between a matching
        /// Begin and End.
        /// </summary>
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperExecutionContext __tagHelperExecutionContext;
        /// <summary>
        /// One runner serves both tag helper elements. It executes every helper that was added to
        /// the current context.
        /// </summary>
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperRunner __tagHelperRunner = new global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperRunner();
        private string __tagHelperStringValueBuffer;
        /// <summary>
        /// Backing field for the scope manager. It stays null until the property below is first
        /// read.
        /// </summary>
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperScopeManager __backed__tagHelperScopeManager = null;
        /// <summary>
        /// The manager is built with StartTagHelperWritingScope and EndTagHelperWritingScope.
        /// Because of this, child content delegates write into their own buffer and not straight
        /// into the page output.
        /// </summary>
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperScopeManager __tagHelperScopeManager
        {
            get
            {
                // The manager is created on first access only, and later reads reuse the same
                // instance and its stack of contexts.
                if (__backed__tagHelperScopeManager == null)
                {
                    __backed__tagHelperScopeManager = new global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperScopeManager(StartTagHelperWritingScope, EndTagHelperWritingScope);
                }
                return __backed__tagHelperScopeManager;
            }
        }
        /// <summary>
        /// Receives a new PartialTagHelper for the portrait element. It is reassigned on each
        /// render.
        /// </summary>
        private global::Microsoft.AspNetCore.Mvc.TagHelpers.PartialTagHelper __Microsoft_AspNetCore_Mvc_TagHelpers_PartialTagHelper;
        /// <summary>
        /// Shared by both mimerex-text elements, the name and the warning text. Each element
        /// assigns a fresh instance from CreateTagHelper before configuring it.
        /// </summary>
        private global::Mimerex.WebApp.TagHelpers.Text __Mimerex_WebApp_TagHelpers_Text;
        /// <summary>
        /// Static name attribute whose value selects the partial view _Portrait. The same value is
        /// also copied into the helper's Name property.
        /// </summary>
        private static readonly global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute __tagHelperAttribute_0 = new global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute("name", (object)"_Portrait", global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
        /// <summary>
        /// Static class attribute for the name element. Its value becomes Text.Class, and the
        /// attribute itself is recorded on the context.
        /// </summary>
        private static readonly global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute __tagHelperAttribute_1 = new global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute("class", (object)"item-detail__detail_info__text", global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
        #line hidden
        #pragma warning disable 0169
        /// <summary>
        /// Properties marked RazorInject are assigned by the view activator before ExecuteAsync
        /// runs. Of these, only Url is used, to build the asset confirmation address.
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
        /// Html is typed to the page model. This view makes no calls on it.
        /// </summary>
        [Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.Rendering.IHtmlHelper<Mimerex.WebApp.Models.PersonDetailHeaderModel> Html { get; private set; }
        #pragma warning restore 0169
        #line hidden
        #pragma warning disable 1998
        /// <summary>
        /// Every tag helper block follows the same order: Begin, create and add the helper, set its
        /// properties, record its attributes, run it, fill the content if the helper left it
        /// untouched, write the output, and End. Reordering these steps would hand the helper an
        /// incomplete context.
        /// </summary>
        public async override global::System.Threading.Tasks.Task ExecuteAsync()
        {
            WriteLiteral("\r\n<div class=\"person-detail-header\">\r\n    <div class=\"person-detail-header-icon\">\r\n        ");
            // The portrait element is self-closing, so its child content delegate is empty.
            __tagHelperExecutionContext = __tagHelperScopeManager.Begin("partial", global::Microsoft.AspNetCore.Razor.TagHelpers.TagMode.SelfClosing, "1784749aca01e8de0203724fc558ee4adeba6a896b9242736aca96abc875a9915189", async() => {
            }
            );
            // The helper is added to the context before its properties are set, which lets the
            // runner find it.
            __Microsoft_AspNetCore_Mvc_TagHelpers_PartialTagHelper = CreateTagHelper<global::Microsoft.AspNetCore.Mvc.TagHelpers.PartialTagHelper>();
            __tagHelperExecutionContext.Add(__Microsoft_AspNetCore_Mvc_TagHelpers_PartialTagHelper);
            // Name comes from the static attribute, so the partial always resolves to _Portrait.
            __Microsoft_AspNetCore_Mvc_TagHelpers_PartialTagHelper.Name = (string)__tagHelperAttribute_0.Value;
            __tagHelperExecutionContext.AddTagHelperAttribute(__tagHelperAttribute_0);
            global::Microsoft.AspNetCore.Mvc.TagHelpers.PartialTagHelper __Microsoft_AspNetCore_Mvc_TagHelpers_PartialTagHelper_0 = __Microsoft_AspNetCore_Mvc_TagHelpers_PartialTagHelper;
#nullable restore
#line (5,10)-(5,82) 1271 "/Views/Person/Detail/_Header.cshtml"
// A null or empty PersonPortraitHash passes false as the second argument. A blank hash therefore
// counts as having no stored portrait.
__Microsoft_AspNetCore_Mvc_TagHelpers_PartialTagHelper_0.Model = new Mimerex.WebApp.Models.Common.PortraitModel(Model.Name, !String.IsNullOrEmpty(Model.PersonDetail.PersonPortraitHash), Model.PersonDetail.iPersonId, Mimerex.WebApp.Models.Common.PortraitModel.PortraitSizeEnum.Size96, userAzureObjectId: Model.PersonDetail.AzureAdObjectId);

#line default
#line hidden
#nullable disable
            // The model attribute is recorded only after Model has been assigned, so the context
            // holds the PortraitModel that was actually passed.
            __tagHelperExecutionContext.AddTagHelperAttribute("model", __Microsoft_AspNetCore_Mvc_TagHelpers_PartialTagHelper.Model, global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
            // Running the partial tag helper renders _Portrait with the PortraitModel built just
            // above.
            await __tagHelperRunner.RunAsync(__tagHelperExecutionContext);
            // If no helper changed the content, the child content is rendered and used instead.
            // For this self-closing element that content is empty.
            if (!__tagHelperExecutionContext.Output.IsContentModified)
            {
                await __tagHelperExecutionContext.SetOutputContentAsync();
            }
            Write(__tagHelperExecutionContext.Output);
            // End pops this element's context and restores the previous one. At the top level of
            // this view that previous context is the one that existed before Begin.
            __tagHelperExecutionContext = __tagHelperScopeManager.End();
            WriteLiteral("\r\n    </div>\r\n    <div class=\"person-detail-header-info\">\r\n        ");
            // The name is the content of a mimerex-text element with pageTitle intent. Model.Name
            // is written inside the child content delegate, not as an attribute.
            __tagHelperExecutionContext = __tagHelperScopeManager.Begin("mimerex-text", global::Microsoft.AspNetCore.Razor.TagHelpers.TagMode.StartTagAndEndTag, "1784749aca01e8de0203724fc558ee4adeba6a896b9242736aca96abc875a9917436", async() => {
#nullable restore
#line (9,18)-(9,32) 1347 "/Views/Person/Detail/_Header.cshtml"
// Runs inside the child content delegate, so Model.Name is written into the scoped buffer and
// becomes the element's content. It is HTML-encoded.
Write(Model.Name);

#line default
#line hidden
#nullable disable
            }
            );
            __Mimerex_WebApp_TagHelpers_Text = CreateTagHelper<global::Mimerex.WebApp.TagHelpers.Text>();
            __tagHelperExecutionContext.Add(__Mimerex_WebApp_TagHelpers_Text);
            // The pageTitle intent is set both on the helper and as an intent attribute on the
            // context.
            __Mimerex_WebApp_TagHelpers_Text.Intent = global::Mimerex.WebApp.TagHelpers.TextIntent.pageTitle;
            __tagHelperExecutionContext.AddTagHelperAttribute("intent", __Mimerex_WebApp_TagHelpers_Text.Intent, global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
            // The class comes from the static item-detail__detail_info__text attribute.
            __Mimerex_WebApp_TagHelpers_Text.Class = (string)__tagHelperAttribute_1.Value;
            __tagHelperExecutionContext.AddTagHelperAttribute(__tagHelperAttribute_1);
            await __tagHelperRunner.RunAsync(__tagHelperExecutionContext);
            if (!__tagHelperExecutionContext.Output.IsContentModified)
            {
                await __tagHelperExecutionContext.SetOutputContentAsync();
            }
            Write(__tagHelperExecutionContext.Output);
            __tagHelperExecutionContext = __tagHelperScopeManager.End();
            WriteLiteral("\r\n        <div class=\"person-detail-header-info-description\">\r\n");
#nullable restore
#line (10,14)-(13,13) 1348 "/Views/Person/Detail/_Header.cshtml"
            // The account name span is written only when Account is not null. Without an account,
            // the description holds just the position line.
            if (Model.PersonDetail.Account != null)
            {

#line default
#line hidden
#nullable disable

            WriteLiteral("                <span class=\"smallGrey nextLine\">");
#nullable restore
#line (12,52)-(12,81) 512 "/Views/Person/Detail/_Header.cshtml"
// sAccount is read only inside the null check above.
Write(Model.PersonDetail.Account.sAccount);

#line default
#line hidden
#nullable disable

            WriteLiteral("</span>\r\n");
#nullable restore
#line (13,13)-(14,13) 1670 "/Views/Person/Detail/_Header.cshtml"
            }

#line default
#line hidden
#nullable disable

            WriteLiteral("\r\n            <span class=\"smallGrey nextLine\">");
#nullable restore
#line (15,46)-(15,180) 511 "/Views/Person/Detail/_Header.cshtml"
// The department is appended after a comma only when it is non-empty. For example, position
// "Analyst" with department "Finance" gives "Analyst, Finance", and the same position with an
// empty department gives "Analyst". If the position is null and the department is "Finance", C#
// concatenation treats the null as empty, giving ", Finance".
Write(Model.PersonDetail.sPersonWorkPosition + (String.IsNullOrEmpty(Model.PersonDetail.sPersonDepartment) ? "" : ", " + Model.PersonDetail.sPersonDepartment));

#line default
#line hidden
#nullable disable

            WriteLiteral("</span>\r\n        </div>\r\n");
#nullable restore
#line (17,13)-(31,13) 1346 "/Views/Person/Detail/_Header.cshtml"
            // Both the chat button and its script are rendered only when ShowStartChat is true.
            if (Model.ShowStartChat)
            {

#line default
#line hidden
#nullable disable

            WriteLiteral("            <div>\r\n                <a class=\"person-detail-start-chat\"");
            // The href is written with zero values, so it starts empty. The script below fills it
            // in after the page loads.
            BeginWriteAttribute("href", " href=\"", 1318, "\"", 1325, 0);
            EndWriteAttribute();
            // The link opens in a browser window named Teams, so repeated clicks reuse that
            // window.
            WriteLiteral(" target=\"Teams\"");
            BeginWriteAttribute("title", " title=\"", 1341, "\"", 1372, 1);
#nullable restore
#line (18,98)-(18,121) 1348 "/Views/Person/Detail/_Header.cshtml"
// The title is the localized StartChat text. Passing isLiteral false makes it HTML-encoded as an
// attribute value.
WriteAttributeValue("", 1349, Mimerex.WebApp.Resources.Localization.StartChat, 1349, 23, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            // The script reads a ticket id from the #TicketDetails_iHdTicketId element if the page
            // has one. With an id it builds origin + AppBase + 'Ticket/' + id as the chat message;
            // without one the message is empty. CreateUrl then builds a Teams chat URL whose users
            // parameter is the person's email.
            WriteLiteral(">\r\n                    <div class=\"icon-ic_fluent_chat_20_regular collapsed-command-fabric\"></div>\r\n                </a>\r\n            </div>\r\n            <script>\r\n            (function () {\r\n                var ticketId = $(\'#TicketDetails_iHdTicketId\').val();\r\n                var ticketUrl = ticketId ? location.origin + AppBase + \'Ticket/\' + ticketId : \'\';\r\n                var url = CreateUrl(\'https://teams.microsoft.com/l/chat/0/0\', { users: \'");
#nullable restore
#line (27,94)-(27,124) 512 "/Views/Person/Detail/_Header.cshtml"
// The email is HTML-encoded by Write and placed inside a single-quoted JavaScript string.
Write(Model.PersonDetail.sPersonEmail);

#line default
#line hidden
#nullable disable

            // The jQuery attr call sets the href on every element with class
            // person-detail-start-chat.
            WriteLiteral("\', message: ticketUrl }, false);\r\n                $(\'.person-detail-start-chat\').attr(\'href\', url);\r\n            })();\r\n            </script>\r\n");
#nullable restore
#line (31,13)-(32,13) 1672 "/Views/Person/Detail/_Header.cshtml"
            }

#line default
#line hidden
#nullable disable

            // Closes the info column and the header container. The warning block that follows sits
            // outside the header.
            WriteLiteral("    </div>\r\n</div>\r\n");
#nullable restore
#line (34,2)-(59,2) 1344 "/Views/Person/Detail/_Header.cshtml"
// The warning bar and its script render when either flag is true. When both are false, only a
// final newline follows.
if (Model.hasAnyUnconfirmedAssets || Model.hasAnyUnconfirmedDocuments)
{

#line default
#line hidden
#nullable disable

            WriteLiteral("            <div");
            // The class is built from two values. For example, a ViewType equal to Tiles gives
            // item-detail__message__padding-tile, and any other value gives
            // item-detail__message__padding-grid. The script below hides both variants inside a
            // modal.
            BeginWriteAttribute("class", " class=\"", 2137, "\"", 2250, 2);
#nullable restore
#line (36,23)-(36,59) 513 "/Views/Person/Detail/_Header.cshtml"
WriteAttributeValue("", 2145, "item-detail__message__padding", 2145, 29, true);

#line default
#line hidden
#nullable disable
#nullable restore
#line (36,59)-(36,100) 514 "/Views/Person/Detail/_Header.cshtml"
// Tiles is cast to int because ViewType is compared as an integer.
WriteAttributeValue("", 2174, Model.ViewType == (int)Mimerex.WebApp.Models.MyAssetDisplayModel.Type.Tiles ? "-tile" : "-grid", 2174, 76, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral(" style=\"padding: 0px\">\r\n                <fluent-message-bar intent=\"warning\">\r\n                    <div slot=\"icon\" class=\"fluent-message-bar__icon--warning\">\r\n                        <div");
            BeginWriteAttribute("class", " class=\"", 2439, "\"", 2482, 2);
            WriteAttributeValue("", 2447, "icon-ic_fluent_", 2447, 15, true);
#nullable restore
#line (38,111)-(38,152) 513 "/Views/Person/Detail/_Header.cshtml"
// Joined with the literal prefix, this yields the icon class icon-ic_fluent_warning_20_filled.
WriteAttributeValue("", 2462, "warning_20_filled", 2462, 20, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral("></div>\r\n                    </div>\r\n            ");
            // The warning text is the content of a mimerex-text element with normal intent. The
            // text is chosen inside the child content delegate.
            __tagHelperExecutionContext = __tagHelperScopeManager.Begin("mimerex-text", global::Microsoft.AspNetCore.Razor.TagHelpers.TagMode.StartTagAndEndTag, "1784749aca01e8de0203724fc558ee4adeba6a896b9242736aca96abc875a99113992", async() => {
                WriteLiteral("\r\n                ");
#nullable restore
#line (41,17)-(41,151) 1348 "/Views/Person/Detail/_Header.cshtml"
// Assets take precedence. If both flags are true, the asset warning is shown and the document
// warning is not.
Write(Model.hasAnyUnconfirmedAssets ? Mimerex.WebApp.Resources.Localization.AssetConfirmationWarning : Mimerex.WebApp.Resources.Localization.DocumentConfirmationWarning);

#line default
#line hidden
#nullable disable
                WriteLiteral("\r\n                                                                   ");
            }
            );
            __Mimerex_WebApp_TagHelpers_Text = CreateTagHelper<global::Mimerex.WebApp.TagHelpers.Text>();
            __tagHelperExecutionContext.Add(__Mimerex_WebApp_TagHelpers_Text);
            // This element sets only the intent. It has no class attribute, unlike the name
            // element.
            __Mimerex_WebApp_TagHelpers_Text.Intent = global::Mimerex.WebApp.TagHelpers.TextIntent.normal;
            __tagHelperExecutionContext.AddTagHelperAttribute("intent", __Mimerex_WebApp_TagHelpers_Text.Intent, global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
            await __tagHelperRunner.RunAsync(__tagHelperExecutionContext);
            if (!__tagHelperExecutionContext.Output.IsContentModified)
            {
                await __tagHelperExecutionContext.SetOutputContentAsync();
            }
            Write(__tagHelperExecutionContext.Output);
            __tagHelperExecutionContext = __tagHelperScopeManager.End();
            // The button calls showAssetCheck, which the script below defines, to open the
            // confirmation window on demand.
            WriteLiteral("\r\n\r\n            <fluent-button size=\"small\" onclick=\"showAssetCheck()\" slot=\"actions\">\r\n                ");
#nullable restore
#line (48,17)-(48,156) 1348 "/Views/Person/Detail/_Header.cshtml"
// The button label follows the same asset-first precedence as the warning text.
Write(Model.hasAnyUnconfirmedAssets ? Mimerex.WebApp.Resources.Localization.ShowAwaitingAssets : Mimerex.WebApp.Resources.Localization.ShowAwaitingDocuments);

#line default
#line hidden
#nullable disable
            // When the document is ready, the script checks whether the header sits inside a modal
            // dialog. If it does, the padding wrappers are hidden; if not, and either flag is
            // true, the confirmation window opens automatically.
            WriteLiteral("\r\n        </fluent-button>\r\n        </fluent-message-bar>\r\n            </div>\r\n            <script>\r\n                $(document).ready(function() {\r\n                    const isModal = isModalDetail();\r\n\r\n                    if (isModal) {\r\n                        $(\'.item-detail__message__padding-tile, .item-detail__message__padding-grid\').hide();\r\n                    }\r\n\r\n                    if((\'");
#nullable restore
#line (60,43)-(60,77) 513 "/Views/Person/Detail/_Header.cshtml"
// bool.ToString gives True or False, and ToLower turns it into true or false so it matches the
// JavaScript literal 'true'. This block renders only when one flag is true, so in practice the
// condition reduces to !isModal.
Write(Model.hasAnyUnconfirmedAssets.ToString().ToLower());

#line default
#line hidden
#nullable disable
            WriteLiteral("\' === \'true\' || \'");
#nullable restore
#line (60,90)-(60,128) 514 "/Views/Person/Detail/_Header.cshtml"
Write(Model.hasAnyUnconfirmedDocuments.ToString().ToLower());

#line default
#line hidden
#nullable disable
            WriteLiteral("\' === \'true\') && !isModal)\r\n                        showAssetCheck();\r\n                });\r\n\r\n                function showAssetCheck(){\r\n                    ShowModalWindow(CreateUrl(\'");
#nullable restore
#line (65,48)-(65,123) 514 "/Views/Person/Detail/_Header.cshtml"
// Url.DefaultAction receives the action name AssetConfirmation and the controller name AssetCheck.
// Its result is passed through CreateUrl into ShowModalWindow.
Write(Url.DefaultAction("AssetConfirmation", "AssetCheck"));

#line default
#line hidden
#nullable disable
            // isModalDetail counts elements with class modal-dialog__content. Any match means the
            // header is inside a modal.
            WriteLiteral("\'));\r\n                }\r\n                function isModalDetail() {\r\n                    return ($(\'.modal-dialog__content\').length > 0);\r\n                }\r\n            </script>\r\n");
#nullable restore
#line (70,1)-(71,1) 1670 "/Views/Person/Detail/_Header.cshtml"
}

#line default
#line hidden
#nullable disable

            WriteLiteral("\r\n");
        }
        #pragma warning restore 1998
    }
}
#pragma warning restore 1591
