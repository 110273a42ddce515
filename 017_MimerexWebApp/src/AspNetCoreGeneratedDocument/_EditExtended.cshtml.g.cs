#pragma warning disable 1591

[assembly: global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemAttribute(typeof(AspNetCoreGeneratedDocument.Views_Sections__EditExtended), @"mvc.1.0.view", @"/Views/Sections/_EditExtended.cshtml")]
namespace AspNetCoreGeneratedDocument
{
    #line default
    using System;
    using System.Linq.Expressions;
    using System.Threading.Tasks;
    using Microsoft.AspNetCore.Mvc;
    using Microsoft.AspNetCore.Mvc.Rendering;
    using Microsoft.AspNetCore.Mvc.ViewFeatures;
    using Microsoft.AspNetCore.Razor.TagHelpers;
    #line default
    #line hidden
    [Microsoft.AspNetCore.Razor.Hosting.RazorSourceChecksum(@"Sha256", @"d9f47f9a0c4edd4d19a924b562e5927163ef1d8595ceb6ad1d42cd401a42c81b", @"/Views/Sections/_EditExtended.cshtml")]
    [Microsoft.AspNetCore.Razor.Hosting.RazorSourceChecksum(@"Sha256", @"3c46c3baf2c536c263d1ec031a7f299845bdb0884230357533b772cc2c138e03", @"/Views/_ViewImports.cshtml")]
    [Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemMetadata("Identifier", "/Views/Sections/_EditExtended.cshtml")]
    [global::System.Runtime.CompilerServices.CreateNewOnMetadataUpdateAttribute]
    #nullable restore
    internal sealed class Views_Sections__EditExtended : Microsoft.AspNetCore.Mvc.Razor.RazorPage<Mimerex.WebApp.Models.SectionsEditModel>
    #nullable disable
    {
        #line hidden
        #pragma warning disable 0169
        private string __tagHelperStringValueBuffer;
        #pragma warning restore 0169
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperExecutionContext __tagHelperExecutionContext;
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperRunner __tagHelperRunner = new global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperRunner();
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
        private static readonly global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute __tagHelperAttribute_0 = new global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute("class", new global::Microsoft.AspNetCore.Html.HtmlString("hideOnSectionShortcut"), global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
        private global::Mimerex.WebApp.TagHelpers.FormSection __Mimerex_WebApp_TagHelpers_FormSection;
        #pragma warning disable 1998
        public override async global::System.Threading.Tasks.Task ExecuteAsync()
        {
            WriteLiteral("\r\n");
            WriteLiteral("\r\n");
            __tagHelperExecutionContext = __tagHelperScopeManager.Begin("mimerex-formsection", global::Microsoft.AspNetCore.Razor.TagHelpers.TagMode.StartTagAndEndTag, "d9f47f9a0c4edd4d19a924b562e5927163ef1d8595ceb6ad1d42cd401a42c81b4405", async() => {
                WriteLiteral("\r\n    <div class=\"col-md-12 no-col-padding form-col\">\r\n        <div class=\"row admin-row form-group multiselectCheckbox\">\r\n" +
                                "            ");
                Write(Html.CheckBoxFor(m => m.sHdSectionUserShowFieldsEnabled, new { value = "1", @class = "ControlEnabledDisabled" }));
                WriteLiteral("\r\n            ");
                Write(Html.EditorFor(m => m.sHdSectionUserShowFields, "StringField", new { loadinglook = !Model.sHdSectionUserShowFieldsEnabled, disabled = false, nullValueIconAsVisible = false, tabindex = 1, autofocus = "autofocus", example = Mimerex.WebApp.Resources.Localization.ShowToRequesterExample, name = Mimerex.WebApp.Resources.Localization.ShowToRequester }));
                WriteLiteral("\r\n        </div>\r\n        <div class=\"row admin-row form-group multiselectCheckbox\">\r\n" +
                                "            ");
                Write(Html.CheckBoxFor(m => m.nHdSectionUserReopenDaysEnabled, new { value = "1", @class = "ControlEnabledDisabled" }));
                WriteLiteral("\r\n            ");
                Write(Html.LabelFor(m => m.nHdSectionUserReopenDays, Mimerex.WebApp.Resources.Localization.TicketReopenDays));
                WriteLiteral("\r\n            <div class=\"shortInputField\">\r\n                ");
                Write(Html.EditorFor(m => m.nHdSectionUserReopenDays, "DoubleField", new { type = "number", autofocus = false, disabled = !Model.nHdSectionUserReopenDaysEnabled, loadinglook = true }));
                WriteLiteral("\r\n            </div>\r\n        </div>\r\n        <div class=\"row admin-row form" +
                                "-group multiselectCheckbox\" style=\"margin-bottom:0px;\">\r\n            ");
                Write(Html.CheckBoxFor(m => m.bHdSectionHdTicketUserReadEnabled, new { value = "1", @class = "ControlEnabledDisabled" }));
                WriteLiteral("\r\n            ");
                Write(Html.LabelFor(m => m.bHdSectionHdTicketUserRead, Mimerex.WebApp.Resources.Localization.SectionTicketUserRead));
                WriteLiteral("\r\n            <br />\r\n            ");
                Write(Html.RadioButtonFor(m => m.bHdSectionHdTicketUserRead, "true", RadioAttributes("ticketUserRead", Model.bHdSectionHdTicketUserReadEnabled)));
                WriteLiteral("\r\n            ");
                Write(Html.LabelFor(m => m.bHdSectionHdTicketUserRead, Mimerex.WebApp.Resources.Localization.Yes, new { @for = "ticketUserRead", @class = "no-colon" }));
                WriteLiteral("\r\n            <br />\r\n            ");
                Write(Html.RadioButtonFor(m => m.bHdSectionHdTicketUserRead, "false", RadioAttributes("notTicketUserRead", Model.bHdSectionHdTicketUserReadEnabled)));
                WriteLiteral("\r\n            ");
                Write(Html.LabelFor(m => m.bHdSectionHdTicketUserRead, Mimerex.WebApp.Resources.Localization.No, new { @for = "notTicketUserRead", @class = "no-colon" }));
                WriteLiteral("\r\n        </div>\r\n        <div class=\"row admin-row form-group multiselectCheckbox\" style=\"margin" +
                                "-bottom:0px;\">\r\n            ");
                Write(Html.CheckBoxFor(m => m.UserManagerCanReadTicketsEnabled, new { value = "1", @class = "ControlEnabledDisabled" }));
                WriteLiteral("\r\n            ");
                Write(Html.LabelFor(m => m.UserManagerCanReadTicketsEnabled, Mimerex.WebApp.Resources.Localization.UserManagerCanReadTickets));
                WriteLiteral("\r\n            <br />\r\n            ");
                Write(Html.RadioButtonFor(m => m.UserManagerCanReadTickets, "true", RadioAttributes("managerCanReadTickets", Model.UserManagerCanReadTicketsEnabled)));
                WriteLiteral("\r\n            ");
                Write(Html.LabelFor(m => m.UserManagerCanReadTickets, Mimerex.WebApp.Resources.Localization.Yes, new { @for = "managerCanReadTickets", @class = "no-colon" }));
                WriteLiteral("\r\n            <br />\r\n            ");
                Write(Html.RadioButtonFor(m => m.UserManagerCanReadTickets, "false", RadioAttributes("notManagerCanReadTickets", Model.UserManagerCanReadTicketsEnabled)));
                WriteLiteral("\r\n            ");
                Write(Html.LabelFor(m => m.UserManagerCanReadTickets, Mimerex.WebApp.Resources.Localization.No, new { @for = "notManagerCanReadTickets", @class = "no-colon" }));
                WriteLiteral("\r\n        </div>\r\n        <div class=\"row admin-row form-group multiselectCheckbox\" style=\"margin" +
                                "-bottom:0px;\">\r\n            ");
                Write(Html.CheckBoxFor(m => m.GuestCanSeeTicketsEnabled, new { value = "1", @class = "ControlEnabledDisabled" }));
                WriteLiteral("\r\n            ");
                Write(Html.LabelFor(m => m.GuestCanSeeTickets, Mimerex.WebApp.Resources.Localization.GuestCanSeeTickets));
                WriteLiteral("\r\n            <br />\r\n            ");
                Write(Html.RadioButtonFor(m => m.GuestCanSeeTickets, "true", RadioAttributes("guestCanSeeTickets", Model.GuestCanSeeTicketsEnabled)));
                WriteLiteral("\r\n            ");
                Write(Html.LabelFor(m => m.GuestCanSeeTickets, Mimerex.WebApp.Resources.Localization.Yes, new { @for = "guestCanSeeTickets", @class = "no-colon" }));
                WriteLiteral("\r\n            <br />\r\n            ");
                Write(Html.RadioButtonFor(m => m.GuestCanSeeTickets, "false", RadioAttributes("notGuestCanSeeTickets", Model.GuestCanSeeTicketsEnabled)));
                WriteLiteral("\r\n            ");
                Write(Html.LabelFor(m => m.GuestCanSeeTickets, Mimerex.WebApp.Resources.Localization.No, new { @for = "notGuestCanSeeTickets", @class = "no-colon" }));
                WriteLiteral("\r\n        </div>\r\n");
                if (Model.ShowCustomWorkflow)
                {
                    WriteLiteral("\t        <div class=\"row admin-row form-group multiselectCheckbox\">\r\n\t\t        ");
                    Write(Html.CheckBoxFor(m => m.sHdSectionHdTicketCustomWorkflowUrlEnabled, new { value = "1", @class = "ControlEnabledDisabled" }));
                    WriteLiteral("\r\n\t\t        ");
                    Write(Html.EditorFor(m => m.sHdSectionHdTicketCustomWorkflowUrl, "StringField", new { name = Mimerex.WebApp.Resources.Localization.CustomWorkflowUrl, loadinglook = !Model.sHdSectionHdTicketCustomWorkflowUrlEnabled, disabled = false, tabindex = 1, autofocus = "autofocus" }));
                    WriteLiteral("\r\n\t        </div>\r\n");
                }
                if (Mimerex.WebApp.Infrastructure.ActivationHelper.IsSdFeedbackActivated) 
                {
                    WriteLiteral("            <div class=\"row admin-row form-group multiselectCheckbox\">\r\n     " +
                                    "           ");
                    Write(Html.LabelFor(m => m.UseFeedbackEnabled, Mimerex.WebApp.Resources.Localization.UseFeedback, new { @class = "no-colon" }));
                    WriteLiteral("\r\n                ");
                    Write(Html.CheckBoxFor(m => m.UseFeedbackEnabled, new { value = "1", @class = "ControlEnabledDisabled" }));
                    WriteLiteral("\r\n                <br />\r\n                ");
                    Write(Html.RadioButtonFor(m => m.UseFeedback, "true", RadioAttributes("useFeedback", Model.UseFeedbackEnabled)));
                    WriteLiteral("\r\n                ");
                    Write(Html.LabelFor(m => m.UseFeedback, Mimerex.WebApp.Resources.Localization.Yes, new { @for = "useFeedback", @class = "no-colon" }));
                    WriteLiteral("\r\n                <br />\r\n                ");
                    Write(Html.RadioButtonFor(m => m.UseFeedback, "false", RadioAttributes("notUseFeedback", Model.UseFeedbackEnabled)));
                    WriteLiteral("\r\n                ");
                    Write(Html.LabelFor(m => m.UseFeedback, Mimerex.WebApp.Resources.Localization.No, new { @for = "notUseFeedback", @class = "no-colon" }));
                    WriteLiteral("\r\n                <br />\r\n                <div class=\"row admin-row form-group\">\r\n           " +
                                    "         ");
                    Write(Html.EditorFor(m => m.CustomFeedbackUrl, "StringField", new { name = Mimerex.WebApp.Resources.Localization.FeedbackURL, loadinglook = !Model.UseFeedback, disabled = false, tabindex = 1, autofocus = "autofocus" }));
                    WriteLiteral("\r\n                </div>\r\n            </div>\r\n");
                }
                if (Mimerex.WebApp.Infrastructure.ActivationHelper.IsKnowledgeBaseSharepointConnectorActivated && Model.SharepointFolders != null && !string.IsNullOrEmpty(Model.SharepointFolders.RootFolder)) 
                {
                    WriteLiteral("            <div class=\"row admin-row form-group multiselectCheckbox\">\r\n     " +
                                    "           ");
                    Write(Html.CheckBoxFor(m => m.SharepointFoldersEnabled, new { value = "1", @class = "ControlEnabledDisabled" }));
                    WriteLiteral("\r\n                ");
                    Write(Html.LabelFor(m => m.SharepointFoldersEnabled, Mimerex.WebApp.Resources.Localization.KnowledgesFoldersFromSharePoint));
                    WriteLiteral("\r\n                ");
                    Write(Html.EditorFor(m => m.SharepointFolders, "SharepointFolders", new { disabled = !Model.SharepointFoldersEnabled }));
                    WriteLiteral("\r\n            </div>\r\n");
                }
                WriteLiteral("\t\t");
                Write(Html.HiddenFor(m => m.ShowCustomWorkflow));
                WriteLiteral("\r\n    </div>\r\n");
            }
            );
            __Mimerex_WebApp_TagHelpers_FormSection = CreateTagHelper<global::Mimerex.WebApp.TagHelpers.FormSection>();
            __tagHelperExecutionContext.Add(__Mimerex_WebApp_TagHelpers_FormSection);
            BeginWriteTagHelperAttribute();
            WriteLiteral(Mimerex.WebApp.Resources.Localization.Extended);
            __tagHelperStringValueBuffer = EndWriteTagHelperAttribute();
            __Mimerex_WebApp_TagHelpers_FormSection.Title = __tagHelperStringValueBuffer;
            __tagHelperExecutionContext.AddTagHelperAttribute("title", __Mimerex_WebApp_TagHelpers_FormSection.Title, global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
            __Mimerex_WebApp_TagHelpers_FormSection.Expandable = true;
            __tagHelperExecutionContext.AddTagHelperAttribute("expandable", __Mimerex_WebApp_TagHelpers_FormSection.Expandable, global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.Minimized);
            __Mimerex_WebApp_TagHelpers_FormSection.Expanded = false;
            __tagHelperExecutionContext.AddTagHelperAttribute("expanded", __Mimerex_WebApp_TagHelpers_FormSection.Expanded, global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
            __tagHelperExecutionContext.AddHtmlAttribute(__tagHelperAttribute_0);
            await __tagHelperRunner.RunAsync(__tagHelperExecutionContext);
            if (!__tagHelperExecutionContext.Output.IsContentModified)
            {
                await __tagHelperExecutionContext.SetOutputContentAsync();
            }
            Write(__tagHelperExecutionContext.Output);
            __tagHelperExecutionContext = __tagHelperScopeManager.End();
        }
        #pragma warning restore 1998
        private static object RadioAttributes(string id, bool enabled)
        {
            return enabled ? (object)new { id, value = 1 } : new { id, value = 1, disabled = "disabled" };
        }
        #nullable restore
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.ViewFeatures.IModelExpressionProvider ModelExpressionProvider { get; private set; }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.IUrlHelper Url { get; private set; }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.IViewComponentHelper Component { get; private set; }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.Rendering.IJsonHelper Json { get; private set; }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.Rendering.IHtmlHelper<Mimerex.WebApp.Models.SectionsEditModel> Html { get; private set; }
        #nullable disable
    }
}
#pragma warning restore 1591
