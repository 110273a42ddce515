#pragma warning disable 1591

[assembly: global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemAttribute(typeof(AspNetCoreGeneratedDocument.Views_SD_Ticket_Detail__Workflow), @"mvc.1.0.view", @"/Views/SD/Ticket/Detail/_Workflow.cshtml")]
namespace AspNetCoreGeneratedDocument
{
    #line default
    using System;
    using System.Linq;
    using System.Threading.Tasks;
    using Microsoft.AspNetCore.Html;
    using Microsoft.AspNetCore.Mvc;
    using Microsoft.AspNetCore.Mvc.Rendering;
    using Microsoft.AspNetCore.Mvc.ViewFeatures;
    using Microsoft.AspNetCore.Razor.Hosting;
    using Microsoft.AspNetCore.Antiforgery;
    using Microsoft.AspNetCore.Components;
    using Microsoft.AspNetCore.Components.Forms;
    using Microsoft.AspNetCore.Components.Routing;
    using Microsoft.AspNetCore.Components.Web;
    using Microsoft.AspNetCore.Components.RenderTree;
    using Microsoft.AspNetCore.Mvc.Localization;
    using Microsoft.AspNetCore.Hosting;
    using Microsoft.AspNetCore.Http.Connections;
    using Microsoft.Extensions.Configuration;
    using Mimerex.WebApp.Models;
    using Mimerex.WebApp.Resources;
    using Mimerex.WebApp;
    using Mimerex.WebApp.Models.SD.Ticket.Detail;
    using Mimerex.WebApp.Infrastructure;
    using System.Text.Encodings.Web;
    using System.Runtime.CompilerServices;

