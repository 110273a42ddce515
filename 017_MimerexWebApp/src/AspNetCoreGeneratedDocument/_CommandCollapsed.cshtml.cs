/*
 * Renders one Command as a collapsed Fluent menu entry in HTML. ExecuteAsync tests the model in a
 * fixed order and writes exactly one shape. Rollable and custom-option commands become a
 * fluent-menu-item with a submenu list. The remaining branches write a flat fluent-menu-item whose
 * class, onclick, data-href and target depend on Action, PutUrlIntoJSFunction, Function and Url.
 * Two local functions shared by every branch do the detail work: GetOnClick turns a URL into a
 * click handler using the drawer and popup flags, and RenderIcon writes the leading image or icon
 * div. Submenu children are rendered through the partial tag helper, either back into this same
 * view or into a view named by the model, all sharing one tag-helper execution context that must
 * be opened and closed in pairs.
 */
#pragma warning disable 1591

[assembly: global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemAttribute(typeof(AspNetCoreGeneratedDocument.Views_Shared_Commands__CommandCollapsed), @"mvc.1.0.view", @"/Views/Shared/Commands/_CommandCollapsed.cshtml")]
namespace AspNetCoreGeneratedDocument
{
    #line default
    using Microsoft.AspNetCore.Mvc;
    using Microsoft.AspNetCore.Mvc.Rendering;
    using Microsoft.AspNetCore.Mvc.Routing;
    using System;
    using System.Linq;
    using System.Threading.Tasks;
    using Mimerex.WebApp;
    using Mimerex.WebApp.Infrastructure;
    using Mimerex.WebApp.Models;
    using Mimerex.WebApp.Models.Commands;
    using Microsoft.Extensions.Configuration;
    using Microsoft.Extensions.Options;
    #nullable restore
    #line (1,2)-(1,42) "B:\147_Releases_Main\MimerexServices4\src\WebApp\Views\_ViewImports.cshtml"
    using Microsoft.AspNetCore.Http;

    #line default
    #line hidden
    #nullable disable
    #nullable restore
    #line (2,2)-(2,37) "B:\147_Releases_Main\MimerexServices4\src\WebApp\Views\_ViewImports.cshtml"
    using System.Security.Claims;

    #line default
    #line hidden
    #nullable disable
    #nullable restore
    #line (3,2)-(3,33) "B:\147_Releases_Main\MimerexServices4\src\WebApp\Views\_ViewImports.cshtml"
    using Newtonsoft.Json;

    #line default
    #line hidden
    #nullable disable
    #nullable restore
    #line (4,2)-(4,20) "B:\147_Releases_Main\MimerexServices4\src\WebApp\Views\_ViewImports.cshtml"
    using Mimerex.API;

    #line default
    #line hidden
    #nullable disable
    #nullable restore
    #line (5,2)-(5,21) "B:\147_Releases_Main\MimerexServices4\src\WebApp\Views\_ViewImports.cshtml"
    using Mimerex.Apps;

    #line default
    #line hidden
    #nullable disable
    #nullable restore
    #line (6,2)-(6,23) "B:\147_Releases_Main\MimerexServices4\src\WebApp\Views\_ViewImports.cshtml"
    using Mimerex.Context;

    #line default
    #line hidden
    #nullable disable
    #nullable restore
    #line (7,2)-(7,23) "B:\147_Releases_Main\MimerexServices4\src\WebApp\Views\_ViewImports.cshtml"
    using Mimerex.Global;

