/*
 * Renders one entry of a ticket's activity diary as HTML from a dynamic model plus ViewData values
 * supplied by the caller. ExecuteAsync first derives every flag it needs (read state, marks, badge
 * choice, plain-text payload), then writes an outer div whose data attributes carry ids and
 * content hints for client script. A header column holds connector lines and either a portrait
 * partial or a bot avatar. A body column holds the sender, an optional role badge, a relative
 * date, the subject, mark icons, an optional read toggle and an optional notice preview. Tag
 * helpers run through one shared scope manager, opened and closed in strict pairs.
 */
#pragma warning disable 1591

[assembly: global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemAttribute(typeof(AspNetCoreGeneratedDocument.Views_SD_Ticket_Detail__DiaryListItem), @"mvc.1.0.view", @"/Views/SD/Ticket/Detail/_DiaryListItem.cshtml")]
namespace AspNetCoreGeneratedDocument
{
    #line default
    using global::System;
    using global::System.Collections.Generic;
    using global::System.Linq;
    using global::System.Threading.Tasks;
    using global::Microsoft.AspNetCore.Mvc;
    using global::Microsoft.AspNetCore.Mvc.Rendering;
    using global::Microsoft.AspNetCore.Mvc.ViewFeatures;
    #line 5 "D:\DEV\Mimerex\MimerexWebApp\Views\_ViewImports.cshtml"

    #line default
    #line 6 "D:\DEV\Mimerex\MimerexWebApp\Views\_ViewImports.cshtml"
    using Mimerex.WebApp.Infrastructure;

    #line default
    #line 7 "D:\DEV\Mimerex\MimerexWebApp\Views\_ViewImports.cshtml"
    using Mimerex.WebApp.Models;

    #line default
    #line 8 "D:\DEV\Mimerex\MimerexWebApp\Views\_ViewImports.cshtml"
    using Mimerex.WebApp.Models.Common;

    #line default
    #line 9 "D:\DEV\Mimerex\MimerexWebApp\Views\_ViewImports.cshtml"

    #line default
    #line 10 "D:\DEV\Mimerex\MimerexWebApp\Views\_ViewImports.cshtml"
    using Mimerex.WebApp.Models.SD;

    #line default
    #line 11 "D:\DEV\Mimerex\MimerexWebApp\Views\_ViewImports.cshtml"

    #line default
    #line 12 "D:\DEV\Mimerex\MimerexWebApp\Views\_ViewImports.cshtml"
    using Mimerex.WebApp.Models.SD.Ticket;

    #line default
    #line 13 "D:\DEV\Mimerex\MimerexWebApp\Views\_ViewImports.cshtml"

    #line default
    #line 14 "D:\DEV\Mimerex\MimerexWebApp\Views\_ViewImports.cshtml"
    using Mimerex.WebApp.Models.SD.Ticket.Detail;

    #line default
    #line 15 "D:\DEV\Mimerex\MimerexWebApp\Views\_ViewImports.cshtml"

    #line default
    #line 16 "D:\DEV\Mimerex\MimerexWebApp\Views\_ViewImports.cshtml"

    #line default
    #line 17 "D:\DEV\Mimerex\MimerexWebApp\Views\_ViewImports.cshtml"

    #line default
    #line 18 "D:\DEV\Mimerex\MimerexWebApp\Views\_ViewImports.cshtml"

    #line default
    #line 19 "D:\DEV\Mimerex\MimerexWebApp\Views\_ViewImports.cshtml"

    #line default
    #line 20 "D:\DEV\Mimerex\MimerexWebApp\Views\_ViewImports.cshtml"

    #line default
    #line 21 "D:\DEV\Mimerex\MimerexWebApp\Views\_ViewImports.cshtml"

    #line default
    #line 22 "D:\DEV\Mimerex\MimerexWebApp\Views\_ViewImports.cshtml"

    #line default
    #line 23 "D:\DEV\Mimerex\MimerexWebApp\Views\_ViewImports.cshtml"

    #line default
    #line 24 "D:\DEV\Mimerex\MimerexWebApp\Views\_ViewImports.cshtml"

    #line default
    #line 25 "D:\DEV\Mimerex\MimerexWebApp\Views\_ViewImports.cshtml"
    using Microsoft.AspNetCore.Mvc.TagHelpers;

    #line default
    #line 26 "D:\DEV\Mimerex\MimerexWebApp\Views\_ViewImports.cshtml"
    using Mimerex.WebApp.TagHelpers;

    #line default
    #line 27 "D:\DEV\Mimerex\MimerexWebApp\Views\_ViewImports.cshtml"
    using Microsoft.SemanticKernel.ChatCompletion;

    #line default
    #line 28 "D:\DEV\Mimerex\MimerexWebApp\Views\_ViewImports.cshtml"

    #line default
    #line 29 "D:\DEV\Mimerex\MimerexWebApp\Views\_ViewImports.cshtml"

    #line default
    #line 30 "D:\DEV\Mimerex\MimerexWebApp\Views\_ViewImports.cshtml"

    #line default
    #line 31 "D:\DEV\Mimerex\MimerexWebApp\Views\_ViewImports.cshtml"

    #line default
    #line 32 "D:\DEV\Mimerex\MimerexWebApp\Views\_ViewImports.cshtml"

    #line default
    #line 33 "D:\DEV\Mimerex\MimerexWebApp\Views\_ViewImports.cshtml"

    #line default
    #line 34 "D:\DEV\Mimerex\MimerexWebApp\Views\_ViewImports.cshtml"

    #line default
    #line 35 "D:\DEV\Mimerex\MimerexWebApp\Views\_ViewImports.cshtml"

