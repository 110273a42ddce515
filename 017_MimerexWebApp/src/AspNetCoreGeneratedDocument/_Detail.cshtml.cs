/*
 * Renders the detail panel for one group (role) from a GroupDetailModel as HTML. ExecuteAsync
 * first derives edit URLs, permission flags and six filtered lists of right sections from the
 * model, then writes markup from top to bottom. Fixed sections cover the header, name,
 * description, members and membership; further sections depend on ActivationHelper flags and on
 * GroupDetailModel.PermissionToDataQueries. Portrait and collapse partials run through the shared
 * execution context, runner and scope manager in a Begin, run, write, End order. Lists are capped,
 * and members, requesters, role sections, nodes and data queries add an ellipsis row when the list
 * is longer than its cap.
 */
#pragma warning disable 1591

[assembly: global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemAttribute(typeof(AspNetCoreGeneratedDocument.Views_Group__Detail), @"mvc.1.0.view", @"/Views/Group/_Detail.cshtml")]
namespace AspNetCoreGeneratedDocument
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using Microsoft.AspNetCore.Mvc;
    using Microsoft.AspNetCore.Mvc.Localization;
    using Microsoft.AspNetCore.Mvc.Rendering;
    using Microsoft.AspNetCore.Mvc.ViewFeatures;
    using Microsoft.Extensions.Localization;
    using Mimerex.WebApp;
    using Mimerex.WebApp.Models;
    using Mimerex.WebApp.Infrastructure;
    using Mimerex.WebApp.Resources;
    /// <summary>
    /// SHA-256 checksums of this view and of the _ViewImports file it depends on, which the Razor
    /// runtime can compare against the current .cshtml sources.
    /// </summary>
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorSourceChecksumAttribute(@"Sha256", @"a8064e44ea475eead1bb4e206e7bd9e52ea4dad1635e25e508d745dd41383460", @"/Views/Group/_Detail.cshtml")]
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorSourceChecksumAttribute(@"Sha256", @"3c46c3baf2c536c263d1ec031a7f299845bdb0884230357533b772cc2c138e03", @"/Views/_ViewImports.cshtml")]
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemMetadataAttribute("Identifier", "/Views/Group/_Detail.cshtml")]
    [global::System.Runtime.CompilerServices.CreateNewOnMetadataUpdateAttribute]
    internal sealed class Views_Group__Detail : global::Microsoft.AspNetCore.Mvc.Razor.RazorPage<Mimerex.WebApp.Models.GroupDetailModel>
    {
        /// <summary>
        /// Static name attribute for the portrait partial. It is shared by the header avatar and by
        /// each member row, so one instance serves every render. Its Value is cast to string and
        /// assigned to PartialTagHelper.Name before each portrait is run.
        /// </summary>
        private static readonly global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute __tagHelperAttribute_0 = new global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute("name", "~/Views/Shared/_Portrait.cshtml", global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
        /// <summary>
        /// Static name attribute for the _CollapseExpand partial, which is used once in the
        /// description block together with the "#ServiceDescExpanded" model.
        /// </summary>
        private static readonly global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute __tagHelperAttribute_1 = new global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute("name", "_CollapseExpand", global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
        #line hidden
        #pragma warning disable 0169
        private string __tagHelperStringValueBuffer;
        #pragma warning restore 0169
        /// <summary>
        /// Context of the tag helper element that is currently executing. Each Begin replaces it
        /// and each matching End sets it to the value End returns, so it is valid only between
        /// those two calls.
        /// </summary>
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperExecutionContext __tagHelperExecutionContext;
        /// <summary>
        /// One runner per page instance. It executes the tag helpers added to the current context
        /// when RunAsync is awaited.
        /// </summary>
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperRunner __tagHelperRunner = new global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperRunner();
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperScopeManager __backed__tagHelperScopeManager = null;
        /// <summary>
        /// Created lazily on first access because its two delegates, StartTagHelperWritingScope and
        /// EndTagHelperWritingScope, are instance methods of this page. Later accesses return the
        /// same manager, so Begin and End calls nest on one stack.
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
        /// Holds the partial helper for the element being rendered. Each partial invocation
        /// replaces it with a fresh instance from CreateTagHelper, so Name, Model and ViewData
        /// never carry over from the previous partial.
        /// </summary>
        private global::Microsoft.AspNetCore.Mvc.TagHelpers.PartialTagHelper __Microsoft_AspNetCore_Mvc_TagHelpers_PartialTagHelper;
        #line hidden
        #pragma warning disable 1998
        /// <summary>
        /// Single render entry point. Every value it uses comes from Model, the injected Url
        /// helper, PersonPrincipal, ActivationHelper or static resources. All output goes through
        /// WriteLiteral for fixed markup and Write or WriteAttributeValue for values. The method
        /// has no early return, so the final closing div is always written.
        /// </summary>
        public override async Task ExecuteAsync()
        {
            WriteLiteral("\r\n");

WriteLiteral("\r\n");

#line (27,1)-(43,4) "Views/Group/_Detail.cshtml"

            // Every URL is computed once, before any markup is written, and keyed on iRoleId. Edit
            // and Members pass it as route value id, while Membership, RoleRights and RoleSlas
            // pass it as roleId. With iRoleId 7, for example, the Edit action gets id=7 and the
            // Rights controller gets roleId=7.
            string urlEditGeneral = Url.DefaultAction("Edit", "Group", new { id = Model.iRoleId });
            string urlEditMembers = Url.DefaultAction("Members", "Group", new { id = Model.iRoleId });
            string urlEditMembership = Url.DefaultAction("Membership", "Group", new { roleId = Model.iRoleId });
            string urlEditRights = Url.DefaultAction("RoleRights", "Rights", new { roleId = Model.iRoleId });
            string urlEditSla = Url.DefaultAction("RoleSlas", "Slas", new { roleId = Model.iRoleId });
            // personId 0 opens the group's node security.
            string urlEditNodeSecurity = Url.DefaultAction("NodeSecurity", "Node", new { personId = 0, roleId = Model.iRoleId });

            // False when RoleBehaviorId equals 20 or when bRoleEveryone is set. This flag gates
            // only the general edit link and is always combined with canEditGroupsAndMembers; the
            // members link checks canEditGroupsAndMembers alone.
            bool allowEditGeneral = Model.RoleBehaviorId != 20 && !Model.bRoleEveryone;

            // Per-role check on the current person. It decides whether the general and members
            // edit links are written.
            bool canEditGroupsAndMembers = PersonPrincipal.CurrentPerson.CanManipulateWithGroups(Model.iRoleId);
            // Independent of the role: the membership edit link appears for any current person for
            // whom IsAdmin or IsSettingsManager returns true.
            bool canEditGroupMembership = PersonPrincipal.CurrentPerson.IsAdmin() || PersonPrincipal.CurrentPerson.IsSettingsManager();

#line default
#line hidden
#line (44,1)-(45,23) "Views/Group/_Detail.cshtml"
// Deferred LINQ query. It keeps rights that have a non-empty Section and MainSolver set, then
// keeps the first right per Section. Both Count() and Take(3) below re-run the query over
// Model.Rights. For example, main-solver rights on sections A, A, B, C and D produce four items:
// the title shows (4), A, B and C are listed, and an ellipsis row follows.
IEnumerable<Mimerex.WebApp.Models.Users.UserRight> operators = Model.Rights.Where(x => !string.IsNullOrEmpty(x.Section) && x.MainSolver).DistinctBy(x => x.Section);

#line default
#line hidden
#line (46,1)-(47,21) "Views/Group/_Detail.cshtml"
// Same filtering as operators, applied to the Solver flag. Rights with a null or empty Section are
// dropped before the DistinctBy step.
IEnumerable<Mimerex.WebApp.Models.Users.UserRight> solvers = Model.Rights.Where(x => !string.IsNullOrEmpty(x.Section) && x.Solver).DistinctBy(x => x.Section);

#line default
#line hidden
#line (48,1)-(49,28) "Views/Group/_Detail.cshtml"
// Same filtering as operators, applied to the ExceptionalSolver flag.
IEnumerable<Mimerex.WebApp.Models.Users.UserRight> exceptionalSolver = Model.Rights.Where(x => !string.IsNullOrEmpty(x.Section) && x.ExceptionalSolver).DistinctBy(x => x.Section);

#line default
#line hidden
#line (50,1)-(51,20) "Views/Group/_Detail.cshtml"
// Same filtering as operators, applied to the Manager flag.
IEnumerable<Mimerex.WebApp.Models.Users.UserRight> managers = Model.Rights.Where(x => !string.IsNullOrEmpty(x.Section) && x.Manager).DistinctBy(x => x.Section);

#line default
#line hidden
#line (52,1)-(53,31) "Views/Group/_Detail.cshtml"
// Same filtering as operators, applied to the TicketReporter flag. The result feeds the
// RequestsReporter subsection.
IEnumerable<Mimerex.WebApp.Models.Users.UserRight> requestReporters = Model.Rights.Where(x => !string.IsNullOrEmpty(x.Section) && x.TicketReporter).DistinctBy(x => x.Section);

#line default
#line hidden
#line (54,1)-(55,26) "Views/Group/_Detail.cshtml"
// Same filtering as operators, applied to the Reader flag.
IEnumerable<Mimerex.WebApp.Models.Users.UserRight> readers = Model.Rights.Where(x => !string.IsNullOrEmpty(x.Section) && x.Reader).DistinctBy(x => x.Section);

#line default
#line hidden
            // Opens the header. The avatar container is filled by the portrait partial that
            // follows.
            WriteLiteral("\r\n<div class=\"detail-header\">\r\n    <div class=\"mimerex-avatar-admin-detail\">\r\n        ");
            // Starts a self-closing partial element scope. The async body is empty because the
            // element has no child content. The string argument identifies this tag helper
            // invocation to the runtime.
            __tagHelperExecutionContext = __tagHelperScopeManager.Begin("partial", global::Microsoft.AspNetCore.Razor.TagHelpers.TagMode.SelfClosing, "a8064e44ea475eead1bb4e206e7bd9e52ea4dad1635e25e508d745dd413834607125", async() => {
            }
            );
            __Microsoft_AspNetCore_Mvc_TagHelpers_PartialTagHelper = CreateTagHelper<global::Microsoft.AspNetCore.Mvc.TagHelpers.PartialTagHelper>();
            __tagHelperExecutionContext.Add(__Microsoft_AspNetCore_Mvc_TagHelpers_PartialTagHelper);
            // Points the partial at the shared portrait view taken from the static attribute. The
            // same attribute is also recorded in the context on the next line.
            __Microsoft_AspNetCore_Mvc_TagHelpers_PartialTagHelper.Name = (string)__tagHelperAttribute_0.Value;
            __tagHelperExecutionContext.AddTagHelperAttribute(__tagHelperAttribute_0);
#line (61,10)-(61,133) "Views/Group/_Detail.cshtml"
// Header portrait built from the role name, with the remaining constructor arguments fixed and
// size Size96.
__Microsoft_AspNetCore_Mvc_TagHelpers_PartialTagHelper.Model = new Mimerex.WebApp.Models.Common.PortraitModel(Model.sRole, false, 0, Mimerex.WebApp.Models.Common.PortraitModel.PortraitSizeEnum.Size96);

#line default
#line hidden
            // Records the model as a tag helper attribute so that it is visible in the context
            // alongside the name.
            __tagHelperExecutionContext.AddTagHelperAttribute("model", __Microsoft_AspNetCore_Mvc_TagHelpers_PartialTagHelper.Model, global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
            // Runs the partial helper, which renders the portrait view into the context's Output.
            await __tagHelperRunner.RunAsync(__tagHelperExecutionContext);
            // When no helper has replaced the content, SetOutputContentAsync takes it from the
            // element's own child content, which is empty here.
            if (!__tagHelperExecutionContext.Output.IsContentModified)
            {
                await __tagHelperExecutionContext.SetOutputContentAsync();
            }
            // Output is IHtmlContent, so it is written as is without HTML encoding. End must
            // follow each Begin; it pops the scope and returns the outer context, or none at top
            // level.
            Write(__tagHelperExecutionContext.Output);
            __tagHelperExecutionContext = __tagHelperScopeManager.End();
            WriteLiteral("\r\n    </div>\r\n    <div class=\"detail-header-info detail-header-info-low\">\r\n        <div class=\"detail-header-info-large mimerex-text-title-detail\">");
            // Write HTML-encodes the role name, unlike the surrounding WriteLiteral calls, which
            // emit markup unchanged.
            Write(Model.sRole);
            WriteLiteral("</div>\r\n\r\n    </div>\r\n</div>\r\n<div class=\"detail-body\">\r\n    <div class=\"detail-section\">\r\n        <div class=\"detail-section-edit\" id=\"editGeneral\">\r\n");
#line (74,13)-(89,13) "Views/Group/_Detail.cshtml"
 // The general edit link is written only when both flags hold; otherwise the editGeneral container
 // stays empty.
 if (allowEditGeneral && canEditGroupsAndMembers)
{

#line default
#line hidden
            WriteLiteral("                <a tabindex=\"1\"");
            // Attribute with one value, so the result is href="<urlEditGeneral>". The value is
            // passed as non-literal and is therefore encoded.
            BeginWriteAttribute("href", " href=\"", 2671, "\"", 2693, 1);
#line (76,40)-(76,55) "Views/Group/_Detail.cshtml"
WriteAttributeValue("", 2678, urlEditGeneral, 2678, 15, false);

#line default
#line hidden
            EndWriteAttribute();
            // onclick is assembled from five parts: "return", " openPopup(event,", " '", the URL,
            // and "');". The result is onclick="return openPopup(event, '<url>');". Returning the
            // handler's result lets that script decide whether the browser still follows href.
            BeginWriteAttribute("onclick", " onclick=\"", 2694, "\"", 2747, 5);
            WriteAttributeValue("", 2704, "return", 2704, 6, true);
            WriteAttributeValue(" ", 2710, "openPopup(event,", 2711, 17, true);
            WriteAttributeValue(" ", 2727, "\'", 2728, 2, true);
#line (76,78)-(76,93) "Views/Group/_Detail.cshtml"
WriteAttributeValue("", 2729, urlEditGeneral, 2729, 15, false);

#line default
#line hidden
            WriteAttributeValue("", 2744, "\');", 2744, 3, true);
            EndWriteAttribute();
            WriteLiteral(">\r\n                    <div");
            // Three parts combine into class="detail-section-edit__icon
            // icon-ic_fluent_edit_20_regular". The space prefix on the second part separates the
            // two class names.
            BeginWriteAttribute("class", " class=\"", 2775, "\"", 2843, 3);
            WriteAttributeValue("", 2783, "detail-section-edit__icon", 2783, 25, true);
            WriteAttributeValue(" ", 2808, "icon-ic_fluent_", 2809, 16, true);
#line (77,57)-(77,73) "Views/Group/_Detail.cshtml"
WriteAttributeValue("", 2824, "edit_20_regular", 2824, 19, false);

#line default
#line hidden
            EndWriteAttribute();
            BeginWriteAttribute("title", " title=\"", 2844, "\"", 2870, 1);
#line (77,81)-(77,112) "Views/Group/_Detail.cshtml"
// Tooltip text comes from the Localization resource, so it follows the current UI culture.
WriteAttributeValue("", 2852, Mimerex.WebApp.Resources.Localization.Edit, 2852, 18, false);

#line default
#line hidden
            EndWriteAttribute();
            WriteLiteral("></div>\r\n                </a>\r\n");
#line (79,13)-(79,20) "Views/Group/_Detail.cshtml"
}

#line default
#line hidden
            WriteLiteral("        </div>\r\n        <div class=\"detail-section-name mimerex-text-label-detail\">");
#line (81,67)-(81,103) "Views/Group/_Detail.cshtml"
                                                           // Localized label for the name row. The role name
                                                           // itself is written, encoded, two lines below.
                                                           Write(Mimerex.WebApp.Resources.Localization.Name);

#line default
#line hidden
            WriteLiteral("</div>\r\n        <div class=\"detail-section-body\">");
#line (82,45)-(82,60) "Views/Group/_Detail.cshtml"
                                    Write(Model.sRole);

#line default
#line hidden
            WriteLiteral(" <br /></div>\r\n");
#line (83,13)-(93,13) "Views/Group/_Detail.cshtml"
 // The label and description body appear only for a non-null, non-empty sDesc; otherwise the
 // section ends right after the name.
 if (!string.IsNullOrEmpty(Model.sDesc))
{

#line default
#line hidden
            WriteLiteral("            <div class=\"detail-section-name mimerex-text-label-detail\">");
#line (84,71)-(84,113) "Views/Group/_Detail.cshtml"
                                                               Write(Mimerex.WebApp.Resources.Localization.Description);

#line default
#line hidden
            WriteLiteral(@"</div>
            <div class=""detail-section-body"">
                <div id=""ServiceDescription"" onclick=""serviceDescriptionToggle();"">
");
#line (87,20)-(90,20) "Views/Group/_Detail.cshtml"
                    if (Model.sDesc != null)
                    {

#line default
#line hidden
            WriteLiteral("                        ");
            // Renders the _CollapseExpand partial, which is given the selector of the expanded
            // description block.
            __tagHelperExecutionContext = __tagHelperScopeManager.Begin("partial", global::Microsoft.AspNetCore.Razor.TagHelpers.TagMode.SelfClosing, "a8064e44ea475eead1bb4e206e7bd9e52ea4dad1635e25e508d745dd4138346013742", async() => {
            }
            );
            __Microsoft_AspNetCore_Mvc_TagHelpers_PartialTagHelper = CreateTagHelper<global::Microsoft.AspNetCore.Mvc.TagHelpers.PartialTagHelper>();
            __tagHelperExecutionContext.Add(__Microsoft_AspNetCore_Mvc_TagHelpers_PartialTagHelper);
            __Microsoft_AspNetCore_Mvc_TagHelpers_PartialTagHelper.Name = (string)__tagHelperAttribute_1.Value;
            __tagHelperExecutionContext.AddTagHelperAttribute(__tagHelperAttribute_1);
            // The partial gets a new ViewDataDictionary built from this page's ViewData, with
            // "class" set to "pull-right" and "style" set to "absolute".
            __Microsoft_AspNetCore_Mvc_TagHelpers_PartialTagHelper.ViewData = new global::Microsoft.AspNetCore.Mvc.ViewFeatures.ViewDataDictionary(ViewData) {
                { "class", "pull-right" },
                { "style", "absolute" },
            };
            __tagHelperExecutionContext.AddTagHelperAttribute("view-data", __Microsoft_AspNetCore_Mvc_TagHelpers_PartialTagHelper.ViewData, global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
#line (91,109)-(91,136) "Views/Group/_Detail.cshtml"
// The model is the selector string "#ServiceDescExpanded". It must match the id of the collapsible
// div written after the collapsed copy below.
__Microsoft_AspNetCore_Mvc_TagHelpers_PartialTagHelper.Model = "#ServiceDescExpanded";

#line default
#line hidden
            __tagHelperExecutionContext.AddTagHelperAttribute("model", __Microsoft_AspNetCore_Mvc_TagHelpers_PartialTagHelper.Model, global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
            await __tagHelperRunner.RunAsync(__tagHelperExecutionContext);
            if (!__tagHelperExecutionContext.Output.IsContentModified)
            {
                await __tagHelperExecutionContext.SetOutputContentAsync();
            }
            Write(__tagHelperExecutionContext.Output);
            __tagHelperExecutionContext = __tagHelperScopeManager.End();
            WriteLiteral(@"
                        <div class=""in"">
                            <div id=""ServiceDescriptionCollapsed"">");
#line (94,68)-(94,82) "Views/Group/_Detail.cshtml"
                                             // The description is written twice: here in the
                                             // collapsed container, and again inside the
                                             // Bootstrap-style "collapse" div that names
                                             // #ServiceDescription as its data-parent.
                                             Write(Model.sDesc);

#line default
#line hidden
            WriteLiteral("</div>\r\n                        </div>\r\n                        <div id=\"ServiceDescExpanded\" class=\"collapse\" data-parent=\"#ServiceDescription\" toggleanotherdiv>\r\n                            <div id=\"ServiceDescriptionExpanded\">");
#line (96,67)-(96,81) "Views/Group/_Detail.cshtml"
                                           Write(Model.sDesc);

#line default
#line hidden
            WriteLiteral("</div>\r\n                        </div>\r\n");
#line (98,20)-(98,22) "Views/Group/_Detail.cshtml"
                    }

#line default
#line hidden
            WriteLiteral("                </div>\r\n                <div style=\"clear: both\"></div>\r\n            </div>\r\n");
#line (101,13)-(101,20) "Views/Group/_Detail.cshtml"
}

#line default
#line hidden
            WriteLiteral("    </div>\r\n\r\n    <div class=\"detail-section detail-section-border\">\r\n        <div class=\"detail-section-edit\" id=\"editMembers\">\r\n");
#line (106,13)-(119,13) "Views/Group/_Detail.cshtml"
 // The members edit link depends on canEditGroupsAndMembers alone, not on allowEditGeneral.
 if (canEditGroupsAndMembers)
{

#line default
#line hidden
            WriteLiteral("                <a tabindex=\"1\"");
            BeginWriteAttribute("href", " href=\"", 4401, "\"", 4423, 1);
#line (108,40)-(108,56) "Views/Group/_Detail.cshtml"
WriteAttributeValue("", 4408, urlEditMembers, 4408, 15, false);

#line default
#line hidden
            EndWriteAttribute();
            // Unlike the general link, this one carries target="_blank", so if the onclick handler
            // does not cancel the default action, the members page opens in a new tab.
            WriteLiteral(" target=\"_blank\"");
            BeginWriteAttribute("onclick", " onclick=\"", 4440, "\"", 4493, 5);
            WriteAttributeValue("", 4450, "return", 4450, 6, true);
            WriteAttributeValue(" ", 4456, "openPopup(event,", 4457, 17, true);
            WriteAttributeValue(" ", 4473, "\'", 4474, 2, true);
#line (108,87)-(108,103) "Views/Group/_Detail.cshtml"
WriteAttributeValue("", 4475, urlEditMembers, 4475, 15, false);

#line default
#line hidden
            WriteAttributeValue("", 4490, "\');", 4490, 3, true);
            EndWriteAttribute();
            WriteLiteral(">\r\n                    <div");
            BeginWriteAttribute("class", " class=\"", 4521, "\"", 4589, 3);
            WriteAttributeValue("", 4529, "detail-section-edit__icon", 4529, 25, true);
            WriteAttributeValue(" ", 4554, "icon-ic_fluent_", 4555, 16, true);
#line (109,57)-(109,73) "Views/Group/_Detail.cshtml"
WriteAttributeValue("", 4570, "edit_20_regular", 4570, 19, false);

#line default
#line hidden
            EndWriteAttribute();
            BeginWriteAttribute("title", " title=\"", 4590, "\"", 4616, 1);
#line (109,81)-(109,112) "Views/Group/_Detail.cshtml"
WriteAttributeValue("", 4598, Mimerex.WebApp.Resources.Localization.Edit, 4598, 18, false);

#line default
#line hidden
            EndWriteAttribute();
            WriteLiteral("></div>\r\n                </a>\r\n");
#line (111,13)-(111,20) "Views/Group/_Detail.cshtml"
}

#line default
#line hidden
            WriteLiteral("        </div>\r\n        <div class=\"detail-section-name mimerex-text-label-detail\">");
#line (113,67)-(113,163) "Views/Group/_Detail.cshtml"
                                                           // The header count is the full size of
                                                           // Members.Users, even though at most ten rows are
                                                           // listed below.
                                                           Write(Mimerex.WebApp.Resources.Localization.Members + " (" + Model.Members.Users.Count.ToString() + ")");

#line default
#line hidden
            WriteLiteral("</div>\r\n        <div class=\"detail-section-body\">\r\n");
#line (114,12)-(120,12) "Views/Group/_Detail.cshtml"
             // Lists the first ten users in collection order; any further users are represented by
             // the ellipsis row.
             foreach (Mimerex.WebApp.Models.GroupMembers.Members member in Model.Members.Users.Take(10))
            {

#line default
#line hidden
            WriteLiteral("                <div class=\"member member-with-icon\">\r\n                    ");
            __tagHelperExecutionContext = __tagHelperScopeManager.Begin("partial", global::Microsoft.AspNetCore.Razor.TagHelpers.TagMode.SelfClosing, "a8064e44ea475eead1bb4e206e7bd9e52ea4dad1635e25e508d745dd4138346021337", async() => {
            }
            );
            __Microsoft_AspNetCore_Mvc_TagHelpers_PartialTagHelper = CreateTagHelper<global::Microsoft.AspNetCore.Mvc.TagHelpers.PartialTagHelper>();
            __tagHelperExecutionContext.Add(__Microsoft_AspNetCore_Mvc_TagHelpers_PartialTagHelper);
            __Microsoft_AspNetCore_Mvc_TagHelpers_PartialTagHelper.Name = (string)__tagHelperAttribute_0.Value;
            __tagHelperExecutionContext.AddTagHelperAttribute(__tagHelperAttribute_0);
#line (120,20)-(120,172) "Views/Group/_Detail.cshtml"
// Per-member portrait. The second argument is true when PersonPortraitHash is non-empty, the
// member Id is passed through, size is Separate20, three arguments are null, the last argument is
// the negation of IsGroup, and WithDevices is set on the model.
__Microsoft_AspNetCore_Mvc_TagHelpers_PartialTagHelper.Model = new Mimerex.WebApp.Models.Common.PortraitModel(member.Name, !string.IsNullOrEmpty(member.PersonPortraitHash), member.Id, Mimerex.WebApp.Models.Common.PortraitModel.PortraitSizeEnum.Separate20, null, null, null, !member.IsGroup) { WithDevices = true };

#line default
#line hidden
            __tagHelperExecutionContext.AddTagHelperAttribute("model", __Microsoft_AspNetCore_Mvc_TagHelpers_PartialTagHelper.Model, global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
            await __tagHelperRunner.RunAsync(__tagHelperExecutionContext);
            if (!__tagHelperExecutionContext.Output.IsContentModified)
            {
                await __tagHelperExecutionContext.SetOutputContentAsync();
            }
            Write(__tagHelperExecutionContext.Output);
            __tagHelperExecutionContext = __tagHelperScopeManager.End();
            WriteLiteral("\r\n                    <div class=\"member-name\">");
#line (121,48)-(121,60) "Views/Group/_Detail.cshtml"
                                       Write(member.Name);

#line default
#line hidden
            WriteLiteral(" ");
#line (121,62)-(121,115) "Views/Group/_Detail.cshtml"
                                       // A group shows only its name; a person gets " (login)"
                                       // appended. For example, a person with Login "jd" appears
                                       // with the suffix " (jd)". Write encodes the text.
                                       Write(member.IsGroup ? string.Empty : " (" + member.Login + ")");

#line default
#line hidden
            WriteLiteral("</div>\r\n                </div>\r\n");
#line (123,13)-(123,20) "Views/Group/_Detail.cshtml"
}

#line default
#line hidden
#line (124,13)-(129,13) "Views/Group/_Detail.cshtml"
 // Adds the localized ellipsis row when there are more than ten users. With 12 users, for example,
 // the header shows (12), ten rows are listed, and then one ellipsis row.
 if (Model.Members.Users.Count() > 10)
{

#line default
#line hidden
            WriteLiteral("                <div class=\"member\">\r\n                    <div class=\"detail-memberIcons\"></div>\r\n                    <div class=\"member-name\">");
#line (127,47)-(127,74) "Views/Group/_Detail.cshtml"
                                       Write(Mimerex.WebApp.Resources.Localization.Dots);

#line default
#line hidden
            WriteLiteral("</div>\r\n                </div>\r\n");
#line (129,13)-(129,20) "Views/Group/_Detail.cshtml"
}

#line default
#line hidden
            WriteLiteral("        </div>\r\n    </div>\r\n    <div class=\"detail-section detail-section-border\">\r\n        <div class=\"detail-section-edit\" id=\"editMembership\">\r\n");
#line (136,13)-(149,13) "Views/Group/_Detail.cshtml"
 // The membership edit link uses the role-independent admin or settings-manager flag.
 if (canEditGroupMembership)
{

#line default
#line hidden
            WriteLiteral("                <a tabindex=\"1\"");
            BeginWriteAttribute("href", " href=\"", 5937, "\"", 5962, 1);
#line (138,40)-(138,62) "Views/Group/_Detail.cshtml"
WriteAttributeValue("", 5944, urlEditMembership, 5944, 18, false);

#line default
#line hidden
            EndWriteAttribute();
            WriteLiteral(" target=\"_blank\"");
            BeginWriteAttribute("onclick", " onclick=\"", 5979, "\"", 6035, 5);
            WriteAttributeValue("", 5989, "return", 5989, 6, true);
            WriteAttributeValue(" ", 5995, "openPopup(event,", 5996, 17, true);
            WriteAttributeValue(" ", 6012, "\'", 6013, 2, true);
#line (138,93)-(138,115) "Views/Group/_Detail.cshtml"
WriteAttributeValue("", 6014, urlEditMembership, 6014, 18, false);

#line default
#line hidden
            WriteAttributeValue("", 6032, "\');", 6032, 3, true);
            EndWriteAttribute();
            WriteLiteral(">\r\n                    <div");
            BeginWriteAttribute("class", " class=\"", 6063, "\"", 6131, 3);
            WriteAttributeValue("", 6071, "detail-section-edit__icon", 6071, 25, true);
            WriteAttributeValue(" ", 6096, "icon-ic_fluent_", 6097, 16, true);
#line (139,57)-(139,73) "Views/Group/_Detail.cshtml"
WriteAttributeValue("", 6112, "edit_20_regular", 6112, 19, false);

#line default
#line hidden
            EndWriteAttribute();
            BeginWriteAttribute("title", " title=\"", 6132, "\"", 6158, 1);
#line (139,81)-(139,112) "Views/Group/_Detail.cshtml"
WriteAttributeValue("", 6140, Mimerex.WebApp.Resources.Localization.Edit, 6140, 18, false);

#line default
#line hidden
            EndWriteAttribute();
            WriteLiteral("></div>\r\n                </a>\r\n");
#line (141,13)-(141,20) "Views/Group/_Detail.cshtml"
}

#line default
#line hidden
            WriteLiteral("        </div>\r\n        <div class=\"detail-section-name mimerex-text-label-detail\">");
#line (143,67)-(143,169) "Views/Group/_Detail.cshtml"
                                                           // The count is taken from the whole Groups
                                                           // collection; the list below shows at most ten
                                                           // names.
                                                           Write(Mimerex.WebApp.Resources.Localization.Membership + " (" + Model.Members.Groups.Count.ToString() + ")");

#line default
#line hidden
            WriteLiteral("</div>\r\n        <div class=\"detail-section-body\">\r\n");
#line (144,12)-(148,12) "Views/Group/_Detail.cshtml"
             // Each membership is a plain string written encoded, with no portrait.
             foreach (string membership in Model.Members.Groups.Take(10))
            {

#line default
#line hidden
            WriteLiteral("                <div class=\"member\">\r\n                    <div class=\"member-name\">");
#line (146,48)-(146,62) "Views/Group/_Detail.cshtml"
                                       Write(membership);

#line default
#line hidden
            WriteLiteral("</div>\r\n                </div>\r\n");
#line (148,13)-(148,20) "Views/Group/_Detail.cshtml"
}

#line default
#line hidden
            WriteLiteral("        </div>\r\n    </div>\r\n");
#line (151,5)-(205,5) "Views/Group/_Detail.cshtml"
 // The service-desk sections (service requesters and service team roles) are rendered only while
 // ActivationHelper.IsSdActivated is true.
 if (ActivationHelper.IsSdActivated)
{

#line default
#line hidden
            WriteLiteral("        <div class=\"detail-section detail-section-border\">\r\n            <div class=\"detail-section-edit\" id=\"editMembership\">\r\n                <a tabindex=\"1\"");
            BeginWriteAttribute("href", " href=\"", 6863, "\"", 6881, 1);
#line (154,38)-(154,54) "Views/Group/_Detail.cshtml"
// The first link in this block goes to the Slas controller's RoleSlas action for this role.
WriteAttributeValue("", 6870, urlEditSla, 6870, 11, false);

#line default
#line hidden
            EndWriteAttribute();
            WriteLiteral(" target=\"_blank\"");
            BeginWriteAttribute("onclick", " onclick=\"", 6898, "\"", 6947, 5);
            WriteAttributeValue("", 6908, "return", 6908, 6, true);
            WriteAttributeValue(" ", 6914, "openPopup(event,", 6915, 17, true);
            WriteAttributeValue(" ", 6931, "\'", 6932, 2, true);
#line (154,85)-(154,101) "Views/Group/_Detail.cshtml"
WriteAttributeValue("", 6933, urlEditSla, 6933, 11, false);

#line default
#line hidden
            WriteAttributeValue("", 6944, "\');", 6944, 3, true);
            EndWriteAttribute();
            WriteLiteral(">\r\n                    <div");
            BeginWriteAttribute("class", " class=\"", 6975, "\"", 7043, 3);
            WriteAttributeValue("", 6983, "detail-section-edit__icon", 6983, 25, true);
            WriteAttributeValue(" ", 7008, "icon-ic_fluent_", 7009, 16, true);
#line (155,55)-(155,71) "Views/Group/_Detail.cshtml"
WriteAttributeValue("", 7024, "edit_20_regular", 7024, 19, false);

#line default
#line hidden
            EndWriteAttribute();
            BeginWriteAttribute("title", " title=\"", 7044, "\"", 7070, 1);
#line (155,79)-(155,110) "Views/Group/_Detail.cshtml"
WriteAttributeValue("", 7052, Mimerex.WebApp.Resources.Localization.Edit, 7052, 18, false);

#line default
#line hidden
            EndWriteAttribute();
            WriteLiteral("></div>\r\n                </a>\r\n            </div>\r\n            <div class=\"detail-section-name mimerex-text-label-detail\">");
#line (158,69)-(158,175) "Views/Group/_Detail.cshtml"
                                                               // The title count covers all RequesterOfServices
                                                               // entries, and the list below stops at five.
                                                               Write(Mimerex.WebApp.Resources.Localization.RequesterOfServices + " (" + Model.RequesterOfServices.Count.ToString() + ")");

#line default
#line hidden
            WriteLiteral("</div>\r\n            <div class=\"detail-section-body\">\r\n");
#line (159,16)-(163,16) "Views/Group/_Detail.cshtml"
                 // The first five requester names, each written encoded.
                 foreach (string requester in Model.RequesterOfServices.Take(5))
                {

#line default
#line hidden
            WriteLiteral("                    <div class=\"member\">\r\n                        <div class=\"member-name\">");
#line (161,52)-(161,68) "Views/Group/_Detail.cshtml"
                                           Write(requester);

#line default
#line hidden
            WriteLiteral("</div>\r\n                    </div>\r\n");
#line (163,17)-(163,24) "Views/Group/_Detail.cshtml"
                }

#line default
#line hidden
#line (164,17)-(167,17) "Views/Group/_Detail.cshtml"
                 // More than five requesters adds an ellipsis row. Here the row is the fixed text
                 // "..." rather than the localized Dots resource.
                 if (Model.RequesterOfServices.Count() > 5)
                {

#line default
#line hidden
            WriteLiteral(@"                    <div class=""member"">
                        <div class=""member-name"">...</div>
                    </div>
");
#line (169,17)-(169,24) "Views/Group/_Detail.cshtml"
                }

#line default
#line hidden
            // The rights section links to the Rights controller's RoleRights action and summarizes
            // the six filtered right lists computed at the top.
            WriteLiteral("            </div>\r\n        </div>\r\n        <div class=\"detail-section detail-section-border\">\r\n            <div class=\"detail-section-edit\" id=\"editRights\">\r\n                <a tabindex=\"1\"");
            BeginWriteAttribute("href", " href=\"", 7992, "\"", 8013, 1);
#line (172,38)-(172,56) "Views/Group/_Detail.cshtml"
WriteAttributeValue("", 7999, urlEditRights, 7999, 14, false);

#line default
#line hidden
            EndWriteAttribute();
            WriteLiteral(" target=\"_blank\"");
            BeginWriteAttribute("onclick", " onclick=\"", 8030, "\"", 8082, 5);
            WriteAttributeValue("", 8040, "return", 8040, 6, true);
            WriteAttributeValue(" ", 8046, "openPopup(event,", 8047, 17, true);
            WriteAttributeValue(" ", 8063, "\'", 8064, 2, true);
#line (172,86)-(172,104) "Views/Group/_Detail.cshtml"
WriteAttributeValue("", 8065, urlEditRights, 8065, 14, false);

#line default
#line hidden
            WriteAttributeValue("", 8079, "\');", 8079, 3, true);
            EndWriteAttribute();
            WriteLiteral(">\r\n                    <div");
            BeginWriteAttribute("class", " class=\"", 8110, "\"", 8178, 3);
            WriteAttributeValue("", 8118, "detail-section-edit__icon", 8118, 25, true);
            WriteAttributeValue(" ", 8143, "icon-ic_fluent_", 8144, 16, true);
#line (173,55)-(173,71) "Views/Group/_Detail.cshtml"
WriteAttributeValue("", 8159, "edit_20_regular", 8159, 19, false);

#line default
#line hidden
            EndWriteAttribute();
            BeginWriteAttribute("title", " title=\"", 8179, "\"", 8205, 1);
#line (173,79)-(173,110) "Views/Group/_Detail.cshtml"
WriteAttributeValue("", 8187, Mimerex.WebApp.Resources.Localization.Edit, 8187, 18, false);

#line default
#line hidden
            EndWriteAttribute();
            WriteLiteral(@"></div>
                </a>
            </div>
            <div class=""detail-section-name mimerex-text-label-detail"">");
#line (175,72)-(175,131) "Views/Group/_Detail.cshtml"
                                                                // Localized section title. Each subsection below
                                                                // repeats one pattern: title with count, up to three
                                                                // section names, then Dots when the list has more
                                                                // than three.
                                                                Write(Mimerex.WebApp.Resources.Localization.ServiceTeamRoles);

#line default
#line hidden
            WriteLiteral(@"</div>
            <div class=""detail-section-body"">
                <div class=""detail-section-info-margin"">
                    <div class=""detail-section-info-title"">");
#line (177,60)-(177,122) "Views/Group/_Detail.cshtml"
                                                      Write(Mimerex.WebApp.Resources.Localization.MainSolver);

#line default
#line hidden
            WriteLiteral(" (");
#line (177,124)-(177,144) "Views/Group/_Detail.cshtml"
                                                                 // This counts distinct non-empty sections, not
                                                                 // rights: several main-solver rights on the same
                                                                 // section count as one.
                                                                 Write(operators.Count());

#line default
#line hidden
            WriteLiteral(")</div>\r\n");
#line (178,20)-(180,20) "Views/Group/_Detail.cshtml"
                    // Lists the first three distinct sections in the order their first matching
                    // right appears in Model.Rights.
                    foreach (var mainSolver in operators.Take(3))
                    {

#line default
#line hidden
            WriteLiteral("                        <div>");
#line (179,47)-(179,66) "Views/Group/_Detail.cshtml"
                        Write(mainSolver.Section);

#line default
#line hidden
            WriteLiteral("</div>\r\n");
#line (180,20)-(180,27) "Views/Group/_Detail.cshtml"
                    }

#line default
#line hidden
#line (181,20)-(183,20) "Views/Group/_Detail.cshtml"
                    // Count() runs the query again. With exactly three sections no ellipsis is
                    // shown; with four or more, one Dots row follows.
                    if (operators.Count() > 3)
                    {

#line default
#line hidden
            WriteLiteral("                        <div>");
#line (182,47)-(182,74) "Views/Group/_Detail.cshtml"
                        Write(Mimerex.WebApp.Resources.Localization.Dots);

#line default
#line hidden
            WriteLiteral("</div>\r\n");
#line (183,20)-(183,27) "Views/Group/_Detail.cshtml"
                    }

#line default
#line hidden
            WriteLiteral("                </div>\r\n                <div class=\"detail-section-info-margin\">\r\n                    <div class=\"detail-section-info-title\">");
#line (187,60)-(187,116) "Views/Group/_Detail.cshtml"
                                                      Write(Mimerex.WebApp.Resources.Localization.Solver);

#line default
#line hidden
            WriteLiteral(" (");
#line (187,118)-(187,137) "Views/Group/_Detail.cshtml"
                                                             // Distinct section count for solvers, computed as
                                                             // explained for operators.
                                                             Write(solvers.Count());

#line default
#line hidden
            WriteLiteral(")</div>\r\n");
#line (188,20)-(190,20) "Views/Group/_Detail.cshtml"
                    foreach (var solver in solvers.Take(3))
                    {

#line default
#line hidden
            WriteLiteral("                        <div>");
#line (189,47)-(189,62) "Views/Group/_Detail.cshtml"
                        Write(solver.Section);

#line default
#line hidden
            WriteLiteral("</div>\r\n");
#line (190,20)-(190,27) "Views/Group/_Detail.cshtml"
                    }

#line default
#line hidden
#line (191,20)-(193,20) "Views/Group/_Detail.cshtml"
                    if (solvers.Count() > 3)
                    {

#line default
#line hidden
            WriteLiteral("                        <div>");
#line (192,47)-(192,74) "Views/Group/_Detail.cshtml"
                        Write(Mimerex.WebApp.Resources.Localization.Dots);

#line default
#line hidden
            WriteLiteral("</div>\r\n");
#line (193,20)-(193,27) "Views/Group/_Detail.cshtml"
                    }

#line default
#line hidden
            WriteLiteral("                </div>\r\n                <div class=\"detail-section-info-margin\">\r\n                    <div class=\"detail-section-info-title\">");
#line (197,60)-(197,136) "Views/Group/_Detail.cshtml"
                                                      Write(Mimerex.WebApp.Resources.Localization.ExceptionalSolver);

#line default
#line hidden
            WriteLiteral(" (");
#line (197,138)-(197,167) "Views/Group/_Detail.cshtml"
                                                             // Distinct section count for exceptional solvers.
                                                             Write(exceptionalSolver.Count());

#line default
#line hidden
            WriteLiteral(")</div>\r\n");
#line (198,20)-(200,20) "Views/Group/_Detail.cshtml"
                    foreach (var exceptionalSolv in exceptionalSolver.Take(3))
                    {

#line default
#line hidden
            WriteLiteral("                        <div>");
#line (199,47)-(199,71) "Views/Group/_Detail.cshtml"
                        Write(exceptionalSolv.Section);

#line default
#line hidden
            WriteLiteral("</div>\r\n");
#line (200,20)-(200,27) "Views/Group/_Detail.cshtml"
                    }

#line default
#line hidden
#line (201,20)-(203,20) "Views/Group/_Detail.cshtml"
                    if (exceptionalSolver.Count() > 3)
                    {

#line default
#line hidden
            WriteLiteral("                        <div>");
#line (202,47)-(202,74) "Views/Group/_Detail.cshtml"
                        Write(Mimerex.WebApp.Resources.Localization.Dots);

#line default
#line hidden
            WriteLiteral("</div>\r\n");
#line (203,20)-(203,27) "Views/Group/_Detail.cshtml"
                    }

#line default
#line hidden
            WriteLiteral("                </div>\r\n                <div class=\"detail-section-info-margin\">\r\n                    <div class=\"detail-section-info-title\">");
#line (207,60)-(207,120) "Views/Group/_Detail.cshtml"
                                                      Write(Mimerex.WebApp.Resources.Localization.ManagerRole);

#line default
#line hidden
            WriteLiteral(" (");
#line (207,122)-(207,144) "Views/Group/_Detail.cshtml"
                                                            // Distinct section count for managers.
                                                            Write(managers.Count());

#line default
#line hidden
            WriteLiteral(")</div>\r\n");
#line (208,20)-(210,20) "Views/Group/_Detail.cshtml"
                    foreach (var manager in managers.Take(3))
                    {

#line default
#line hidden
            WriteLiteral("                        <div>");
#line (209,47)-(209,65) "Views/Group/_Detail.cshtml"
                        Write(manager.Section);

#line default
#line hidden
            WriteLiteral("</div>\r\n");
#line (210,20)-(210,27) "Views/Group/_Detail.cshtml"
                    }

#line default
#line hidden
#line (211,20)-(213,20) "Views/Group/_Detail.cshtml"
                    if (managers.Count() > 3)
                    {

#line default
#line hidden
            WriteLiteral("                        <div>");
#line (212,47)-(212,74) "Views/Group/_Detail.cshtml"
                        Write(Mimerex.WebApp.Resources.Localization.Dots);

#line default
#line hidden
            WriteLiteral("</div>\r\n");
#line (213,20)-(213,27) "Views/Group/_Detail.cshtml"
                    }

#line default
#line hidden
            WriteLiteral("                </div>\r\n                <div class=\"detail-section-info-margin\">\r\n                    <div class=\"detail-section-info-title\">");
#line (217,60)-(217,133) "Views/Group/_Detail.cshtml"
                                                      Write(Mimerex.WebApp.Resources.Localization.RequestsReporter);

#line default
#line hidden
            WriteLiteral(" (");
#line (217,135)-(217,164) "Views/Group/_Detail.cshtml"
                                                             // Distinct section count for request reporters.
                                                             Write(requestReporters.Count());

#line default
#line hidden
            WriteLiteral(")</div>\r\n");
#line (218,20)-(220,20) "Views/Group/_Detail.cshtml"
                    foreach (var reporter in requestReporters.Take(3))
                    {

#line default
#line hidden
            WriteLiteral("                        <div>");
#line (219,47)-(219,68) "Views/Group/_Detail.cshtml"
                        Write(reporter.Section);

#line default
#line hidden
            WriteLiteral("</div>\r\n");
#line (220,20)-(220,27) "Views/Group/_Detail.cshtml"
                    }

#line default
#line hidden
#line (221,20)-(223,20) "Views/Group/_Detail.cshtml"
                    if (requestReporters.Count() > 3)
                    {

#line default
#line hidden
            WriteLiteral("                        <div>");
#line (222,47)-(222,74) "Views/Group/_Detail.cshtml"
                        Write(Mimerex.WebApp.Resources.Localization.Dots);

#line default
#line hidden
            WriteLiteral("</div>\r\n");
#line (223,20)-(223,27) "Views/Group/_Detail.cshtml"
                    }

#line default
#line hidden
            WriteLiteral("                </div>\r\n                <div class=\"detail-section-info-margin\">\r\n                    <div class=\"detail-section-info-title\">");
#line (227,60)-(227,121) "Views/Group/_Detail.cshtml"
                                                      Write(Mimerex.WebApp.Resources.Localization.Reader);

#line default
#line hidden
            WriteLiteral(" (");
#line (227,123)-(227,142) "Views/Group/_Detail.cshtml"
                                                             Write(readers.Count());

#line default
#line hidden
            WriteLiteral(")</div>\r\n");
#line (228,20)-(230,20) "Views/Group/_Detail.cshtml"
                    // Writes up to three reader sections, one div each.
                    foreach (var reader in readers.DistinctBy(x => x.Section).Take(3))
                    {

#line default
#line hidden
            WriteLiteral("                        <div>");
#line (229,47)-(229,62) "Views/Group/_Detail.cshtml"
                        Write(reader.Section);

#line default
#line hidden
            WriteLiteral("</div>\r\n");
#line (230,20)-(230,27) "Views/Group/_Detail.cshtml"
                    }

#line default
#line hidden
#line (231,20)-(233,20) "Views/Group/_Detail.cshtml"
                    if (readers.Count() > 3)
                    {

#line default
#line hidden
            WriteLiteral("                        <div>");
#line (232,47)-(232,74) "Views/Group/_Detail.cshtml"
                        Write(Mimerex.WebApp.Resources.Localization.Dots);

#line default
#line hidden
            WriteLiteral("</div>\r\n");
#line (233,20)-(233,27) "Views/Group/_Detail.cshtml"
                    }

#line default
#line hidden
            WriteLiteral("                </div>\r\n            </div>\r\n        </div>\r\n");
#line (236,5)-(286,5) "Views/Group/_Detail.cshtml"
 }

#line default
#line hidden
#line (237,5)-(288,5) "Views/Group/_Detail.cshtml"
 // The node security section appears only while ActivationHelper.IsAmActivated is true. Its edit
 // link opens NodeSecurity for this role.
 if (ActivationHelper.IsAmActivated)
{

#line default
#line hidden
            WriteLiteral("        <div class=\"detail-section detail-section-border\">\r\n            <div class=\"detail-section-edit\" id=\"editNodeSecurity\">\r\n                <a tabindex=\"1\"");
            BeginWriteAttribute("href", " href=\"", 11741, "\"", 11768, 1);
#line (240,38)-(240,58) "Views/Group/_Detail.cshtml"
WriteAttributeValue("", 11748, urlEditNodeSecurity, 11748, 20, false);

#line default
#line hidden
            EndWriteAttribute();
            BeginWriteAttribute("onclick", " onclick=\"", 11769, "\"", 11827, 5);
            WriteAttributeValue("", 11779, "return", 11779, 6, true);
            WriteAttributeValue(" ", 11785, "openPopup(event,", 11786, 17, true);
            WriteAttributeValue(" ", 11802, "\'", 11803, 2, true);
#line (240,89)-(240,109) "Views/Group/_Detail.cshtml"
WriteAttributeValue("", 11804, urlEditNodeSecurity, 11804, 20, false);

#line default
#line hidden
            WriteAttributeValue("", 11824, "\');", 11824, 3, true);
            EndWriteAttribute();
            WriteLiteral(">\r\n                    <div");
            BeginWriteAttribute("class", " class=\"", 11855, "\"", 11923, 3);
            WriteAttributeValue("", 11863, "detail-section-edit__icon", 11863, 25, true);
            WriteAttributeValue(" ", 11888, "icon-ic_fluent_", 11889, 16, true);
#line (241,55)-(241,71) "Views/Group/_Detail.cshtml"
WriteAttributeValue("", 11904, "edit_20_regular", 11904, 19, false);

#line default
#line hidden
            EndWriteAttribute();
            BeginWriteAttribute("title", " title=\"", 11924, "\"", 11950, 1);
#line (241,79)-(241,110) "Views/Group/_Detail.cshtml"
WriteAttributeValue("", 11932, Mimerex.WebApp.Resources.Localization.Edit, 11932, 18, false);

#line default
#line hidden
            EndWriteAttribute();
            WriteLiteral(@"></div>
                </a>
            </div>
            <div class=""detail-section-name mimerex-text-label-detail"">");
#line (244,70)-(244,161) "Views/Group/_Detail.cshtml"
                                                               // The localized NodeSecurityBrackets format string
                                                               // receives the NodeSecurity count as its first
                                                               // argument, so the placement of the number is
                                                               // decided by the resource text.
                                                               Write(string.Format(Mimerex.WebApp.Resources.Localization.NodeSecurityBrackets, Model.NodeSecurity.Count));

#line default
#line hidden
            WriteLiteral("</div>\r\n            <div class=\"detail-section-body\">\r\n");
#line (245,12)-(249,12) "Views/Group/_Detail.cshtml"
                 // Distinct() drops repeated node entries using the element type's default
                 // equality, then at most five are written.
                 foreach (var node in Model.NodeSecurity.Distinct().Take(5))
                {

#line default
#line hidden
            WriteLiteral("                    <div class=\"member\">\r\n                        <div class=\"member-name\">");
#line (247,52)-(247,66) "Views/Group/_Detail.cshtml"
                                           Write(node);

#line default
#line hidden
            WriteLiteral("</div>\r\n                    </div>\r\n");
#line (249,13)-(249,20) "Views/Group/_Detail.cshtml"
                }

#line default
#line hidden
#line (250,17)-(253,17) "Views/Group/_Detail.cshtml"
                 // The ellipsis decision uses Count() on the full NodeSecurity collection.
                 if (Model.NodeSecurity.Count() > 5)
                {

#line default
#line hidden
            WriteLiteral("                    <div class=\"member\">\r\n                        <div class=\"member-name\">");
#line (252,52)-(252,79) "Views/Group/_Detail.cshtml"
                                           Write(Mimerex.WebApp.Resources.Localization.Dots);

#line default
#line hidden
            WriteLiteral("</div>\r\n                    </div>\r\n");
#line (253,17)-(253,24) "Views/Group/_Detail.cshtml"
                }

#line default
#line hidden
            WriteLiteral("            </div>\r\n        </div>\r\n");
#line (256,5)-(286,5) "Views/Group/_Detail.cshtml"
 }

#line default
#line hidden
#line (257,5)-(287,5) "Views/Group/_Detail.cshtml"
 // Data queries require both the static GroupDetailModel.PermissionToDataQueries flag and at least
 // one query, so an empty list hides the whole section.
 if (GroupDetailModel.PermissionToDataQueries && Model.DataQuery.Any())
{

#line default
#line hidden
            WriteLiteral("        <div class=\"detail-section detail-section-border\">\r\n            <div class=\"detail-section-name mimerex-text-label-detail\">");
#line (266,73)-(266,142) "Views/Group/_Detail.cshtml"
                                                               // Section title with the total number of data
                                                               // queries in parentheses.
                                                               Write(Mimerex.WebApp.Resources.Localization.DataQueries + " (" + Model.DataQuery.Count.ToString() + ")");

#line default
#line hidden
            WriteLiteral("</div>\r\n            <div class=\"detail-section-body\">\r\n");
#line (268,16)-(281,16) "Views/Group/_Detail.cshtml"
                 foreach (var dataQuery in Model.DataQuery.Take(5))
                {

#line default
#line hidden
            WriteLiteral("                    <div class=\"member\">\r\n                        <a");
            BeginWriteAttribute("href", " href=\"", 13234, "\"", 13308, 1);
#line (270,40)-(270,148) "Views/Group/_Detail.cshtml"
// Each query links to the DataQuery controller's Index action with its Id as the id route value.
// The URL is built inline instead of in the precomputed block because it differs per item.
WriteAttributeValue("", 13241, Url.DefaultAction("Index", "DataQuery", new { id = dataQuery.Id }), 13241, 67, false);

#line default
#line hidden
            EndWriteAttribute();
            WriteLiteral(" class=\"member-name\">");
#line (270,158)-(270,174) "Views/Group/_Detail.cshtml"
                                                                                                                              Write(dataQuery.Name);

#line default
#line hidden
            WriteLiteral("</a>\r\n                    </div>\r\n");
#line (272,17)-(272,24) "Views/Group/_Detail.cshtml"
                }

#line default
#line hidden
#line (273,17)-(276,17) "Views/Group/_Detail.cshtml"
                 // More than five queries adds a localized ellipsis row below the five links.
                 if (Model.DataQuery.Count() > 5)
                {

#line default
#line hidden
            WriteLiteral("                    <div class=\"member\">\r\n                        <div class=\"member-name\">");
#line (275,52)-(275,79) "Views/Group/_Detail.cshtml"
                                           Write(Mimerex.WebApp.Resources.Localization.Dots);

#line default
#line hidden
            WriteLiteral("</div>\r\n                    </div>\r\n");
#line (276,17)-(276,24) "Views/Group/_Detail.cshtml"
                }

#line default
#line hidden
            WriteLiteral("            </div>\r\n        </div>\r\n");
#line (278,5)-(285,5) "Views/Group/_Detail.cshtml"
 }

#line default
#line hidden
            // Closes the detail-body div opened after the header. It is written regardless of
            // which optional sections appeared.
            WriteLiteral("</div>\r\n");
        }
        #pragma warning restore 1998
        /// <summary>
        /// These properties carry RazorInject, so the view activator sets them before ExecuteAsync
        /// runs. Url is the one ExecuteAsync uses, to build every edit and data-query link.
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
        public global::Microsoft.AspNetCore.Mvc.Rendering.IHtmlHelper<Mimerex.WebApp.Models.GroupDetailModel> Html { get; private set; }
    }
}
#pragma warning restore 1591