    #line default
    #line hidden
    #nullable disable
    #nullable restore
    #line (1,2)-(1,63) "B:\147_Releases_Main\MimerexServices4\src\WebApp\Views\Shared\Commands\_CommandCollapsed.cshtml"
    using Mimerex.WebApp.Models.Commands;

#line default
#line hidden
#nullable disable
    // These attributes bind the class to the view path also used in the assembly-level attribute,
    // so the path string here and there must stay identical for the view to be found by that path.
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorSourceChecksumAttribute(@"Sha256", @"e26caa4b96c48b7f1bdc57b9026d7b3c0ec924a77fb4c622428d9366fdc606b2", @"/Views/Shared/Commands/_CommandCollapsed.cshtml")]
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorSourceChecksumAttribute(@"Sha256", @"3c46c3baf2c536c263d1ec031a7f299845bdb0884230357533b772cc2c138e03", @"/Views/_ViewImports.cshtml")]
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemMetadataAttribute("Identifier", @"/Views/Shared/Commands/_CommandCollapsed.cshtml")]
    [global::System.Runtime.CompilerServices.CreateNewOnMetadataUpdateAttribute]
    #nullable restore
    internal sealed class Views_Shared_Commands__CommandCollapsed : global::Microsoft.AspNetCore.Mvc.Razor.RazorPage<global::Mimerex.WebApp.Models.Commands.Command>
    #nullable disable
    {
        #pragma warning disable 1998

        #region Fields and Properties

        /// <summary>
        /// Partial name pointing at this very view; the rollable branch uses it so each child
        /// command renders through the same branching, which lets a RollableCommand nested inside
        /// another produce a nested submenu to any depth the data holds.
        /// </summary>
        private static readonly global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute __tagHelperAttribute_0 = new global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute("name", (object)"~/Views/Shared/Commands/_CommandCollapsed.cshtml", global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
        /// <summary>
        /// Current tag-helper context; reassigned by each Begin and restored by the matching End,
        /// so it is only meaningful between those two calls.
        /// </summary>
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperExecutionContext __tagHelperExecutionContext;
        /// <summary>
        /// Executes the tag helpers attached to a context; one runner serves both partial
        /// renderings in this view.
        /// </summary>
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperRunner __tagHelperRunner = new global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperRunner();
        /// <summary>
        /// Holds the partial name captured as text in the custom-option branch, between
        /// EndWriteTagHelperAttribute and its assignment to Name.
        /// </summary>
        private string __tagHelperStringValueBuffer;
        /// <summary>
        /// Backing store for the scope manager, left null until the first partial is rendered so
        /// views that never reach a partial never allocate one.
        /// </summary>
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperScopeManager __backed__tagHelperScopeManager = null;
        /// <summary>
        /// Lazily creates the scope manager, wiring it to the page's start and end writing-scope
        /// methods so tag-helper content is buffered apart from the main output.
        /// </summary>
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperScopeManager __tagHelperScopeManager
        {
            get
            {
                if (__backed__tagHelperScopeManager == null)
                {
                    // The two page methods passed here are what let Begin and End push and pop a
                    // separate output buffer for each tag helper.
                    __backed__tagHelperScopeManager = new global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperScopeManager(StartTagHelperWritingScope, EndTagHelperWritingScope);
                }
                return __backed__tagHelperScopeManager;
            }
        }
        /// <summary>
        /// Reused field for the partial tag helper; a fresh instance is created by CreateTagHelper
        /// before every partial render, so no settings carry over between children.
        /// </summary>
        private global::Microsoft.AspNetCore.Mvc.TagHelpers.PartialTagHelper __Microsoft_AspNetCore_Mvc_TagHelpers_PartialTagHelper;
        #endregion

        #region Razor Injections

        /// <summary>
        /// Properties marked with RazorInject are filled by the Razor activator before ExecuteAsync
        /// runs; the private setters keep them fixed for the rest of the render.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.ViewFeatures.IModelExpressionProvider ModelExpressionProvider { get; private set; }

        /// <summary>
        /// URL helper used by every branch that calls DefaultAction to turn the model's Action,
        /// Controller and RouteVariables into the link written into onclick or data-href.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.IUrlHelper Url { get; private set; }

        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.IViewComponentHelper Component { get; private set; }

        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.Rendering.IJsonHelper Json { get; private set; }

        /// <summary>
        /// HTML helper typed to Command, matching the page's model type.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.Rendering.IHtmlHelper<Mimerex.WebApp.Models.Commands.Command> Html { get; private set; }
        #endregion
        #line hidden
        #pragma warning restore 1998
        #nullable restore
        /// <summary>
        /// Chooses the markup by testing the model in order; the first match wins and the later
        /// tests are never evaluated, so a command with Action "CustomCommand" that also has a Url
        /// renders as a custom command and its Url is ignored. The local functions declared near
        /// the end of this method can be called above their declaration and read Model and ViewBag
        /// directly.
        /// </summary>
        public async override global::System.Threading.Tasks.Task ExecuteAsync()
        {
#nullable restore
#line (1,2)-(10,64) 3 "B:\147_Releases_Main\MimerexServices4\src\WebApp\Views\Shared\Commands\_CommandCollapsed.cshtml"
WriteLiteral("\r\n");
#nullable disable
                                                 // The type test comes before any Action comparison,
                                                 // so a RollableCommand whose Action is
                                                 // "GetNotifications" still renders as a submenu.
                                                 if (Model is RollableCommand || Model is CommandWithCustomOption)
{

#line default
#line hidden
#nullable disable

#nullable restore
#line (10,66)-(12,12) 3 "B:\147_Releases_Main\MimerexServices4\src\WebApp\Views\Shared\Commands\_CommandCollapsed.cshtml"
// The parent item carries no class, onclick or link; its only role is to host the submenu slot
// written below.
WriteLiteral("    <fluent-menu-item tabindex=\"0\" role=\"menuitem\" data-indent=\"0\">\r\n");

#line default
#line hidden
#nullable disable

#nullable restore
#line (12,16)-(12,17) 1 "B:\147_Releases_Main\MimerexServices4\src\WebApp\Views\Shared\Commands\_CommandCollapsed.cshtml"
 // RenderIcon writes straight into the output, so it must run after the opening tag and before the
 // text for the icon to land in the item's start slot.
 RenderIcon(Model);

#line default
#line hidden
#nullable disable

#nullable restore
#line (12,18)-(13,8) 3 "B:\147_Releases_Main\MimerexServices4\src\WebApp\Views\Shared\Commands\_CommandCollapsed.cshtml"
WriteLiteral("        ");

#line default
#line hidden
#nullable disable

#nullable restore
#line (13,8)-(13,21) 1 "B:\147_Releases_Main\MimerexServices4\src\WebApp\Views\Shared\Commands\_CommandCollapsed.cshtml"
Write(Model.Text);

#line default
#line hidden
#nullable disable

#nullable restore
#line (13,21)-(15,12) 3 "B:\147_Releases_Main\MimerexServices4\src\WebApp\Views\Shared\Commands\_CommandCollapsed.cshtml"
// Children go into the submenu slot, which the menu item shows as its nested list.
WriteLiteral("\r\n        <fluent-menu-list slot=\"submenu\">\r\n");

#line default
#line hidden
#nullable disable

#nullable restore
#line (16,21)-(17,25) 1 "B:\147_Releases_Main\MimerexServices4\src\WebApp\Views\Shared\Commands\_CommandCollapsed.cshtml"
                    // The outer test leaves only two model types here, so when the model is not a
                    // RollableCommand the cast to CommandWithCustomOption in the else branch
                    // holds.
                    if (Model is RollableCommand)
                    {
                        // Each child is rendered in order; an empty Commands list yields an empty
                        // submenu, while a null list makes foreach throw a NullReferenceException.
                        foreach (Command option in ((RollableCommand)Model).Commands)
                        {
                            // ViewBag is dynamic, so OutlookAddin is converted to bool at run
                            // time; a missing entry comes back as null, which cannot convert to
                            // bool and fails the render.
                            if (ViewBag.OutlookAddin)
                            {
                                // Only the exact string "_blank" is matched; other targets pass
                                // through unchanged.
                                if (option.Target == "_blank")
                                {
                                    // This writes to the child Command object itself, so anything
                                    // that reads its Target later in the same request sees the
                                    // empty value too.
                                    option.Target = "";
                                }
                            }

#line default
#line hidden
#nullable disable
#nullable restore
#line (25,32)-(26,28) 3 "B:\147_Releases_Main\MimerexServices4\src\WebApp\Views\Shared\Commands\_CommandCollapsed.cshtml"
// Indentation in front of each child partial in the emitted HTML.
WriteLiteral("                    ");

#line default
#line hidden
#nullable disable
            // Opens a self-closing partial tag scope with an empty body; this Begin must be
            // matched by the End after Write or later scopes would nest under it.
            __tagHelperExecutionContext = __tagHelperScopeManager.Begin("partial", global::Microsoft.AspNetCore.Razor.TagHelpers.TagMode.SelfClosing, "e26caa4b96c48b7f1bdc57b9026d7b3c0ec924a77fb4c622428d9366fdc606b25842", async() => {
            }
            );
            // A new helper per child keeps Name and Model from the previous iteration out of this
            // one.
            __Microsoft_AspNetCore_Mvc_TagHelpers_PartialTagHelper = CreateTagHelper<global::Microsoft.AspNetCore.Mvc.TagHelpers.PartialTagHelper>();
            __tagHelperExecutionContext.Add(__Microsoft_AspNetCore_Mvc_TagHelpers_PartialTagHelper);
            // Points the partial at this same view, which is what makes the rendering recursive.
            __Microsoft_AspNetCore_Mvc_TagHelpers_PartialTagHelper.Name = (string)__tagHelperAttribute_0.Value;
            __tagHelperExecutionContext.AddTagHelperAttribute(__tagHelperAttribute_0);
            // The child becomes the Model of the nested render, so it is tested again from the top
            // of the branching, including the RollableCommand test.
            __Microsoft_AspNetCore_Mvc_TagHelpers_PartialTagHelper.Model = (object)option;
            __tagHelperExecutionContext.AddTagHelperAttribute("model", __Microsoft_AspNetCore_Mvc_TagHelpers_PartialTagHelper.Model, global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
            // Running the helper is what actually renders the partial into the helper's output.
            await __tagHelperRunner.RunAsync(__tagHelperExecutionContext);
            // The partial helper normally fills its own content; if it leaves the content
            // untouched, the empty body is executed to produce it.
            if (!__tagHelperExecutionContext.Output.IsContentModified)
            {
                await __tagHelperExecutionContext.SetOutputContentAsync();
            }
            // Emits the rendered child into the page output before the scope is closed.
            Write(__tagHelperExecutionContext.Output);
            // Restores the previous context, keeping scopes balanced for the next iteration and
            // for any enclosing scope.
            __tagHelperExecutionContext = __tagHelperScopeManager.End();
#nullable restore
#line (26,87)-(28,16) 3 "B:\147_Releases_Main\MimerexServices4\src\WebApp\Views\Shared\Commands\_CommandCollapsed.cshtml"
// Line break after each child so children appear on separate lines in the submenu.
WriteLiteral("\r\n");

#line default
#line hidden
#nullable disable

#nullable restore
#line (28,21)-(35,42) 1 "B:\147_Releases_Main\MimerexServices4\src\WebApp\Views\Shared\Commands\_CommandCollapsed.cshtml"
                        }
                    }
                    else
                    {

#line default
#line hidden
#nullable disable
#nullable restore
#line (35,32)-(36,28) 3 "B:\147_Releases_Main\MimerexServices4\src\WebApp\Views\Shared\Commands\_CommandCollapsed.cshtml"
WriteLiteral("                ");

#line default
#line hidden
#nullable disable
            // Opens the scope for the custom option partial, whose view is chosen by the model
            // rather than fixed.
            __tagHelperExecutionContext = __tagHelperScopeManager.Begin("partial", global::Microsoft.AspNetCore.Razor.TagHelpers.TagMode.SelfClosing, "e26caa4b96c48b7f1bdc57b9026d7b3c0ec924a77fb4c622428d9366fdc606b27758", async() => {
            }
            );
            __Microsoft_AspNetCore_Mvc_TagHelpers_PartialTagHelper = CreateTagHelper<global::Microsoft.AspNetCore.Mvc.TagHelpers.PartialTagHelper>();
            __tagHelperExecutionContext.Add(__Microsoft_AspNetCore_Mvc_TagHelpers_PartialTagHelper);
            // Starts capturing written text as the attribute value; everything written until
            // EndWriteTagHelperAttribute becomes the partial name.
            BeginWriteTagHelperAttribute();
#nullable restore
#line (36,105)-(36,149) 1 "B:\147_Releases_Main\MimerexServices4\src\WebApp\Views\Shared\Commands\_CommandCollapsed.cshtml"
// The path is written raw into the capture buffer, so it reaches Name exactly as stored on the
// model.
WriteLiteral(((CommandWithCustomOption)Model).CustomOptionPath);

#line default
#line hidden
#nullable disable
            // Turns the captured text into a string; for a CustomOptionPath "~/Views/X.cshtml" the
            // buffer holds exactly that string.
            __tagHelperStringValueBuffer = EndWriteTagHelperAttribute();
            __Microsoft_AspNetCore_Mvc_TagHelpers_PartialTagHelper.Name = __tagHelperStringValueBuffer;
            __tagHelperExecutionContext.AddTagHelperAttribute("name", __Microsoft_AspNetCore_Mvc_TagHelpers_PartialTagHelper.Name, global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
#nullable restore
#line 36 "B:\147_Releases_Main\MimerexServices4\src\WebApp\Views\Shared\Commands\_CommandCollapsed.cshtml"
                                   // OptionModel, not the command, is the model the custom partial
                                   // receives, so that view must accept OptionModel's type.
                                   __Microsoft_AspNetCore_Mvc_TagHelpers_PartialTagHelper.Model = ((CommandWithCustomOption)Model).OptionModel;

#line default
#line hidden
#nullable disable
            __tagHelperExecutionContext.AddTagHelperAttribute("model", __Microsoft_AspNetCore_Mvc_TagHelpers_PartialTagHelper.Model, global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
            // Renders the custom partial the same way as the child partials above.
            await __tagHelperRunner.RunAsync(__tagHelperExecutionContext);
            if (!__tagHelperExecutionContext.Output.IsContentModified)
            {
                await __tagHelperExecutionContext.SetOutputContentAsync();
            }
            Write(__tagHelperExecutionContext.Output);
            // Closes the custom-option scope; Begin and End stay paired as in the rollable loop.
            __tagHelperExecutionContext = __tagHelperScopeManager.End();
#nullable restore
#line (36,151)-(38,12) 3 "B:\147_Releases_Main\MimerexServices4\src\WebApp\Views\Shared\Commands\_CommandCollapsed.cshtml"
WriteLiteral("\r\n");

#line default
#line hidden
#nullable disable
#nullable restore
#line (38,16)-(38,18) 1 "B:\147_Releases_Main\MimerexServices4\src\WebApp\Views\Shared\Commands\_CommandCollapsed.cshtml"
    }

#line default
#line hidden
#nullable disable

#nullable restore
#line (38,19)-(39,42) 3 "B:\147_Releases_Main\MimerexServices4\src\WebApp\Views\Shared\Commands\_CommandCollapsed.cshtml"
// Closes the submenu list and the parent item opened before the icon.
WriteLiteral("        </fluent-menu-list>\r\n    </fluent-menu-item>\r\n");

#line default
#line hidden
#nullable disable
#nullable restore
#line (40,8)-(41,80) 1 "B:\147_Releases_Main\MimerexServices4\src\WebApp\Views\Shared\Commands\_CommandCollapsed.cshtml"
    }
    else if (Model.Action == "GetNotifications" || Model.Action == "CancelNotifications")
    {
        // Notification commands get a URL built from Action, Controller and RouteVariables; it
        // feeds only the onclick call and no data-href is written.
        string urlAction = Url.DefaultAction(Model.Action, Model.Controller, Model.RouteVariables);

#line default
#line hidden
#nullable disable
#nullable restore
#line (41,85)-(41,161) 3 "B:\147_Releases_Main\MimerexServices4\src\WebApp\Views\Shared\Commands\_CommandCollapsed.cshtml"
// Each flat branch opens the same menu item tag and then adds its own attributes before closing it
// with '>'.
WriteLiteral("        <fluent-menu-item tabindex=\"0\" role=\"menuitem\" data-indent=\"0\"");

#line default
#line hidden
#nullable disable
            // The last argument is the number of values that follow; with two values the class
            // attribute is always written, so a command with no Class and no separator still
            // renders class="".
            BeginWriteAttribute("class", "\r\n                          class=\"", 1291, "\"", 1384, 2);
#nullable restore
#line (41,162)-(42,51) 3 "B:\147_Releases_Main\MimerexServices4\src\WebApp\Views\Shared\Commands\_CommandCollapsed.cshtml"
// Class comes first with no separator of its own.
WriteAttributeValue("", 1326, Model.Class, 1326, 12, false);

#line default
#line hidden
#nullable disable
#nullable restore
#line (42,63)-(42,117) 1 "B:\147_Releases_Main\MimerexServices4\src\WebApp\Views\Shared\Commands\_CommandCollapsed.cshtml"
// The separator class is prefixed by a space; with Class "wide" and Separator true the attribute
// reads class="wide command-separator".
WriteAttributeValue(" ", 1338, Model.Separator ? "command-separator" : "", 1339, 45, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            BeginWriteAttribute("onclick", "\r\n                          onclick=\"", 1385, "\"", 1451, 3);
#nullable restore
#line (42,117)-(43,50) 3 "B:\147_Releases_Main\MimerexServices4\src\WebApp\Views\Shared\Commands\_CommandCollapsed.cshtml"
// Literal start of the notification handler call; the URL is wrapped in single quotes so the
// script receives it as a string.
WriteAttributeValue("", 1422, "NotificationsStuff('", 1422, 20, true);

#line default
#line hidden
#nullable disable
#nullable restore
#line (43,70)-(43,110) 1 "B:\147_Releases_Main\MimerexServices4\src\WebApp\Views\Shared\Commands\_CommandCollapsed.cshtml"
// The URL is a non-literal value, so it is HTML-encoded inside the attribute; with urlAction
// "/n/get" the result is onclick="NotificationsStuff('/n/get')".
WriteAttributeValue("", 1442, urlAction, 1442, 7, false);

#line default
#line hidden
#nullable disable
#nullable restore
#line (43,110)-(44,21) 3 "B:\147_Releases_Main\MimerexServices4\src\WebApp\Views\Shared\Commands\_CommandCollapsed.cshtml"
WriteAttributeValue("", 1449, "')", 1449, 2, true);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
#nullable restore
#line (44,21)-(45,12) 3 "B:\147_Releases_Main\MimerexServices4\src\WebApp\Views\Shared\Commands\_CommandCollapsed.cshtml"
WriteLiteral(">\r\n");

#line default
#line hidden
#nullable disable

#nullable restore
#line (45,16)-(45,17) 1 "B:\147_Releases_Main\MimerexServices4\src\WebApp\Views\Shared\Commands\_CommandCollapsed.cshtml"
 // Icon, then text, in the same order as every other branch.
 RenderIcon(Model);

#line default
#line hidden
#nullable disable

#nullable restore
#line (45,18)-(46,12) 3 "B:\147_Releases_Main\MimerexServices4\src\WebApp\Views\Shared\Commands\_CommandCollapsed.cshtml"
WriteLiteral("            ");

#line default
#line hidden
#nullable disable

#nullable restore
#line (46,12)-(46,25) 1 "B:\147_Releases_Main\MimerexServices4\src\WebApp\Views\Shared\Commands\_CommandCollapsed.cshtml"
// Model.Text is written encoded, so markup in the text appears as text, not as tags.
Write(Model.Text);

#line default
#line hidden
#nullable disable

#nullable restore
#line (46,25)-(48,8) 3 "B:\147_Releases_Main\MimerexServices4\src\WebApp\Views\Shared\Commands\_CommandCollapsed.cshtml"
WriteLiteral("\r\n        </fluent-menu-item>\r\n");

#line default
#line hidden
#nullable disable
#nullable restore
#line (49,8)-(50,64) 1 "B:\147_Releases_Main\MimerexServices4\src\WebApp\Views\Shared\Commands\_CommandCollapsed.cshtml"
    }
    else if (Model.Action == "CustomCommand")
    {

#line default
#line hidden
#nullable disable
#nullable restore
#line (50,70)-(50,165) 3 "B:\147_Releases_Main\MimerexServices4\src\WebApp\Views\Shared\Commands\_CommandCollapsed.cshtml"
// Custom commands use a handler call that gets both the URL and a flag, with no data-href or
// target.
WriteLiteral("        <fluent-menu-item tabindex=\"0\" role=\"menuitem\" data-indent=\"0\"");

#line default
#line hidden
#nullable disable
            BeginWriteAttribute("class", "\r\n                          class=\"", 1671, "\"", 1771, 3);
#nullable restore
#line (50,166)-(51,62) 3 "B:\147_Releases_Main\MimerexServices4\src\WebApp\Views\Shared\Commands\_CommandCollapsed.cshtml"
// Every custom command gets the "custom" class ahead of the model's own classes, giving
// class="custom wide command-separator" for Class "wide" and Separator true.
WriteAttributeValue("", 1706, "custom", 1706, 6, true);

#line default
#line hidden
#nullable disable
#nullable restore
#line (51,62)-(51,74) 1 "B:\147_Releases_Main\MimerexServices4\src\WebApp\Views\Shared\Commands\_CommandCollapsed.cshtml"
WriteAttributeValue(" ", 1712, Model.Class, 1713, 12, false);

#line default
#line hidden
#nullable disable
#nullable restore
#line (51,74)-(51,128) 1 "B:\147_Releases_Main\MimerexServices4\src\WebApp\Views\Shared\Commands\_CommandCollapsed.cshtml"
WriteAttributeValue(" ", 1725, Model.Separator ? "command-separator" : "", 1726, 45, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            BeginWriteAttribute("onclick", "\r\n                          onclick=\"", 1772, "\"", 1911, 4);
#nullable restore
#line (51,128)-(52,50) 3 "B:\147_Releases_Main\MimerexServices4\src\WebApp\Views\Shared\Commands\_CommandCollapsed.cshtml"
WriteAttributeValue("", 1809, "CustomCommandControl('", 1809, 22, true);

#line default
#line hidden
#nullable disable
#nullable restore
#line (52,70)-(52,142) 1 "B:\147_Releases_Main\MimerexServices4\src\WebApp\Views\Shared\Commands\_CommandCollapsed.cshtml"
// The URL is rebuilt here inline rather than stored, and it is HTML-encoded in the attribute like
// the other non-literal values.
WriteAttributeValue("", 1831, Url.DefaultAction(Model.Action, Model.Controller, Model.RouteVariables), 1831, 72, false);

#line default
#line hidden
#nullable disable
#nullable restore
#line (52,142)-(53,37) 3 "B:\147_Releases_Main\MimerexServices4\src\WebApp\Views\Shared\Commands\_CommandCollapsed.cshtml"
// Closes the quoted URL and adds the comma; together with the next value the handler reads
// CustomCommandControl('url', true).
WriteAttributeValue("", 1903, "',", 1903, 2, true);

#line default
#line hidden
#nullable disable
#nullable restore
#line (53,37)-(54,21) 3 "B:\147_Releases_Main\MimerexServices4\src\WebApp\Views\Shared\Commands\_CommandCollapsed.cshtml"
// The space prefix on this value supplies the gap after the comma.
WriteAttributeValue(" ", 1905, "true)", 1906, 6, true);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
#nullable restore
#line (54,21)-(55,12) 3 "B:\147_Releases_Main\MimerexServices4\src\WebApp\Views\Shared\Commands\_CommandCollapsed.cshtml"
WriteLiteral(">\r\n");

#line default
#line hidden
#nullable disable

#nullable restore
#line (55,16)-(55,17) 1 "B:\147_Releases_Main\MimerexServices4\src\WebApp\Views\Shared\Commands\_CommandCollapsed.cshtml"
 RenderIcon(Model);

#line default
#line hidden
#nullable disable

#nullable restore
#line (55,18)-(56,12) 3 "B:\147_Releases_Main\MimerexServices4\src\WebApp\Views\Shared\Commands\_CommandCollapsed.cshtml"
WriteLiteral("            ");

#line default
#line hidden
#nullable disable

#nullable restore
#line (56,12)-(56,25) 1 "B:\147_Releases_Main\MimerexServices4\src\WebApp\Views\Shared\Commands\_CommandCollapsed.cshtml"
Write(Model.Text);

#line default
#line hidden
#nullable disable

#nullable restore
#line (56,25)-(58,8) 3 "B:\147_Releases_Main\MimerexServices4\src\WebApp\Views\Shared\Commands\_CommandCollapsed.cshtml"
WriteLiteral("\r\n        </fluent-menu-item>\r\n");

#line default
#line hidden
#nullable disable
#nullable restore
#line (59,8)-(60,61) 1 "B:\147_Releases_Main\MimerexServices4\src\WebApp\Views\Shared\Commands\_CommandCollapsed.cshtml"
    }
    else if (Model.Action == "CommandsForAction")
    {

#line default
#line hidden
#nullable disable
#nullable restore
#line (60,67)-(60,162) 3 "B:\147_Releases_Main\MimerexServices4\src\WebApp\Views\Shared\Commands\_CommandCollapsed.cshtml"
// Commands of this kind carry only class, icon and text; no onclick, data-href or target is
// written.
WriteLiteral("        <fluent-menu-item tabindex=\"0\" role=\"menuitem\" data-indent=\"0\"");

#line default
#line hidden
#nullable disable
            BeginWriteAttribute("class", "\r\n                          class=\"", 2135, "\"", 2228, 2);
#nullable restore
#line (60,163)-(61,51) 3 "B:\147_Releases_Main\MimerexServices4\src\WebApp\Views\Shared\Commands\_CommandCollapsed.cshtml"
// Same class composition as the notification branch: model classes, then the separator class.
WriteAttributeValue("", 2170, Model.Class, 2170, 12, false);

#line default
#line hidden
#nullable disable
#nullable restore
#line (61,63)-(61,117) 1 "B:\147_Releases_Main\MimerexServices4\src\WebApp\Views\Shared\Commands\_CommandCollapsed.cshtml"
WriteAttributeValue(" ", 2182, Model.Separator ? "command-separator" : "", 2183, 45, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
#nullable restore
#line (61,117)-(62,12) 3 "B:\147_Releases_Main\MimerexServices4\src\WebApp\Views\Shared\Commands\_CommandCollapsed.cshtml"
WriteLiteral(">\r\n");

#line default
#line hidden
#nullable disable

#nullable restore
#line (62,16)-(62,17) 1 "B:\147_Releases_Main\MimerexServices4\src\WebApp\Views\Shared\Commands\_CommandCollapsed.cshtml"
 RenderIcon(Model);

#line default
#line hidden
#nullable disable

#nullable restore
#line (62,18)-(63,12) 3 "B:\147_Releases_Main\MimerexServices4\src\WebApp\Views\Shared\Commands\_CommandCollapsed.cshtml"
WriteLiteral("            ");

#line default
#line hidden
#nullable disable

#nullable restore
#line (63,12)-(63,25) 1 "B:\147_Releases_Main\MimerexServices4\src\WebApp\Views\Shared\Commands\_CommandCollapsed.cshtml"
Write(Model.Text);

#line default
#line hidden
#nullable disable

#nullable restore
#line (63,25)-(65,8) 3 "B:\147_Releases_Main\MimerexServices4\src\WebApp\Views\Shared\Commands\_CommandCollapsed.cshtml"
// Closes the item without any click behaviour of its own.
WriteLiteral("\r\n        </fluent-menu-item>\r\n");

#line default
#line hidden
#nullable disable
#nullable restore
#line (66,8)-(67,78) 1 "B:\147_Releases_Main\MimerexServices4\src\WebApp\Views\Shared\Commands\_CommandCollapsed.cshtml"
    }
    else if (Model.PutUrlIntoJSFunction)
    {
        // URL built from the model's routing values, to be spliced into the script held in
        // Function.
        string urlAction = Url.DefaultAction(Model.Action, Model.Controller, Model.RouteVariables);
        // Every occurrence of "#placeholder#" is replaced; for Function "go('#placeholder#')" and
        // URL "/a/b" the result is "go('/a/b')". A Function with no placeholder passes through
        // unchanged, and a null Function makes Replace throw.
        string function = Model.Function.Replace("#placeholder#", urlAction);

#line default
#line hidden
#nullable disable
#nullable restore
#line (67,83)-(67,162) 3 "B:\147_Releases_Main\MimerexServices4\src\WebApp\Views\Shared\Commands\_CommandCollapsed.cshtml"
WriteLiteral("        <fluent-menu-item tabindex=\"0\" role=\"menuitem\" data-indent=\"0\"");

#line default
#line hidden
#nullable disable
            // These items also get the "custom" class before the model's classes, like the
            // CustomCommand branch.
            BeginWriteAttribute("class", "\r\n                          class=\"", 2605, "\"", 2705, 3);
#nullable restore
#line (67,163)-(68,62) 3 "B:\147_Releases_Main\MimerexServices4\src\WebApp\Views\Shared\Commands\_CommandCollapsed.cshtml"
WriteAttributeValue("", 2640, "custom", 2640, 6, true);

#line default
#line hidden
#nullable disable
#nullable restore
#line (68,62)-(68,74) 1 "B:\147_Releases_Main\MimerexServices4\src\WebApp\Views\Shared\Commands\_CommandCollapsed.cshtml"
WriteAttributeValue(" ", 2646, Model.Class, 2647, 12, false);

#line default
#line hidden
#nullable disable
#nullable restore
#line (68,74)-(68,128) 1 "B:\147_Releases_Main\MimerexServices4\src\WebApp\Views\Shared\Commands\_CommandCollapsed.cshtml"
WriteAttributeValue(" ", 2659, Model.Separator ? "command-separator" : "", 2660, 45, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            // With a single value, Razor drops the whole attribute when that value is null; after
            // Replace the value is a string, so onclick is written.
            BeginWriteAttribute("onclick", "\r\n                          onclick=\"", 2706, "\"", 2752, 1);
#nullable restore
#line (68,128)-(69,28) 3 "B:\147_Releases_Main\MimerexServices4\src\WebApp\Views\Shared\Commands\_CommandCollapsed.cshtml"
// The completed script is HTML-encoded as the attribute value and decoded by the browser before it
// runs.
WriteAttributeValue("", 2743, function, 2743, 9, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
#nullable restore
#line (69,28)-(70,12) 3 "B:\147_Releases_Main\MimerexServices4\src\WebApp\Views\Shared\Commands\_CommandCollapsed.cshtml"
WriteLiteral(">\r\n");

#line default
#line hidden
#nullable disable

#nullable restore
#line (70,16)-(70,17) 1 "B:\147_Releases_Main\MimerexServices4\src\WebApp\Views\Shared\Commands\_CommandCollapsed.cshtml"
 RenderIcon(Model);

#line default
#line hidden
#nullable disable

#nullable restore
#line (70,18)-(71,12) 3 "B:\147_Releases_Main\MimerexServices4\src\WebApp\Views\Shared\Commands\_CommandCollapsed.cshtml"
WriteLiteral("            ");

#line default
#line hidden
#nullable disable

#nullable restore
#line (71,12)-(71,25) 1 "B:\147_Releases_Main\MimerexServices4\src\WebApp\Views\Shared\Commands\_CommandCollapsed.cshtml"
Write(Model.Text);

#line default
#line hidden
#nullable disable

#nullable restore
#line (71,25)-(73,8) 3 "B:\147_Releases_Main\MimerexServices4\src\WebApp\Views\Shared\Commands\_CommandCollapsed.cshtml"
WriteLiteral("\r\n        </fluent-menu-item>\r\n");

#line default
#line hidden
#nullable disable
#nullable restore
#line (74,8)-(75,76) 1 "B:\147_Releases_Main\MimerexServices4\src\WebApp\Views\Shared\Commands\_CommandCollapsed.cshtml"
    }
    else if (!string.IsNullOrEmpty(Model.Function))
    {

#line default
#line hidden
#nullable disable
#nullable restore
#line (75,82)-(75,177) 3 "B:\147_Releases_Main\MimerexServices4\src\WebApp\Views\Shared\Commands\_CommandCollapsed.cshtml"
// Reached only when Function has text but PutUrlIntoJSFunction is false.
WriteLiteral("        <fluent-menu-item tabindex=\"0\" role=\"menuitem\" data-indent=\"0\"");

#line default
#line hidden
#nullable disable
            BeginWriteAttribute("class", "\r\n                          class=\"", 2978, "\"", 3071, 2);
#nullable restore
#line (76,26)-(76,70) 1 "B:\147_Releases_Main\MimerexServices4\src\WebApp\Views\Shared\Commands\_CommandCollapsed.cshtml"
WriteAttributeValue("", 3013, Model.Class, 3013, 12, false);

#line default
#line hidden
#nullable disable
#nullable restore
#line (76,71)-(76,125) 1 "B:\147_Releases_Main\MimerexServices4\src\WebApp\Views\Shared\Commands\_CommandCollapsed.cshtml"
WriteAttributeValue(" ", 3025, Model.Separator ? "command-separator" : "", 3026, 45, false);

#line default
#line hidden
#nullable disable
            // Unlike the other branches, no onclick attribute is opened here; the Function text is
            // written next, inside the opening tag.
            EndWriteAttribute();
#nullable restore
#line (76,127)-(77,58) 3 "B:\147_Releases_Main\MimerexServices4\src\WebApp\Views\Shared\Commands\_CommandCollapsed.cshtml"
WriteLiteral("\r\n                          ");

#line default
#line hidden
#nullable disable

#nullable restore
#line (77,26)-(77,47) 1 "B:\147_Releases_Main\MimerexServices4\src\WebApp\Views\Shared\Commands\_CommandCollapsed.cshtml"
// Function is placed in the opening tag itself, after the class attribute, through Write, so it is
// HTML-encoded like any other expression output.
Write(Model.Function);

#line default
#line hidden
#nullable disable

#nullable restore
#line (77,47)-(78,12) 3 "B:\147_Releases_Main\MimerexServices4\src\WebApp\Views\Shared\Commands\_CommandCollapsed.cshtml"
WriteLiteral(">\r\n");

#line default
#line hidden
#nullable disable

#nullable restore
#line (78,16)-(78,17) 1 "B:\147_Releases_Main\MimerexServices4\src\WebApp\Views\Shared\Commands\_CommandCollapsed.cshtml"
 RenderIcon(Model);

#line default
#line hidden
#nullable disable

#nullable restore
#line (78,18)-(79,12) 3 "B:\147_Releases_Main\MimerexServices4\src\WebApp\Views\Shared\Commands\_CommandCollapsed.cshtml"
WriteLiteral("            ");

#line default
#line hidden
#nullable disable

#nullable restore
#line (79,12)-(79,25) 1 "B:\147_Releases_Main\MimerexServices4\src\WebApp\Views\Shared\Commands\_CommandCollapsed.cshtml"
Write(Model.Text);

#line default
#line hidden
#nullable disable

#nullable restore
#line (79,25)-(81,8) 3 "B:\147_Releases_Main\MimerexServices4\src\WebApp\Views\Shared\Commands\_CommandCollapsed.cshtml"
WriteLiteral("\r\n        </fluent-menu-item>\r\n");

#line default
#line hidden
#nullable disable
#nullable restore
#line (82,8)-(83,72) 1 "B:\147_Releases_Main\MimerexServices4\src\WebApp\Views\Shared\Commands\_CommandCollapsed.cshtml"
    }
    else if (!string.IsNullOrEmpty(Model.Url))
    {
        // The model's own Url is used unchanged and turned into a click handler by GetOnClick.
        string onclick = GetOnClick(Model.Url);

#line default
#line hidden
#nullable disable
#nullable restore
#line (83,77)-(83,172) 3 "B:\147_Releases_Main\MimerexServices4\src\WebApp\Views\Shared\Commands\_CommandCollapsed.cshtml"
WriteLiteral("        <fluent-menu-item tabindex=\"0\" role=\"menuitem\" data-indent=\"0\"");

#line default
#line hidden
#nullable disable
            BeginWriteAttribute("class", "\r\n                          class=\"", 3384, "\"", 3477, 2);
#nullable restore
#line (84,26)-(84,70) 1 "B:\147_Releases_Main\MimerexServices4\src\WebApp\Views\Shared\Commands\_CommandCollapsed.cshtml"
WriteAttributeValue("", 3419, Model.Class, 3419, 12, false);

#line default
#line hidden
#nullable disable
#nullable restore
#line (84,71)-(84,125) 1 "B:\147_Releases_Main\MimerexServices4\src\WebApp\Views\Shared\Commands\_CommandCollapsed.cshtml"
WriteAttributeValue(" ", 3431, Model.Separator ? "command-separator" : "", 3432, 45, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
#nullable restore
#line (84,127)-(85,26) 3 "B:\147_Releases_Main\MimerexServices4\src\WebApp\Views\Shared\Commands\_CommandCollapsed.cshtml"
// data-href is written by hand as literal text plus an encoded Write, so the quotes around it come
// from these literals.
WriteLiteral("\r\n                          data-href=\"");

#line default
#line hidden
#nullable disable

#nullable restore
#line (85,39)-(85,52) 1 "B:\147_Releases_Main\MimerexServices4\src\WebApp\Views\Shared\Commands\_CommandCollapsed.cshtml"
// The link goes out HTML-encoded inside the quotes opened just before.
Write(Model.Url);

#line default
#line hidden
#nullable disable
#nullable restore
#line (85,52)-(85,53) 3 "B:\147_Releases_Main\MimerexServices4\src\WebApp\Views\Shared\Commands\_CommandCollapsed.cshtml"
WriteLiteral("\"");

#line default
#line hidden
#nullable disable
            // Target is the only value, so a null Target drops the target attribute entirely
            // instead of writing target="".
            BeginWriteAttribute("target", "\r\n                          target=\"", 3528, "\"", 3577, 1);
#nullable restore
#line (85,107)-(85,120) 1 "B:\147_Releases_Main\MimerexServices4\src\WebApp\Views\Shared\Commands\_CommandCollapsed.cshtml"
WriteAttributeValue("", 3564, Model.Target, 3564, 13, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            // onclick is always written here, because GetOnClick never returns null.
            BeginWriteAttribute("onclick", "\r\n                          onclick=\"", 3578, "\"", 3623, 1);
#nullable restore
#line (85,176)-(85,183) 1 "B:\147_Releases_Main\MimerexServices4\src\WebApp\Views\Shared\Commands\_CommandCollapsed.cshtml"
WriteAttributeValue("", 3615, onclick, 3615, 8, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
#nullable restore
#line (85,185)-(86,12) 3 "B:\147_Releases_Main\MimerexServices4\src\WebApp\Views\Shared\Commands\_CommandCollapsed.cshtml"
WriteLiteral(">\r\n");

#line default
#line hidden
#nullable disable

#nullable restore
#line (86,16)-(86,17) 1 "B:\147_Releases_Main\MimerexServices4\src\WebApp\Views\Shared\Commands\_CommandCollapsed.cshtml"
 RenderIcon(Model);

#line default
#line hidden
#nullable disable

#nullable restore
#line (86,18)-(87,12) 3 "B:\147_Releases_Main\MimerexServices4\src\WebApp\Views\Shared\Commands\_CommandCollapsed.cshtml"
WriteLiteral("            ");

#line default
#line hidden
#nullable disable

#nullable restore
#line (87,12)-(87,25) 1 "B:\147_Releases_Main\MimerexServices4\src\WebApp\Views\Shared\Commands\_CommandCollapsed.cshtml"
Write(Model.Text);

#line default
#line hidden
#nullable disable

#nullable restore
#line (87,25)-(90,8) 3 "B:\147_Releases_Main\MimerexServices4\src\WebApp\Views\Shared\Commands\_CommandCollapsed.cshtml"
WriteLiteral("\r\n        </fluent-menu-item>\r\n");

#line default
#line hidden
#nullable disable
#nullable restore
#line (91,8)-(93,12) 1 "B:\147_Releases_Main\MimerexServices4\src\WebApp\Views\Shared\Commands\_CommandCollapsed.cshtml"
    }
    else
    {

#line default
#line hidden
#nullable disable

#nullable restore
#line (94,8)-(95,93) 1 "B:\147_Releases_Main\MimerexServices4\src\WebApp\Views\Shared\Commands\_CommandCollapsed.cshtml"
        // Fallback for commands with no special action, no Function and no Url: the link is built
        // from routing values and handled like a plain URL.
        string urlAction = Url.DefaultAction(Model.Action, Model.Controller, Model.RouteVariables);
        // Same handler logic as the Url branch, applied to the built URL.
        string onclick = GetOnClick(urlAction);

#line default
#line hidden
#nullable disable
#nullable restore
#line (95,98)-(95,177) 3 "B:\147_Releases_Main\MimerexServices4\src\WebApp\Views\Shared\Commands\_CommandCollapsed.cshtml"
WriteLiteral("        <fluent-menu-item tabindex=\"0\" role=\"menuitem\" data-indent=\"0\"");

#line default
#line hidden
#nullable disable
            BeginWriteAttribute("class", "\r\n                          class=\"", 3944, "\"", 4037, 2);
#nullable restore
#line (96,26)-(96,70) 1 "B:\147_Releases_Main\MimerexServices4\src\WebApp\Views\Shared\Commands\_CommandCollapsed.cshtml"
WriteAttributeValue("", 3979, Model.Class, 3979, 12, false);

#line default
#line hidden
#nullable disable
#nullable restore
#line (96,71)-(96,125) 1 "B:\147_Releases_Main\MimerexServices4\src\WebApp\Views\Shared\Commands\_CommandCollapsed.cshtml"
WriteAttributeValue(" ", 3991, Model.Separator ? "command-separator" : "", 3992, 45, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
#nullable restore
#line (96,127)-(97,26) 3 "B:\147_Releases_Main\MimerexServices4\src\WebApp\Views\Shared\Commands\_CommandCollapsed.cshtml"
WriteLiteral("\r\n                          data-href=\"");

#line default
#line hidden
#nullable disable

#nullable restore
#line (97,39)-(97,49) 1 "B:\147_Releases_Main\MimerexServices4\src\WebApp\Views\Shared\Commands\_CommandCollapsed.cshtml"
// The built URL is both the data-href and the argument inside onclick.
Write(urlAction);

#line default
#line hidden
#nullable disable
#nullable restore
#line (97,49)-(97,50) 3 "B:\147_Releases_Main\MimerexServices4\src\WebApp\Views\Shared\Commands\_CommandCollapsed.cshtml"
WriteLiteral("\"");

#line default
#line hidden
#nullable disable
            BeginWriteAttribute("target", "\r\n                          target=\"", 4082, "\"", 4131, 1);
#nullable restore
#line (97,104)-(97,117) 1 "B:\147_Releases_Main\MimerexServices4\src\WebApp\Views\Shared\Commands\_CommandCollapsed.cshtml"
// As in the Url branch, a null Target omits the target attribute.
WriteAttributeValue("", 4118, Model.Target, 4118, 13, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            BeginWriteAttribute("onclick", "\r\n                          onclick=\"", 4132, "\"", 4177, 1);
#nullable restore
#line (97,173)-(97,180) 1 "B:\147_Releases_Main\MimerexServices4\src\WebApp\Views\Shared\Commands\_CommandCollapsed.cshtml"
WriteAttributeValue("", 4169, onclick, 4169, 8, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
#nullable restore
#line (97,182)-(98,12) 3 "B:\147_Releases_Main\MimerexServices4\src\WebApp\Views\Shared\Commands\_CommandCollapsed.cshtml"
WriteLiteral(">\r\n");

#line default
#line hidden
#nullable disable

#nullable restore
#line (98,16)-(98,17) 1 "B:\147_Releases_Main\MimerexServices4\src\WebApp\Views\Shared\Commands\_CommandCollapsed.cshtml"
 RenderIcon(Model);

#line default
#line hidden
#nullable disable

#nullable restore
#line (98,18)-(99,12) 3 "B:\147_Releases_Main\MimerexServices4\src\WebApp\Views\Shared\Commands\_CommandCollapsed.cshtml"
WriteLiteral("            ");

#line default
#line hidden
#nullable disable

#nullable restore
#line (99,12)-(99,25) 1 "B:\147_Releases_Main\MimerexServices4\src\WebApp\Views\Shared\Commands\_CommandCollapsed.cshtml"
Write(Model.Text);

#line default
#line hidden
#nullable disable

#nullable restore
#line (99,25)-(101,12) 3 "B:\147_Releases_Main\MimerexServices4\src\WebApp\Views\Shared\Commands\_CommandCollapsed.cshtml"
WriteLiteral("\r\n        </fluent-menu-item>\r\n");

#line default
#line hidden
#nullable disable
#nullable restore
#line (101,5)-(101,6) 1 "B:\147_Releases_Main\MimerexServices4\src\WebApp\Views\Shared\Commands\_CommandCollapsed.cshtml"
    }

#line default
#line hidden
#nullable disable
            // Line break after whichever single item was written.
            WriteLiteral("\r\n");

#nullable restore
#line (103,1)-(104,95) 112 "B:\147_Releases_Main\MimerexServices4\src\WebApp\Views\Shared\Commands\_CommandCollapsed.cshtml"



// Builds the onclick text for a URL from the model's flags. The default "true" is a handler that
// does nothing beyond allowing the click. OpenInDrawer takes priority over the popup, so a model
// with both flags set opens the drawer: for url "/x" the result is openDrawer(event, '/x').
string GetOnClick(string url)
{
    string onclick = "true";

    if (Model.OpenInDrawer)
    {
        onclick = $"openDrawer(event, '{url}')";
    }
    else
    {
        // MobileDeviceOrOA is read from dynamic ViewBag at run time; when it is true the popup is
        // skipped whatever OpenInPopup says, and the default "true" stays.
        if (!ViewBag.MobileDeviceOrOA && Model.OpenInPopup)
        {
            // Appends the right separator so the receiving script can add more query parameters:
            // "/a?id=3" becomes "/a?id=3&" and "/a" becomes "/a?". The url must be non-null here,
            // since Contains is called on it.
            string urlSplitChar = url.Contains("?") ? url + "&" : url + "?";
            // Approval cancellation reuses the popup conditions but calls its own handler instead
            // of openPopup.
            if (Model.Action == "CancelApproval")
            {
                onclick = "cancelApproval('" + urlSplitChar + "')";
            }
            else
            {
                // Standard popup: for "/a" the handler reads openPopup(event, '/a?').
                onclick = "openPopup(event, '" + urlSplitChar + "')";
            }
        }
    }

    // The returned text is later HTML-encoded when written into the onclick attribute.
    return onclick;
}



// Writes the leading icon for a command into the start slot. An image URL takes priority over a
// named font icon, and when Icon is null or both fields are empty nothing is written, so the item
// shows text only.
void RenderIcon(Command model)
{
    // The null-conditional makes a missing Icon count as empty instead of throwing.
    if (!string.IsNullOrEmpty(model.Icon?.IconUrl))
    {

#line default
#line hidden
#nullable disable
            // The image sits in the item's start slot, before the text.
            WriteLiteral("            <img slot=\"start\" class=\"command-img\"");
            BeginWriteAttribute("src", " src=\"", 4436, "\"", 4463, 1);
#nullable restore
#line (126,79)-(126,100) 2 "B:\147_Releases_Main\MimerexServices4\src\WebApp\Views\Shared\Commands\_CommandCollapsed.cshtml"
// The image source is HTML-encoded inside the attribute.
WriteAttributeValue("", 4442, model.Icon.IconUrl, 4442, 21, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            // The title repeats the command text as a hover tooltip on the icon.
            BeginWriteAttribute("title", " title=\"", 4464, "\"", 4485, 1);
#nullable restore
#line (126,114)-(126,126) 2 "B:\147_Releases_Main\MimerexServices4\src\WebApp\Views\Shared\Commands\_CommandCollapsed.cshtml"
WriteAttributeValue("", 4472, model.Text, 4472, 13, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral(" />\r\n");

#line (127,1)-(128,430) 112 "B:\147_Releases_Main\MimerexServices4\src\WebApp\Views\Shared\Commands\_CommandCollapsed.cshtml"
    }
    else if (!string.IsNullOrEmpty(model.Icon?.FabricIconName))
    {

#line default
#line hidden
#nullable disable
            // Font icons are drawn through CSS classes on an empty div in the start slot.
            WriteLiteral("            <div slot=\"start\"");
            // Four values make up the class list: the fixed image class, the icon prefix, the icon
            // name and any extra icon class.
            BeginWriteAttribute("class", " class=\"", 4611, "\"", 4699, 4);
            WriteAttributeValue("", 4619, "command-img", 4619, 11, true);
            // The prefix and the name are joined with no space, so FabricIconName "Save" yields
            // the class "icon-ic_fluent_Save".
            WriteAttributeValue(" ", 4630, "icon-ic_fluent_", 4631, 16, true);
#nullable restore
#line (128,84)-(128,112) 2 "B:\147_Releases_Main\MimerexServices4\src\WebApp\Views\Shared\Commands\_CommandCollapsed.cshtml"
// An empty prefix glues the name directly to "icon-ic_fluent_", forming one class name.
WriteAttributeValue("", 4646, model.Icon.FabricIconName, 4646, 28, false);

#line default
#line hidden
#nullable disable
            // The extra class is separated by a space, so IconClass "large" adds "large" as its
            // own class after the icon name.
            WriteAttributeValue(" ", 4674, model.Icon?.IconClass, 4675, 24, false);
            EndWriteAttribute();
            BeginWriteAttribute("title", " title=\"", 4700, "\"", 4721, 1);
#nullable restore
#line (128,143)-(128,155) 2 "B:\147_Releases_Main\MimerexServices4\src\WebApp\Views\Shared\Commands\_CommandCollapsed.cshtml"
// Same tooltip as the image form, taken from the command text.
WriteAttributeValue("", 4708, model.Text, 4708, 13, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral("></div>\r\n");

#line default
#line hidden
#nullable disable
#line (129,6)-(129,12) 112 "B:\147_Releases_Main\MimerexServices4\src\WebApp\Views\Shared\Commands\_CommandCollapsed.cshtml"
    }
}

              

#line default
#line hidden
#nullable disable
            // Closing line break written after the whole item and any submenu.
            WriteLiteral("\r\n");
        }
        #pragma warning restore 1998
    }
}
#pragma warning restore 1591
