#pragma warning disable 1591

[assembly: global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemAttribute(typeof(AspNetCoreGeneratedDocument.Views_Process__StatesList), @"mvc.1.0.view", @"/Views/Process/_StatesList.cshtml")]
namespace AspNetCoreGeneratedDocument
{
    using Resources = Mimerex.WebApp.Resources;
    using global::System;
    using global::System.Collections.Generic;
    using global::System.Linq;
    using global::System.Threading.Tasks;
    using global::Microsoft.AspNetCore.Mvc;
    using global::Microsoft.AspNetCore.Mvc.Rendering;
    using global::Microsoft.AspNetCore.Mvc.ViewFeatures;
    using global::Microsoft.AspNetCore.Razor.TagHelpers;
    using global::Mimerex.WebApp.TagHelpers;
    using Mimerex.WebApp;
    using Mimerex.WebApp.Models.Processes;

    [global::Microsoft.AspNetCore.Razor.Hosting.RazorSourceChecksumAttribute(@"Sha256", @"93d101beeaca36a3661c1b73c3683c69054446812b88a312c5093a5e49d7ca02", @"/Views/Process/_StatesList.cshtml")]
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorSourceChecksumAttribute(@"Sha256", @"3c46c3baf2c536c263d1ec031a7f299845bdb0884230357533b772cc2c138e03", @"/Views/_ViewImports.cshtml")]
    #nullable restore
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemMetadataAttribute("Identifier", "/Views/Process/_StatesList.cshtml")]
    [global::System.Runtime.CompilerServices.CreateNewOnMetadataUpdateAttribute]
    internal sealed class Views_Process__StatesList : global::Microsoft.AspNetCore.Mvc.Razor.RazorPage<Mimerex.WebApp.Models.Processes.WorkflowStatesListModel>
    {
        #pragma warning disable 1998
        public override async Task ExecuteAsync()
        {
#nullable restore
#line 1 "/Views/Process/_StatesList.cshtml"
  
    bool hasCloseAfterResolveStateField = Model.States.Any(x => x.CloseAfterSolution);

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n<div class=\"workflow-editor\" id=\"workflow-editor\">\r\n    <div class=\"workflow-editor-left-column\">\r\n");
            WriteLiteral("        <ul class=\"workflow-editor-states workflow-editor-sortable\">\r\n");
#nullable restore
#line 6 "/Views/Process/_StatesList.cshtml"
              
                Item(Model.States.FirstOrDefault(x => x.Order == 1));
            

#line default
#line hidden
#nullable disable
            WriteLiteral("        </ul>\r\n        <ul class=\"workflow-editor-states workflow-editor-sortable workflow-editor-normal-states\">\r\n");
#nullable restore
#line 9 "/Views/Process/_StatesList.cshtml"
              
                foreach (var state in Model.States.Where(x => x.Order != 1 && x.Order < 1000).OrderBy(y => y.Order))
                {
                    Item(state);
                }
            

#line default
#line hidden
#nullable disable
            WriteLiteral("        </ul>\r\n        <ul");
            BeginWriteAttribute("class", " class=\"", 1076, "\"", 1226, 3);
            WriteAttributeValue("", 1084, "workflow-editor-states", 1084, 22, true);
            WriteAttributeValue(" ", 1106, 
#nullable restore
#line 12 "/Views/Process/_StatesList.cshtml"
                                                                   hasCloseAfterResolveStateField ? "workflow-editor-unsortable" : "workflow-editor-sortable"

#line default
#line hidden
#nullable disable
            , 1107, 81, false);
            WriteAttributeValue(" ", 1188, "workflow-editor-after-resolved-states", 1189, 38, true);
            EndWriteAttribute();
            WriteLiteral(">\r\n");
#nullable restore
#line 13 "/Views/Process/_StatesList.cshtml"
              
                foreach (var state in Model.States.Where(x => x.Order >= 1000 && x.Order < 2000).OrderBy(y => y.Order))
                {
                    Item(state, hasCloseAfterResolveStateField);
                }
            

#line default
#line hidden
#nullable disable
            WriteLiteral("        </ul>\r\n        <ul class=\"workflow-editor-states workflow-editor-unsortable\">\r\n");
#nullable restore
#line 16 "/Views/Process/_StatesList.cshtml"
              
                Item(Model.States.FirstOrDefault(x => x.Order == 2000), hasCloseAfterResolveStateField);
            

#line default
#line hidden
#nullable disable
            WriteLiteral("        </ul>\r\n");
#nullable restore
#line 18 "/Views/Process/_StatesList.cshtml"
        NewStateButton(false);

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n    </div>\r\n    <div class=\"workflow-editor-right-column\">\r\n        <div class=\"workflow-editor-right-column-name\">\r\n            ");
#nullable restore
#line 21 "/Views/Process/_StatesList.cshtml"
       Write(Resources.Localization.SpecialStates);

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n        </div>\r\n        <ul class=\"workflow-editor-states workflow-editor-sortable workflow-editor-unusual-states\">\r\n");
#nullable restore
#line 23 "/Views/Process/_StatesList.cshtml"
              
                foreach (var state in Model.States.Where(x => x.Order >= 4000 && x.Order < 5000).OrderBy(y => y.Order))
                {
                    Item(state);
                }
            