    #line default
    #line 36 "D:\DEV\Mimerex\MimerexWebApp\Views\_ViewImports.cshtml"

    #line default
    #line 37 "D:\DEV\Mimerex\MimerexWebApp\Views\_ViewImports.cshtml"

    #line default
    #line 38 "D:\DEV\Mimerex\MimerexWebApp\Views\_ViewImports.cshtml"

    #line default
    #line 39 "D:\DEV\Mimerex\MimerexWebApp\Views\_ViewImports.cshtml"

    #line default
    #line 40 "D:\DEV\Mimerex\MimerexWebApp\Views\_ViewImports.cshtml"

    #line default
    #line 41 "D:\DEV\Mimerex\MimerexWebApp\Views\_ViewImports.cshtml"

    #line default
    #line 42 "D:\DEV\Mimerex\MimerexWebApp\Views\_ViewImports.cshtml"

    #line default
    #line 43 "D:\DEV\Mimerex\MimerexWebApp\Views\_ViewImports.cshtml"

    #line default
    #line 44 "D:\DEV\Mimerex\MimerexWebApp\Views\_ViewImports.cshtml"

    #line default
    #line 45 "D:\DEV\Mimerex\MimerexWebApp\Views\_ViewImports.cshtml"

    #line default
    #line 46 "D:\DEV\Mimerex\MimerexWebApp\Views\_ViewImports.cshtml"

    #line default
    #line 47 "D:\DEV\Mimerex\MimerexWebApp\Views\_ViewImports.cshtml"

    #line default
    #line 48 "D:\DEV\Mimerex\MimerexWebApp\Views\_ViewImports.cshtml"

    #line default
    #line 49 "D:\DEV\Mimerex\MimerexWebApp\Views\_ViewImports.cshtml"

    #line default
    #line 50 "D:\DEV\Mimerex\MimerexWebApp\Views\_ViewImports.cshtml"

    #line default
    #line 51 "D:\DEV\Mimerex\MimerexWebApp\Views\_ViewImports.cshtml"

    #line default
    #line 52 "D:\DEV\Mimerex\MimerexWebApp\Views\_ViewImports.cshtml"

    #line default
    #line 53 "D:\DEV\Mimerex\MimerexWebApp\Views\_ViewImports.cshtml"

    #line default
    #line 3 "D:\DEV\Mimerex\MimerexWebApp\Views\SD\Ticket\Detail\_DiaryListItem.cshtml"
    using Mimerex.WebApp.Resources;

    #line default
    #line 4 "D:\DEV\Mimerex\MimerexWebApp\Views\SD\Ticket\Detail\_DiaryListItem.cshtml"

    #line default
    #line 1 "D:\DEV\Mimerex\MimerexWebApp\Views\SD\Ticket\Detail\_DiaryListItem.cshtml"

    #line default
    #line 2 "D:\DEV\Mimerex\MimerexWebApp\Views\SD\Ticket\Detail\_DiaryListItem.cshtml"
    using Mimerex.Global;

    #line default
    #line 3 "D:\DEV\Mimerex\MimerexWebApp\Views\SD\Ticket\Detail\_DiaryListItem.cshtml"
    using Mimerex.WebApp.Models.Common;

    #line default
    #line 4 "D:\DEV\Mimerex\MimerexWebApp\Views\SD\Ticket\Detail\_DiaryListItem.cshtml"
    using System.Collections.Generic;

    #line default
    #line 5 "D:\DEV\Mimerex\MimerexWebApp\Views\SD\Ticket\Detail\_DiaryListItem.cshtml"
    using Azure.Core;

    #line default
    #line 6 "D:\DEV\Mimerex\MimerexWebApp\Views\SD\Ticket\Detail\_DiaryListItem.cshtml"

    #line default
    #line 7 "D:\DEV\Mimerex\MimerexWebApp\Views\SD\Ticket\Detail\_DiaryListItem.cshtml"
    using System.Text.Encodings.Web;

    #line default
    #line 8 "D:\DEV\Mimerex\MimerexWebApp\Views\SD\Ticket\Detail\_DiaryListItem.cshtml"
    using System;

