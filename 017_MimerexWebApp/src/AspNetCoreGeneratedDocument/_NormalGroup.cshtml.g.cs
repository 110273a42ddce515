#pragma warning disable 1591

[assembly: global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemAttribute(typeof(AspNetCoreGeneratedDocument.Views_Shared_Commands__NormalGroup), @"mvc.1.0.view", @"/Views/Shared/Commands/_NormalGroup.cshtml")]
namespace AspNetCoreGeneratedDocument
{
    #line default
    using System;
    using System.Linq;
    using System.Threading.Tasks;
    using Microsoft.AspNetCore.Mvc;
#nullable restore
#line 1 "Views/Shared/Commands/_NormalGroup.cshtml"

#line default
#line hidden
#nullable disable
#nullable restore
#line 2 "Views/Shared/Commands/_NormalGroup.cshtml"
using System.Linq;

#line default
#line hidden
#nullable disable
#nullable restore
#line 3 "Views/Shared/Commands/_NormalGroup.cshtml"
using Mimerex.WebApp.Resources;

#line default
#line hidden
#nullable disable
#nullable restore
#line 4 "Views/Shared/Commands/_NormalGroup.cshtml"
using Mimerex.WebApp.Models.Commands;

#line default
#line hidden
#nullable disable
#nullable restore
#line 6 "Views/Shared/Commands/_NormalGroup.cshtml"
using Mimerex.WebApp.Infrastructure;

#line default
#line hidden
#nullable disable
#nullable restore
#line 6 "Views/Shared/Commands/_NormalGroup.cshtml"
using static Mimerex.WebApp.Infrastructure.UrlHelperExtensions;

#line default
#line hidden
#nullable disable
    using global::Microsoft.AspNetCore.Mvc.Rendering;
    using global::Microsoft.AspNetCore.Mvc.ViewFeatures;
#nullable restore
#line 1 "Views/_ViewImports.cshtml"
using Mimerex.WebApp;

#line default
#line hidden
#nullable disable
#nullable restore
#line 2 "Views/_ViewImports.cshtml"
using Mimerex.WebApp.Infrastructure;

#line default
#line hidden
#nullable disable
#nullable restore
#line 3 "Views/_ViewImports.cshtml"

#line default
#line hidden
#nullable disable
#nullable restore
#line 4 "Views/_ViewImports.cshtml"

#line default
#line hidden
#nullable disable
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorSourceChecksumAttribute(@"Sha256", @"c6fa78098440498fa4729951de783ba67ba33c818313d5c35aba10521f3df205", @"/Views/Shared/Commands/_NormalGroup.cshtml")]
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorSourceChecksumAttribute(@"Sha256", @"3c46c3baf2c536c263d1ec031a7f299845bdb0884230357533b772cc2c138e03", @"/Views/_ViewImports.cshtml")]
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemMetadataAttribute("Identifier", "/Views/Shared/Commands/_NormalGroup.cshtml")]
    [global::System.Runtime.CompilerServices.CreateNewOnMetadataUpdateAttribute]
    #nullable restore
    internal sealed class Views_Shared_Commands__NormalGroup : global::Microsoft.AspNetCore.Mvc.Razor.RazorPage<Mimerex.WebApp.Models.Commands.CommandGroup>
    #nullable disable
    {
        private static readonly global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute __tagHelperAttribute_0 = new global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute("name", "~/Views/Shared/Commands/_CommandCollapsed.cshtml", global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
        #line hidden
        #pragma warning disable 0649
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperExecutionContext __tagHelperExecutionContext;
        #pragma warning restore 0649
        private string __tagHelperStringValueBuffer;
        #pragma warning disable 0169
        private string __tagHelperAttributeValue;
        #pragma warning restore 0169
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperScopeManager __backed__tagHelperScopeManager = null;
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
        #pragma warning disable 1998
        public async override global::System.Threading.Tasks.Task ExecuteAsync()
        {
            WriteLiteral("\r\n");
            WriteLiteral("\r\n<div");
            BeginWriteAttribute("class", " class=\"", 234, "\"", 291, 3);
            WriteAttributeValue("", 242, "command-group", 242, 13, true);
            WriteAttributeValue(" ", 255, "command-group-normal", 256, 21, true);
#nullable restore
#line 10 "Views/Shared/Commands/_NormalGroup.cshtml"
WriteAttributeValue(" ", 276, Model.Class, 277, 14, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral(" data-visible-count=\"");
#nullable restore
#line 10 "Views/Shared/Commands/_NormalGroup.cshtml"
                                                                                                                           Write(Model.VisibleCommandsCount);

#line default
#line hidden
#nullable disable
            WriteLiteral("\">\r\n");
#nullable restore
#line 11 "Views/Shared/Commands/_NormalGroup.cshtml"
     for (int i = 0; i < Model.VisibleCommandsCount; i++)
    {
        Command command = Model.Commands.ElementAt(i);
        if (ViewBag.OutlookAddin && command.Target == "_blank")
        {
            command.Target = "";
        }

        if (command is RollableAndClickableCommand)
        {
            RollableAndClickableCommand rollableAndClickableCommand = command as RollableAndClickableCommand;


#line default
#line hidden
#nullable disable
            WriteLiteral("            <fluent-menu split>\r\n");
#nullable restore
#line 24 "Views/Shared/Commands/_NormalGroup.cshtml"
                if ("CommandsForAction".Equals(rollableAndClickableCommand.Action))
                {


#line default
#line hidden
#nullable disable
            WriteLiteral("                    <fluent-button slot=\"primary-action\" appearance=\"subtle\" tabindex=\"0\"");
            BeginWriteAttribute("class", "\r\n                                   class=\"", 931, "\"", 1023, 2);
            WriteAttributeValue("", 975, "command__button", 975, 15, true);
#nullable restore
#line 28 "Views/Shared/Commands/_NormalGroup.cshtml"
WriteAttributeValue(" ", 990, rollableAndClickableCommand.FirstCommand.Class, 991, 32, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            BeginWriteAttribute("target", "\r\n                                   target=\"", 1024, "\"", 1102, 1);
#nullable restore
#line 29 "Views/Shared/Commands/_NormalGroup.cshtml"
WriteAttributeValue("", 1069, rollableAndClickableCommand.FirstCommand.Target, 1069, 33, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral(">\r\n");
#nullable restore
#line 30 "Views/Shared/Commands/_NormalGroup.cshtml"
                            ril(command.Icon, rollableAndClickableCommand.FirstCommand.Text, null);

#line default
#line hidden
#nullable disable
            WriteLiteral("                    </fluent-button>\r\n");
#nullable restore
#line 31 "Views/Shared/Commands/_NormalGroup.cshtml"
                }
                else
                {

                    if (string.IsNullOrEmpty(rollableAndClickableCommand.FirstCommand.Function))
                    {
                        string handler = "true";
                        string url = Url.DefaultAction(rollableAndClickableCommand.FirstCommand.Action, rollableAndClickableCommand.FirstCommand.Controller, rollableAndClickableCommand.FirstCommand.RouteVariables);
                        if (rollableAndClickableCommand.FirstCommand.OpenInDrawer)
                        {
                            handler = $"return openDrawer(event, '{url}');";
                        }
                        else if (!ViewBag.MobileDeviceOrOA && rollableAndClickableCommand.FirstCommand.OpenInPopup)
                        {
                            var urlModal2 = url.Contains("?") ? url + "&" : url + "?";
                            handler = $"if (event && (event.button == 1)) {{return true;}} else {{event.preventDefault(); openPopup(event, '{urlModal2}'); return false;}}";
                        }


#line default
#line hidden
#nullable disable
            WriteLiteral("                    <fluent-button slot=\"primary-action\" appearance=\"subtle\" tabindex=\"0\"\r\n                                   class=\"command__button\"");
            BeginWriteAttribute("target", "\r\n                                   target=\"", 2371, "\"", 2449, 1);
#nullable restore
#line 46 "Views/Shared/Commands/_NormalGroup.cshtml"
WriteAttributeValue("", 2416, rollableAndClickableCommand.FirstCommand.Target, 2416, 33, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral("\r\n                                   data-href=\"");
#nullable restore
#line 47 "Views/Shared/Commands/_NormalGroup.cshtml"
                                         Write(url);

#line default
#line hidden
#nullable disable
            WriteLiteral("\"");
            BeginWriteAttribute("onclick", "\r\n                                   onclick=\"", 2503, "\"", 2557, 1);
#nullable restore
#line 48 "Views/Shared/Commands/_NormalGroup.cshtml"
WriteAttributeValue("", 2549, handler, 2549, 8, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral(">\r\n");
#nullable restore
#line 49 "Views/Shared/Commands/_NormalGroup.cshtml"
                            ril(command.Icon, rollableAndClickableCommand.ClickableCommandName, command.Class);

#line default
#line hidden
#nullable disable
            WriteLiteral("                    </fluent-button>\r\n");
#nullable restore
#line 50 "Views/Shared/Commands/_NormalGroup.cshtml"
                    }
                    else
                    {
                        string url = Url.DefaultAction(rollableAndClickableCommand.FirstCommand.Action, rollableAndClickableCommand.FirstCommand.Controller, rollableAndClickableCommand.FirstCommand.RouteVariables);
                        var function = rollableAndClickableCommand.FirstCommand.Function.Replace("#placeholder#", url);


#line default
#line hidden
#nullable disable
            WriteLiteral("                    <fluent-button slot=\"primary-action\" appearance=\"subtle\" tabindex=\"0\"\r\n                                   class=\"command__button\"");
            BeginWriteAttribute("target", "\r\n                                   target=\"", 3238, "\"", 3316, 1);
#nullable restore
#line 55 "Views/Shared/Commands/_NormalGroup.cshtml"
WriteAttributeValue("", 3283, rollableAndClickableCommand.FirstCommand.Target, 3283, 33, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            BeginWriteAttribute("onclick", "\r\n                                   onclick=\"", 3317, "\"", 3372, 1);
#nullable restore
#line 56 "Views/Shared/Commands/_NormalGroup.cshtml"
WriteAttributeValue("", 3363, function, 3363, 9, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral(">\r\n");
#nullable restore
#line 57 "Views/Shared/Commands/_NormalGroup.cshtml"
                            ril(command.Icon, rollableAndClickableCommand.ClickableCommandName, command.Class);

#line default
#line hidden
#nullable disable
            WriteLiteral("                    </fluent-button>\r\n");
#nullable restore
#line 58 "Views/Shared/Commands/_NormalGroup.cshtml"
                    }
                }


#line default
#line hidden
#nullable disable
            WriteLiteral(@"
                <fluent-menu-button slot=""trigger""
                                    aria-label=""Open menu""
                                    icon-only
                                    appearance=""subtle""
                                    tabindex=""0""
                                    class=""command__button""
                                    aria-haspopup=""true""
                                    aria-expanded=""false""></fluent-menu-button>

                <fluent-menu-list focusgroup=""menu"" popover>
");
#nullable restore
#line 70 "Views/Shared/Commands/_NormalGroup.cshtml"
                          
                            foreach (Command childCommand in rollableAndClickableCommand.Commands)
                            {
#line default
#line hidden
#nullable disable
            WriteLiteral("                        ");
            __tagHelperExecutionContext = __tagHelperScopeManager.Begin("partial", global::Microsoft.AspNetCore.Razor.TagHelpers.TagMode.SelfClosing, "c6fa78098440498fa4729951de783ba67ba33c818313d5c35aba10521f3df20514000", async() => {
            }
            );
            __Microsoft_AspNetCore_Mvc_TagHelpers_PartialTagHelper = CreateTagHelper<global::Microsoft.AspNetCore.Mvc.TagHelpers.PartialTagHelper>();
            __tagHelperExecutionContext.Add(__Microsoft_AspNetCore_Mvc_TagHelpers_PartialTagHelper);
            __Microsoft_AspNetCore_Mvc_TagHelpers_PartialTagHelper.Name = (string)__tagHelperAttribute_0.Value;
            __tagHelperExecutionContext.AddTagHelperAttribute(__tagHelperAttribute_0);
            __Microsoft_AspNetCore_Mvc_TagHelpers_PartialTagHelper.Model = (object)childCommand;
            __tagHelperExecutionContext.AddTagHelperAttribute("model", __Microsoft_AspNetCore_Mvc_TagHelpers_PartialTagHelper.Model, global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
            await __tagHelperRunner.RunAsync(__tagHelperExecutionContext);
            if (!__tagHelperExecutionContext.Output.IsContentModified)
            {
                await __tagHelperExecutionContext.SetOutputContentAsync();
            }
            Write(__tagHelperExecutionContext.Output);
            __tagHelperExecutionContext = __tagHelperScopeManager.End();
            WriteLiteral("\r\n");
#nullable restore
#line 73 "Views/Shared/Commands/_NormalGroup.cshtml"
                            }

#line default
#line hidden
#nullable disable
            WriteLiteral("                </fluent-menu-list>\r\n            </fluent-menu>\r\n");
#nullable restore
#line 75 "Views/Shared/Commands/_NormalGroup.cshtml"
        }
        else if(command is RollableCommand || command is CommandWithCustomOption)
        {

#line default
#line hidden
#nullable disable
            WriteLiteral("            <fluent-menu>\r\n                <fluent-menu-button slot=\"trigger\"\r\n                                    appearance=\"subtle\"\r\n                                    tabindex=\"0\"\r\n                                    class=\"command__button\"\r\n                                    aria-haspopup=\"true\"\r\n                                    aria-expanded=\"false\">\r\n");
#nullable restore
#line 83 "Views/Shared/Commands/_NormalGroup.cshtml"
                     ril(command.Icon, command.Text, command.Class);

#line default
#line hidden
#nullable disable
            WriteLiteral("                </fluent-menu-button>\r\n\r\n                <fluent-menu-list focusgroup=\"menu\" popover>\r\n");
#nullable restore
#line 86 "Views/Shared/Commands/_NormalGroup.cshtml"
                             if (command is RollableCommand)
                            {
                                foreach (Command childCommand in ((RollableCommand)command).Commands)
                                {
                                    if (ViewBag.OutlookAddin && childCommand.Target == "_blank")
                                    {
                                        childCommand.Target = "";
                                    }

#line default
#line hidden
#nullable disable
            WriteLiteral("                            ");
            __tagHelperExecutionContext = __tagHelperScopeManager.Begin("partial", global::Microsoft.AspNetCore.Razor.TagHelpers.TagMode.SelfClosing, "c6fa78098440498fa4729951de783ba67ba33c818313d5c35aba10521f3df20517624", async() => {
            }
            );
            __Microsoft_AspNetCore_Mvc_TagHelpers_PartialTagHelper = CreateTagHelper<global::Microsoft.AspNetCore.Mvc.TagHelpers.PartialTagHelper>();
            __tagHelperExecutionContext.Add(__Microsoft_AspNetCore_Mvc_TagHelpers_PartialTagHelper);
            __Microsoft_AspNetCore_Mvc_TagHelpers_PartialTagHelper.Name = (string)__tagHelperAttribute_0.Value;
            __tagHelperExecutionContext.AddTagHelperAttribute(__tagHelperAttribute_0);
            __Microsoft_AspNetCore_Mvc_TagHelpers_PartialTagHelper.Model = (object)childCommand;
            __tagHelperExecutionContext.AddTagHelperAttribute("model", __Microsoft_AspNetCore_Mvc_TagHelpers_PartialTagHelper.Model, global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
            await __tagHelperRunner.RunAsync(__tagHelperExecutionContext);
            if (!__tagHelperExecutionContext.Output.IsContentModified)
            {
                await __tagHelperExecutionContext.SetOutputContentAsync();
            }
            Write(__tagHelperExecutionContext.Output);
            __tagHelperExecutionContext = __tagHelperScopeManager.End();
            WriteLiteral("\r\n");
#nullable restore
#line 96 "Views/Shared/Commands/_NormalGroup.cshtml"
                                }
                            }
                            else
                            {

#line default
#line hidden
#nullable disable
            WriteLiteral("                        ");
            __tagHelperExecutionContext = __tagHelperScopeManager.Begin("partial", global::Microsoft.AspNetCore.Razor.TagHelpers.TagMode.SelfClosing, "c6fa78098440498fa4729951de783ba67ba33c818313d5c35aba10521f3df20519577", async() => {
            }
            );
            __Microsoft_AspNetCore_Mvc_TagHelpers_PartialTagHelper = CreateTagHelper<global::Microsoft.AspNetCore.Mvc.TagHelpers.PartialTagHelper>();
            __tagHelperExecutionContext.Add(__Microsoft_AspNetCore_Mvc_TagHelpers_PartialTagHelper);
            BeginWriteTagHelperAttribute();
#nullable restore
#line 100 "Views/Shared/Commands/_NormalGroup.cshtml"
                                                  WriteLiteral(((CommandWithCustomOption)command).CustomOptionPath);

#line default
#line hidden
#nullable disable
            __tagHelperStringValueBuffer = EndWriteTagHelperAttribute();
            __Microsoft_AspNetCore_Mvc_TagHelpers_PartialTagHelper.Name = __tagHelperStringValueBuffer;
            __tagHelperExecutionContext.AddTagHelperAttribute("name", __Microsoft_AspNetCore_Mvc_TagHelpers_PartialTagHelper.Name, global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
            __Microsoft_AspNetCore_Mvc_TagHelpers_PartialTagHelper.Model = ((CommandWithCustomOption)command).OptionModel;
            __tagHelperExecutionContext.AddTagHelperAttribute("model", __Microsoft_AspNetCore_Mvc_TagHelpers_PartialTagHelper.Model, global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
            await __tagHelperRunner.RunAsync(__tagHelperExecutionContext);
            if (!__tagHelperExecutionContext.Output.IsContentModified)
            {
                await __tagHelperExecutionContext.SetOutputContentAsync();
            }
            Write(__tagHelperExecutionContext.Output);
            __tagHelperExecutionContext = __tagHelperScopeManager.End();
            WriteLiteral("\r\n");
#nullable restore
#line 101 "Views/Shared/Commands/_NormalGroup.cshtml"
                            }

#line default
#line hidden
#nullable disable
            WriteLiteral("                </fluent-menu-list>\r\n            </fluent-menu>\r\n");
#nullable restore
#line 103 "Views/Shared/Commands/_NormalGroup.cshtml"
        }
        else
        {
            if (command.Text == Localization.Feedback)
            {
                bool modalCondition = (!(ViewBag.MobileDeviceOrOA) && command.OpenInModal);
                if (modalCondition)
                {
                    string jsFunction = "event.preventDefault(); ShowModalWindowPost('" + command.Url + "'); return false";
                    

#line default
#line hidden
#nullable disable
            WriteLiteral("                <fluent-button appearance=\"subtle\" tabindex=\"0\"\r\n                               class=\"command__button\"\r\n                               data-href=\"");
#nullable restore
#line 111 "Views/Shared/Commands/_NormalGroup.cshtml"
                                     Write(command.Url);

#line default
#line hidden
#nullable disable
            WriteLiteral("\"");
            BeginWriteAttribute("target", "\r\n                               target=\"", 6483, "\"", 6539, 1);
#nullable restore
#line 112 "Views/Shared/Commands/_NormalGroup.cshtml"
WriteAttributeValue("", 6524, command.Target, 6524, 15, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            BeginWriteAttribute("onclick", "\r\n                               onclick=\"", 6540, "\"", 6590, 1);
#nullable restore
#line 113 "Views/Shared/Commands/_NormalGroup.cshtml"
WriteAttributeValue("", 6582, jsFunction, 6582, 8, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral(">\r\n");
#nullable restore
#line 114 "Views/Shared/Commands/_NormalGroup.cshtml"
                        ril(command.Icon, command.Text, command.Class);

#line default
#line hidden
#nullable disable
            WriteLiteral("                </fluent-button>\r\n");
#nullable restore
#line 115 "Views/Shared/Commands/_NormalGroup.cshtml"
                }
                else
                {

#line default
#line hidden
#nullable disable
            WriteLiteral("                <fluent-anchor-button appearance=\"subtle\" tabindex=\"0\"\r\n                                      class=\"command__button\"");
            BeginWriteAttribute("href", "\r\n                                      href=\"", 6937, "\"", 6995, 1);
#nullable restore
#line 119 "Views/Shared/Commands/_NormalGroup.cshtml"
WriteAttributeValue("", 6983, command.Url, 6983, 12, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            BeginWriteAttribute("target", "\r\n                                      target=\"", 6996, "\"", 7059, 1);
#nullable restore
#line 120 "Views/Shared/Commands/_NormalGroup.cshtml"
WriteAttributeValue("", 7044, command.Target, 7044, 15, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral("\r\n                                      onclick=\"return true;\">\r\n");
#nullable restore
#line 122 "Views/Shared/Commands/_NormalGroup.cshtml"
                       ril(command.Icon, command.Text, command.Class);

#line default
#line hidden
#nullable disable
            WriteLiteral("                </fluent-anchor-button>\r\n");
#nullable restore
#line 123 "Views/Shared/Commands/_NormalGroup.cshtml"
                }
            }
            else
            {

                if (command.Action == "CustomCommand")
                {


#line default
#line hidden
#nullable disable
            WriteLiteral("            <fluent-button appearance=\"subtle\" tabindex=\"0\"\r\n                           class=\"command__button custom\"");
            BeginWriteAttribute("target", "\r\n                           target=\"", 7525, "\"", 7577, 1);
#nullable restore
#line 129 "Views/Shared/Commands/_NormalGroup.cshtml"
WriteAttributeValue("", 7562, command.Target, 7562, 15, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral("\r\n                           data-href=\"");
#nullable restore
#line 130 "Views/Shared/Commands/_NormalGroup.cshtml"
                                 Write(Url.DefaultAction(command.Action, command.Controller, command.RouteVariables));

#line default
#line hidden
#nullable disable
            WriteLiteral("\"");
            BeginWriteAttribute("onclick", "\r\n                           onclick=\"", 7697, "\"", 7857, 6);
            WriteAttributeValue("", 7735, "CustomCommandControl(\'", 7735, 22, true);
#nullable restore
#line 131 "Views/Shared/Commands/_NormalGroup.cshtml"
WriteAttributeValue("", 7757, Url.DefaultAction(command.Action, command.Controller, command.RouteVariables), 7757, 78, false);

#line default
#line hidden
#nullable disable
            WriteAttributeValue("", 7835, "\',", 7835, 2, true);
            WriteAttributeValue(" ", 7837, "true,", 7838, 6, true);
            WriteAttributeValue(" ", 7843, "false,", 7844, 7, true);
            WriteAttributeValue(" ", 7850, "event)", 7851, 7, true);
            EndWriteAttribute();
            WriteLiteral(">\r\n");
#nullable restore
#line 132 "Views/Shared/Commands/_NormalGroup.cshtml"
                ril(command.Icon, command.Text, command.Class);

#line default
#line hidden
#nullable disable
            WriteLiteral("            </fluent-button>\r\n");
#nullable restore
#line 133 "Views/Shared/Commands/_NormalGroup.cshtml"
                }
                else if (command.PutUrlIntoJSFunction)
                {
                    string function = command.Function.Replace("#placeholder#", Url.DefaultAction(command.Action, command.Controller, command.RouteVariables));
                    

#line default
#line hidden
#nullable disable
            WriteLiteral("            <fluent-button appearance=\"subtle\" tabindex=\"0\"\r\n                           class=\"command__button custom\"");
            BeginWriteAttribute("onclick", "\r\n                           onclick=\"", 8218, "\"", 8377, 1);
#nullable restore
#line 136 "Views/Shared/Commands/_NormalGroup.cshtml"
WriteAttributeValue("", 8256, function, 8256, 121, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral(">\r\n");
#nullable restore
#line 137 "Views/Shared/Commands/_NormalGroup.cshtml"
                ril(command.Icon, command.Text, command.Class);

#line default
#line hidden
#nullable disable
            WriteLiteral("            </fluent-button>\r\n");
#nullable restore
#line 138 "Views/Shared/Commands/_NormalGroup.cshtml"
                }
                else if (command.Action == "CommandsForAction")
                {


#line default
#line hidden
#nullable disable
            WriteLiteral("            <fluent-button appearance=\"subtle\" tabindex=\"0\"");
            BeginWriteAttribute("class", "\r\n                           class=\"", 8688, "\"", 8754, 2);
            WriteAttributeValue("", 8724, "command__button", 8724, 15, true);
#nullable restore
#line 142 "Views/Shared/Commands/_NormalGroup.cshtml"
WriteAttributeValue(" ", 8739, command.Class, 8740, 14, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            BeginWriteAttribute("target", "\r\n                           target=\"", 8755, "\"", 8807, 1);
#nullable restore
#line 143 "Views/Shared/Commands/_NormalGroup.cshtml"
WriteAttributeValue("", 8792, command.Target, 8792, 15, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral(">\r\n");
#nullable restore
#line 144 "Views/Shared/Commands/_NormalGroup.cshtml"
                ril(command.Icon, command.Text, null);

#line default
#line hidden
#nullable disable
            WriteLiteral("            </fluent-button>\r\n");
#nullable restore
#line 145 "Views/Shared/Commands/_NormalGroup.cshtml"
                }
                else if (!string.IsNullOrEmpty(command.Function))
                {

#line default
#line hidden
#nullable disable
            WriteLiteral("            <fluent-button appearance=\"subtle\" tabindex=\"0\"");
            BeginWriteAttribute("class", "\r\n                           class=\"", 9111, "\"", 9263, 3);
            WriteAttributeValue("", 9147, "command__button", 9147, 15, true);
#nullable restore
#line 148 "Views/Shared/Commands/_NormalGroup.cshtml"
WriteAttributeValue(" ", 9162, command.Class, 9163, 14, false);

#line default
#line hidden
#nullable disable
            WriteAttributeValue(" ", 9177, (command.Text == Localization.Attachment ? "navigation-bar-attachment-command" : ""), 9178, 85, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            BeginWriteAttribute("title", "\r\n                           title=\"", 9264, "\"", 9316, 1);
#nullable restore
#line 149 "Views/Shared/Commands/_NormalGroup.cshtml"
WriteAttributeValue("", 9300, command.Tooltip, 9300, 16, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral("\r\n                ");
#nullable restore
#line 150 "Views/Shared/Commands/_NormalGroup.cshtml"
           Write(command.Function);

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n                ");
#nullable restore
#line 151 "Views/Shared/Commands/_NormalGroup.cshtml"
           Write(command is CommandJustIcon ? "icon-only" : "");

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n                ");
#nullable restore
#line 152 "Views/Shared/Commands/_NormalGroup.cshtml"
           Write(string.IsNullOrEmpty(command.Action) ? "" : "data-href=" + Url.DefaultAction(command.Action, command.Controller, command.RouteVariables));

#line default
#line hidden
#nullable disable
            BeginWriteAttribute("target", "\r\n                           target=\"", 9575, "\"", 9627, 1);
#nullable restore
#line 153 "Views/Shared/Commands/_NormalGroup.cshtml"
WriteAttributeValue("", 9612, command.Target, 9612, 15, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral(">\r\n");
#nullable restore
#line 154 "Views/Shared/Commands/_NormalGroup.cshtml"
               ril(command.Icon, command.Text, command.Class, command is not CommandJustIcon);

#line default
#line hidden
#nullable disable
            WriteLiteral("            </fluent-button>\r\n");
#nullable restore
#line 155 "Views/Shared/Commands/_NormalGroup.cshtml"
                }
                else
                {
                    string url = command.Url ?? Url.DefaultAction(command.Action, command.Controller, command.RouteVariables);
                    string handler = "true";
                    bool openInDrawer = command.OpenInDrawer;
                    bool openInPopup = !ViewBag.MobileDeviceOrOA && command.OpenInPopup;
                    if (openInDrawer)
                    {
                        handler = $"return openDrawer(event, '{url}');";
                    }
                    else if (openInPopup)
                    {
                        var urlModal2 = url.Contains("?") ? url + "&" : url + "?";   // pokud URL má otazník, přidáváme &, jinak otazník
                        handler = $"if (event && (event.button == 1)) {{return true;}} else {{event.preventDefault(); openPopup(event, '{urlModal2}'); return false;}}";
                    }

                    if (openInPopup || openInDrawer)
                    {


#line default
#line hidden
#nullable disable
            WriteLiteral("                <fluent-button");
            BeginWriteAttribute("appearance", " appearance=\"", 10689, "\"", 10750, 1);
#nullable restore
#line 175 "Views/Shared/Commands/_NormalGroup.cshtml"
WriteAttributeValue("", 10702, command.PrimaryCommand ? "primary" : "subtle", 10702, 48, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral(" tabindex=\"0\"");
            BeginWriteAttribute("class", "\r\n                               class=\"", 10764, "\"", 10900, 3);
            WriteAttributeValue("", 10804, "command__button", 10804, 15, true);
#nullable restore
#line 176 "Views/Shared/Commands/_NormalGroup.cshtml"
WriteAttributeValue(" ", 10819, command.Class, 10820, 14, false);

#line default
#line hidden
#nullable disable
            WriteAttributeValue(" ", 10834, (command.PrimaryCommand ? "navigation-bar-command-primary" : ""), 10835, 65, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral("\r\n                               data-href=\"");
#nullable restore
#line 177 "Views/Shared/Commands/_NormalGroup.cshtml"
                                     Write(url);

#line default
#line hidden
#nullable disable
            WriteLiteral("\"");
            BeginWriteAttribute("target", "\r\n                               target=\"", 10950, "\"", 11006, 1);
#nullable restore
#line 178 "Views/Shared/Commands/_NormalGroup.cshtml"
WriteAttributeValue("", 10991, command.Target, 10991, 15, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            BeginWriteAttribute("onclick", "\r\n                               onclick=\"", 11007, "\"", 11057, 1);
#nullable restore
#line 179 "Views/Shared/Commands/_NormalGroup.cshtml"
WriteAttributeValue("", 11049, handler, 11049, 8, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral(">\r\n");
#nullable restore
#line 180 "Views/Shared/Commands/_NormalGroup.cshtml"
                        ril(command.Icon, command.Text, command.Class);

#line default
#line hidden
#nullable disable
            WriteLiteral("                </fluent-button>\r\n");
#nullable restore
#line 181 "Views/Shared/Commands/_NormalGroup.cshtml"
                    }
                    else
                    {

#line default
#line hidden
#nullable disable
            WriteLiteral("                <fluent-anchor-button");
            BeginWriteAttribute("appearance", " appearance=\"", 11308, "\"", 11369, 1);
#nullable restore
#line 183 "Views/Shared/Commands/_NormalGroup.cshtml"
WriteAttributeValue("", 11321, command.PrimaryCommand ? "primary" : "subtle", 11321, 48, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral(" tabindex=\"0\"");
            BeginWriteAttribute("class", "\r\n                                      class=\"", 11383, "\"", 11526, 3);
            WriteAttributeValue("", 11430, "command__button", 11430, 15, true);
#nullable restore
#line 184 "Views/Shared/Commands/_NormalGroup.cshtml"
WriteAttributeValue(" ", 11445, command.Class, 11446, 14, false);

#line default
#line hidden
#nullable disable
            WriteAttributeValue(" ", 11460, (command.PrimaryCommand ? "navigation-bar-command-primary" : ""), 11461, 65, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            BeginWriteAttribute("href", "\r\n                                      href=\"", 11527, "\"", 11577, 1);
#nullable restore
#line 185 "Views/Shared/Commands/_NormalGroup.cshtml"
WriteAttributeValue("", 11573, url, 11573, 4, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral("\r\n                                      data-href=\"");
#nullable restore
#line 186 "Views/Shared/Commands/_NormalGroup.cshtml"
                                     Write(url);

#line default
#line hidden
#nullable disable
            WriteLiteral("\"");
            BeginWriteAttribute("target", "\r\n                                      target=\"", 11634, "\"", 11697, 1);
#nullable restore
#line 187 "Views/Shared/Commands/_NormalGroup.cshtml"
WriteAttributeValue("", 11682, command.Target, 11682, 15, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            BeginWriteAttribute("onclick", "\r\n                                      onclick=\"", 11698, "\"", 11755, 1);
#nullable restore
#line 188 "Views/Shared/Commands/_NormalGroup.cshtml"
WriteAttributeValue("", 11747, handler, 11747, 8, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral(">\r\n");
#nullable restore
#line 189 "Views/Shared/Commands/_NormalGroup.cshtml"
                        ril(command.Icon, command.Text, command.Class);

#line default
#line hidden
#nullable disable
            WriteLiteral("                </fluent-anchor-button>\r\n");
#nullable restore
#line 190 "Views/Shared/Commands/_NormalGroup.cshtml"
                    }
                }
            }
        }

#line default
#line hidden
#nullable disable
#nullable restore
#line 193 "Views/Shared/Commands/_NormalGroup.cshtml"
    }

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n");
#nullable restore
#line 195 "Views/Shared/Commands/_NormalGroup.cshtml"
     if (Model.VisibleCommandsCount < Model.Commands.Count)
    {

#line default
#line hidden
#nullable disable
            WriteLiteral("        <fluent-menu data-overflow-menu=\"true\">\r\n            <fluent-menu-button slot=\"trigger\"\r\n                                appearance=\"subtle\"\r\n                                icon-only\r\n                                tabindex=\"0\"\r\n                                class=\"command__button\"");
            BeginWriteAttribute("aria-label", "\r\n                                aria-label=\"", 12348, "\"", 12435, 1);
#nullable restore
#line 201 "Views/Shared/Commands/_NormalGroup.cshtml"
WriteAttributeValue("", 12394, Localization.More, 12394, 41, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral("\r\n                                aria-haspopup=\"true\"\r\n                                aria-expanded=\"false\">\r\n                <div slot=\"end\"");
            BeginWriteAttribute("class", " class=\"", 12579, "\"", 12651, 4);
            WriteAttributeValue("", 12587, "command-img", 12587, 11, true);
            WriteAttributeValue(" ", 12598, "command-img__more", 12599, 18, true);
            WriteAttributeValue(" ", 12616, "icon-ic_fluent_", 12617, 16, true);
            WriteAttributeValue("", 12632, "more_horizontal_20_regular", 12632, 19, false);
            EndWriteAttribute();
            WriteLiteral("></div>\r\n            </fluent-menu-button>\r\n\r\n            <fluent-menu-list focusgroup=\"menu\" popover>\r\n");
#nullable restore
#line 207 "Views/Shared/Commands/_NormalGroup.cshtml"
                  
                    for (int i = Model.VisibleCommandsCount; i < Model.Commands.Count; i++)
                    {
                        Command command = Model.Commands.ElementAt(i);
                        if (ViewBag.OutlookAddin && command.Target == "_blank")
                        {
                            command.Target = "";
                        }

#line default
#line hidden
#nullable disable
            WriteLiteral("                    ");
            __tagHelperExecutionContext = __tagHelperScopeManager.Begin("partial", global::Microsoft.AspNetCore.Razor.TagHelpers.TagMode.SelfClosing, "c6fa78098440498fa4729951de783ba67ba33c818313d5c35aba10521f3df20546091", async() => {
            }
            );
            __Microsoft_AspNetCore_Mvc_TagHelpers_PartialTagHelper = CreateTagHelper<global::Microsoft.AspNetCore.Mvc.TagHelpers.PartialTagHelper>();
            __tagHelperExecutionContext.Add(__Microsoft_AspNetCore_Mvc_TagHelpers_PartialTagHelper);
            __Microsoft_AspNetCore_Mvc_TagHelpers_PartialTagHelper.Name = (string)__tagHelperAttribute_0.Value;
            __tagHelperExecutionContext.AddTagHelperAttribute(__tagHelperAttribute_0);
            __Microsoft_AspNetCore_Mvc_TagHelpers_PartialTagHelper.Model = (object)command;
            __tagHelperExecutionContext.AddTagHelperAttribute("model", __Microsoft_AspNetCore_Mvc_TagHelpers_PartialTagHelper.Model, global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
            await __tagHelperRunner.RunAsync(__tagHelperExecutionContext);
            if (!__tagHelperExecutionContext.Output.IsContentModified)
            {
                await __tagHelperExecutionContext.SetOutputContentAsync();
            }
            Write(__tagHelperExecutionContext.Output);
            __tagHelperExecutionContext = __tagHelperScopeManager.End();
            WriteLiteral("\r\n");
#nullable restore
#line 218 "Views/Shared/Commands/_NormalGroup.cshtml"
                    }

#line default
#line hidden
#nullable disable
            WriteLiteral("            </fluent-menu-list>\r\n        </fluent-menu>\r\n");
#nullable restore
#line 220 "Views/Shared/Commands/_NormalGroup.cshtml"
    }

#line default
#line hidden
#nullable disable
            WriteLiteral("</div>\r\n\r\n");
#nullable restore
#line 223 "Views/Shared/Commands/_NormalGroup.cshtml"
 void ril(CommandIcon icon, string text, string classText, bool showText = true)
 {

#line default
#line hidden
#nullable disable
            WriteLiteral("        <div class=\"command-icon\" dir=\"ltr\">\r\n");
#nullable restore
#line 226 "Views/Shared/Commands/_NormalGroup.cshtml"
            if (!string.IsNullOrEmpty(icon?.IconUrl))
            {
#line default
#line hidden
#nullable disable
            WriteLiteral("                <img class=\"command-img\"");
            BeginWriteAttribute("src", " src=\"", 13557, "\"", 13576, 1);
#nullable restore
#line 227 "Views/Shared/Commands/_NormalGroup.cshtml"
WriteAttributeValue("", 13563, icon.IconUrl, 13563, 13, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            BeginWriteAttribute("title", " title=\"", 13577, "\"", 13590, 1);
#nullable restore
#line 227 "Views/Shared/Commands/_NormalGroup.cshtml"
WriteAttributeValue("", 13585, text, 13585, 5, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral(" />\r\n");
#nullable restore
#line 228 "Views/Shared/Commands/_NormalGroup.cshtml"
            }
            else if (!string.IsNullOrEmpty(icon?.FabricIconName))
            {
#line default
#line hidden
#nullable disable
            WriteLiteral("                    <div");
            BeginWriteAttribute("style", " style=\"", 13753, "\"", 13847, 2);
            WriteAttributeValue("", 13761, "--command-icon-color:", 13761, 21, true);
            WriteAttributeValue(" ", 13782, "var(", 13783, 5, true);
#nullable restore
#line 229 "Views/Shared/Commands/_NormalGroup.cshtml"
WriteAttributeValue("", 13787, icon.IconColor ?? "--primary-color__blue-for-dark", 13787, 58, false);

#line default
#line hidden
#nullable disable
            WriteAttributeValue("", 13845, ")", 13845, 1, true);
            WriteAttributeValue("", 13846, ";", 13846, 1, true);
            EndWriteAttribute();
            BeginWriteAttribute("class", " class=\"", 13848, "\"", 13919, 4);
            WriteAttributeValue("", 13856, "command-img", 13856, 11, true);
            WriteAttributeValue(" ", 13867, "icon-ic_fluent_", 13868, 16, true);
#nullable restore
#line 229 "Views/Shared/Commands/_NormalGroup.cshtml"
WriteAttributeValue("", 13883, icon.FabricIconName, 13883, 20, false);

#line default
#line hidden
#nullable disable
            WriteAttributeValue(" ", 13903, icon.IconClass, 13904, 15, false);
            EndWriteAttribute();
            BeginWriteAttribute("title", " title=\"", 13920, "\"", 13933, 1);
#nullable restore
#line 229 "Views/Shared/Commands/_NormalGroup.cshtml"
WriteAttributeValue("", 13928, text, 13928, 5, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral("></div>\r\n");
#nullable restore
#line 230 "Views/Shared/Commands/_NormalGroup.cshtml"
            }

#line default
#line hidden
#nullable disable
            WriteLiteral("        </div>\r\n");
#nullable restore
#line 232 "Views/Shared/Commands/_NormalGroup.cshtml"
        if (showText)
        {

#line default
#line hidden
#nullable disable
            WriteLiteral("            <div");
            BeginWriteAttribute("class", " class=\"", 14045, "\"", 14076, 2);
            WriteAttributeValue("", 14053, "command-text", 14053, 12, true);
#nullable restore
#line 234 "Views/Shared/Commands/_NormalGroup.cshtml"
WriteAttributeValue(" ", 14065, classText, 14066, 10, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral(">");
#nullable restore
#line 235 "Views/Shared/Commands/_NormalGroup.cshtml"
                     Write(text);

#line default
#line hidden
#nullable disable
            WriteLiteral("</div>\r\n");
#nullable restore
#line 236 "Views/Shared/Commands/_NormalGroup.cshtml"
        }
    }

#line default
#line hidden
#nullable disable
        }
        #pragma warning restore 1998
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInject]
        public global::Microsoft.AspNetCore.Mvc.ViewFeatures.IModelExpressionProvider ModelExpressionProvider { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInject]
        public global::Microsoft.AspNetCore.Mvc.IUrlHelper Url { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInject]
        public global::Microsoft.AspNetCore.Mvc.IViewComponentHelper Component { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInject]
        public global::Microsoft.AspNetCore.Mvc.Rendering.IJsonHelper Json { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInject]
        public global::Microsoft.AspNetCore.Mvc.Rendering.IHtmlHelper<Mimerex.WebApp.Models.Commands.CommandGroup> Html { get; private set; } = default!;
        #nullable disable
        #nullable restore
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperRunner __tagHelperRunner = new global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperRunner();
        #nullable disable
    }
}
#pragma warning restore 1591