#line default
#line hidden
#nullable disable
            WriteLiteral("        </ul>\r\n");
#nullable restore
#line 26 "/Views/Process/_StatesList.cshtml"
        NewStateButton(true);

#line default
#line hidden
#nullable disable
            WriteLiteral("    </div>\r\n</div>\r\n\r\n");
        }
        #pragma warning restore 1998
#nullable restore
#line 29 "/Views/Process/_StatesList.cshtml"
      

    public void Item(WorkflowState state, bool closeAfterSolution = false)
    {
        var isApprovalOrCloseAfterSolutionState = state.Order == 1 || state.Order == 2000 || (state.Order == 1000 && closeAfterSolution);
        var isUnsortable = isApprovalOrCloseAfterSolutionState ? "unsortable" : string.Empty;
        var isResolved = state.Order == 1000 ? "workflow-editor-states-state-resolved" : string.Empty;
        var isAfterResolve = closeAfterSolution ? "workflow-editor-states-state-close-after-resolve" : string.Empty;

#line default
#line hidden
#nullable disable
            WriteLiteral("        <li");
            BeginWriteAttribute("class", " class=\"", 3037, "\"", 3141, 4);
            WriteAttributeValue("", 3045, "workflow-editor-states-state", 3045, 28, true);
            WriteAttributeValue(" ", 3073, 
#nullable restore
#line 33 "/Views/Process/_StatesList.cshtml"
                                                isUnsortable

#line default
#line hidden
#nullable disable
            , 3074, 18, false);
            WriteAttributeValue(" ", 3092, 
#nullable restore
#line 33 "/Views/Process/_StatesList.cshtml"
                                                               isResolved

#line default
#line hidden
#nullable disable
            , 3093, 20, false);
            WriteAttributeValue(" ", 3113, 
#nullable restore
#line 33 "/Views/Process/_StatesList.cshtml"
                                                                              isAfterResolve

#line default
#line hidden
#nullable disable
            , 3114, 27, false);
            EndWriteAttribute();
            WriteLiteral(" data-data=\"");
#nullable restore
#line 33 "/Views/Process/_StatesList.cshtml"
                                                                                                                      Write(Newtonsoft.Json.JsonConvert.SerializeObject(state));

#line default
#line hidden
#nullable disable
            WriteLiteral("\">\r\n            <div");
            BeginWriteAttribute("class", " class=\"", 3209, "\"", 3316, 2);
            WriteAttributeValue("", 3217, "workflow-state-item-grapper", 3217, 27, true);
            WriteAttributeValue(" ", 3244, 
#nullable restore
#line 34 "/Views/Process/_StatesList.cshtml"
                                                                             isApprovalOrCloseAfterSolutionState ? string.Empty : "icon-ic_fluent_re_order_dots_vertical_20_regular"

#line default
#line hidden
#nullable disable
            , 3245, 71, false);
            EndWriteAttribute();
            WriteLiteral("></div>\r\n            <div class=\"workflow-state-item-icon\">\r\n");
#nullable restore
#line 38 "/Views/Process/_StatesList.cshtml"
                if (state.Order != 1 && state.Order != 2000  || (state.Order == 2000 && !closeAfterSolution))
                {

#line default
#line hidden
#nullable disable
            WriteLiteral("                    <div class=\"workflow-state-item-icon-line-up\"></div>\r\n");
#nullable restore
#line 40 "/Views/Process/_StatesList.cshtml"
                }
            

#line default
#line hidden
#nullable disable
#nullable restore
#line 42 "/Views/Process/_StatesList.cshtml"
                   if (state.Order == 2000 && closeAfterSolution)
                {

#line default
#line hidden
#nullable disable
            WriteLiteral("                    <div class=\"workflow-state-item-icon-line-up-left\"></div>\r\n                    <div class=\"workflow-state-item-icon-line-up-right\"></div>\r\n");
#nullable restore
#line 45 "/Views/Process/_StatesList.cshtml"
                }
            

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n                <div class=\"workflow-state-item-icon-circle\"></div>\r\n");
#nullable restore
#line 48 "/Views/Process/_StatesList.cshtml"
                 if ((state.Order < 2000  || state.Order >= 4000) && !closeAfterSolution)
                {

#line default
#line hidden
#nullable disable
            WriteLiteral("                    <div class=\"workflow-state-item-icon-line-down\"></div>\r\n");
#nullable restore
#line 50 "/Views/Process/_StatesList.cshtml"
                }
            

