#pragma warning disable 1591

[assembly: global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemAttribute(typeof(AspNetCoreGeneratedDocument.Views_Section__EditNotifications), @"mvc.1.0.view", @"/Views/Section/_EditNotifications.cshtml")]
namespace AspNetCoreGeneratedDocument
{
    using System;
    using System.Net.Http;
    using System.Security.Claims;
    using System.Text.Encodings.Web;
    using System.Threading.Tasks;
    using Microsoft.AspNetCore;
    using Microsoft.AspNetCore.Authentication;
    using Microsoft.AspNetCore.Authentication.Cookies;
    using Microsoft.AspNetCore.Authorization;
    using Microsoft.AspNetCore.Http;
    using Microsoft.AspNetCore.Mvc;
    using Microsoft.AspNetCore.Mvc.Localization;
    using Microsoft.AspNetCore.Mvc.Rendering;
    using Microsoft.AspNetCore.Mvc.ViewFeatures;
    using Microsoft.Extensions.Configuration;
    using Microsoft.Extensions.Localization;

#line hidden
    /// <summary>
    /// Each checksum attribute records a SHA-256 of one source, the view itself and the shared view
    /// imports, so the hosting layer can tell whether this compiled page still matches them.
    /// </summary>
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorSourceChecksumAttribute(@"Sha256", @"c0dc12760447d3835d4d593863986a72f3444f726c8d68e1806264c9af64baa8", @"/Views/Section/_EditNotifications.cshtml")]
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorSourceChecksumAttribute(@"Sha256", @"3c46c3baf2c536c263d1ec031a7f299845bdb0884230357533b772cc2c138e03", @"/Views/_ViewImports.cshtml")]
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemMetadataAttribute("Identifier", "/Views/Section/_EditNotifications.cshtml")]
    [global::System.Runtime.CompilerServices.CreateNewOnMetadataUpdateAttribute]
    internal sealed class Views_Section__EditNotifications : global::Microsoft.AspNetCore.Mvc.Razor.RazorPage<Mimerex.WebApp.Models.SectionEditModel>
    {
        /// <summary>
        /// Static and shared by every render; the class is passed through to the form section's own
        /// markup because it is added with AddHtmlAttribute rather than bound to a FormSection
        /// property.
        /// </summary>
        private static readonly global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute __tagHelperAttribute_0 = new global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute("class", new global::Microsoft.AspNetCore.Html.HtmlString("hideOnSectionShortcut"), global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
        /// <summary>
        /// Value 1 is the option for the standard notification text; it feeds OptionTagHelper.Value
        /// and is also recorded as a tag helper attribute.
        /// </summary>
        private static readonly global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute __tagHelperAttribute_1 = new global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute("value", "1", global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.SingleQuotes);
        /// <summary>
        /// Value 2 is the option for the custom notification text, the only option
        /// WriteNotificationOptions can mark as selected.
        /// </summary>
        private static readonly global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute __tagHelperAttribute_2 = new global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute("value", "2", global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.SingleQuotes);
        /// <summary>
        /// The current tag helper context; Begin replaces it with a nested one and End puts back
        /// the enclosing one, so Output must be read from it only between a matching pair.
        /// </summary>
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperExecutionContext __tagHelperExecutionContext;
        /// <summary>
        /// Holds the text captured between BeginWriteTagHelperAttribute and
        /// EndWriteTagHelperAttribute; each capture overwrites it, once per custom option with a
        /// selected attribute and once for the section title.
        /// </summary>
        private string __tagHelperStringValueBuffer;
        /// <summary>
        /// One runner per page instance, reused for the form section and every option element on
        /// it.
        /// </summary>
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperRunner __tagHelperRunner = new global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperRunner();
        /// <summary>
        /// Backing store for the lazily built scope manager; it stays null until the first Begin on
        /// the page.
        /// </summary>
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperScopeManager __backed__tagHelperScopeManager = null;
        /// <summary>
        /// Builds the scope manager on first use, handing it the page's own start and end
        /// writing-scope callbacks so nested tag helper content is buffered instead of written
        /// straight to the response.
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
        /// The FormSection instance for the current render, created by CreateTagHelper just after
        /// its body delegate is registered.
        /// </summary>
        private global::Mimerex.WebApp.TagHelpers.FormSection __Mimerex_WebApp_TagHelpers_FormSection;
        /// <summary>
        /// Holds whichever option helper was created last; each option element replaces it, so it
        /// refers to the right helper only between that option's Begin and End.
        /// </summary>
        private global::Microsoft.AspNetCore.Mvc.TagHelpers.OptionTagHelper __Microsoft_AspNetCore_Mvc_TagHelpers_OptionTagHelper;
        #pragma warning disable 1998
        /// <summary>
        /// Renders the whole partial. Model must be non-null and CustomNotifications must hold at
        /// least ten entries, since all ten flags are read before the form section begins; a
        /// failure there stops rendering after only the leading line break.
        /// </summary>
        public override async Task ExecuteAsync()
        {
            WriteLiteral("\r\n");
            // Index map, which matches both the row order on screen and each Define button's
            // argument: 0 solver created, 1 new message, 2 passed, 3 open, 4 section changed, 5
            // returned to operators, 6 user created, 7 deadline changed, 8 resolved, 9 solver
            // open. The locals below are declared in a different order from the indexes, so check
            // the index rather than the position.
            var NotifySolverOnHdTicketCreatedUseCustomSelected = Model.CustomNotifications[0].UseCustom ? true : false;
            var NotifySolverOnHdTicketHdSectionChangedUseCustomSelected = Model.CustomNotifications[4].UseCustom ? true : false;
            var NotifySolverOnHdTicketOpenUseCustomSelected = Model.CustomNotifications[3].UseCustom ? true : false;
            var NotifySolverOnHdTicketPassedUseCustomSelected = Model.CustomNotifications[2].UseCustom ? true : false;
            var NotifySolverOnHdTicketReturnedToOperatorsUseCustomSelected = Model.CustomNotifications[5].UseCustom ? true : false;
            var NotifySolverOnNewMessageReceivedUseCustomSelected = Model.CustomNotifications[1].UseCustom ? true : false;
            var NotifyUserOnHdTicketCreatedUseCustomSelected = Model.CustomNotifications[6].UseCustom ? true : false;
            var NotifyUserOnHdTicketDeadlineChangedUseCustomSelected = Model.CustomNotifications[7].UseCustom ? true : false;
            var NotifyUserOnHdTicketResolvedUseCustomSelected = Model.CustomNotifications[8].UseCustom ? true : false;
            var NotifyUserOnHdTicketSolverOpenUseCustomSelected = Model.CustomNotifications[9].UseCustom ? true : false;

            // Writes the two option elements for one select. Value 1, the standard text, never
            // carries selected; value 2, the custom text, carries it only when the argument is
            // true. With a false argument no option is marked, so the browser shows the first one,
            // the standard choice; with true, for example CustomNotifications[0].UseCustom set,
            // the custom choice is shown.
            async Task WriteNotificationOptions(bool defaultSelected)
            {
                WriteLiteral("        ");
                // Opens a nested context for the standard option; the lambda supplies its content,
                // the localized standard-notification text, and the id string keeps this tag
                // location distinct from the other two option locations.
                __tagHelperExecutionContext = __tagHelperScopeManager.Begin("option", global::Microsoft.AspNetCore.Razor.TagHelpers.TagMode.StartTagAndEndTag, "c0dc12760447d3835d4d593863986a72f3444f726c8d68e1806264c9af64baa834879", async() => {
                    Write(Mimerex.WebApp.Resources.Localization.SendStandardNotification);
                }
                );
                // A fresh OptionTagHelper for each option; the surrounding select is written as
                // literal markup, not through a select tag helper.
                __Microsoft_AspNetCore_Mvc_TagHelpers_OptionTagHelper = CreateTagHelper<global::Microsoft.AspNetCore.Mvc.TagHelpers.OptionTagHelper>();
                __tagHelperExecutionContext.Add(__Microsoft_AspNetCore_Mvc_TagHelpers_OptionTagHelper);
                __Microsoft_AspNetCore_Mvc_TagHelpers_OptionTagHelper.Value = (string)__tagHelperAttribute_1.Value;
                __tagHelperExecutionContext.AddTagHelperAttribute(__tagHelperAttribute_1);
                // Runs the option helper; when it leaves the content untouched,
                // SetOutputContentAsync invokes the lambda to supply the label text.
                await __tagHelperRunner.RunAsync(__tagHelperExecutionContext);
                if (!__tagHelperExecutionContext.Output.IsContentModified)
                {
                    await __tagHelperExecutionContext.SetOutputContentAsync();
                }
                Write(__tagHelperExecutionContext.Output);
                // Returns the context field to the enclosing form section context; without this
                // End the next Begin would nest inside the finished option.
                __tagHelperExecutionContext = __tagHelperScopeManager.End();
                WriteLiteral("\r\n");
                // Both branches emit the same value-2 option with the custom-notification text;
                // the only difference is the selected attribute added in this branch.
                if (defaultSelected)
                {
                    WriteLiteral("            ");
                    __tagHelperExecutionContext = __tagHelperScopeManager.Begin("option", global::Microsoft.AspNetCore.Razor.TagHelpers.TagMode.StartTagAndEndTag, "c0dc12760447d3835d4d593863986a72f3444f726c8d68e1806264c9af64baa836509", async() => {
                        Write(Mimerex.WebApp.Resources.Localization.SendCustomNotification);
                    }
                    );
                    __Microsoft_AspNetCore_Mvc_TagHelpers_OptionTagHelper = CreateTagHelper<global::Microsoft.AspNetCore.Mvc.TagHelpers.OptionTagHelper>();
                    __tagHelperExecutionContext.Add(__Microsoft_AspNetCore_Mvc_TagHelpers_OptionTagHelper);
                    __Microsoft_AspNetCore_Mvc_TagHelpers_OptionTagHelper.Value = (string)__tagHelperAttribute_2.Value;
                    __tagHelperExecutionContext.AddTagHelperAttribute(__tagHelperAttribute_2);
                    // Nothing is written between these two calls, so the buffer is empty and the
                    // attribute is emitted minimized as a bare selected.
                    BeginWriteTagHelperAttribute();
                    __tagHelperStringValueBuffer = EndWriteTagHelperAttribute();
                    __tagHelperExecutionContext.AddHtmlAttribute("selected", Html.Raw(__tagHelperStringValueBuffer), global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.Minimized);
                    // The option helper runs after selected is added, so the helper sees that the
                    // option is already marked.
                    await __tagHelperRunner.RunAsync(__tagHelperExecutionContext);
                    if (!__tagHelperExecutionContext.Output.IsContentModified)
                    {
                        await __tagHelperExecutionContext.SetOutputContentAsync();
                    }
                    Write(__tagHelperExecutionContext.Output);
                    __tagHelperExecutionContext = __tagHelperScopeManager.End();
                    WriteLiteral("\r\n");
                }
                else
                {
                    // The same value-2 option without selected, under its own Begin id because it
                    // is a separate tag location.
                    WriteLiteral("            ");
                    __tagHelperExecutionContext = __tagHelperScopeManager.Begin("option", global::Microsoft.AspNetCore.Razor.TagHelpers.TagMode.StartTagAndEndTag, "c0dc12760447d3835d4d593863986a72f3444f726c8d68e1806264c9af64baa838443", async() => {
                        Write(Mimerex.WebApp.Resources.Localization.SendCustomNotification);
                    }
                    );
                    __Microsoft_AspNetCore_Mvc_TagHelpers_OptionTagHelper = CreateTagHelper<global::Microsoft.AspNetCore.Mvc.TagHelpers.OptionTagHelper>();
                    __tagHelperExecutionContext.Add(__Microsoft_AspNetCore_Mvc_TagHelpers_OptionTagHelper);
                    __Microsoft_AspNetCore_Mvc_TagHelpers_OptionTagHelper.Value = (string)__tagHelperAttribute_2.Value;
                    __tagHelperExecutionContext.AddTagHelperAttribute(__tagHelperAttribute_2);
                    await __tagHelperRunner.RunAsync(__tagHelperExecutionContext);
                    if (!__tagHelperExecutionContext.Output.IsContentModified)
                    {
                        await __tagHelperExecutionContext.SetOutputContentAsync();
                    }
                    Write(__tagHelperExecutionContext.Output);
                    // Restores the form section context, as in the other branch, before control
                    // returns to the row that called this function.
                    __tagHelperExecutionContext = __tagHelperScopeManager.End();
                    WriteLiteral("\r\n");
                }
            }

            WriteLiteral("\r\n");
            // Everything up to the matching End below is the body of the mimerex-formsection
            // element. It runs as a delegate when the section renders its content, not at this
            // point in the method.
            __tagHelperExecutionContext = __tagHelperScopeManager.Begin("mimerex-formsection", global::Microsoft.AspNetCore.Razor.TagHelpers.TagMode.StartTagAndEndTag, "c0dc12760447d3835d4d593863986a72f3444f726c8d68e1806264c9af64baa86838", async() => {
                // Two warning labels head the section body, ahead of the first group of rows.
                WriteLiteral("\r\n    <div class=\"col-md-12 no-col-padding form-col\">\r\n        <div class=\"row admin-row form-group\">\r\n            <label class=\"no-colon\">");
                Write(Mimerex.WebApp.Resources.Localization.SectionNotificationTextWarning1);
                WriteLiteral("</label>\r\n\t\t\t<br>\r\n            <label class=\"no-colon\">");
                Write(Mimerex.WebApp.Resources.Localization.SectionNotificationTextWarning2);
                WriteLiteral("</label>\r\n            <br>\r\n        </div>\r\n        <div class=\"row admin-row\">\r\n            ");
                // Heading for the first group: the rows for indexes 0 through 5 concern notifying
                // the solver.
                Write(Html.Label(Mimerex.WebApp.Resources.Localization.SendNotificationToSolver));
                WriteLiteral("\r\n        </div>\r\n        <div class=\"row admin-row notificationCheckbox NotifySolverOnHdTicketCreated\">\r\n            ");
                // Three-state checkbox editor for this row's setting; the template receives the
                // localized event name through the resourceName view-data entry. Every row repeats
                // this layout: checkbox, a select named after the event whose ids come from the
                // settings field name, then a Define button.
                Write(Html.EditorFor(m => m.NotificationSettings.bHdSectionPersonNotifySolverOnHdTicketCreated, "ThreeStateCheckBox", new { resourceName = Mimerex.WebApp.Resources.Localization.TicketCreation }));
                // The select's name is what posts back with the form, carrying 1 or 2 from
                // WriteNotificationOptions; its id and the button id share the settings field name
                // as a prefix.
                WriteLiteral("\r\n        </div>\r\n        <div class=\"row admin-row\" style=\"display:flex\">\r\n            <select id=\"bHdSectionPersonNotifySolverOnHdTicketCreatedCombo\" class=\"custom-select notification-combo form-control\" name=\"NotifySolverOnHdTicketCreated\" onchange=\"hideShowNotificationButton(this);\">\r\n");
                // Uses the flag from index 0, the same index this row's Define button passes
                // below.
                await WriteNotificationOptions(NotifySolverOnHdTicketCreatedUseCustomSelected);
                WriteLiteral("            </select>\r\n            <button id=\"bHdSectionPersonNotifySolverOnHdTicketCreatedButton\" tabindex=\"1\" type=\"button\"");
                // An attribute with no value parts renders as an empty value on the button.
                BeginWriteAttribute("value", " value=\"", 3146, "\"", 3154, 0);
                EndWriteAttribute();
                WriteLiteral(" class=\"btn btn-default no-top-margin-important\"");
                // The onclick is built from three parts, a literal prefix, the integer 0 and a
                // literal suffix, which yields defineNotification('0'); the integer is written as
                // an encoded value, not as literal text.
                BeginWriteAttribute("onclick", " onclick=\"", 3203, "\"", 3290, 3);
                WriteAttributeValue("", 3213, "defineNotification('", 3213, 20, true);
                WriteAttributeValue("", 3233, 0, 3233, 54, false);
                WriteAttributeValue("", 3287, "');", 3287, 3, true);
                EndWriteAttribute();
                WriteLiteral(">");
                Write(Mimerex.WebApp.Resources.Localization.Define);
                WriteLiteral("</button>\r\n        </div>\r\n\r\n        <div class=\"row admin-row notificationCheckbox NotifySolverOnNewMessageReceived\">\r\n            ");
                Write(Html.EditorFor(m => m.NotificationSettings.bHdSectionPersonNotifySolverOnNewMessageReceived, "ThreeStateCheckBox", new { resourceName = Mimerex.WebApp.Resources.Localization.ReceiveNewMessage }));
                WriteLiteral("\r\n        </div>\r\n        <div class=\"row admin-row\" style=\"display:flex\">\r\n            <select id=\"bHdSectionPersonNotifySolverOnNewMessageReceivedCombo\" class=\"custom-select notification-combo form-control\" name=\"NotifySolverOnNewMessageReceived\" onchange=\"hideShowNotificationButton(this);\">\r\n");
                // Uses the flag from index 1, matching the 1 in this row's onclick.
                await WriteNotificationOptions(NotifySolverOnNewMessageReceivedUseCustomSelected);
                WriteLiteral("            </select>\r\n            <button id=\"bHdSectionPersonNotifySolverOnNewMessageReceivedButton\" tabindex=\"1\" type=\"button\"");
                BeginWriteAttribute("value", " value=\"", 4166, "\"", 4174, 0);
                EndWriteAttribute();
                WriteLiteral(" class=\"btn btn-default no-top-margin-important\"");
                BeginWriteAttribute("onclick", " onclick=\"", 4223, "\"", 4313, 3);
                WriteAttributeValue("", 4233, "defineNotification('", 4233, 20, true);
                // Renders defineNotification('1'); for the new-message row.
                WriteAttributeValue("", 4253, 1, 4253, 57, false);
                WriteAttributeValue("", 4310, "');", 4310, 3, true);
                EndWriteAttribute();
                WriteLiteral(">");
                Write(Mimerex.WebApp.Resources.Localization.Define);
                WriteLiteral("</button>\r\n        </div>\r\n\r\n        <div class=\"row admin-row notificationCheckbox NotifySolverOnHdTicketPassed\">\r\n            ");
                Write(Html.EditorFor(m => m.NotificationSettings.bHdSectionPersonNotifySolverOnHdTicketPassed, "ThreeStateCheckBox", new { resourceName = Mimerex.WebApp.Resources.Localization.MovedTicket }));
                WriteLiteral("\r\n        </div>\r\n        <div class=\"row admin-row\" style=\"display:flex\">\r\n            <select id=\"bHdSectionPersonNotifySolverOnHdTicketPassedCombo\" class=\"custom-select notification-combo form-control\" name=\"NotifySolverOnHdTicketPassed\" onchange=\"hideShowNotificationButton(this);\">\r\n");
                // Index 2 flag for the passed row; its button below passes 2.
                await WriteNotificationOptions(NotifySolverOnHdTicketPassedUseCustomSelected);
                WriteLiteral("            </select>\r\n            <button id=\"bHdSectionPersonNotifySolverOnHdTicketPassedButton\" tabindex=\"1\" type=\"button\"");
                BeginWriteAttribute("value", " value=\"", 5159, "\"", 5167, 0);
                EndWriteAttribute();
                WriteLiteral(" class=\"btn btn-default no-top-margin-important\"");
                BeginWriteAttribute("onclick", " onclick=\"", 5216, "\"", 5302, 3);
                WriteAttributeValue("", 5226, "defineNotification('", 5226, 20, true);
                WriteAttributeValue("", 5246, 2, 5246, 53, false);
                WriteAttributeValue("", 5299, "');", 5299, 3, true);
                EndWriteAttribute();
                WriteLiteral(">");
                Write(Mimerex.WebApp.Resources.Localization.Define);
                WriteLiteral("</button>\r\n        </div>\r\n\r\n        <div class=\"row admin-row notificationCheckbox NotifySolverOnHdTicketOpen\">\r\n            ");
                Write(Html.EditorFor(m => m.NotificationSettings.bHdSectionPersonNotifySolverOnHdTicketOpen, "ThreeStateCheckBox", new { resourceName = Mimerex.WebApp.Resources.Localization.TicketReopened }));
                WriteLiteral("\r\n        </div>\r\n        <div class=\"row admin-row\" style=\"display:flex\">\r\n            <select id=\"bHdSectionPersonNotifySolverOnHdTicketOpenCombo\" class=\"custom-select notification-combo form-control\" name=\"NotifySolverOnHdTicketOpen\" onchange=\"hideShowNotificationButton(this);\">\r\n");
                // Index 3 flag for the open row; its button below passes 3.
                await WriteNotificationOptions(NotifySolverOnHdTicketOpenUseCustomSelected);
                WriteLiteral("            </select>\r\n            <button id=\"bHdSectionPersonNotifySolverOnHdTicketOpenButton\" tabindex=\"1\" type=\"button\"");
                BeginWriteAttribute("value", " value=\"", 6139, "\"", 6147, 0);
                EndWriteAttribute();
                WriteLiteral(" class=\"btn btn-default no-top-margin-important\"");
                BeginWriteAttribute("onclick", " onclick=\"", 6196, "\"", 6280, 3);
                WriteAttributeValue("", 6206, "defineNotification('", 6206, 20, true);
                WriteAttributeValue("", 6226, 3, 6226, 51, false);
                WriteAttributeValue("", 6277, "');", 6277, 3, true);
                EndWriteAttribute();
                WriteLiteral(">");
                Write(Mimerex.WebApp.Resources.Localization.Define);
                WriteLiteral("</button>\r\n        </div>\r\n\r\n        <div class=\"row admin-row notificationCheckbox NotifySolverOnHdTicketHdSectionChanged\">\r\n            ");
                // Binds the section-changed setting, whose flag and button use index 4, although
                // its local is declared second among the ten.
                Write(Html.EditorFor(m => m.NotificationSettings.bHdSectionPersonNotifySolverOnHdTicketHdSectionChanged, "ThreeStateCheckBox", new { resourceName = Mimerex.WebApp.Resources.Localization.TicketMovedToThisSection }));
                WriteLiteral("\r\n        </div>\r\n        <div class=\"row admin-row\" style=\"display:flex\">\r\n            <select id=\"bHdSectionPersonNotifySolverOnHdTicketHdSectionChangedCombo\" class=\"custom-select notification-combo form-control\" name=\"NotifySolverOnHdTicketHdSectionChanged\" onchange=\"hideShowNotificationButton(this);\">\r\n");
                await WriteNotificationOptions(NotifySolverOnHdTicketHdSectionChangedUseCustomSelected);
                WriteLiteral("            </select>\r\n            <button id=\"bHdSectionPersonNotifySolverOnHdTicketHdSectionChangedButton\" tabindex=\"1\" type=\"button\"");
                BeginWriteAttribute("value", " value=\"", 7199, "\"", 7207, 0);
                EndWriteAttribute();
                WriteLiteral(" class=\"btn btn-default no-top-margin-important\"");
                BeginWriteAttribute("onclick", " onclick=\"", 7256, "\"", 7352, 3);
                WriteAttributeValue("", 7266, "defineNotification('", 7266, 20, true);
                WriteAttributeValue("", 7286, 4, 7286, 63, false);
                WriteAttributeValue("", 7349, "');", 7349, 3, true);
                EndWriteAttribute();
                WriteLiteral(">");
                Write(Mimerex.WebApp.Resources.Localization.Define);
                WriteLiteral("</button>\r\n        </div>\r\n\r\n        <div class=\"row admin-row notificationCheckbox NotifySolverOnHdTicketReturnedToOperators\">\r\n            ");
                // The only row whose settings field lacks the bHdSectionPerson prefix, so its
                // select and button ids follow a different pattern from the other rows.
                Write(Html.EditorFor(m => m.NotificationSettings.bNotifySolverOnHdTicketReturnedToOperators, "ThreeStateCheckBox", new { resourceName = Mimerex.WebApp.Resources.Localization.TicketReturnedToMainSolvers }));
                WriteLiteral("\r\n        </div>\r\n        <div class=\"row admin-row\" style=\"display:flex\">\r\n            <select id=\"bNotifySolverOnHdTicketReturnedToOperatorsCombo\" class=\"custom-select notification-combo form-control\" name=\"NotifySolverOnHdTicketReturnedToOperators\" onchange=\"hideShowNotificationButton(this);\">\r\n");
                // Index 5 flag; this closes the solver group.
                await WriteNotificationOptions(NotifySolverOnHdTicketReturnedToOperatorsUseCustomSelected);
                WriteLiteral("            </select>\r\n            <button id=\"bNotifySolverOnHdTicketReturnedToOperatorsButton\" tabindex=\"1\" type=\"button\"");
                BeginWriteAttribute("value", " value=\"", 8247, "\"", 8255, 0);
                EndWriteAttribute();
                WriteLiteral(" class=\"btn btn-default no-top-margin-important\"");
                BeginWriteAttribute("onclick", " onclick=\"", 8304, "\"", 8403, 3);
                WriteAttributeValue("", 8314, "defineNotification('", 8314, 20, true);
                // Renders defineNotification('5'); for the returned-to-operators row.
                WriteAttributeValue("", 8334, 5, 8334, 66, false);
                WriteAttributeValue("", 8400, "');", 8400, 3, true);
                EndWriteAttribute();
                WriteLiteral(">");
                Write(Mimerex.WebApp.Resources.Localization.Define);
                // Heading for the second group: the rows for indexes 6 through 9 concern notifying
                // the requestor.
                WriteLiteral("</button>\r\n        </div>\r\n\r\n        <br>\r\n        <div class=\"row admin-row\">\r\n            ");
                Write(Html.Label(Mimerex.WebApp.Resources.Localization.SendNotificationToRequestor));
                WriteLiteral("\r\n        </div>\r\n        <div class=\"row admin-row notificationCheckbox NotifyUserOnHdTicketCreated\">\r\n            ");
                // Reuses the TicketCreation resource from the first solver row, so the two groups
                // are told apart only by their headings and field names.
                Write(Html.EditorFor(m => m.NotificationSettings.bHdSectionPersonNotifyUserOnHdTicketCreated, "ThreeStateCheckBox", new { resourceName = Mimerex.WebApp.Resources.Localization.TicketCreation }));
                WriteLiteral("\r\n        </div>\r\n        <div class=\"row admin-row\" style=\"display:flex\">\r\n            <select id=\"bHdSectionPersonNotifyUserOnHdTicketCreatedCombo\" class=\"custom-select notification-combo form-control\" name=\"NotifyUserOnHdTicketCreated\" onchange=\"hideShowNotificationButton(this);\">\r\n");
                // Index 6 flag; from here on the requestor rows use indexes 6 to 9 in screen
                // order.
                await WriteNotificationOptions(NotifyUserOnHdTicketCreatedUseCustomSelected);
                WriteLiteral("            </select>\r\n            <button id=\"bHdSectionPersonNotifyUserOnHdTicketCreatedButton\" tabindex=\"1\" type=\"button\"");
                BeginWriteAttribute("value", " value=\"", 9380, "\"", 9388, 0);
                EndWriteAttribute();
                WriteLiteral(" class=\"btn btn-default no-top-margin-important\"");
                BeginWriteAttribute("onclick", " onclick=\"", 9437, "\"", 9522, 3);
                WriteAttributeValue("", 9447, "defineNotification('", 9447, 20, true);
                // Renders defineNotification('6'); for the requestor creation row.
                WriteAttributeValue("", 9467, 6, 9467, 52, false);
                WriteAttributeValue("", 9519, "');", 9519, 3, true);
                EndWriteAttribute();
                WriteLiteral(">");
                Write(Mimerex.WebApp.Resources.Localization.Define);
                WriteLiteral("</button>\r\n        </div>\r\n\r\n        <div class=\"row admin-row notificationCheckbox NotifyUserOnHdTicketDeadlineChanged\">\r\n            ");
                Write(Html.EditorFor(m => m.NotificationSettings.bHdSectionPersonNotifyUserOnHdTicketDeadlineChanged, "ThreeStateCheckBox", new { resourceName = Mimerex.WebApp.Resources.Localization.TicketDeadlineChanged }));
                WriteLiteral("\r\n        </div>\r\n        <div class=\"row admin-row\" style=\"display:flex\">\r\n            <select id=\"bHdSectionPersonNotifyUserOnHdTicketDeadlineChangedCombo\" class=\"custom-select notification-combo form-control\" name=\"NotifyUserOnHdTicketDeadlineChanged\" onchange=\"hideShowNotificationButton(this);\">\r\n");
                // Index 7 flag for the deadline-changed row.
                await WriteNotificationOptions(NotifyUserOnHdTicketDeadlineChangedUseCustomSelected);
                WriteLiteral("            </select>\r\n            <button id=\"bHdSectionPersonNotifyUserOnHdTicketDeadlineChangedButton\" tabindex=\"1\" type=\"button\"");
                BeginWriteAttribute("value", " value=\"", 10420, "\"", 10428, 0);
                EndWriteAttribute();
                WriteLiteral(" class=\"btn btn-default no-top-margin-important\"");
                BeginWriteAttribute("onclick", " onclick=\"", 10477, "\"", 10570, 3);
                WriteAttributeValue("", 10487, "defineNotification('", 10487, 20, true);
                // Renders defineNotification('7'); for the deadline-changed row.
                WriteAttributeValue("", 10507, 7, 10507, 60, false);
                WriteAttributeValue("", 10567, "');", 10567, 3, true);
                EndWriteAttribute();
                WriteLiteral(">");
                Write(Mimerex.WebApp.Resources.Localization.Define);
                WriteLiteral("</button>\r\n        </div>\r\n\r\n        <div class=\"row admin-row notificationCheckbox NotifyUserOnHdTicketResolved\">\r\n            ");
                Write(Html.EditorFor(m => m.NotificationSettings.bHdSectionPersonNotifyUserOnHdTicketResolved, "ThreeStateCheckBox", new { resourceName = Mimerex.WebApp.Resources.Localization.TicketResolved }));
                WriteLiteral("\r\n        </div>\r\n        <div class=\"row admin-row\" style=\"display:flex\">\r\n            <select id=\"bHdSectionPersonNotifyUserOnHdTicketResolvedCombo\" class=\"custom-select notification-combo form-control\" name=\"NotifyUserOnHdTicketResolved\" onchange=\"hideShowNotificationButton(this);\">\r\n");
                // Index 8 flag for the resolved row.
                await WriteNotificationOptions(NotifyUserOnHdTicketResolvedUseCustomSelected);
                WriteLiteral("            </select>\r\n            <button id=\"bHdSectionPersonNotifyUserOnHdTicketResolvedButton\" tabindex=\"1\" type=\"button\"");
                BeginWriteAttribute("value", " value=\"", 11419, "\"", 11427, 0);
                EndWriteAttribute();
                WriteLiteral(" class=\"btn btn-default no-top-margin-important\"");
                BeginWriteAttribute("onclick", " onclick=\"", 11476, "\"", 11562, 3);
                WriteAttributeValue("", 11486, "defineNotification('", 11486, 20, true);
                // Renders defineNotification('8'); for the resolved row.
                WriteAttributeValue("", 11506, 8, 11506, 53, false);
                WriteAttributeValue("", 11559, "');", 11559, 3, true);
                EndWriteAttribute();
                WriteLiteral(">");
                Write(Mimerex.WebApp.Resources.Localization.Define);
                WriteLiteral("</button>\r\n        </div>\r\n\r\n        <div class=\"row admin-row notificationCheckbox NotifyUserOnHdTicketSolverOpen\">\r\n            ");
                // Uses the same TicketReopened resource as the index 3 solver row.
                Write(Html.EditorFor(m => m.NotificationSettings.bHdSectionPersonNotifyUserOnHdTicketSolverOpen, "ThreeStateCheckBox", new { resourceName = Mimerex.WebApp.Resources.Localization.TicketReopened }));
                WriteLiteral("\r\n        </div>\r\n        <div class=\"row admin-row\" style=\"display:flex\">\r\n            <select id=\"bHdSectionPersonNotifyUserOnHdTicketSolverOpenCombo\" class=\"custom-select notification-combo form-control\" name=\"NotifyUserOnHdTicketSolverOpen\" onchange=\"hideShowNotificationButton(this);\">\r\n");
                // Index 9 flag, the last entry read from CustomNotifications.
                await WriteNotificationOptions(NotifyUserOnHdTicketSolverOpenUseCustomSelected);
                WriteLiteral("            </select>\r\n            <button id=\"bHdSectionPersonNotifyUserOnHdTicketSolverOpenButton\" tabindex=\"1\" type=\"button\"");
                BeginWriteAttribute("value", " value=\"", 12423, "\"", 12431, 0);
                EndWriteAttribute();
                WriteLiteral(" class=\"btn btn-default no-top-margin-important\"");
                BeginWriteAttribute("onclick", " onclick=\"", 12480, "\"", 12568, 3);
                WriteAttributeValue("", 12490, "defineNotification('", 12490, 20, true);
                // Renders defineNotification('9'); for the last row.
                WriteAttributeValue("", 12510, 9, 12510, 55, false);
                WriteAttributeValue("", 12565, "');", 12565, 3, true);
                EndWriteAttribute();
                WriteLiteral(">");
                Write(Mimerex.WebApp.Resources.Localization.Define);
                // Closes the last button and the two wrapping divs opened at the top of the
                // section body.
                WriteLiteral(@"</button>
        </div>
    </div>
");
            }
            );
            // The section helper is created only after its body delegate has been registered, and
            // its properties must all be set before RunAsync below reads them.
            __Mimerex_WebApp_TagHelpers_FormSection = CreateTagHelper<global::Mimerex.WebApp.TagHelpers.FormSection>();
            __tagHelperExecutionContext.Add(__Mimerex_WebApp_TagHelpers_FormSection);
            // Captures the localized Notifications text into the buffer, which then becomes the
            // section's Title.
            BeginWriteTagHelperAttribute();
            WriteLiteral(Mimerex.WebApp.Resources.Localization.Notifications);
            __tagHelperStringValueBuffer = EndWriteTagHelperAttribute();
            __Mimerex_WebApp_TagHelpers_FormSection.Title = __tagHelperStringValueBuffer;
            __tagHelperExecutionContext.AddTagHelperAttribute("title", __Mimerex_WebApp_TagHelpers_FormSection.Title, global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
            // Sets Expandable to true and Expanded to false, each also recorded as an attribute on
            // the context.
            __Mimerex_WebApp_TagHelpers_FormSection.Expandable = true;
            __tagHelperExecutionContext.AddTagHelperAttribute("expandable", __Mimerex_WebApp_TagHelpers_FormSection.Expandable, global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.Minimized);
            __Mimerex_WebApp_TagHelpers_FormSection.Expanded = false;
            __tagHelperExecutionContext.AddTagHelperAttribute("expanded", __Mimerex_WebApp_TagHelpers_FormSection.Expanded, global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
            // Adds the shared static class attribute as plain HTML on the section's output.
            __tagHelperExecutionContext.AddHtmlAttribute(__tagHelperAttribute_0);
            // If FormSection asks for its child content while it runs, the row markup and every
            // nested option Begin and End run here, and the context field is back on the section
            // context when the call returns.
            await __tagHelperRunner.RunAsync(__tagHelperExecutionContext);
            // When FormSection leaves its content unset, the body delegate runs now to fill it, so
            // the rows are produced in either case.
            if (!__tagHelperExecutionContext.Output.IsContentModified)
            {
                await __tagHelperExecutionContext.SetOutputContentAsync();
            }
            Write(__tagHelperExecutionContext.Output);
            // Ends the outermost scope; each Begin on this page has now been matched by an End.
            __tagHelperExecutionContext = __tagHelperScopeManager.End();
            WriteLiteral("\r\n\r\n");
        }
        #pragma warning restore 1998
        /// <summary>
        /// Injected by the page activator before ExecuteAsync runs.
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
        /// Typed to SectionEditModel so that the EditorFor lambdas bind to NotificationSettings
        /// fields; it also renders both group heading labels.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.Rendering.IHtmlHelper<Mimerex.WebApp.Models.SectionEditModel> Html { get; private set; }
    }
}
#pragma warning restore 1591
