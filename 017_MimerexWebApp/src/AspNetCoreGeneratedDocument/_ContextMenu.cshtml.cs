/*
 * Renders a context menu as HTML from a CommandsWrapper model, turning each entry of
 * ContextMenuGroups into a group block and each command in it into a nested submenu, a
 * script-driven anchor or a plain link. ExecuteAsync walks the groups and commands and chooses a
 * rendering path from the group type, the command's runtime type and its fields. Single anchors go
 * to scriptCommand or linkCommand, which share one markup layout, and GetOnClick decides whether a
 * link navigates normally or opens through a popup call. Submenu items are drawn by partial views
 * through a PartialTagHelper, whose execution contexts are pushed and popped on one shared scope
 * manager in matched Begin/End pairs. A final copy-link group is added when
 * AdditionalParameters["forPage"] names one of two pages.
 */
#pragma warning disable 1591

[assembly: global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemAttribute(typeof(AspNetCoreGeneratedDocument.Views_Shared_Commands__ContextMenu), @"mvc.1.0.view", @"/Views/Shared/Commands/_ContextMenu.cshtml")]
namespace AspNetCoreGeneratedDocument
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Microsoft.AspNetCore.Routing;
    using Mimerex.WebApp.Infrastructure;

    /// <summary>
    /// The page is typed to CommandsWrapper, so Model supplies ContextMenuGroups and
    /// AdditionalParameters, and the checksum attributes bind it to its view and imports sources.
    /// </summary>
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorSourceChecksumAttribute(@"Sha256", @"369a447d925691690bbcb887c7738666e6c4d276bafd9ce6ef8c9f61413f1bbb", @"/Views/Shared/Commands/_ContextMenu.cshtml")]
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorSourceChecksumAttribute(@"Sha256", @"3c46c3baf2c536c263d1ec031a7f299845bdb0884230357533b772cc2c138e03", @"/Views/_ViewImports.cshtml")]
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemMetadataAttribute("Identifier", "/Views/Shared/Commands/_ContextMenu.cshtml")]
    [global::System.Runtime.CompilerServices.CreateNewOnMetadataUpdateAttribute]
    internal sealed class Views_Shared_Commands__ContextMenu : global::Microsoft.AspNetCore.Mvc.Razor.RazorPage<Mimerex.WebApp.Models.Commands.CommandsWrapper>
    {
        /// <summary>
        /// Holds the partial name that every submenu item reuses, except custom-option commands,
        /// which build their partial name at run time.
        /// </summary>
        private static readonly global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute __tagHelperAttribute_0 = new global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute("name", "~/Views/Shared/Commands/_CommandCollapsed.cshtml", global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
        /// <summary>
        /// Points at the innermost open tag helper scope; each Begin replaces it and each End
        /// restores the enclosing context.
        /// </summary>
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperExecutionContext __tagHelperExecutionContext;
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperRunner __tagHelperRunner = new global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperRunner();
        /// <summary>
        /// Receives the captured text of a tag helper attribute written between
        /// BeginWriteTagHelperAttribute and EndWriteTagHelperAttribute.
        /// </summary>
        private string __tagHelperStringValueBuffer;
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperScopeManager __backed__tagHelperScopeManager = null;
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperScopeManager __tagHelperScopeManager
        {
            get
            {
                // Created on first use and bound to the page's writing-scope methods, so pages
                // that render no partial never allocate it.
                if (__backed__tagHelperScopeManager == null)
                {
                    __backed__tagHelperScopeManager = new global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperScopeManager(StartTagHelperWritingScope, EndTagHelperWritingScope);
                }
                return __backed__tagHelperScopeManager;
            }
        }
        /// <summary>
        /// Reassigned with a fresh helper for each partial rendered, so it never carries state from
        /// one item to the next.
        /// </summary>
        private global::Microsoft.AspNetCore.Mvc.TagHelpers.PartialTagHelper __Microsoft_AspNetCore_Mvc_TagHelpers_PartialTagHelper;
        #pragma warning disable 1998
        public override async global::System.Threading.Tasks.Task ExecuteAsync()
        {
            WriteLiteral("\r\n");
            WriteLiteral("<div class=\"context-menu\">\r\n");
            // An empty ContextMenuGroups still yields the outer context-menu div, plus the
            // copy-link group when forPage matches.
            foreach (var group in Model.ContextMenuGroups)
            {
                WriteLiteral("        <div class=\"context-menu-group\">\r\n");
                // Groups of this type become one submenu headed by NameForContextMenu, with
                // FirstCommand listed ahead of the other commands.
                if (group.Type == Mimerex.WebApp.Models.Commands.CommandGroupType.FirstCommandIsClickable)
                {
                    WriteLiteral("                <ul class=\"context-menu-submenu\">\r\n                    <li class=\"dropdown-submenu shared-views-command\">\r\n                        <a class=\"hover-toggle\" href=\"#\">\r\n                            <div class=\"context-menu-group-command dont-close-context-menu-on-click\">\r\n                                <div class=\"context-menu-group-command-text dont-close-context-menu-on-click\">");
                    Write(group.NameForContextMenu);
                    WriteLiteral("</div>\r\n                                <div class=\"dont-close-context-menu-on-click hover-toggle context-menu-arrow icon-ic_fluent_chevron_right_20_regular\"></div>\r\n                            </div>\r\n                        </a>\r\n                        <ul class=\"navigation-bar-submenu context-submenu dropdown-menu-submenu\">\r\n                            <li>\r\n                                <ul>\r\n");
                    // ToList makes a copy, so inserting FirstCommand leaves group.Commands
                    // unchanged; with Commands [B, C] and FirstCommand A the items render as A, B,
                    // C.
                    List<Mimerex.WebApp.Models.Commands.Command> commands = group.Commands.ToList();
                    commands.Insert(0, group.FirstCommand);
                    foreach (var command in commands)
                    {
                        // Inside the Outlook add-in, "_blank" targets are cleared. The assignment
                        // changes the command object itself, so later reads of that command also
                        // see the empty target.
                        if (ViewBag.OutlookAddin && command.Target == "_blank")
                        {
                            command.Target = "";
                        }
                        WriteLiteral("                                        ");
                        // Begin pushes a new execution context for a self-closing partial tag; the
                        // body lambda is empty because the tag has no child content.
                        __tagHelperExecutionContext = __tagHelperScopeManager.Begin("partial", global::Microsoft.AspNetCore.Razor.TagHelpers.TagMode.SelfClosing, "369a447d925691690bbcb887c7738666e6c4d276bafd9ce6ef8c9f61413f1bbb7520", async() => {
                        }
                        );
                        __Microsoft_AspNetCore_Mvc_TagHelpers_PartialTagHelper = CreateTagHelper<global::Microsoft.AspNetCore.Mvc.TagHelpers.PartialTagHelper>();
                        __tagHelperExecutionContext.Add(__Microsoft_AspNetCore_Mvc_TagHelpers_PartialTagHelper);
                        // Name comes from the shared static attribute and the command is passed as
                        // the model, so each item is drawn by the same collapsed-command partial.
                        __Microsoft_AspNetCore_Mvc_TagHelpers_PartialTagHelper.Name = (string)__tagHelperAttribute_0.Value;
                        __tagHelperExecutionContext.AddTagHelperAttribute(__tagHelperAttribute_0);
                        __Microsoft_AspNetCore_Mvc_TagHelpers_PartialTagHelper.Model = (object)command;
                        __tagHelperExecutionContext.AddTagHelperAttribute("model", __Microsoft_AspNetCore_Mvc_TagHelpers_PartialTagHelper.Model, global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
                        // The runner executes the partial; if the helper left its content unset,
                        // SetOutputContentAsync fills in the (empty) child content before the
                        // output is written.
                        await __tagHelperRunner.RunAsync(__tagHelperExecutionContext);
                        if (!__tagHelperExecutionContext.Output.IsContentModified)
                        {
                            await __tagHelperExecutionContext.SetOutputContentAsync();
                        }
                        Write(__tagHelperExecutionContext.Output);
                        // End pops this scope and hands back the enclosing context; every Begin
                        // needs a matching End or later scopes nest inside the wrong parent.
                        __tagHelperExecutionContext = __tagHelperScopeManager.End();
                        WriteLiteral("\r\n");
                    }
                    WriteLiteral("                                </ul>\r\n                            </li>\r\n                        </ul>\r\n                    </li>\r\n                </ul>\r\n");
                }
                else
                {
                    // Ordinary groups render each command separately, choosing one of several
                    // shapes by its type and fields.
                    foreach (Mimerex.WebApp.Models.Commands.Command command in group.Commands)
                    {
                        // Copies RouteVariables into a new dictionary, or starts empty when they
                        // are null, so route building never receives null.
                        var variables = command.RouteVariables == null ? new RouteValueDictionary() : new RouteValueDictionary(command.RouteVariables);
                        // Rollable commands and custom-option commands both open a nested submenu
                        // titled with command.Text; what goes inside differs.
                        if (command is Mimerex.WebApp.Models.Commands.RollableCommand || command is Mimerex.WebApp.Models.Commands.CommandWithCustomOption)
                        {
                            WriteLiteral("                        <ul");
                            // The final argument 2 is the number of value parts that follow,
                            // giving class="context-menu-submenu " plus command.Class.
                            BeginWriteAttribute("class", " class=\"", 2569, "\"", 2612, 2);
                            WriteAttributeValue("", 2577, "context-menu-submenu", 2577, 20, true);
                            WriteAttributeValue(" ", 2597, command.Class, 2598, 14, false);
                            EndWriteAttribute();
                            WriteLiteral(">\r\n                            <li class=\"dropdown-submenu shared-views-command\">\r\n                                <a class=\"hover-toggle\" href=\"#\">\r\n                                    <div class=\"context-menu-group-command dont-close-context-menu-on-click\">\r\n                                        <div class=\"context-menu-group-command-text dont-close-context-menu-on-click\">");
                            Write(command.Text);
                            WriteLiteral("</div>\r\n                                        <div class=\"dont-close-context-menu-on-click hover-toggle context-menu-arrow icon-ic_fluent_chevron_right_20_regular\"></div>\r\n                                    </div>\r\n                                </a>\r\n                                <ul class=\"navigation-bar-submenu dropdown-menu-submenu\">\r\n                                    <li>\r\n                                        <ul>\r\n");
                            // A rollable command lists its child commands, each through the
                            // collapsed-command partial, with the same Outlook target rule as
                            // above.
                            if (command is Mimerex.WebApp.Models.Commands.RollableCommand rollable)
                            {
                                foreach (var comm in rollable.Commands)
                                {
                                    if (ViewBag.OutlookAddin && comm.Target == "_blank")
                                    {
                                        comm.Target = "";
                                    }
                                    WriteLiteral("                                                    ");
                                    __tagHelperExecutionContext = __tagHelperScopeManager.Begin("partial", global::Microsoft.AspNetCore.Razor.TagHelpers.TagMode.SelfClosing, "369a447d925691690bbcb887c7738666e6c4d276bafd9ce6ef8c9f61413f1bbb12525", async() => {
                                    }
                                    );
                                    __Microsoft_AspNetCore_Mvc_TagHelpers_PartialTagHelper = CreateTagHelper<global::Microsoft.AspNetCore.Mvc.TagHelpers.PartialTagHelper>();
                                    __tagHelperExecutionContext.Add(__Microsoft_AspNetCore_Mvc_TagHelpers_PartialTagHelper);
                                    __Microsoft_AspNetCore_Mvc_TagHelpers_PartialTagHelper.Name = (string)__tagHelperAttribute_0.Value;
                                    __tagHelperExecutionContext.AddTagHelperAttribute(__tagHelperAttribute_0);
                                    __Microsoft_AspNetCore_Mvc_TagHelpers_PartialTagHelper.Model = (object)comm;
                                    __tagHelperExecutionContext.AddTagHelperAttribute("model", __Microsoft_AspNetCore_Mvc_TagHelpers_PartialTagHelper.Model, global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
                                    await __tagHelperRunner.RunAsync(__tagHelperExecutionContext);
                                    if (!__tagHelperExecutionContext.Output.IsContentModified)
                                    {
                                        await __tagHelperExecutionContext.SetOutputContentAsync();
                                    }
                                    Write(__tagHelperExecutionContext.Output);
                                    __tagHelperExecutionContext = __tagHelperScopeManager.End();
                                    WriteLiteral("\r\n");
                                }
                            }
                            else
                            {
                                WriteLiteral("                                                ");
                                // Reaching this branch means the command is not rollable, so it
                                // must be a CommandWithCustomOption and the casts below succeed.
                                __tagHelperExecutionContext = __tagHelperScopeManager.Begin("partial", global::Microsoft.AspNetCore.Razor.TagHelpers.TagMode.SelfClosing, "369a447d925691690bbcb887c7738666e6c4d276bafd9ce6ef8c9f61413f1bbb14594", async() => {
                                }
                                );
                                __Microsoft_AspNetCore_Mvc_TagHelpers_PartialTagHelper = CreateTagHelper<global::Microsoft.AspNetCore.Mvc.TagHelpers.PartialTagHelper>();
                                __tagHelperExecutionContext.Add(__Microsoft_AspNetCore_Mvc_TagHelpers_PartialTagHelper);
                                // Writes CustomOptionPath into a capture buffer instead of the
                                // response; the captured string becomes the partial view name.
                                BeginWriteTagHelperAttribute();
                                WriteLiteral(((Mimerex.WebApp.Models.Commands.CommandWithCustomOption)command).CustomOptionPath);
                                __tagHelperStringValueBuffer = EndWriteTagHelperAttribute();
                                __Microsoft_AspNetCore_Mvc_TagHelpers_PartialTagHelper.Name = __tagHelperStringValueBuffer;
                                __tagHelperExecutionContext.AddTagHelperAttribute("name", __Microsoft_AspNetCore_Mvc_TagHelpers_PartialTagHelper.Name, global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
                                // The partial receives OptionModel rather than the command, so the
                                // custom option view decides its own model shape.
                                __Microsoft_AspNetCore_Mvc_TagHelpers_PartialTagHelper.Model = ((Mimerex.WebApp.Models.Commands.CommandWithCustomOption)command).OptionModel;
                                __tagHelperExecutionContext.AddTagHelperAttribute("model", __Microsoft_AspNetCore_Mvc_TagHelpers_PartialTagHelper.Model, global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
                                await __tagHelperRunner.RunAsync(__tagHelperExecutionContext);
                                if (!__tagHelperExecutionContext.Output.IsContentModified)
                                {
                                    await __tagHelperExecutionContext.SetOutputContentAsync();
                                }
                                Write(__tagHelperExecutionContext.Output);
                                __tagHelperExecutionContext = __tagHelperScopeManager.End();
                                WriteLiteral("\r\n");
                            }
                            WriteLiteral("                                        </ul>\r\n                                    </li>\r\n                                </ul>\r\n                            </li>\r\n                        </ul>\r\n");
                        }
                        else if (command.Action == "GetNotifications" || command.Action == "CancelNotifications")
                        {
                            // The else-if tests run in order and the first match wins: the two
                            // notification actions, then CustomCommand, then CommandsForAction,
                            // then PutUrlIntoJSFunction, then a non-empty Function, then a
                            // non-empty Url, and finally a link built from Action and Controller.
                            scriptCommand(command.Class, string.Format("NotificationsStuff('{0}')", Url.DefaultAction(command.Action, command.Controller, variables)), "", command.Text);
                        }
                        else if (command.Action == "CustomCommand")
                        {
                            // Adds the "custom" class and passes true as the script call's second
                            // argument; the URL is embedded inside single quotes in the onclick
                            // script.
                            scriptCommand("custom " + command.Class, string.Format("CustomCommandControl('{0}', true)", Url.DefaultAction(command.Action, command.Controller, variables)), "", command.Text);
                        }
                        else if (command.Action == "CommandsForAction")
                        {
                            // The onclick becomes "return false;", which blocks any default action
                            // of the anchor and adds no behaviour of its own.
                            scriptCommand(command.Class, "false", "", command.Text);
                        }
                        else if (command.PutUrlIntoJSFunction)
                        {
                            // Substitutes the built URL for each "#placeholder#" in Function; with
                            // Function "run('#placeholder#')" and URL "/A/B" the onclick runs
                            // run('/A/B').
                            scriptCommand("custom " + command.Class, command.Function.Replace("#placeholder#", Url.DefaultAction(command.Action, command.Controller, variables)), "", command.Text);
                        }
                        else if (!String.IsNullOrEmpty(command.Function))
                        {
                            // Function is passed as the raw attribute text written into the
                            // opening tag, while onclick returns false.
                            scriptCommand(command.Class, "false", command.Function, command.Text);
                        }
                        else if (!String.IsNullOrEmpty(command.Url))
                        {
                            // An explicit Url takes priority over building one from Action and
                            // Controller.
                            linkCommand(command.Class, command.Target, command.Url, GetOnClick(command, command.Url), "", command.Text);
                        }
                        else
                        {
                            // The built URL serves both as href and as the source for the popup
                            // call in GetOnClick.
                            string url = Url.DefaultAction(command.Action, command.Controller, variables);
                            linkCommand(command.Class, command.Target, url, GetOnClick(command, url), "", command.Text);
                        }
                    }
                }
                WriteLiteral("        </div>\r\n");
            }
            // Only the value of forPage chooses the copy-link group; any other value adds nothing.
            if (Model.AdditionalParameters["forPage"] == "Tickets")
            {
                WriteLiteral("        <div class=\"context-menu-group\">\r\n");
                // The id is parsed with int.Parse, so a non-numeric TicketId value throws
                // FormatException; the request scheme is also passed along.
                copyLink(Url.DefaultAction("Index", "Ticket", new { id = int.Parse(Model.AdditionalParameters["TicketId"]) }, this.Context.Request.Scheme));
                WriteLiteral("        </div>\r\n");
            }
            else if (Model.AdditionalParameters["forPage"] == "Act")
            {
                WriteLiteral("        <div class=\"context-menu-group\">\r\n");
                copyLink(Url.DefaultAction("Index", "Act", new { id = int.Parse(Model.AdditionalParameters["TicketId"]) }, this.Context.Request.Scheme));
                WriteLiteral("        </div>\r\n");
            }
            // Closes the outer context-menu div opened before the group loop.
            WriteLiteral("</div>\r\n\r\n");
            WriteLiteral("\r\n");
        }
        #pragma warning restore 1998

        /// <summary>
        /// Returns the onclick expression for a link. "true" makes the handler return true so the
        /// href navigates; a popup command on a non-mobile, non-add-in view gets a script call
        /// instead.
        /// </summary>
        string GetOnClick(Mimerex.WebApp.Models.Commands.Command command, string url)
        {
            string onclick = "true";
            if (!ViewBag.MobileDeviceOrOA && command.OpenInPopup)
            {
                // Prepares the URL for one more query parameter: "/X/Y?id=5" becomes "/X/Y?id=5&"
                // and "/X/Y" becomes "/X/Y?".
                string questionmark = url.Contains("?") ? url + "&" : url + "?";
                // CancelApproval uses its own handler; every other popup command goes through
                // openPopup with the click event.
                if (command.Action == "CancelApproval")
                {
                    onclick = "cancelApproval('" + questionmark + "')";
                }
                else
                {
                    // With url "/X/Y" the result is openPopup(event, '/X/Y?'), which linkCommand
                    // wraps as "return openPopup(event, '/X/Y?');", so the handler's return value
                    // decides whether the link also navigates.
                    onclick = "openPopup(event, '" + questionmark + "')";
                }
            }
            return onclick;
        }

        /// <summary>
        /// Writes an anchor without href whose onclick copies the given URL to the clipboard,
        /// labelled with the localized CopyLink text.
        /// </summary>
        void copyLink(string url)
        {
            WriteLiteral("        <a tabindex=\"1\"");
            // Four value parts, "return", " copyTextToClipboard('", the URL and "');", join into
            // return copyTextToClipboard('url'); so the handler's result controls the click.
            BeginWriteAttribute("onclick", " onclick=\"", 8043, "\"", 8088, 4);
            WriteAttributeValue("", 8053, "return", 8053, 6, true);
            WriteAttributeValue(" ", 8059, "copyTextToClipboard('", 8060, 22, true);
            WriteAttributeValue("", 8081, url, 8081, 4, false);
            WriteAttributeValue("", 8085, "');", 8085, 3, true);
            EndWriteAttribute();
            WriteLiteral(">\r\n            <div class=\"context-menu-group-command\">\r\n                <div class=\"context-menu-group-command-text\">");
            Write(Mimerex.WebApp.Resources.Localization.CopyLink);
            WriteLiteral("</div>\r\n            </div>\r\n        </a>\r\n");
        }

        /// <summary>
        /// Writes an anchor without href or target whose behaviour comes only from onClick and the
        /// extra function text; it uses the same inner markup as linkCommand.
        /// </summary>
        void scriptCommand(string cssClass, string onClick, string function, string text)
        {
            WriteLiteral("        <a tabindex=\"1\" ");
            // The function text lands inside the opening tag before the class attribute, so it
            // must read as attribute markup; when empty it adds nothing.
            Write(function);
            BeginWriteAttribute("class", " class=\"", 8401, "\"", 8418, 1);
            WriteAttributeValue("", 8409, cssClass, 8409, 9, false);
            EndWriteAttribute();
            // onClick is wrapped as "return " + onClick + ";", so callers pass an expression, not
            // a statement.
            BeginWriteAttribute("onclick", " onclick=\"", 8419, "\"", 8445, 3);
            WriteAttributeValue("", 8429, "return", 8429, 6, true);
            WriteAttributeValue(" ", 8435, onClick, 8436, 8, false);
            WriteAttributeValue("", 8444, ";", 8444, 1, true);
            EndWriteAttribute();
            WriteLiteral(">\r\n            <div class=\"context-menu-group-command\">\r\n                <div class=\"context-menu-group-command-text\">");
            Write(text);
            WriteLiteral("</div>\r\n            </div>\r\n        </a>\r\n");
        }

        /// <summary>
        /// Writes a navigable anchor with class, target, href and an onclick that returns onClick's
        /// value, letting GetOnClick's "true" allow navigation or a script call take its place.
        /// </summary>
        void linkCommand(string cssClass, string target, string href, string onClick, string function, string text)
        {
            WriteLiteral("        <a tabindex=\"1\" ");
            Write(function);
            BeginWriteAttribute("class", " class=\"", 8773, "\"", 8790, 1);
            WriteAttributeValue("", 8781, cssClass, 8781, 9, false);
            EndWriteAttribute();
            // An empty target, as set for the Outlook add-in, opens the link in the current frame.
            BeginWriteAttribute("target", " target=\"", 8791, "\"", 8807, 1);
            WriteAttributeValue("", 8800, target, 8800, 7, false);
            EndWriteAttribute();
            BeginWriteAttribute("href", " href=\"", 8808, "\"", 8820, 1);
            WriteAttributeValue("", 8815, href, 8815, 5, false);
            EndWriteAttribute();
            BeginWriteAttribute("onclick", " onclick=\"", 8821, "\"", 8847, 3);
            WriteAttributeValue("", 8831, "return", 8831, 6, true);
            WriteAttributeValue(" ", 8837, onClick, 8838, 8, false);
            WriteAttributeValue("", 8846, ";", 8846, 1, true);
            EndWriteAttribute();
            WriteLiteral(">\r\n            <div class=\"context-menu-group-command\">\r\n                <div class=\"context-menu-group-command-text\">");
            Write(text);
            WriteLiteral("</div>\r\n            </div>\r\n        </a>\r\n");
        }

        #nullable restore
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInject]
        public global::Microsoft.AspNetCore.Mvc.ViewFeatures.IModelExpressionProvider ModelExpressionProvider { get; private set; } = default!;
        #nullable disable
        #nullable restore
        /// <summary>
        /// Set by the view activator before ExecuteAsync runs; every DefaultAction call in this
        /// page goes through it.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInject]
        public global::Microsoft.AspNetCore.Mvc.IUrlHelper Url { get; private set; } = default!;
        #nullable disable
        #nullable restore
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInject]
        public global::Microsoft.AspNetCore.Mvc.IViewComponentHelper Component { get; private set; } = default!;
        #nullable disable
        #nullable restore
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInject]
        public global::Microsoft.AspNetCore.Mvc.Rendering.IJsonHelper Json { get; private set; } = default!;
        #nullable disable
        #nullable restore
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInject]
        public global::Microsoft.AspNetCore.Mvc.Rendering.IHtmlHelper<Mimerex.WebApp.Models.Commands.CommandsWrapper> Html { get; private set; } = default!;
        #nullable disable
    }
}
#pragma warning restore 1591