#line default
#line hidden
#nullable disable
#nullable restore
#line 52 "/Views/Process/_StatesList.cshtml"
           if (state.Order == 1000 && closeAfterSolution)
            {

#line default
#line hidden
#nullable disable
            WriteLiteral("                    <div class=\"workflow-state-item-icon-line-down-left\"></div>\r\n                    <div class=\"workflow-state-item-icon-line-down-right\"></div>\r\n");
#nullable restore
#line 55 "/Views/Process/_StatesList.cshtml"
            }

#line default
#line hidden
#nullable disable
            WriteLiteral("            </div>\r\n            <div class=\"workflow-state-item-name\">");
#nullable restore
#line 57 "/Views/Process/_StatesList.cshtml"
                                             Write(state.TicketState);

#line default
#line hidden
#nullable disable
            WriteLiteral("</div>\r\n            <div class=\"workflow-state-item-symbols\">");
#nullable restore
#line 58 "/Views/Process/_StatesList.cshtml"
                                               Icon(state);

#line default
#line hidden
#nullable disable
            WriteLiteral("</div>\r\n            <div class=\"workflow-state-item-commands\">");
#nullable restore
#line 59 "/Views/Process/_StatesList.cshtml"
                                                 Commands(state);

#line default
#line hidden
#nullable disable
            WriteLiteral("</div>\r\n        </li>\r\n");