    #line default
    #line hidden
    [Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemMetadataAttribute("Identifier", "/Views/SD/Ticket/Detail/_Workflow.cshtml")]
    [Microsoft.AspNetCore.Razor.Hosting.RazorSourceChecksumAttribute(@"Sha256", @"4a048319c0c57a8a002f1145513e900f561ea4abab8955fec5ef3eb09dee7895", @"/Views/SD/Ticket/Detail/_Workflow.cshtml")]
    [Microsoft.AspNetCore.Razor.Hosting.RazorSourceChecksumAttribute(@"Sha256", @"3c46c3baf2c536c263d1ec031a7f299845bdb0884230357533b772cc2c138e03", @"/Views/_ViewImports.cshtml")]
    [CreateNewOnMetadataUpdateAttribute]
    internal sealed class Views_SD_Ticket_Detail__Workflow : global::Microsoft.AspNetCore.Mvc.Razor.RazorPage<Mimerex.WebApp.Models.SD.Ticket.Detail.TicketWorkflowTabModel>
    {
        #pragma warning disable 1998
        public async override global::System.Threading.Tasks.Task ExecuteAsync()
        {
            #nullable restore
#line 3 "C:\Projects\WebAppTrial\Mimerex.WebPortal\Views\SD\Ticket\Detail\_Workflow.cshtml"
 
    var currentState = Model.WorkflowModel.WorkFlowTable.Where(x => x.CurrentState == true).FirstOrDefault();
    var orderOfCurrentState = currentState == null ? 0 : currentState.Order;
    var lastVisited = Model.WorkflowModel.LastKnowNormalStateOrder == 0 ? orderOfCurrentState : Model.WorkflowModel.LastKnowNormalStateOrder;

    string knowledgeCountText = Model.ExternalKnowledgeBaseActive ? string.Empty : $" ({Model.KbArticlesCount})";

#line default
#line hidden
            WriteLiteral("\r\n");
            if (Model.KbArticlesCount > 0 || Model.IsInSolverTeam)
            {
                WriteLiteral("    <fluent-message-bar intent=\"info\" class=\"ticket-workflow__knowledge__wrapper\">\r\n        <div slot=\"icon\" class=\"fluent-message-bar__icon--info\">\r\n            <div");
                BeginWriteAttribute("class", " class=\"", 1040, "\"", 1082, 2);
                WriteAttributeValue("", 1048, "icon-ic_fluent_", 1048, 15, true);
                WriteAttributeValue("", 1063, "info_20_regular", 1063, 19, false);
                EndWriteAttribute();
                WriteLiteral("></div>\r\n        </div>\r\n        ");
                __tagHelperExecutionContext = __tagHelperScopeManager.Begin("mimerex-text", global::Microsoft.AspNetCore.Razor.TagHelpers.TagMode.StartTagAndEndTag, "4a048319c0c57a8a002f1145513e900f561ea4abab8955fec5ef3eb09dee78956787", async() => {
                    WriteLiteral("\r\n            ");
                    Write(Html.Raw(Model.KbArticlesCount > 0 || Model.ExternalKnowledgeBaseActive
                        ? string.Format(Mimerex.WebApp.Resources.Localization.HintSeeKnowledge, Url.DefaultAction("Index", "KnowledgeBase", new { id = Model.SectionId }), knowledgeCountText)
                        : string.Format(Mimerex.WebApp.Resources.Localization.HintCreateNewKnowledge, Url.DefaultAction("New", "Knowledge", new { sectionId = Model.SectionId }))));
                    WriteLiteral("\r\n        ");
                });
                __Mimerex_WebApp_TagHelpers_Text = CreateTagHelper<global::Mimerex.WebApp.TagHelpers.Text>();
                __tagHelperExecutionContext.Add(__Mimerex_WebApp_TagHelpers_Text);
                __Mimerex_WebApp_TagHelpers_Text.Intent = global::Mimerex.WebApp.TagHelpers.TextIntent.normal;
                __tagHelperExecutionContext.AddTagHelperAttribute("intent", __Mimerex_WebApp_TagHelpers_Text.Intent, global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
                await __tagHelperRunner.RunAsync(__tagHelperExecutionContext);
                if (!__tagHelperExecutionContext.Output.IsContentModified)
                {
                    await __tagHelperExecutionContext.SetOutputContentAsync();
                }
                Write(__tagHelperExecutionContext.Output);
                __tagHelperExecutionContext = __tagHelperScopeManager.End();
                WriteLiteral("\r\n    </fluent-message-bar>\r\n");
            }
            WriteLiteral("\r\n<div class=\"ticket-workflow-thermometer\">\r\n");
            foreach (var item in Model.WorkflowModel.WorkFlowTable.Where(x => x.Order < 4000))
            {
                State(item, lastVisited, orderOfCurrentState, Model.IsInSolverTeam);
            }
            if (Model.WorkflowModel.WorkFlowTable.Any(x => x.Order >= 4000 && x.Order < 5000 || x.Order >= 5000 && x.CurrentState))
            {
                WriteLiteral("        <div class=\"ticket-workflow-state-special-states\">\r\n            ");
                Write(Mimerex.WebApp.Resources.Localization.SpecialStates);
                WriteLiteral("\r\n        </div>\r\n");
                foreach (var item in Model.WorkflowModel.WorkFlowTable.Where(x => x.Order >= 4000 && x.Order < 5000 || x.Order >= 5000 && x.CurrentState))
                {
                    State(item, lastVisited, orderOfCurrentState, Model.IsInSolverTeam);
                }
            }
            WriteLiteral("</div>\r\n\r\n");
            WriteLiteral("\r\n<script>\r\n    function elementInViewport(el) {\r\n        var top = el.offsetTop;\r\n        var left = el.offsetLeft;\r\n        var width = el.offsetWidth;\r\n        var height = el.offsetHeight;\r\n\r\n        while (el.offsetParent) {\r\n            el = el.offsetParent;\r\n            top += el.offsetTop;\r\n            left += el.offsetLeft;\r\n        }\r\n\r\n        return (\r\n            top >= window.pageYOffset &&\r\n            left >= window.pageXOffset &&\r\n            (top + height) <= (window.pageYOffset + window.innerHeight) &&\r\n            (left + width) <= (window.pageXOffset + window.innerWidth)\r\n        );\r\n    }\r\n\r\n    var elem = document.getElementById('ticket-workflow-state-actual');\r\n    if (elem != null && !elementInViewport(elem)) {\r\n        var topOfElement = elem.offsetTop - 20;\r\n        document.querySelector('.page-body').scrollTop = topOfElement;\r\n    }\r\n</script>\r\n");
        }
        #pragma warning restore 1998
        #nullable restore
        public void State(Mimerex.WebApp.Models.TicketWorkflowModel item, int lastVisited, int orderOfCurrentState, bool showInstructions) {
            WriteLiteral("        <div");
            BeginWriteAttribute("class", " class=\"", 2755, "\"", 2878, 2);
            WriteAttributeValue("", 2763, "ticket-workflow-state", 2763, 21, true);
            WriteAttributeValue(" ", 2784, item.CurrentState ? "ticket-workflow-state-actual state-displayed" : "state-not-displayed", 2785, 93, false);
            EndWriteAttribute();
            WriteLiteral(" ");
            Write(item.CurrentState ? new HtmlString("id=\"ticket-workflow-state-actual\"") : HtmlString.Empty);
            WriteLiteral(">\r\n            <div");
            BeginWriteAttribute("class", " class=\"", 2995, "\"", 3179, 2);
            WriteAttributeValue("", 3003, "ticket-workflow-state-header", 3003, 28, true);
            WriteAttributeValue(" ", 3031, string.IsNullOrEmpty(item.LocalizedDescription) && string.IsNullOrEmpty(item.LocalizedInstructions) ? "ticket-workflow-state-non-clickable" : "", 3032, 147, false);
            EndWriteAttribute();
            WriteLiteral(">\r\n");
#nullable restore
#line 83 "C:\Projects\WebAppTrial\Mimerex.WebPortal\Views\SD\Ticket\Detail\_Workflow.cshtml"
                 icon(item, lastVisited);

#line default
#line hidden
#nullable disable
            WriteLiteral("                <div class=\"ticket-workflow-state-name\">");
#nullable restore
#line 85 "C:\Projects\WebAppTrial\Mimerex.WebPortal\Views\SD\Ticket\Detail\_Workflow.cshtml"
                                                                 Write(item.LocalizedState);

#line default
#line hidden
#nullable disable
            WriteLiteral("</div>\r\n            </div>\r\n            <div class=\"ticket-workflow-state-body\"");
            BeginWriteAttribute("style", " style=\"", 3425, "\"", 3481, 2);
            WriteAttributeValue("", 3433, "display:", 3433, 8, true);
            WriteAttributeValue(" ", 3441, item.CurrentState ? "block" : "none", 3442, 39, false);
            EndWriteAttribute();
            WriteLiteral(">\r\n");
#nullable restore
#line 87 "C:\Projects\WebAppTrial\Mimerex.WebPortal\Views\SD\Ticket\Detail\_Workflow.cshtml"
                 if (item.Order < 4000 && item.Order != 2000)
                {

#line default
#line hidden
#nullable disable
            WriteLiteral("                    <div class=\"ticket-workflow-state-icon-line-body\"></div>\r\n");
#nullable restore
#line 89 "C:\Projects\WebAppTrial\Mimerex.WebPortal\Views\SD\Ticket\Detail\_Workflow.cshtml"
                }

#line default
#line hidden
#nullable disable
            WriteLiteral("                <div class=\"ticket-workflow-state-description\">");
#nullable restore
#line 90 "C:\Projects\WebAppTrial\Mimerex.WebPortal\Views\SD\Ticket\Detail\_Workflow.cshtml"
                                                          Write(Html.Raw(Mimerex.Global.StringLib.HtmlEncode2(item.LocalizedDescription, true)));

#line default
#line hidden
#nullable disable
            WriteLiteral("</div>\r\n");
#nullable restore
#line 91 "C:\Projects\WebAppTrial\Mimerex.WebPortal\Views\SD\Ticket\Detail\_Workflow.cshtml"
                 if (showInstructions)
                {

#line default
#line hidden
#nullable disable
            WriteLiteral("                    <div class=\"ticket-workflow-state-solver-instruction\">");
#nullable restore
#line 93 "C:\Projects\WebAppTrial\Mimerex.WebPortal\Views\SD\Ticket\Detail\_Workflow.cshtml"
                                                                    Write(Html.Raw(item.LocalizedInstructions));

#line default
#line hidden
#nullable disable
            WriteLiteral("</div>\r\n");
#nullable restore
#line 94 "C:\Projects\WebAppTrial\Mimerex.WebPortal\Views\SD\Ticket\Detail\_Workflow.cshtml"
                }

#line default
#line hidden
#nullable disable
            WriteLiteral("            </div>\r\n        </div>\r\n");
        }
        #nullable restore

        #nullable restore
        public void icon(Mimerex.WebApp.Models.TicketWorkflowModel item, int lastVisited) {
            WriteLiteral("        <div class=\"ticket-workflow-state-icon\">\r\n");
#nullable restore
#line 98 "C:\Projects\WebAppTrial\Mimerex.WebPortal\Views\SD\Ticket\Detail\_Workflow.cshtml"
             if (item.Order < 4000 && item.Order != 1)
            {

#line default
#line hidden
#nullable disable
            WriteLiteral("                <div class=\"ticket-workflow-state-icon-line-up\"></div>\r\n");
#nullable restore
#line 100 "C:\Projects\WebAppTrial\Mimerex.WebPortal\Views\SD\Ticket\Detail\_Workflow.cshtml"
            }

            command(item, lastVisited);

            if (item.Order < 4000 && item.Order != 2000)
            {

#line default
#line hidden
#nullable disable
            WriteLiteral("                <div class=\"ticket-workflow-state-icon-line-down\"></div>\r\n");
#nullable restore
#line 103 "C:\Projects\WebAppTrial\Mimerex.WebPortal\Views\SD\Ticket\Detail\_Workflow.cshtml"
            }

#line default
#line hidden
#nullable disable
            WriteLiteral("        </div>\r\n");
        }
        #nullable restore

        #nullable restore
        public void command(Mimerex.WebApp.Models.TicketWorkflowModel item, int lastVisited) {
#nullable restore
#line 108 "C:\Projects\WebAppTrial\Mimerex.WebPortal\Views\SD\Ticket\Detail\_Workflow.cshtml"
            
            var changeState = !ViewBag.MobileDevice && Mimerex.WebApp.Infrastructure.PersonPrincipal.CurrentPerson.HaveTicketRole(Model.TicketId, null, Mimerex.WebApp.Models.Database.tPerson.TicketRoles.SectionSolver | Mimerex.WebApp.Models.Database.tPerson.TicketRoles.SectionOperator | Mimerex.WebApp.Models.Database.tPerson.TicketRoles.SectionManager | Mimerex.WebApp.Models.Database.tPerson.TicketRoles.TicketSolver | Mimerex.WebApp.Models.Database.tPerson.TicketRoles.SectionExceptionalSolver | Mimerex.WebApp.Models.Database.tPerson.TicketRoles.TicketSolverGroupMember, false);
            
            if (item.CanTransitToThisState && changeState)
            {
                if (item.Order == 1000)
                {
                    if (!Model.NewPage)
                    {
                        

#line default
#line hidden
#nullable disable
            WriteLiteral("                    <a tabindex=\"1\" class=\"ticket-workflow-state-command\"");
            BeginWriteAttribute("title", " title=\"", 5453, "\"", 5488, 1);
#nullable restore
#line 112 "C:\Projects\WebAppTrial\Mimerex.WebPortal\Views\SD\Ticket\Detail\_Workflow.cshtml"
WriteAttributeValue("", 5461, Mimerex.WebApp.Resources.Localization.ResolveTicket, 5461, 27, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            BeginWriteAttribute("onclick", " onclick=\"", 5489, "\"", 5652, 14);
            WriteAttributeValue("", 5499, "if", 5499, 2, true);
            WriteAttributeValue(" ", 5501, "(event", 5502, 7, true);
            WriteAttributeValue(" ", 5508, "&&", 5509, 3, true);
            WriteAttributeValue(" ", 5511, "(event.button", 5512, 14, true);
            WriteAttributeValue(" ", 5525, "==", 5526, 3, true);
            WriteAttributeValue(" ", 5528, "1))", 5529, 4, true);
            WriteAttributeValue(" ", 5532, "{return", 5533, 8, true);
            WriteAttributeValue(" ", 5540, "true;}", 5541, 7, true);
            WriteAttributeValue(" ", 5547, "else", 5548, 5, true);
            WriteAttributeValue(" ", 5552, "{return", 5553, 8, true);
            WriteAttributeValue(" ", 5560, "openDrawer(event,", 5561, 18, true);
            WriteAttributeValue(" ", 5578, "\'", 5579, 2, true);
#nullable restore
#line 112 "C:\Projects\WebAppTrial\Mimerex.WebPortal\Views\SD\Ticket\Detail\_Workflow.cshtml"
WriteAttributeValue("", 5580, Url.DefaultAction("Resolve", "Ticket", new { id = Model.TicketId }), 5580, 68, false);

#line default
#line hidden
#nullable disable
            WriteAttributeValue("", 5648, "\');}", 5648, 4, true);
            EndWriteAttribute();
            BeginWriteAttribute("href", " href=\"", 5653, "\"", 5728, 1);
#nullable restore
#line 112 "C:\Projects\WebAppTrial\Mimerex.WebPortal\Views\SD\Ticket\Detail\_Workflow.cshtml"
WriteAttributeValue("", 5660, Url.DefaultAction("Resolve", "Ticket", new { id = Model.TicketId }), 5660, 68, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral(" target=\"_blank\">\r\n");
#nullable restore
#line 113 "C:\Projects\WebAppTrial\Mimerex.WebPortal\Views\SD\Ticket\Detail\_Workflow.cshtml"
                               circle(item, lastVisited, changeState);

#line default
#line hidden
#nullable disable
            WriteLiteral("                    </a>\r\n");
#nullable restore
#line 115 "C:\Projects\WebAppTrial\Mimerex.WebPortal\Views\SD\Ticket\Detail\_Workflow.cshtml"
                     
                    }
                    else
                    {

#line default
#line hidden
#nullable disable
            WriteLiteral("                    <a class=\"ticket-workflow-state-command\"");
            BeginWriteAttribute("title", " title=\"", 6023, "\"", 6058, 1);
#nullable restore
#line 117 "C:\Projects\WebAppTrial\Mimerex.WebPortal\Views\SD\Ticket\Detail\_Workflow.cshtml"
WriteAttributeValue("", 6031, Mimerex.WebApp.Resources.Localization.ResolveTicket, 6031, 27, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            BeginWriteAttribute("href", " href=\"", 6059, "\"", 6134, 1);
#nullable restore
#line 117 "C:\Projects\WebAppTrial\Mimerex.WebPortal\Views\SD\Ticket\Detail\_Workflow.cshtml"
WriteAttributeValue("", 6066, Url.DefaultAction("Resolve", "Ticket", new { id = Model.TicketId }), 6066, 68, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral(">\r\n");
#nullable restore
#line 118 "C:\Projects\WebAppTrial\Mimerex.WebPortal\Views\SD\Ticket\Detail\_Workflow.cshtml"
                               circle(item, lastVisited, changeState);

#line default
#line hidden
#nullable disable
            WriteLiteral("                    </a>\r\n");
#nullable restore
#line 120 "C:\Projects\WebAppTrial\Mimerex.WebPortal\Views\SD\Ticket\Detail\_Workflow.cshtml"
                    }
                

                }

                if (item.Order != 1000)
                {
                    if (Mimerex.WebApp.Models.Database.TicketState.ShowStateChangeWindow(Model.TicketId, item))
                    {
                        if (!Model.NewPage)
                        {

#line default
#line hidden
#nullable disable
            WriteLiteral("                        <a class=\"ticket-workflow-state-command\"");
            BeginWriteAttribute("title", " title=\"", 6630, "\"", 6663, 1);
#nullable restore
#line 128 "C:\Projects\WebAppTrial\Mimerex.WebPortal\Views\SD\Ticket\Detail\_Workflow.cshtml"
WriteAttributeValue("", 6638, Mimerex.WebApp.Resources.Localization.MoveToState, 6638, 25, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            BeginWriteAttribute("onclick", " onclick=\"", 6664, "\"", 6806, 5);
            WriteAttributeValue("", 6674, "return", 6674, 6, true);
            WriteAttributeValue(" ", 6680, "openDrawer(event,", 6681, 18, true);
            WriteAttributeValue(" ", 6698, "\'", 6699, 2, true);
#nullable restore
#line 128 "C:\Projects\WebAppTrial\Mimerex.WebPortal\Views\SD\Ticket\Detail\_Workflow.cshtml"
WriteAttributeValue("", 6700, Url.DefaultAction("ChangeTicketState", "Ticket", new { id = Model.TicketId, state = item.id }), 6700, 103, false);

#line default
#line hidden
#nullable disable
            WriteAttributeValue("", 6803, "\');", 6803, 3, true);
            EndWriteAttribute();
            BeginWriteAttribute("href", " href=\"", 6807, "\"", 6917, 1);
#nullable restore
#line 128 "C:\Projects\WebAppTrial\Mimerex.WebPortal\Views\SD\Ticket\Detail\_Workflow.cshtml"
WriteAttributeValue("", 6814, Url.DefaultAction("ChangeTicketState", "Ticket", new { id = Model.TicketId, state = item.id }), 6814, 103, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral(">\r\n");
#nullable restore
#line 129 "C:\Projects\WebAppTrial\Mimerex.WebPortal\Views\SD\Ticket\Detail\_Workflow.cshtml"
                                   circle(item, lastVisited, changeState);

#line default
#line hidden
#nullable disable
            WriteLiteral("                        </a>\r\n");
#nullable restore
#line 131 "C:\Projects\WebAppTrial\Mimerex.WebPortal\Views\SD\Ticket\Detail\_Workflow.cshtml"
                         
                        }
                        else
                        {

#line default
#line hidden
#nullable disable
            WriteLiteral("                        <a class=\"ticket-workflow-state-command\"");
            BeginWriteAttribute("title", " title=\"", 7228, "\"", 7261, 1);
#nullable restore
#line 133 "C:\Projects\WebAppTrial\Mimerex.WebPortal\Views\SD\Ticket\Detail\_Workflow.cshtml"
WriteAttributeValue("", 7236, Mimerex.WebApp.Resources.Localization.MoveToState, 7236, 25, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            BeginWriteAttribute("href", " href=\"", 7262, "\"", 7372, 1);
#nullable restore
#line 133 "C:\Projects\WebAppTrial\Mimerex.WebPortal\Views\SD\Ticket\Detail\_Workflow.cshtml"
WriteAttributeValue("", 7269, Url.DefaultAction("ChangeTicketState", "Ticket", new { id = Model.TicketId, state = item.id }), 7269, 103, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral(">\r\n");
#nullable restore
#line 134 "C:\Projects\WebAppTrial\Mimerex.WebPortal\Views\SD\Ticket\Detail\_Workflow.cshtml"
                                   circle(item, lastVisited, changeState);

#line default
#line hidden
#nullable disable
            WriteLiteral("                        </a>\r\n");
#nullable restore
#line 136 "C:\Projects\WebAppTrial\Mimerex.WebPortal\Views\SD\Ticket\Detail\_Workflow.cshtml"
                        }
                         

                    }
                    else
                    {

#line default
#line hidden
#nullable disable
            WriteLiteral("                    <a class=\"ticket-workflow-state-command\"");
            BeginWriteAttribute("title", " title=\"", 7690, "\"", 7723, 1);
#nullable restore
#line 140 "C:\Projects\WebAppTrial\Mimerex.WebPortal\Views\SD\Ticket\Detail\_Workflow.cshtml"
WriteAttributeValue("", 7698, Mimerex.WebApp.Resources.Localization.MoveToState, 7698, 25, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            BeginWriteAttribute("onclick", " onclick=\"", 7724, "\"", 7923, 3);
            WriteAttributeValue("", 7734, "ChangeStateControl(\'", 7734, 20, true);
            WriteAttributeValue("", 7754, Url.DefaultAction("ChangeTicketStateWarning", "Ticket", new { id = Model.TicketId, state = item.id, dontShowWarningStatus = Model.DoNotShowWarningForStatusChange }), 7754, 167, false);
            WriteAttributeValue("", 7921, "\')", 7921, 2, true);
            EndWriteAttribute();
            WriteLiteral(">\r\n");
#nullable restore
#line 141 "C:\Projects\WebAppTrial\Mimerex.WebPortal\Views\SD\Ticket\Detail\_Workflow.cshtml"
                               circle(item, lastVisited, changeState);

#line default
#line hidden
#nullable disable
            WriteLiteral("                    </a>\r\n");
#nullable restore
#line 143 "C:\Projects\WebAppTrial\Mimerex.WebPortal\Views\SD\Ticket\Detail\_Workflow.cshtml"
                    }
                
                    
                }
#line default
#line hidden
#nullable disable
#nullable restore
#line 146 "C:\Projects\WebAppTrial\Mimerex.WebPortal\Views\SD\Ticket\Detail\_Workflow.cshtml"
                 



            }
            else
            {

#line default
#line hidden
#nullable disable
            WriteLiteral("            <div");
            BeginWriteAttribute("title", " title=\"", 8168, "\"", 8265, 1);
#nullable restore
#line 152 "C:\Projects\WebAppTrial\Mimerex.WebPortal\Views\SD\Ticket\Detail\_Workflow.cshtml"
WriteAttributeValue("", 8176, item.CurrentState ? Mimerex.WebApp.Resources.Localization.ActualTicketState : Mimerex.WebApp.Resources.Localization.CantTransitToThisState, 8176, 89, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral(" class=\"ticket-workflow-state-non-clickable\">\r\n");
#nullable restore
#line 153 "C:\Projects\WebAppTrial\Mimerex.WebPortal\Views\SD\Ticket\Detail\_Workflow.cshtml"
                 circle(item, lastVisited, changeState);

#line default
#line hidden
#nullable disable
            WriteLiteral("            </div>\r\n");
#nullable restore
#line 155 "C:\Projects\WebAppTrial\Mimerex.WebPortal\Views\SD\Ticket\Detail\_Workflow.cshtml"
        }

    

#line default
#line hidden
#nullable disable
        }
        #nullable restore

        #nullable restore
        public void circle(Mimerex.WebApp.Models.TicketWorkflowModel item, int lastVisited, bool enableTransition) {
#nullable restore
#line 159 "C:\Projects\WebAppTrial\Mimerex.WebPortal\Views\SD\Ticket\Detail\_Workflow.cshtml"
             
            if (item.CurrentState)
            {
                if (item.Order != 2000)
                {

#line default
#line hidden
#nullable disable
            WriteLiteral("                <div class=\"ticket-workflow-state-icon-circle-actual\">\r\n                    <div class=\"ticket-workflow-state-icon-circle-actual-half\"></div>\r\n                </div>\r\n");
#nullable restore
#line 166 "C:\Projects\WebAppTrial\Mimerex.WebPortal\Views\SD\Ticket\Detail\_Workflow.cshtml"
                }
                else
                {

#line default
#line hidden
#nullable disable
            WriteLiteral("                <div class=\"ticket-workflow-state-icon-circle-actual-done\"></div>\r\n");
#nullable restore
#line 169 "C:\Projects\WebAppTrial\Mimerex.WebPortal\Views\SD\Ticket\Detail\_Workflow.cshtml"
                }
            }
            else
            {
            string transitionClass = enableTransition ? (item.CanTransitToThisState ? "ticket-workflow-state-icon-circle-command" : "ticket-workflow-state-just-hover") : string.Empty;

            if (item.Order < 4000 && item.Order <= lastVisited)
            {
                if (item.Order == lastVisited)
                {
                    

#line default
#line hidden
#nullable disable
            WriteLiteral("                    <div");
            BeginWriteAttribute("class", " class=\"", 9417, "\"", 9469, 2);
            WriteAttributeValue("", 9425, "ticket-workflow-state-icon-circle", 9425, 33, true);
            WriteAttributeValue(" ", 9458, transitionClass, 9459, 10, false);
            EndWriteAttribute();
            WriteLiteral(">\r\n                        <div class=\"ticket-workflow-state-icon-circle-visited-half\">\r\n");
#nullable restore
#line 175 "C:\Projects\WebAppTrial\Mimerex.WebPortal\Views\SD\Ticket\Detail\_Workflow.cshtml"
                               circle_hover(item, enableTransition, true); 

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n                        </div>\r\n                    </div>\r\n");
#nullable restore
#line 178 "C:\Projects\WebAppTrial\Mimerex.WebPortal\Views\SD\Ticket\Detail\_Workflow.cshtml"
                }
                else
                {

#line default
#line hidden
#nullable disable
            WriteLiteral("                    <div");
            BeginWriteAttribute("class", " class=\"", 9845, "\"", 9905, 2);
            WriteAttributeValue("", 9853, "ticket-workflow-state-icon-circle-visited", 9853, 41, true);
            WriteAttributeValue(" ", 9894, transitionClass, 9895, 10, false);
            EndWriteAttribute();
            WriteLiteral(">\r\n");
#nullable restore
#line 180 "C:\Projects\WebAppTrial\Mimerex.WebPortal\Views\SD\Ticket\Detail\_Workflow.cshtml"
                   circle_hover(item, enableTransition); 

#line default
#line hidden
#nullable disable
            WriteLiteral("                    </div>\r\n");
#nullable restore
#line 182 "C:\Projects\WebAppTrial\Mimerex.WebPortal\Views\SD\Ticket\Detail\_Workflow.cshtml"
                }
            }
            else
            {

#line default
#line hidden
#nullable disable
            WriteLiteral("                <div");
            BeginWriteAttribute("class", " class=\"", 10146, "\"", 10291, 2);
#nullable restore
#line 185 "C:\Projects\WebAppTrial\Mimerex.WebPortal\Views\SD\Ticket\Detail\_Workflow.cshtml"
WriteAttributeValue("", 10154, (item.Order < 4000 ? "ticket-workflow-state-icon-circle" : "ticket-workflow-state-icon-circle-gray"), 10154, 126, false);

#line default
#line hidden
#nullable disable
            WriteAttributeValue(" ", 10280, transitionClass, 10281, 10, false);
            EndWriteAttribute();
            WriteLiteral(">\r\n");
#nullable restore
#line 186 "C:\Projects\WebAppTrial\Mimerex.WebPortal\Views\SD\Ticket\Detail\_Workflow.cshtml"
                   circle_hover(item, enableTransition); 

#line default
#line hidden
#nullable disable
            WriteLiteral("                </div>\r\n");
#nullable restore
#line 188 "C:\Projects\WebAppTrial\Mimerex.WebPortal\Views\SD\Ticket\Detail\_Workflow.cshtml"
            }
        }

    

#line default
#line hidden
#nullable disable
        }
        #nullable restore

        #nullable restore
        public void circle_hover(Mimerex.WebApp.Models.TicketWorkflowModel item, bool enableTransition, bool fixHalfCircle = false) {
#nullable restore
#line 192 "C:\Projects\WebAppTrial\Mimerex.WebPortal\Views\SD\Ticket\Detail\_Workflow.cshtml"
         
            if (enableTransition)
            {
                if (item.CanTransitToThisState)
                {
                    if (item.Order == 1000)
                    {

#line default
#line hidden
#nullable disable
            WriteLiteral("                    <div class=\"ticket-workflow-state-icon-circle-resolve ticket-workflow-state-hover-helper\"></div>\r\n");
#nullable restore
#line 196 "C:\Projects\WebAppTrial\Mimerex.WebPortal\Views\SD\Ticket\Detail\_Workflow.cshtml"
                    }
                    else
                    {

#line default
#line hidden
#nullable disable
            WriteLiteral("                    <div");
            BeginWriteAttribute("class", " class=\"", 10968, "\"", 11134, 3);
            WriteAttributeValue("", 10976, "ticket-workflow-state-icon-circle-visited-half", 10976, 46, true);
            WriteAttributeValue(" ", 11022, "ticket-workflow-state-hover-helper", 11023, 35, true);
            WriteAttributeValue(" ", 11057, fixHalfCircle ? "ticket-workflow-state-icon-circle-visited-half-fix" : "", 11058, 76, false);
            EndWriteAttribute();
            WriteLiteral("></div>\r\n");
#nullable restore
#line 199 "C:\Projects\WebAppTrial\Mimerex.WebPortal\Views\SD\Ticket\Detail\_Workflow.cshtml"
                    }
                }
                else
                {

#line default
#line hidden
#nullable disable
            WriteLiteral("                <div class=\"ticket-workflow-state-icon-circle-unreachable ticket-workflow-state-hover-helper\"></div>\r\n");
#nullable restore
#line 203 "C:\Projects\WebAppTrial\Mimerex.WebPortal\Views\SD\Ticket\Detail\_Workflow.cshtml"
                }
        }
    

#line default
#line hidden
#nullable disable
        }
        #nullable restore
        #line default
        #line hidden
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public IModelExpressionProvider ModelExpressionProvider { get; private set; }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public IUrlHelper Url { get; private set; }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public IViewComponentHelper Component { get; private set; }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public IJsonHelper Json { get; private set; }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public IHtmlHelper<Mimerex.WebApp.Models.SD.Ticket.Detail.TicketWorkflowTabModel> Html { get; private set; }
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperExecutionContext __tagHelperExecutionContext;
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperRunner __tagHelperRunner = new global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperRunner();
        private string __tagHelperStringValueBuffer;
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
        private global::Mimerex.WebApp.TagHelpers.Text __Mimerex_WebApp_TagHelpers_Text;
    }
}
#pragma warning restore 1591