    #line default
    #line hidden
#nullable restore
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorSourceChecksumAttribute(@"Sha256", @"b8f9e7bf16c9a051104767e1f4d9b4ec31d404517f442f6679d3fa24b8120906", @"/Views/SD/Ticket/Detail/_DiaryListItem.cshtml")]
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorSourceChecksumAttribute(@"Sha256", @"3c46c3baf2c536c263d1ec031a7f299845bdb0884230357533b772cc2c138e03", @"/Views/_ViewImports.cshtml")]
    #nullable disable
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemMetadataAttribute("Identifier", "/Views/SD/Ticket/Detail/_DiaryListItem.cshtml")]
    [global::System.Runtime.CompilerServices.CreateNewOnMetadataUpdateAttribute]
    internal sealed class Views_SD_Ticket_Detail__DiaryListItem : global::Microsoft.AspNetCore.Mvc.Razor.RazorPage<dynamic>
    {
        #line hidden
        #pragma warning disable 0169
        /// <summary>
        /// Fixed attribute values are built once per type and reused on every render: the portrait
        /// partial's path and the CSS classes of the three Text helpers.
        /// </summary>
        private static readonly global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute __tagHelperAttribute_0 = new global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute("name", "~/Views/Shared/_Portrait.cshtml", global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
        private static readonly global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute __tagHelperAttribute_1 = new global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute("class", "act-diary__list__act-body__sender", global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
        private static readonly global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute __tagHelperAttribute_2 = new global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute("class", "act-diary__list__act-body__subject", global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
        private static readonly global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute __tagHelperAttribute_3 = new global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute("class", "act-diary__list__act-body__preview", global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
        #pragma warning restore 0169
        /// <summary>
        /// Holds the context of the tag helper being rendered now; each Begin on the scope manager
        /// replaces it, and the matching End restores the outer one.
        /// </summary>
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperExecutionContext __tagHelperExecutionContext;
        /// <summary>
        /// One runner per page instance executes every tag helper context this page opens.
        /// </summary>
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperRunner __tagHelperRunner = new global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperRunner();
        private string __tagHelperStringValueBuffer;
        /// <summary>
        /// Backing field for the lazily built scope manager; it stays null until the first tag
        /// helper is rendered.
        /// </summary>
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperScopeManager __backed__tagHelperScopeManager = null;
        /// <summary>
        /// Created on first use and wired to the page's writing-scope methods, so child content of
        /// tag helpers is buffered instead of going straight to the response.
        /// </summary>
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperScopeManager __tagHelperScopeManager
        {
            get
            {
                // Only the first access builds the manager; later accesses reuse it, so Begin and
                // End calls during one render share a single stack.
                if (__backed__tagHelperScopeManager == null)
                {
                    __backed__tagHelperScopeManager = new global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperScopeManager(StartTagHelperWritingScope, EndTagHelperWritingScope);
                }
                return __backed__tagHelperScopeManager;
            }
        }
        /// <summary>
        /// Reassigned each time the portrait partial is rendered; CreateTagHelper returns the
        /// instance registered with the current context.
        /// </summary>
        private global::Microsoft.AspNetCore.Mvc.TagHelpers.PartialTagHelper __Microsoft_AspNetCore_Mvc_TagHelpers_PartialTagHelper;
        /// <summary>
        /// Reused for all three Text helpers in the body (sender, subject, preview); each use
        /// assigns a fresh instance from CreateTagHelper before setting Truncate, Intent or Class.
        /// </summary>
        private global::Mimerex.WebApp.TagHelpers.Text __Mimerex_WebApp_TagHelpers_Text;
        #pragma warning disable 1998
        /// <summary>
        /// Computes all display flags up front and then writes the markup top to bottom; output
        /// order matches source order, so moving a block moves it in the HTML.
        /// </summary>
        public async override global::System.Threading.Tasks.Task ExecuteAsync()
        {
            WriteLiteral("\r\n");
#nullable restore
#line 12 "D:\DEV\Mimerex\MimerexWebApp\Views\SD\Ticket\Detail\_DiaryListItem.cshtml"
  
    // The model is dynamic, so every member access below is bound at run time; a missing member
    // fails only when that line runs.
    var act = (dynamic)Model;
    // isFirst and isLast must be present as booleans; unboxing a missing key (null) with a bool
    // cast throws NullReferenceException.
    var isFirst = (bool)ViewData["isFirst"];
    var isLast = (bool)ViewData["isLast"];
    // Yields null when the key is missing or holds another type; null is then passed as-is to
    // SolverIdAt.
    var solverHistory = ViewData["solverHistory"] as IEnumerable<TicketSolverHistoryModel>;
    // Stays null when the key is missing or is not an int.
    var currentSolverId = ViewData["currentSolverId"] as int?;
    // A missing or null hasAttachments entry means no attachment icon.
    bool hasAttachments = (bool?)ViewData["hasAttachments"] ?? false;

    // The kind id is required; a null value makes this cast throw.
    var actKindId = (int)act.liActKindId;
    // Either the act id or the approval item id may be null; later checks treat "both null" as an
    // entry that cannot be marked read or unread.
    var actId = (int?)act.iActId;
    var hdTicketApprovalItemId = (int?)act.liActHdTicketApprovalItemId;
    // A null HasHtml counts as true, so plain text is only used when the model explicitly says
    // false.
    var hasHtml = (bool?)act.HasHtml ?? true;
    // Plain text is taken from mActNotice only when HasHtml is false and at least one of the two
    // ids exists; for example, HasHtml false, iActId null and an approval item id of 7 gives the
    // raw notice, while HasHtml true always gives null.
    var plainText = hasHtml ? null : (string?)(((int?)actId ?? (int?)hdTicketApprovalItemId) != null ? act.mActNotice : null);
    // A null notice becomes an empty string before StringLib.ReplaceWhitespaces; the result, not
    // the raw notice, decides later whether a preview is rendered.
    var actNotice = StringLib.ReplaceWhitespaces((string)act.mActNotice ?? "");
    // Mark value 1 sets isImportant and value 2 sets isResolution; a null mark sets neither, so
    // both mark icons stay hidden.
    bool isImportant = ((int?)act.ActMarkId) == 1;
    bool isResolution = ((int?)act.ActMarkId) == 2;
    // The toggle is offered only when the kind is not 11, the sender is not the signed-in person
    // and at least one id exists; for example, kind 1 from another person with iActId 42
    // qualifies, while the same act sent by the current person does not.
    bool canToggleRead = actKindId != 11 && !(act.liActFromPersonId == PersonPrincipal.CurrentPersonId) && (actId != null || hdTicketApprovalItemId != null);
    // Unread is only meaningful for toggleable entries; a positive PersonEventDisplayed counts as
    // read.
    bool isUnread = canToggleRead && !(act.PersonEventDisplayed > 0);
    // The pattern matches the boxed kind value against the listed constants; kind 1 is not among
    // them.
    bool isSupportedActivityKind = Model.liActKindId is 2 or 3 or 4 or 5 or 6 or 8 or 10;
    var fromPersonId = (int?)act.liActFromPersonId;
    // Compares the sender with the solver id that SolverIdAt returns for the act's timestamp,
    // given the history and the current solver; a null sender always gives false.
    bool isFromSolverAtActTime = fromPersonId != null && fromPersonId == TicketSolverHistoryModel.SolverIdAt(solverHistory, (DateTime)act.dAct, currentSolverId);

#line default
#line hidden
#nullable disable
            // Outer container of the entry; its data attributes are the values client script reads
            // for this act.
            WriteLiteral("<div");
            // The last argument is the number of value parts that follow before EndWriteAttribute;
            // adding or removing a part requires updating it.
            BeginWriteAttribute("class", " class=\"", 1953, "\"", 2031, 2);
            WriteAttributeValue("", 1961, "act-diary__list__act", 1961, 20, true);
#nullable restore
#line 31 "D:\DEV\Mimerex\MimerexWebApp\Views\SD\Ticket\Detail\_DiaryListItem.cshtml"
// Appends the unread modifier class only for unread, toggleable entries; otherwise an empty part
// is written.
WriteAttributeValue(" ", 1981, (isUnread ? "act-diary__list__act--unread" : ""), 1982, 49, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral(" data-act-id=\"");
#nullable restore
#line 32 "D:\DEV\Mimerex\MimerexWebApp\Views\SD\Ticket\Detail\_DiaryListItem.cshtml"
                                                                                                     // Writes 0 when the act has no id, so the attribute
                                                                                                     // always holds a number.
                                                                                                     Write(actId ?? 0);

#line default
#line hidden
#nullable disable
            WriteLiteral("\" data-approval-item-id=\"");
#nullable restore
#line 32 "D:\DEV\Mimerex\MimerexWebApp\Views\SD\Ticket\Detail\_DiaryListItem.cshtml"
                                                                                                                                                          // Same rule for the approval item id: null becomes
                                                                                                                                                          // 0.
                                                                                                                                                          Write(hdTicketApprovalItemId ?? 0);

#line default
#line hidden
#nullable disable
            WriteLiteral("\" data-has-html=\"");
#nullable restore
#line 32 "D:\DEV\Mimerex\MimerexWebApp\Views\SD\Ticket\Detail\_DiaryListItem.cshtml"
                                                                                                                                                                                             // Emits 1 or 0 so the attribute never holds a bool's
                                                                                                                                                                                             // text form.
                                                                                                                                                                                             Write(hasHtml ? 1 : 0);

#line default
#line hidden
#nullable disable
            WriteLiteral("\" data-plain-text=\"");
#nullable restore
#line 32 "D:\DEV\Mimerex\MimerexWebApp\Views\SD\Ticket\Detail\_DiaryListItem.cshtml"
                                                                                                                                                                                                                                                        // Razor HTML-encodes the notice text here; a null
                                                                                                                                                                                                                                                        // value writes nothing, leaving an empty attribute.
                                                                                                                                                                                                                                                        Write(plainText);

#line default
#line hidden
#nullable disable
            WriteLiteral("\">\r\n    <div class=\"act-diary__list__act-header\">\r\n        <span");
            // Upper connector line; three value parts, the last one conditional.
            BeginWriteAttribute("class", " class=\"", 2234, "\"", 2376, 3);
            WriteAttributeValue("", 2242, "act-diary__list__act-header__line", 2242, 33, true);
            WriteAttributeValue(" ", 2275, "act-diary__list__act-header__line--top", 2276, 39, true);
#nullable restore
#line 35 "D:\DEV\Mimerex\MimerexWebApp\Views\SD\Ticket\Detail\_DiaryListItem.cshtml"
// The first entry in the list hides the line above its portrait.
WriteAttributeValue(" ", 2314, (isFirst ? "act-diary__list__act-header__line--hidden" : ""), 2315, 61, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral("></span>\r\n        <span class=\"act-diary__list__act-header__portrait\"");
            // The sender's display name doubles as a tooltip on the portrait area.
            BeginWriteAttribute("title", " title=\"", 2446, "\"", 2467, 1);
#nullable restore
#line 36 "D:\DEV\Mimerex\MimerexWebApp\Views\SD\Ticket\Detail\_DiaryListItem.cshtml"
WriteAttributeValue("", 2454, act.sActFrom, 2454, 13, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral(">\r\n");
#nullable restore
#line 37 "D:\DEV\Mimerex\MimerexWebApp\Views\SD\Ticket\Detail\_DiaryListItem.cshtml"
            
#line default
#line hidden
#nullable disable
#nullable restore
#line 37 "D:\DEV\Mimerex\MimerexWebApp\Views\SD\Ticket\Detail\_DiaryListItem.cshtml"
             // A known sender gets the portrait partial; a null sender id falls through to the bot
             // avatar instead.
             if (act.liActFromPersonId != null)
            {

#line default
#line hidden
#nullable disable
            WriteLiteral("                ");
            // Opens a self-closing partial tag helper scope; it must be closed by the End call
            // below before any other helper starts.
            __tagHelperExecutionContext = __tagHelperScopeManager.Begin("partial", global::Microsoft.AspNetCore.Razor.TagHelpers.TagMode.SelfClosing, "b8f9e7bf16c9a051104767e1f4d9b4ec31d404517f442f6679d3fa24b812090611178", async() => {
            }
            );
            __Microsoft_AspNetCore_Mvc_TagHelpers_PartialTagHelper = CreateTagHelper<global::Microsoft.AspNetCore.Mvc.TagHelpers.PartialTagHelper>();
            __tagHelperExecutionContext.Add(__Microsoft_AspNetCore_Mvc_TagHelpers_PartialTagHelper);
            // Points the partial helper at the portrait view path held in the static attribute.
            __Microsoft_AspNetCore_Mvc_TagHelpers_PartialTagHelper.Name = (string)__tagHelperAttribute_0.Value;
            __tagHelperExecutionContext.AddTagHelperAttribute(__tagHelperAttribute_0);
#nullable restore
#line 39 "D:\DEV\Mimerex\MimerexWebApp\Views\SD\Ticket\Detail\_DiaryListItem.cshtml"
// The portrait shows an image only when PersonPortraitHash is non-empty; size S, the act id and
// the directory object id are passed, and opensDetail false keeps it from opening a detail view.
__Microsoft_AspNetCore_Mvc_TagHelpers_PartialTagHelper.Model = new PortraitModel(act.sActFrom, !string.IsNullOrEmpty(act.PersonPortraitHash), act.liActFromPersonId, PortraitModel.PortraitSizeEnum.S, actId: act.iActId, userAzureObjectId: act.AzureAdObjectId, opensDetail: false);

#line default
#line hidden
#nullable disable
            __tagHelperExecutionContext.AddTagHelperAttribute("model", __Microsoft_AspNetCore_Mvc_TagHelpers_PartialTagHelper.Model, global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
            // Runs the partial helper, which renders the portrait view into the output.
            await __tagHelperRunner.RunAsync(__tagHelperExecutionContext);
            // When the helper left content untouched, the (empty) child content is rendered to
            // fill it.
            if (!__tagHelperExecutionContext.Output.IsContentModified)
            {
                await __tagHelperExecutionContext.SetOutputContentAsync();
            }
            Write(__tagHelperExecutionContext.Output);
            // Closing the scope pops the context so the next helper starts from the outer level.
            __tagHelperExecutionContext = __tagHelperScopeManager.End();
            WriteLiteral("\r\n");
#nullable restore
#line 40 "D:\DEV\Mimerex\MimerexWebApp\Views\SD\Ticket\Detail\_DiaryListItem.cshtml"
            }
            else
            {

#line default
#line hidden
#nullable disable
            // Fallback avatar with a bot icon for entries without a sender person id.
            WriteLiteral("                <fluent-avatar shape=\"circular\" size=\"28\" class=\"mimerex-avatar\">\r\n                    <div class=\"icon-ic_fluent_bot_20_regular mimerex-avatar-icon\"></div>\r\n                </fluent-avatar>\r\n");
#nullable restore
#line 44 "D:\DEV\Mimerex\MimerexWebApp\Views\SD\Ticket\Detail\_DiaryListItem.cshtml"
            }

#line default
#line hidden
#nullable disable
            WriteLiteral("        </span>\r\n        <span");
            // Lower connector line, built the same way as the upper one.
            BeginWriteAttribute("class", " class=\"", 3185, "\"", 3329, 3);
            WriteAttributeValue("", 3193, "act-diary__list__act-header__line", 3193, 33, true);
            WriteAttributeValue(" ", 3226, "act-diary__list__act-header__line--bottom", 3227, 42, true);
#nullable restore
#line 46 "D:\DEV\Mimerex\MimerexWebApp\Views\SD\Ticket\Detail\_DiaryListItem.cshtml"
// The last entry in the list hides the line below its portrait.
WriteAttributeValue(" ", 3268, (isLast ? "act-diary__list__act-header__line--hidden" : ""), 3269, 60, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral("></span>\r\n    </div>\r\n    <div class=\"act-diary__list__act-body\">\r\n        <div class=\"act-diary__list__act-body__sender-row\">\r\n            ");
            // Sender name wrapped in a Text helper with truncation; the lambda renders the name as
            // the helper's child content.
            __tagHelperExecutionContext = __tagHelperScopeManager.Begin("mimerex-text", global::Microsoft.AspNetCore.Razor.TagHelpers.TagMode.StartTagAndEndTag, "b8f9e7bf16c9a051104767e1f4d9b4ec31d404517f442f6679d3fa24b812090614951", async() => {
#nullable restore
#line 49 "D:\DEV\Mimerex\MimerexWebApp\Views\SD\Ticket\Detail\_DiaryListItem.cshtml"
                Write(act.sActFrom);

#line default
#line hidden
#nullable disable
            }
            );
            __Mimerex_WebApp_TagHelpers_Text = CreateTagHelper<global::Mimerex.WebApp.TagHelpers.Text>();
            __tagHelperExecutionContext.Add(__Mimerex_WebApp_TagHelpers_Text);
            // Truncate is also recorded as a minimized attribute, so it appears as a bare
            // "truncate" attribute.
            __Mimerex_WebApp_TagHelpers_Text.Truncate = true;
            __tagHelperExecutionContext.AddTagHelperAttribute("truncate", __Mimerex_WebApp_TagHelpers_Text.Truncate, global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.Minimized);
            __Mimerex_WebApp_TagHelpers_Text.Class = (string)__tagHelperAttribute_1.Value;
            __tagHelperExecutionContext.AddTagHelperAttribute(__tagHelperAttribute_1);
            await __tagHelperRunner.RunAsync(__tagHelperExecutionContext);
            if (!__tagHelperExecutionContext.Output.IsContentModified)
            {
                await __tagHelperExecutionContext.SetOutputContentAsync();
            }
            Write(__tagHelperExecutionContext.Output);
            __tagHelperExecutionContext = __tagHelperScopeManager.End();
            WriteLiteral("\r\n");
#nullable restore
#line 50 "D:\DEV\Mimerex\MimerexWebApp\Views\SD\Ticket\Detail\_DiaryListItem.cshtml"
            // Only one role badge is written: the first matching branch wins, and an entry
            // matching none gets no badge. For example, a kind 1 act from the ticket's requester
            // that is not the starting act and has UserRead true gets the Requester badge.
            if (Model.iActId == Model.liHdTicketStartingActId)
            {

#line default
#line hidden
#nullable disable
            // Starting act of the ticket: informative badge with the InitialAct text.
            WriteLiteral("                <fluent-badge size=\"small\" appearance=\"tint\" color=\"informative\" class=\"act-diary__list__act-body__role\">");
#nullable restore
#line 51 "D:\DEV\Mimerex\MimerexWebApp\Views\SD\Ticket\Detail\_DiaryListItem.cshtml"
                                                                                                                                                                                                                                                                                               Write(Localization.InitialAct);

#line default
#line hidden
#nullable disable
            WriteLiteral("</fluent-badge>\r\n");
#nullable restore
#line 52 "D:\DEV\Mimerex\MimerexWebApp\Views\SD\Ticket\Detail\_DiaryListItem.cshtml"
            }
            else if (!Model.UserRead && isSupportedActivityKind)
            {

#line default
#line hidden
#nullable disable
            // Reached when UserRead is false and the kind is in the supported set; writes a
            // warning badge with the InternalNote text.
            WriteLiteral("                <fluent-badge size=\"small\" appearance=\"tint\" color=\"warning\" class=\"act-diary__list__act-body__role\">");
#nullable restore
#line 53 "D:\DEV\Mimerex\MimerexWebApp\Views\SD\Ticket\Detail\_DiaryListItem.cshtml"
                                                                                                                                                                                                                                                                                                Write(Localization.InternalNote);

#line default
#line hidden
#nullable disable
            WriteLiteral("</fluent-badge>\r\n");
#nullable restore
#line 54 "D:\DEV\Mimerex\MimerexWebApp\Views\SD\Ticket\Detail\_DiaryListItem.cshtml"
            }
            else if (isFromSolverAtActTime && Model.liActKindId == 1)
            {

#line default
#line hidden
#nullable disable
            // Reached only for kind 1 acts sent by the person who was solver at the act's time.
            WriteLiteral("                <fluent-badge size=\"small\" appearance=\"tint\" color=\"success\" class=\"act-diary__list__act-body__role\">");
#nullable restore
#line 55 "D:\DEV\Mimerex\MimerexWebApp\Views\SD\Ticket\Detail\_DiaryListItem.cshtml"
                                                                                                                                                                                                                                                                                           Write(Localization.Solver);

#line default
#line hidden
#nullable disable
            WriteLiteral("</fluent-badge>\r\n");
#nullable restore
#line 56 "D:\DEV\Mimerex\MimerexWebApp\Views\SD\Ticket\Detail\_DiaryListItem.cshtml"
            }
            else if (Model.liActFromPersonId == Model.liHdTicketUserPersonId && Model.liActKindId == 1)
            {

#line default
#line hidden
#nullable disable
            // Reached for kind 1 acts whose sender is the ticket's user person and that matched
            // none of the branches above.
            WriteLiteral("                <fluent-badge size=\"small\" appearance=\"tint\" color=\"subtle\" class=\"act-diary__list__act-body__role\">");
#nullable restore
#line 57 "D:\DEV\Mimerex\MimerexWebApp\Views\SD\Ticket\Detail\_DiaryListItem.cshtml"
                                                                                                                                                                                                                                                                                  Write(Localization.Requester);

#line default
#line hidden
#nullable disable
            WriteLiteral("</fluent-badge>\r\n");
#nullable restore
#line 58 "D:\DEV\Mimerex\MimerexWebApp\Views\SD\Ticket\Detail\_DiaryListItem.cshtml"
            }

#line default
#line hidden
#nullable disable
            WriteLiteral("            <mimerex-date-display class=\"act-diary__list__act-body__date\"");
            BeginWriteAttribute("datetime", " datetime=\"", 4691, "\"", 4739, 1);
#nullable restore
#line 59 "D:\DEV\Mimerex\MimerexWebApp\Views\SD\Ticket\Detail\_DiaryListItem.cshtml"
// The "s" format gives a sortable local timestamp without an offset, for example
// 2024-03-05T14:07:09 style text; a null dAct makes the cast throw. The element is set to relative
// mode.
WriteAttributeValue("", 4702, ((DateTime)act.dAct).ToString("s"), 4702, 37, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral(" mode=\"relative\"></mimerex-date-display>\r\n        </div>\r\n        <div class=\"act-diary__list__act-body__subject-row\">\r\n            ");
            // Subject line in a small, truncated Text helper.
            __tagHelperExecutionContext = __tagHelperScopeManager.Begin("mimerex-text", global::Microsoft.AspNetCore.Razor.TagHelpers.TagMode.StartTagAndEndTag, "b8f9e7bf16c9a051104767e1f4d9b4ec31d404517f442f6679d3fa24b812090620137", async() => {
#nullable restore
#line 62 "D:\DEV\Mimerex\MimerexWebApp\Views\SD\Ticket\Detail\_DiaryListItem.cshtml"
                Write(act.sAct);

#line default
#line hidden
#nullable disable
            }
            );
            __Mimerex_WebApp_TagHelpers_Text = CreateTagHelper<global::Mimerex.WebApp.TagHelpers.Text>();
            __tagHelperExecutionContext.Add(__Mimerex_WebApp_TagHelpers_Text);
            __Mimerex_WebApp_TagHelpers_Text.Intent = global::Mimerex.WebApp.TagHelpers.TextIntent.small;
            __tagHelperExecutionContext.AddTagHelperAttribute("intent", __Mimerex_WebApp_TagHelpers_Text.Intent, global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
            __Mimerex_WebApp_TagHelpers_Text.Truncate = true;
            __tagHelperExecutionContext.AddTagHelperAttribute("truncate", __Mimerex_WebApp_TagHelpers_Text.Truncate, global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.Minimized);
            __Mimerex_WebApp_TagHelpers_Text.Class = (string)__tagHelperAttribute_2.Value;
            __tagHelperExecutionContext.AddTagHelperAttribute(__tagHelperAttribute_2);
            await __tagHelperRunner.RunAsync(__tagHelperExecutionContext);
            if (!__tagHelperExecutionContext.Output.IsContentModified)
            {
                await __tagHelperExecutionContext.SetOutputContentAsync();
            }
            Write(__tagHelperExecutionContext.Output);
            __tagHelperExecutionContext = __tagHelperScopeManager.End();
            WriteLiteral("\r\n");
#nullable restore
#line 63 "D:\DEV\Mimerex\MimerexWebApp\Views\SD\Ticket\Detail\_DiaryListItem.cshtml"
            // The attachment icon is omitted entirely when the flag is false.
            if (hasAttachments)
            {

#line default
#line hidden
#nullable disable
            WriteLiteral("                <div");
            BeginWriteAttribute("class", " class=\"", 5042, "\"", 5166, 4);
            // The icon class is written as a fixed prefix plus a suffix part; together they form
            // one class name because the suffix has no leading space.
            WriteAttributeValue("", 5050, "icon-ic_fluent_", 5050, 15, true);
            WriteAttributeValue("", 5065, "attach_20_regular", 5065, 25, false);
            WriteAttributeValue(" ", 5090, "act-diary__list__act-body__mark", 5091, 32, true);
            WriteAttributeValue(" ", 5122, "act-diary__list__act-body__mark--attachment", 5123, 44, true);
            EndWriteAttribute();
            BeginWriteAttribute("title", " title=\"", 5167, "\"", 5200, 1);
#nullable restore
#line 64 "D:\DEV\Mimerex\MimerexWebApp\Views\SD\Ticket\Detail\_DiaryListItem.cshtml"
WriteAttributeValue("", 5175, Localization.Attachments, 5175, 25, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral("></div>\r\n");
#nullable restore
#line 65 "D:\DEV\Mimerex\MimerexWebApp\Views\SD\Ticket\Detail\_DiaryListItem.cshtml"
            }

#line default
#line hidden
#nullable disable
            WriteLiteral("            <div");
            // The important and resolution icons are always written; when a mark is absent they
            // only receive the hidden modifier class.
            BeginWriteAttribute("class", " class=\"", 5241, "\"", 5431, 5);
            WriteAttributeValue("", 5249, "icon-ic_fluent_", 5249, 15, true);
            WriteAttributeValue("", 5264, "flag_20_filled", 5264, 28, false);
            WriteAttributeValue(" ", 5292, "act-diary__list__act-body__mark", 5293, 32, true);
            WriteAttributeValue(" ", 5324, "act-diary__list__act-body__mark--important", 5325, 43, true);
#nullable restore
#line 67 "D:\DEV\Mimerex\MimerexWebApp\Views\SD\Ticket\Detail\_DiaryListItem.cshtml"
// An empty part is written when important, so the icon stays visible.
WriteAttributeValue(" ", 5367, (isImportant ? "" : "act-diary__list__act-body__mark--hidden"), 5368, 63, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            BeginWriteAttribute("title", " title=\"", 5432, "\"", 5464, 1);
#nullable restore
#line 67 "D:\DEV\Mimerex\MimerexWebApp\Views\SD\Ticket\Detail\_DiaryListItem.cshtml"
// Tooltip text for the important mark.
WriteAttributeValue("", 5440, Localization.Important2, 5440, 24, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral("></div>\r\n            <div");
            BeginWriteAttribute("class", " class=\"", 5490, "\"", 5677, 5);
            WriteAttributeValue("", 5498, "icon-ic_fluent_", 5498, 15, true);
            WriteAttributeValue("", 5513, "checkmark_20_filled", 5513, 23, false);
            WriteAttributeValue(" ", 5536, "act-diary__list__act-body__mark", 5537, 32, true);
            WriteAttributeValue(" ", 5568, "act-diary__list__act-body__mark--resolution", 5569, 44, true);
#nullable restore
#line 68 "D:\DEV\Mimerex\MimerexWebApp\Views\SD\Ticket\Detail\_DiaryListItem.cshtml"
// Same visibility rule for the resolution mark, driven by mark value 2.
WriteAttributeValue(" ", 5612, (isResolution ? "" : "act-diary__list__act-body__mark--hidden"), 5613, 64, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            BeginWriteAttribute("title", " title=\"", 5678, "\"", 5715, 1);
#nullable restore
#line 68 "D:\DEV\Mimerex\MimerexWebApp\Views\SD\Ticket\Detail\_DiaryListItem.cshtml"
// Tooltip text for the resolution mark.
WriteAttributeValue("", 5686, Localization.RequestSolution, 5686, 29, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral("></div>\r\n");
#nullable restore
#line 69 "D:\DEV\Mimerex\MimerexWebApp\Views\SD\Ticket\Detail\_DiaryListItem.cshtml"
            // The read toggle exists only for entries that passed the canToggleRead rule.
            if (canToggleRead)
            {

#line default
#line hidden
#nullable disable
            WriteLiteral("                <button type=\"button\" class=\"act-diary__list__act-body__read-toggle\" data-role=\"diary-read-toggle\"");
            BeginWriteAttribute("title", " title=\"", 5887, "\"", 5960, 1);
#nullable restore
#line 70 "D:\DEV\Mimerex\MimerexWebApp\Views\SD\Ticket\Detail\_DiaryListItem.cshtml"
// The tooltip shows the action that applies now: "mark as read" for unread entries, otherwise
// "mark as unread".
WriteAttributeValue("", 5895, (isUnread == true ? Localization.MarkAsRead : Localization.MarkAsUnRead), 5895, 65, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            // Both tooltip texts are also written as data attributes, so the button carries the
            // label for either state.
            WriteLiteral(" data-title-read=\"");
#nullable restore
#line 70 "D:\DEV\Mimerex\MimerexWebApp\Views\SD\Ticket\Detail\_DiaryListItem.cshtml"
                                                                                                                                                                         Write(Localization.MarkAsRead);

#line default
#line hidden
#nullable disable
            WriteLiteral("\" data-title-unread=\"");
#nullable restore
#line 70 "D:\DEV\Mimerex\MimerexWebApp\Views\SD\Ticket\Detail\_DiaryListItem.cshtml"
                                                                                                                                                                                                     Write(Localization.MarkAsUnRead);

#line default
#line hidden
#nullable disable
            WriteLiteral("\">\r\n                    <span class=\"act-diary__list__act-body__read-toggle__bar\"></span>\r\n                </button>\r\n");
#nullable restore
#line 72 "D:\DEV\Mimerex\MimerexWebApp\Views\SD\Ticket\Detail\_DiaryListItem.cshtml"
            }

#line default
#line hidden
#nullable disable
            WriteLiteral("        </div>\r\n");
#nullable restore
#line 74 "D:\DEV\Mimerex\MimerexWebApp\Views\SD\Ticket\Detail\_DiaryListItem.cshtml"
        // The preview block is skipped when the normalized notice is empty, including a null
        // notice.
        if (!string.IsNullOrEmpty(actNotice))
        {

#line default
#line hidden
#nullable disable
            WriteLiteral("            ");
            // Preview wrapper: a small, truncated Text helper whose child content is the notice
            // rendered by a display template.
            __tagHelperExecutionContext = __tagHelperScopeManager.Begin("mimerex-text", global::Microsoft.AspNetCore.Razor.TagHelpers.TagMode.StartTagAndEndTag, "b8f9e7bf16c9a051104767e1f4d9b4ec31d404517f442f6679d3fa24b812090628568", async() => {
                WriteLiteral("\r\n                ");
#nullable restore
#line 76 "D:\DEV\Mimerex\MimerexWebApp\Views\SD\Ticket\Detail\_DiaryListItem.cshtml"
           // Renders actNotice with the ActContent display template and passes isPreview true as
           // additional view data.
           Write(Html.DisplayFor(m => actNotice, "ActContent", new { isPreview = true }));

#line default
#line hidden
#nullable disable
                WriteLiteral("\r\n            ");
            }
            );
            __Mimerex_WebApp_TagHelpers_Text = CreateTagHelper<global::Mimerex.WebApp.TagHelpers.Text>();
            __tagHelperExecutionContext.Add(__Mimerex_WebApp_TagHelpers_Text);
            __Mimerex_WebApp_TagHelpers_Text.Intent = global::Mimerex.WebApp.TagHelpers.TextIntent.small;
            __tagHelperExecutionContext.AddTagHelperAttribute("intent", __Mimerex_WebApp_TagHelpers_Text.Intent, global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
            __Mimerex_WebApp_TagHelpers_Text.Truncate = true;
            __tagHelperExecutionContext.AddTagHelperAttribute("truncate", __Mimerex_WebApp_TagHelpers_Text.Truncate, global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.Minimized);
            // Applies the preview CSS class from the static attribute.
            __Mimerex_WebApp_TagHelpers_Text.Class = (string)__tagHelperAttribute_3.Value;
            __tagHelperExecutionContext.AddTagHelperAttribute(__tagHelperAttribute_3);
            await __tagHelperRunner.RunAsync(__tagHelperExecutionContext);
            if (!__tagHelperExecutionContext.Output.IsContentModified)
            {
                await __tagHelperExecutionContext.SetOutputContentAsync();
            }
            // Writes the helper's final output, then closes its scope.
            Write(__tagHelperExecutionContext.Output);
            __tagHelperExecutionContext = __tagHelperScopeManager.End();
            WriteLiteral("\r\n");
#nullable restore
#line 77 "D:\DEV\Mimerex\MimerexWebApp\Views\SD\Ticket\Detail\_DiaryListItem.cshtml"
        }

#line default
#line hidden
#nullable disable
            // Closes the body column and the outer entry container.
            WriteLiteral("    </div>\r\n</div>\r\n");
        }
        #pragma warning restore 1998
        /// <summary>
        /// Set by the Razor page activator when the view is created; the default value only
        /// satisfies nullable analysis.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.ViewFeatures.IModelExpressionProvider ModelExpressionProvider { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.IUrlHelper Url { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.IViewComponentHelper Component { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.Rendering.IJsonHelper Json { get; private set; } = default!;
        /// <summary>
        /// The HTML helper used by DisplayFor above; it is injected before ExecuteAsync runs.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.Rendering.IHtmlHelper<dynamic> Html { get; private set; } = default!;
    }
}
#pragma warning restore 1591