#nullable restore
#line 61 "/Views/Process/_StatesList.cshtml"
    }

    public void Icon(WorkflowState state)
    {
        
#line default
#line hidden
#nullable disable
#nullable restore
#line 64 "/Views/Process/_StatesList.cshtml"
         if (state.IsApprovalState)
        {
            var approvalInProgress = Resources.Localization.ApprovalIsInProgressInThisState + " " + (state.HasTickets ? Resources.Localization.StatusCannotBeDeletedWhileActive : "");

#line default
#line hidden
#nullable disable
            WriteLiteral("            <div");
            BeginWriteAttribute("class", " class=\"", 5075, "\"", 5136, 4);
            WriteAttributeValue("", 5083, "workflowState", 5083, 13, true);
            WriteAttributeValue(" ", 5096, "icon-ic_fluent_", 5097, 16, true);
            WriteAttributeValue("", 5112, "question_circle_20_regular", 5112, 23, false);
            WriteAttributeValue(" ", 5135, "", 5136, 1, true);
            EndWriteAttribute();
            WriteLiteral(" data-toggle=\"tooltip\"");
            BeginWriteAttribute("title", " title=\"", 5159, "\"", 5175, 1);
#nullable restore
#line 67 "/Views/Process/_StatesList.cshtml"
WriteAttributeValue("", 5167,  approvalInProgress, 5167, 8, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral("></div>\r\n");
#nullable restore
#line 68 "/Views/Process/_StatesList.cshtml"
        }
        if (state.CloseAfterSolution)
        {

#line default
#line hidden
#nullable disable
            WriteLiteral("            <div class=\"workflowState icon-ic_fluent_arrow_download_20_regular \" data-toggle=\"tooltip\"");
            BeginWriteAttribute("title", " title=\"", 5348, "\"", 5379, 1);
#nullable restore
#line 70 "/Views/Process/_StatesList.cshtml"
WriteAttributeValue("", 5356,  Resources.Localization.AutoClose, 5356, 23, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral("></div>\r\n");
#nullable restore
#line 71 "/Views/Process/_StatesList.cshtml"
        }
        if (state.SendNotificationForRequester)
        {

#line default
#line hidden
#nullable disable
            WriteLiteral("            <div class=\"workflowState icon-ic_fluent_person_chat_20_regular \" data-toggle=\"tooltip\"");
            BeginWriteAttribute("title", " title=\"", 5559, "\"", 5630, 1);
#nullable restore
#line 73 "/Views/Process/_StatesList.cshtml"
WriteAttributeValue("", 5567,  Resources.Localization.SendNotificationToRequesterWhenChangedToThisState, 5567, 63, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral("></div>\r\n");
#nullable restore
#line 74 "/Views/Process/_StatesList.cshtml"
        }
        if (state.PauseSla)
        {

#line default
#line hidden
#nullable disable
            WriteLiteral("        <div");
            BeginWriteAttribute("class", " class=\"", 5703, "\"", 5787, 4);
            WriteAttributeValue("", 5711, "workflowState", 5711, 13, true);
            WriteAttributeValue(" ", 5724, "icon-ic_fluent_", 5725, 16, true);
            WriteAttributeValue("", 5740, "pause_20_regular", 5740, 46, false);
            WriteAttributeValue(" ", 5786, "", 5787, 1, true);
            EndWriteAttribute();
            WriteLiteral(" data-toggle=\"tooltip\"");
            BeginWriteAttribute("title", " title=\"", 5810, "\"", 5847, 1);
#nullable restore
#line 76 "/Views/Process/_StatesList.cshtml"
WriteAttributeValue("", 5818,  Resources.Localization.StatesPausesSLA, 5818, 29, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral("></div>\r\n");
#nullable restore
#line 77 "/Views/Process/_StatesList.cshtml"
        }
        if (state.HasRelatedTicketRules && Mimerex.WebApp.Infrastructure.ActivationHelper.IsSDAdvancedWorkflowActivated)
        {

#line default
#line hidden
#nullable disable
            WriteLiteral("            <div class=\"workflowState icon-ic_fluent_slide_multiple_arrow_right_20_regular \" data-toggle=\"tooltip\"");
            BeginWriteAttribute("title", " title=\"", 6085, "\"", 6131, 1);
#nullable restore
#line 79 "/Views/Process/_StatesList.cshtml"
WriteAttributeValue("", 6093,  Resources.Localization.AutomaticRequestCreation, 6093, 38, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral("></div>\r\n");
#nullable restore
#line 80 "/Views/Process/_StatesList.cshtml"
        }
    }

    public void NewStateButton(bool unusualState)
    {
    
#line default
#line hidden
#nullable disable
            WriteLiteral("        <div");
            BeginWriteAttribute("class", " class=\"", 6231, "\"", 6318, 2);
            WriteAttributeValue("", 6239, "new-form-editor-new-button", 6239, 26, true);
            WriteAttributeValue(" ", 6265, 
#nullable restore
#line 89 "/Views/Process/_StatesList.cshtml"
                                                           unusualState ? "new-unusual-state" : string.Empty

#line default
#line hidden
#nullable disable
            , 6266, 52, false);
            EndWriteAttribute();
            WriteLiteral(">\r\n            + ");
#nullable restore
#line 90 "/Views/Process/_StatesList.cshtml"
           Write(Resources.Localization.NewState);

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n        </div>\r\n");
#nullable restore
#line 92 "/Views/Process/_StatesList.cshtml"
    }

    public void Commands(WorkflowState state)
    {
        var isAwaitingApproval = state.IsApprovalState && state.HasTickets;


#line default
#line hidden
#nullable disable
            WriteLiteral("        <div class=\"workflow-state-item-commands-edit\">\r\n            <div");
            BeginWriteAttribute("class", " class=\"", 6597, "\"", 6651, 3);
            WriteAttributeValue("", 6605, "command-img", 6605, 11, true);
            WriteAttributeValue(" ", 6616, "icon-ic_fluent_", 6617, 16, true);
            WriteAttributeValue("", 6632, "edit_20_regular", 6632, 19, false);
            EndWriteAttribute();
            BeginWriteAttribute("title", " title=\"", 6652, "\"", 6683, 1);
#nullable restore
#line 98 "/Views/Process/_StatesList.cshtml"
WriteAttributeValue("", 6660,  Resources.Localization.EditState, 6660, 23, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral("></div>\r\n        </div>\r\n");
#nullable restore
#line 100 "/Views/Process/_StatesList.cshtml"
         if (state.Order != 1 && state.Order != 1000 && state.Order != 2000 && !isAwaitingApproval)
        {

#line default
#line hidden
#nullable disable
            WriteLiteral("            <div class=\"workflow-state-item-commands-delete\">\r\n                <div");
            BeginWriteAttribute("class", " class=\"", 6960, "\"", 7016, 3);
            WriteAttributeValue("", 6968, "command-img", 6968, 11, true);
            WriteAttributeValue(" ", 6979, "icon-ic_fluent_", 6980, 16, true);
            WriteAttributeValue("", 6995, "delete_20_regular", 6995, 21, false);
            EndWriteAttribute();
            BeginWriteAttribute("title", " title=\"", 7017, "\"", 7050, 1);
#nullable restore
#line 103 "/Views/Process/_StatesList.cshtml"
WriteAttributeValue("", 7025,  Resources.Localization.RemoveState, 7025, 25, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral("></div>\r\n            </div>\r\n");
#nullable restore
#line 105 "/Views/Process/_StatesList.cshtml"
        }
    }

#line default
#line hidden
#nullable disable
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.ViewFeatures.IModelExpressionProvider ModelExpressionProvider { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.IUrlHelper Url { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.IViewComponentHelper Component { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.Rendering.IJsonHelper Json { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.Rendering.IHtmlHelper<Mimerex.WebApp.Models.Processes.WorkflowStatesListModel> Html { get; private set; } = default!;
    }
}
#pragma warning restore 1591
