/*
 * Renders the notification part of the section edit form for a SectionsEditModel. The output is a
 * mimerex-formsection titled with the localized Notifications text, holding two warning texts, a
 * master checkbox and ten notification rows: six for the solver and four for the requestor. Before
 * any section markup, ten flags are read from Model.CustomNotifications slots 0 to 9. Each row
 * then renders a three-state checkbox editor, a select whose options come from the local
 * RenderNotificationOptions function fed by that row's flag, and a Define button whose onclick
 * passes the same slot number. The whole panel runs as the child-content delegate of the
 * FormSection tag helper, so the flags are captured by closure and every option scope nests inside
 * the section scope through the shared execution-context field. Every checkbox editor is disabled
 * while sendNotificationsEnabled is false, and every select and Define button is emitted disabled.
 */
#pragma warning disable 1591

[assembly: global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemAttribute(typeof(AspNetCoreGeneratedDocument.Views_Sections__EditNotifications), @"mvc.1.0.view", @"/Views/Sections/_EditNotifications.cshtml")]
namespace AspNetCoreGeneratedDocument
{
    #line default
    using System;
    using System.Threading.Tasks;
    using global::Microsoft.AspNetCore.Mvc;
    using global::Microsoft.AspNetCore.Mvc.Rendering;
    using global::Microsoft.AspNetCore.Mvc.ViewFeatures;
    using global::Microsoft.AspNetCore.Mvc.Localization;
    #nullable restore
    #line 1 "/Views/Sections/_EditNotifications.cshtml"
    using Mimerex.WebApp.Controllers;

    #line default
    #line hidden
    #nullable disable
    #nullable restore
    #line 2 "/Views/Sections/_EditNotifications.cshtml"

    #line default
    #line hidden
    #nullable disable
    #nullable restore
    #line 3 "/Views/Sections/_EditNotifications.cshtml"
    using Mimerex.WebApp.Models;

    #line default
    #line hidden
    #nullable disable
    #nullable restore
    #line 4 "/Views/Sections/_EditNotifications.cshtml"
    using Mimerex.WebApp.Resources;

    #line default
    #line hidden
    #nullable disable
    #nullable restore
    #line 5 "/Views/Sections/_EditNotifications.cshtml"
    using Microsoft.AspNetCore.Mvc.TagHelpers;

    #line default
    #line hidden
    #nullable disable
    #nullable restore
    #line 6 "/Views/Sections/_EditNotifications.cshtml"
    using System.Linq.Expressions;

    #line default
    #line hidden
    #nullable disable
    #nullable restore
    #line 7 "/Views/Sections/_EditNotifications.cshtml"
    using Mimerex.WebApp.TagHelpers;

    #line default
    #line hidden
    #nullable disable
    /// <summary>
    /// Each of these attributes pairs a source path with a SHA-256 checksum, one for this view and
    /// one for the shared imports file; the first checksum also prefixes the unique ids passed to
    /// every scope Begin call below.
    /// </summary>
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorSourceChecksumAttribute(@"Sha256", @"837bd5c62b1dbe8c2b59f3800746eadab4512d7cb73dd19238535e290cb33e2a", @"/Views/Sections/_EditNotifications.cshtml")]
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorSourceChecksumAttribute(@"Sha256", @"3c46c3baf2c536c263d1ec031a7f299845bdb0884230357533b772cc2c138e03", @"/Views/_ViewImports.cshtml")]
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemMetadataAttribute("Identifier", "/Views/Sections/_EditNotifications.cshtml")]
    [global::System.Runtime.CompilerServices.CreateNewOnMetadataUpdateAttribute]
    internal sealed class Views_Sections__EditNotifications : global::Microsoft.AspNetCore.Mvc.Razor.RazorPage<Mimerex.WebApp.Models.SectionsEditModel>
    {
        /// <summary>
        /// Static, so it is shared by every render; it is added to the form section as a plain HTML
        /// attribute (class="hideOnSectionShortcut") rather than bound to a FormSection property.
        /// </summary>
        private static readonly global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute __tagHelperAttribute_0 = new global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute("class", new global::Microsoft.AspNetCore.Html.HtmlString("hideOnSectionShortcut"), global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
        /// <summary>
        /// Value "1" marks the standard-notification option; its string is copied into
        /// OptionTagHelper.Value and the same attribute is also recorded on the option's context.
        /// </summary>
        private static readonly global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute __tagHelperAttribute_1 = new global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute("value", "1", global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
        /// <summary>
        /// Value "2" marks the custom-notification option and is used the same way in both branches
        /// of RenderNotificationOptions.
        /// </summary>
        private static readonly global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute __tagHelperAttribute_2 = new global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute("value", "2", global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
        #line hidden
        #pragma warning disable 0169
        /// <summary>
        /// Holds the text of a buffered attribute between EndWriteTagHelperAttribute and its single
        /// consumer; it is reused for the option's selected attribute and the section title, so
        /// each use reads it right after it is filled.
        /// </summary>
        private string __tagHelperStringValueBuffer;
        #pragma warning restore 0169
        /// <summary>
        /// Current tag-helper context. Every Begin call overwrites it and the matching End call
        /// sets it back to the enclosing context, so options rendered inside the section body
        /// briefly replace the section's context and must be closed before the section's own code
        /// reads it again.
        /// </summary>
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperExecutionContext __tagHelperExecutionContext;
        /// <summary>
        /// One runner per page instance; it runs the processing of every tag helper added to a
        /// context.
        /// </summary>
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperRunner __tagHelperRunner = new global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperRunner();
        /// <summary>
        /// Backing store for the scope manager; it stays null until the first Begin call asks for
        /// the manager.
        /// </summary>
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperScopeManager __backed__tagHelperScopeManager = null;
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperScopeManager __tagHelperScopeManager
        {
            get
            {
                // The manager is created on first access and wired to the page's start and end
                // writing-scope methods, so tag-helper child content is captured in buffers
                // instead of being written straight to the page output.
                if (__backed__tagHelperScopeManager == null)
                {
                    __backed__tagHelperScopeManager = new global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperScopeManager(StartTagHelperWritingScope, EndTagHelperWritingScope);
                }
                return __backed__tagHelperScopeManager;
            }
        }
        /// <summary>
        /// Holds the single form-section helper created for each render.
        /// </summary>
        private global::Mimerex.WebApp.TagHelpers.FormSection __Mimerex_WebApp_TagHelpers_FormSection;
        /// <summary>
        /// Reassigned for every option tag; holding only the latest instance is enough because each
        /// option is fully written and its scope closed before the next one is created.
        /// </summary>
        private global::Microsoft.AspNetCore.Mvc.TagHelpers.OptionTagHelper __Microsoft_AspNetCore_Mvc_TagHelpers_OptionTagHelper;
        #pragma warning disable 1998
        public override async Task ExecuteAsync()
        {
            // Line break written ahead of the section markup.
            WriteLiteral("\r\n");
            #nullable restore
            #line 15 "/Views/Sections/_EditNotifications.cshtml"

    // Precondition: Model is set and Model.CustomNotifications holds at least ten entries, because
    // slots 0 to 9 are indexed directly and a shorter collection fails here before the section
    // markup is written. Comparing with true means only an exact true picks the custom option; if
    // UseCustom is nullable, a null reads as false.
    var NotifySolverOnHdTicketCreatedUseCustomSelected = Model.CustomNotifications[0].UseCustom == true ? true : false;
    // The declarations are not in slot order: slot 4 is the section-changed row and slot 3 the
    // reopened row. Each flag must stay paired with the row whose Define button passes the same
    // slot number, or the select would show another row's choice.
    var NotifySolverOnHdTicketHdSectionChangedUseCustomSelected = Model.CustomNotifications[4].UseCustom == true ? true : false;
    var NotifySolverOnHdTicketOpenUseCustomSelected = Model.CustomNotifications[3].UseCustom == true ? true : false;
    var NotifySolverOnHdTicketPassedUseCustomSelected = Model.CustomNotifications[2].UseCustom == true ? true : false;
    // Slot 5 belongs to the last solver row, the one for tickets returned to operators.
    var NotifySolverOnHdTicketReturnedToOperatorsUseCustomSelected = Model.CustomNotifications[5].UseCustom == true ? true : false;
    var NotifySolverOnNewMessageReceivedUseCustomSelected = Model.CustomNotifications[1].UseCustom == true ? true : false;
    // Slots 6 to 9 feed the requestor rows in the order they appear on the page: created, deadline
    // changed, resolved, SolverOpen.
    var NotifyUserOnHdTicketCreatedUseCustomSelected = Model.CustomNotifications[6].UseCustom == true ? true : false;
    var NotifyUserOnHdTicketDeadlineChangedUseCustomSelected = Model.CustomNotifications[7].UseCustom == true ? true : false;
    var NotifyUserOnHdTicketResolvedUseCustomSelected = Model.CustomNotifications[8].UseCustom == true ? true : false;
    var NotifyUserOnHdTicketSolverOpenUseCustomSelected = Model.CustomNotifications[9].UseCustom == true ? true : false;

    // Writes the two option tags for one select. Option 1 (standard) is always first and never
    // marked; option 2 (custom) gets the selected attribute only when the argument is true.
    // Example: CustomNotifications[4].UseCustom true gives the section-changed select with option
    // 2 selected; false marks no option, so the browser shows option 1. It is called only from
    // inside the form section body, so its Begin and End pairs nest inside the section scope and
    // share the page's context field.
    async Task RenderNotificationOptions(bool defaultSelected)
    {
        // Indentation so the option sits under the select in the page source.
        WriteLiteral("        ");
        // Opens the scope for the standard option; the delegate that writes the localized label
        // runs only when the option's content is requested.
        __tagHelperExecutionContext = __tagHelperScopeManager.Begin("option", global::Microsoft.AspNetCore.Razor.TagHelpers.TagMode.StartTagAndEndTag, "837bd5c62b1dbe8c2b59f3800746eadab4512d7cb73dd19238535e290cb33e2a36605", async() => {
            Write(Localization.SendStandardNotification);
        }
        );
        // A fresh OptionTagHelper for each option, created through the page so it is activated
        // with the current view context.
        __Microsoft_AspNetCore_Mvc_TagHelpers_OptionTagHelper = CreateTagHelper<global::Microsoft.AspNetCore.Mvc.TagHelpers.OptionTagHelper>();
        __tagHelperExecutionContext.Add(__Microsoft_AspNetCore_Mvc_TagHelpers_OptionTagHelper);
        // Setting Value from the static attribute and then registering that attribute keeps the
        // helper property and the emitted value="1" in step.
        __Microsoft_AspNetCore_Mvc_TagHelpers_OptionTagHelper.Value = (string)__tagHelperAttribute_1.Value;
        __tagHelperExecutionContext.AddTagHelperAttribute(__tagHelperAttribute_1);
        // Runs the option helper before any content exists for the element.
        await __tagHelperRunner.RunAsync(__tagHelperExecutionContext);
        // If the helper left the content untouched, the child delegate runs now and its buffered
        // output becomes the element's content; this is where the localized text is actually
        // written.
        if (!__tagHelperExecutionContext.Output.IsContentModified)
        {
            await __tagHelperExecutionContext.SetOutputContentAsync();
        }
        // Writes the finished option to the current writer, which here is the buffer of the
        // enclosing section body rather than the page output.
        Write(__tagHelperExecutionContext.Output);
        // Pops the option scope and puts the form section's context back into the shared field.
        __tagHelperExecutionContext = __tagHelperScopeManager.End();
        WriteLiteral("\r\n");
        // The two branches differ only in whether option 2 carries the selected attribute.
        if (defaultSelected)
        {
            WriteLiteral("            ");
            // Custom option, selected variant: its scope opens with its own unique id and the
            // custom-notification label.
            __tagHelperExecutionContext = __tagHelperScopeManager.Begin("option", global::Microsoft.AspNetCore.Razor.TagHelpers.TagMode.StartTagAndEndTag, "837bd5c62b1dbe8c2b59f3800746eadab4512d7cb73dd19238535e290cb33e2a38237", async() => {
                Write(Localization.SendCustomNotification);
            }
            );
            __Microsoft_AspNetCore_Mvc_TagHelpers_OptionTagHelper = CreateTagHelper<global::Microsoft.AspNetCore.Mvc.TagHelpers.OptionTagHelper>();
            __tagHelperExecutionContext.Add(__Microsoft_AspNetCore_Mvc_TagHelpers_OptionTagHelper);
            __Microsoft_AspNetCore_Mvc_TagHelpers_OptionTagHelper.Value = (string)__tagHelperAttribute_2.Value;
            __tagHelperExecutionContext.AddTagHelperAttribute(__tagHelperAttribute_2);
            // Nothing is written inside this writing scope; the minimized style used below renders
            // selected as a bare attribute name with no value.
            BeginWriteTagHelperAttribute();
            __tagHelperStringValueBuffer = EndWriteTagHelperAttribute();
            // Added as a plain HTML attribute, so it is copied onto the option element as given
            // rather than bound to a helper property.
            __tagHelperExecutionContext.AddHtmlAttribute("selected", Html.Raw(__tagHelperStringValueBuffer), global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.Minimized);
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
            // Custom option without the selected attribute, leaving the standard option as the one
            // the browser shows first.
            WriteLiteral("            ");
            __tagHelperExecutionContext = __tagHelperScopeManager.Begin("option", global::Microsoft.AspNetCore.Razor.TagHelpers.TagMode.StartTagAndEndTag, "837bd5c62b1dbe8c2b59f3800746eadab4512d7cb73dd19238535e290cb33e2a40173", async() => {
                Write(Localization.SendCustomNotification);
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
            __tagHelperExecutionContext = __tagHelperScopeManager.End();
            WriteLiteral("\r\n");
        }
    }

#line default
#line hidden
#nullable disable
            // Blank line ahead of the section element.
            WriteLiteral("\r\n");
            // Opens the form-section scope. Its delegate holds the whole notifications panel,
            // including every RenderNotificationOptions call, and runs only when the section's
            // content is requested, which is after the helper's properties are set further down;
            // the flags read above are used at that moment.
            __tagHelperExecutionContext = __tagHelperScopeManager.Begin("mimerex-formsection", global::Microsoft.AspNetCore.Razor.TagHelpers.TagMode.StartTagAndEndTag, "837bd5c62b1dbe8c2b59f3800746eadab4512d7cb73dd19238535e290cb33e2a6849", async() => {
                WriteLiteral(@"
    <div class=""col-md-12 no-col-padding form-col"">
        <div class=""row admin-row form-group"">
            ");
#nullable restore
#line 29 "/Views/Sections/_EditNotifications.cshtml"
       // First warning text; Write HTML-encodes the localized string.
       Write(Localization.SectionNotificationTextWarning1);

#line default
#line hidden
#nullable disable
                WriteLiteral("\r\n            <br>\r\n            <br>\r\n            ");
#nullable restore
#line 32 "/Views/Sections/_EditNotifications.cshtml"
       // Short form of the second warning, written the same way.
       Write(Localization.SectionNotificationTextWarning2Short);

#line default
#line hidden
#nullable disable
                WriteLiteral(@"
            <br>
            <br>
        </div>
        <div class=""row admin-row multiselectCheckbox"">
            ");
#nullable restore
#line 37 "/Views/Sections/_EditNotifications.cshtml"
       // Master checkbox bound to sendNotificationsEnabled; the anonymous object adds label, value
       // and class ControlEnabledDisabled to the input. CheckBoxFor also emits a hidden false
       // input so an unchecked box still posts a value. Its state at render time sets the disabled
       // flag on every editor below.
       Write(Html.CheckBoxFor(m => m.sendNotificationsEnabled, new { @label = Localization.ChangeSettingsForAllNotifications, @value = "1", @class = "ControlEnabledDisabled" }));

#line default
#line hidden
#nullable disable
                WriteLiteral("\r\n            ");
#nullable restore
#line 38 "/Views/Sections/_EditNotifications.cshtml"
       // Caption for the master checkbox, with its for attribute built from the expression name
       // sendNotifications.
       Write(Html.Label("sendNotifications", Localization.ChangeSettingsForAllNotifications));

#line default
#line hidden
#nullable disable
                WriteLiteral("\r\n            <br>\r\n            <br>\r\n            ");
#nullable restore
#line 41 "/Views/Sections/_EditNotifications.cshtml"
       // Heading for the six solver rows. The single-argument Html.Label treats the text as an
       // expression name and falls back to the part after its last period, so for a text "A.B"
       // only "B" would show.
       Write(Html.Label(Localization.SendNotificationToSolver));

#line default
#line hidden
#nullable disable
                WriteLiteral(@"
        </div>
        <div class=""admin-form-separator""></div>
        <div class=""row admin-row notificationCheckbox NotifySolverOnHdTicketCreated"">
            ");
#nullable restore
#line 45 "/Views/Sections/_EditNotifications.cshtml"
       // Slot 0 row: three-state editor for the solver ticket-created setting. Label and disabled
       // travel as additional view data to the ThreeStateCheckBox template;
       // sendNotificationsEnabled false gives disabled = true.
       Write(Html.EditorFor(m => m.NotificationSettings.bHdSectionPersonNotifySolverOnHdTicketCreated, "ThreeStateCheckBox", new { @label = Localization.TicketCreation, @disabled = !Model.sendNotificationsEnabled }));

#line default
#line hidden
#nullable disable
                // Select and Define button for slot 0, both emitted disabled. The select's name is
                // the form key for this row, and while the select stays disabled the browser
                // leaves it out of the submitted form.
                WriteLiteral(@"
        </div>
        <div class=""row admin-row"" style=""display:flex"">
            <select id=""bHdSectionPersonNotifySolverOnHdTicketCreatedCombo"" disabled=""disabled"" class=""custom-select notification-combo form-control"" name=""NotifySolverOnHdTicketCreated"" onchange=""hideShowNotificationButton(this);"">
");
#nullable restore
#line 48 "/Views/Sections/_EditNotifications.cshtml"
                  // Feeds slot 0's flag into the option list; it is awaited so both option scopes
                  // close before the closing select tag is written.
                  await RenderNotificationOptions(NotifySolverOnHdTicketCreatedUseCustomSelected);

#line default
#line hidden
#nullable disable
                WriteLiteral(@"            </select>
            <button id=""bHdSectionPersonNotifySolverOnHdTicketCreatedButton"" tabindex=""1"" disabled type=""button""");
                // Writes a value attribute with nothing between its quotes, since no value parts
                // are passed.
                BeginWriteAttribute("value", " value=\"", 3585, "\"", 3593, 0);
                EndWriteAttribute();
                WriteLiteral(" class=\"btn btn-default no-top-margin-important\"");
                // The onclick attribute is built from three parts: the literal call prefix, the
                // slot number and the closing quote, giving defineNotification('0'); for this row.
                BeginWriteAttribute("onclick", " onclick=\"", 3642, "\"", 3729, 3);
                WriteAttributeValue("", 3652, "defineNotification(\'", 3652, 20, true);
#nullable restore
#line 52 "/Views/Sections/_EditNotifications.cshtml"
// The slot number is written as a non-literal value, so it is HTML-encoded like any model value;
// it matches the CustomNotifications index used for this row's select.
WriteAttributeValue("", 3672, 0, 3672, 54, false);

#line default
#line hidden
#nullable disable
                WriteAttributeValue("", 3726, "\');", 3726, 3, true);
                EndWriteAttribute();
                WriteLiteral(">");
#nullable restore
#line 52 "/Views/Sections/_EditNotifications.cshtml"
                                                                                                                                                                                  // Button caption, encoded like the other localized
                                                                                                                                                                                  // texts.
                                                                                                                                                                                  Write(Localization.Define);

#line default
#line hidden
#nullable disable
                WriteLiteral("</button>\r\n        </div>\r\n\r\n        <div class=\"row admin-row notificationCheckbox NotifySolverOnNewMessageReceived\">\r\n            ");
#nullable restore
#line 55 "/Views/Sections/_EditNotifications.cshtml"
       // Slot 1 row for the solver new-message setting; layout and disabled rule match slot 0.
       Write(Html.EditorFor(m => m.NotificationSettings.bHdSectionPersonNotifySolverOnNewMessageReceived, "ThreeStateCheckBox", new { @label = Localization.ReceiveNewMessage, @disabled = !Model.sendNotificationsEnabled }));

#line default
#line hidden
#nullable disable
                WriteLiteral(@"
        </div>
        <div class=""row admin-row"" style=""display:flex"">
            <select id=""bHdSectionPersonNotifySolverOnNewMessageReceivedCombo"" disabled=""disabled"" class=""custom-select notification-combo form-control"" name=""NotifySolverOnNewMessageReceived"" onchange=""hideShowNotificationButton(this);"">
");
#nullable restore
#line 58 "/Views/Sections/_EditNotifications.cshtml"
                  // Slot 1's flag chooses between the standard and custom option for the
                  // new-message select.
                  await RenderNotificationOptions(NotifySolverOnNewMessageReceivedUseCustomSelected);

#line default
#line hidden
#nullable disable
                WriteLiteral(@"            </select>
            <button id=""bHdSectionPersonNotifySolverOnNewMessageReceivedButton"" tabindex=""1"" disabled type=""button""");
                BeginWriteAttribute("value", " value=\"", 4678, "\"", 4686, 0);
                EndWriteAttribute();
                WriteLiteral(" class=\"btn btn-default no-top-margin-important\"");
                BeginWriteAttribute("onclick", " onclick=\"", 4735, "\"", 4825, 3);
                WriteAttributeValue("", 4745, "defineNotification(\'", 4745, 20, true);
#nullable restore
#line 62 "/Views/Sections/_EditNotifications.cshtml"
// Passes 1, the same slot whose UseCustom set the select above.
WriteAttributeValue("", 4765, 1, 4765, 57, false);

#line default
#line hidden
#nullable disable
                WriteAttributeValue("", 4822, "\');", 4822, 3, true);
                EndWriteAttribute();
                WriteLiteral(">");
#nullable restore
#line 62 "/Views/Sections/_EditNotifications.cshtml"
                                                                                                                                                                                    Write(Localization.Define);

#line default
#line hidden
#nullable disable
                WriteLiteral("</button>\r\n        </div>\r\n\r\n        <div class=\"row admin-row notificationCheckbox NotifySolverOnHdTicketPassed\">\r\n            ");
#nullable restore
#line 65 "/Views/Sections/_EditNotifications.cshtml"
       // Slot 2 row, for a ticket passed to another solver, labelled with the moved-ticket text.
       Write(Html.EditorFor(m => m.NotificationSettings.bHdSectionPersonNotifySolverOnHdTicketPassed, "ThreeStateCheckBox", new { @label = Localization.MovedTicket, @disabled = !Model.sendNotificationsEnabled }));

#line default
#line hidden
#nullable disable
                WriteLiteral(@"
        </div>
        <div class=""row admin-row"" style=""display:flex"">
            <select id=""bHdSectionPersonNotifySolverOnHdTicketPassedCombo"" disabled=""disabled"" class=""custom-select notification-combo form-control"" name=""NotifySolverOnHdTicketPassed"" onchange=""hideShowNotificationButton(this);"">
");
#nullable restore
#line 68 "/Views/Sections/_EditNotifications.cshtml"
                  await RenderNotificationOptions(NotifySolverOnHdTicketPassedUseCustomSelected);

#line default
#line hidden
#nullable disable
                WriteLiteral(@"            </select>
            <button id=""bHdSectionPersonNotifySolverOnHdTicketPassedButton"" tabindex=""1"" disabled type=""button""");
                BeginWriteAttribute("value", " value=\"", 5744, "\"", 5752, 0);
                EndWriteAttribute();
                WriteLiteral(" class=\"btn btn-default no-top-margin-important\"");
                BeginWriteAttribute("onclick", " onclick=\"", 5801, "\"", 5887, 3);
                WriteAttributeValue("", 5811, "defineNotification(\'", 5811, 20, true);
#nullable restore
#line 72 "/Views/Sections/_EditNotifications.cshtml"
// Passes 2, matching CustomNotifications[2].
WriteAttributeValue("", 5831, 2, 5831, 53, false);

#line default
#line hidden
#nullable disable
                WriteAttributeValue("", 5884, "\');", 5884, 3, true);
                EndWriteAttribute();
                WriteLiteral(">");
#nullable restore
#line 72 "/Views/Sections/_EditNotifications.cshtml"
                                                                                                                                                                               Write(Localization.Define);

#line default
#line hidden
#nullable disable
                WriteLiteral("</button>\r\n        </div>\r\n\r\n        <div class=\"row admin-row notificationCheckbox NotifySolverOnHdTicketOpen\">\r\n            ");
#nullable restore
#line 75 "/Views/Sections/_EditNotifications.cshtml"
       // Slot 3 row for a reopened ticket; this is the row that reads slot 3 even though its flag
       // was declared after slot 4's.
       Write(Html.EditorFor(m => m.NotificationSettings.bHdSectionPersonNotifySolverOnHdTicketOpen, "ThreeStateCheckBox", new { @label = Localization.TicketReopened, @disabled = !Model.sendNotificationsEnabled }));

#line default
#line hidden
#nullable disable
                WriteLiteral(@"
        </div>
        <div class=""row admin-row"" style=""display:flex"">
            <select id=""bHdSectionPersonNotifySolverOnHdTicketOpenCombo"" disabled=""disabled"" class=""custom-select notification-combo form-control"" name=""NotifySolverOnHdTicketOpen"" onchange=""hideShowNotificationButton(this);"">
");
#nullable restore
#line 78 "/Views/Sections/_EditNotifications.cshtml"
                  await RenderNotificationOptions(NotifySolverOnHdTicketOpenUseCustomSelected);

#line default
#line hidden
#nullable disable
                WriteLiteral(@"            </select>
            <button id=""bHdSectionPersonNotifySolverOnHdTicketOpenButton"" tabindex=""1"" disabled type=""button""");
                BeginWriteAttribute("value", " value=\"", 6797, "\"", 6805, 0);
                EndWriteAttribute();
                WriteLiteral(" class=\"btn btn-default no-top-margin-important\"");
                BeginWriteAttribute("onclick", " onclick=\"", 6854, "\"", 6938, 3);
                WriteAttributeValue("", 6864, "defineNotification(\'", 6864, 20, true);
#nullable restore
#line 82 "/Views/Sections/_EditNotifications.cshtml"
// Passes 3, matching CustomNotifications[3].
WriteAttributeValue("", 6884, 3, 6884, 51, false);

#line default
#line hidden
#nullable disable
                WriteAttributeValue("", 6935, "\');", 6935, 3, true);
                EndWriteAttribute();
                WriteLiteral(">");
#nullable restore
#line 82 "/Views/Sections/_EditNotifications.cshtml"
                                                                                                                                                                                Write(Localization.Define);

#line default
#line hidden
#nullable disable
                WriteLiteral("</button>\r\n        </div>\r\n\r\n        <div class=\"row admin-row notificationCheckbox NotifySolverOnHdTicketHdSectionChanged\">\r\n            ");
#nullable restore
#line 85 "/Views/Sections/_EditNotifications.cshtml"
       // Slot 4 row for a ticket moved into this section.
       Write(Html.EditorFor(m => m.NotificationSettings.bHdSectionPersonNotifySolverOnHdTicketHdSectionChanged, "ThreeStateCheckBox", new { @label = Localization.TicketMovedToThisSection, @disabled = !Model.sendNotificationsEnabled }));

#line default
#line hidden
#nullable disable
                WriteLiteral(@"
        </div>
        <div class=""row admin-row"" style=""display:flex"">
            <select id=""bHdSectionPersonNotifySolverOnHdTicketHdSectionChangedCombo"" disabled=""disabled"" class=""custom-select notification-combo form-control"" name=""NotifySolverOnHdTicketHdSectionChanged"" onchange=""hideShowNotificationButton(this);"">
");
#nullable restore
#line 88 "/Views/Sections/_EditNotifications.cshtml"
                  await RenderNotificationOptions(NotifySolverOnHdTicketHdSectionChangedUseCustomSelected);

#line default
#line hidden
#nullable disable
                WriteLiteral(@"            </select>
            <button id=""bHdSectionPersonNotifySolverOnHdTicketHdSectionChangedButton"" tabindex=""1"" disabled type=""button""");
                BeginWriteAttribute("value", " value=\"", 7929, "\"", 7937, 0);
                EndWriteAttribute();
                WriteLiteral(" class=\"btn btn-default no-top-margin-important\"");
                BeginWriteAttribute("onclick", " onclick=\"", 7986, "\"", 8082, 3);
                WriteAttributeValue("", 7996, "defineNotification(\'", 7996, 20, true);
#nullable restore
#line 92 "/Views/Sections/_EditNotifications.cshtml"
// Passes 4, matching CustomNotifications[4].
WriteAttributeValue("", 8016, 4, 8016, 63, false);

#line default
#line hidden
#nullable disable
                WriteAttributeValue("", 8079, "\');", 8079, 3, true);
                EndWriteAttribute();
                WriteLiteral(">");
#nullable restore
#line 92 "/Views/Sections/_EditNotifications.cshtml"
                                                                                                                                                                                          Write(Localization.Define);

#line default
#line hidden
#nullable disable
                WriteLiteral("</button>\r\n        </div>\r\n\r\n        <div class=\"row admin-row notificationCheckbox NotifySolverOnHdTicketReturnedToOperators\">\r\n            ");
#nullable restore
#line 95 "/Views/Sections/_EditNotifications.cshtml"
       // Slot 5 binds bNotifySolverOnHdTicketReturnedToOperators, the only setting here without
       // the bHdSectionPerson prefix; its select and button ids follow that property name.
       Write(Html.EditorFor(m => m.NotificationSettings.bNotifySolverOnHdTicketReturnedToOperators, "ThreeStateCheckBox", new { @label = Localization.TicketReturnedToMainSolvers, @disabled = !Model.sendNotificationsEnabled }));

#line default
#line hidden
#nullable disable
                WriteLiteral(@"
        </div>
        <div class=""row admin-row"" style=""display:flex"">
            <select id=""bNotifySolverOnHdTicketReturnedToOperatorsCombo"" disabled=""disabled"" class=""custom-select notification-combo form-control"" name=""NotifySolverOnHdTicketReturnedToOperators"" onchange=""hideShowNotificationButton(this);"">
");
#nullable restore
#line 98 "/Views/Sections/_EditNotifications.cshtml"
                  await RenderNotificationOptions(NotifySolverOnHdTicketReturnedToOperatorsUseCustomSelected);

#line default
#line hidden
#nullable disable
                WriteLiteral(@"            </select>
            <button id=""bNotifySolverOnHdTicketReturnedToOperatorsButton"" tabindex=""1"" disabled type=""button""");
                BeginWriteAttribute("value", " value=\"", 9050, "\"", 9058, 0);
                EndWriteAttribute();
                WriteLiteral(" class=\"btn btn-default no-top-margin-important\"");
                BeginWriteAttribute("onclick", " onclick=\"", 9107, "\"", 9206, 3);
                WriteAttributeValue("", 9117, "defineNotification(\'", 9117, 20, true);
#nullable restore
#line 102 "/Views/Sections/_EditNotifications.cshtml"
// Passes 5, matching CustomNotifications[5].
WriteAttributeValue("", 9137, 5, 9137, 66, false);

#line default
#line hidden
#nullable disable
                WriteAttributeValue("", 9203, "\');", 9203, 3, true);
                EndWriteAttribute();
                WriteLiteral(">");
#nullable restore
#line 102 "/Views/Sections/_EditNotifications.cshtml"
                                                                                                                                                                                                                                  Write(Localization.Define);

#line default
#line hidden
#nullable disable
                WriteLiteral(@"</button>
        </div>
        <br>
        <div class=""row admin-row"">
            ");
#nullable restore
#line 105 "/Views/Sections/_EditNotifications.cshtml"
       // Heading for the four requestor rows, slots 6 to 9; it goes through the same
       // single-argument Label path as the solver heading.
       Write(Html.Label(Localization.SendNotificationToRequestor));

#line default
#line hidden
#nullable disable
                WriteLiteral(@"
        </div>
        <div class=""admin-form-separator""></div>
        <div class=""row admin-row notificationCheckbox NotifyUserOnHdTicketCreated"">
            ");
#nullable restore
#line 108 "/Views/Sections/_EditNotifications.cshtml"
       // Slot 6 row: requestor ticket-created setting, sharing the TicketCreation label with slot
       // 0.
       Write(Html.EditorFor(m => m.NotificationSettings.bHdSectionPersonNotifyUserOnHdTicketCreated, "ThreeStateCheckBox", new { @label = Localization.TicketCreation, @disabled = !Model.sendNotificationsEnabled }));

#line default
#line hidden
#nullable disable
                WriteLiteral(@"
        </div>
        <div class=""row admin-row"" style=""display:flex"">
            <select id=""bHdSectionPersonNotifyUserOnHdTicketCreatedCombo"" disabled=""disabled"" class=""custom-select notification-combo form-control"" name=""NotifyUserOnHdTicketCreated"" onchange=""hideShowNotificationButton(this);"">
");
#nullable restore
#line 111 "/Views/Sections/_EditNotifications.cshtml"
                  await RenderNotificationOptions(NotifyUserOnHdTicketCreatedUseCustomSelected);

#line default
#line hidden
#nullable disable
                WriteLiteral(@"            </select>
            <button id=""bHdSectionPersonNotifyUserOnHdTicketCreatedButton"" tabindex=""1"" disabled type=""button""");
                BeginWriteAttribute("value", " value=\"", 10304, "\"", 10312, 0);
                EndWriteAttribute();
                WriteLiteral(" class=\"btn btn-default no-top-margin-important\"");
                BeginWriteAttribute("onclick", " onclick=\"", 10361, "\"", 10446, 3);
                WriteAttributeValue("", 10371, "defineNotification(\'", 10371, 20, true);
#nullable restore
#line 115 "/Views/Sections/_EditNotifications.cshtml"
// Passes 6, matching CustomNotifications[6].
WriteAttributeValue("", 10391, 6, 10391, 52, false);

#line default
#line hidden
#nullable disable
                WriteAttributeValue("", 10443, "\');", 10443, 3, true);
                EndWriteAttribute();
                WriteLiteral(">");
#nullable restore
#line 115 "/Views/Sections/_EditNotifications.cshtml"
                                                                                                                                                                                  Write(Localization.Define);

#line default
#line hidden
#nullable disable
                WriteLiteral("</button>\r\n        </div>\r\n\r\n        <div class=\"row admin-row notificationCheckbox NotifyUserOnHdTicketDeadlineChanged\">\r\n            ");
#nullable restore
#line 118 "/Views/Sections/_EditNotifications.cshtml"
       // Slot 7 row, for a change of the ticket deadline.
       Write(Html.EditorFor(m => m.NotificationSettings.bHdSectionPersonNotifyUserOnHdTicketDeadlineChanged, "ThreeStateCheckBox", new { @label = Localization.TicketDeadlineChanged, @disabled = !Model.sendNotificationsEnabled }));

#line default
#line hidden
#nullable disable
                WriteLiteral(@"
        </div>
        <div class=""row admin-row"" style=""display:flex"">
            <select id=""bHdSectionPersonNotifyUserOnHdTicketDeadlineChangedCombo"" disabled=""disabled"" class=""custom-select notification-combo form-control"" name=""NotifyUserOnHdTicketDeadlineChanged"" onchange=""hideShowNotificationButton(this);"">
");
#nullable restore
#line 121 "/Views/Sections/_EditNotifications.cshtml"
                  await RenderNotificationOptions(NotifyUserOnHdTicketDeadlineChangedUseCustomSelected);

#line default
#line hidden
#nullable disable
                WriteLiteral(@"            </select>
            <button id=""bHdSectionPersonNotifyUserOnHdTicketDeadlineChangedButton"" tabindex=""1"" disabled type=""button""");
                BeginWriteAttribute("value", " value=\"", 11417, "\"", 11425, 0);
                EndWriteAttribute();
                WriteLiteral(" class=\"btn btn-default no-top-margin-important\"");
                BeginWriteAttribute("onclick", " onclick=\"", 11474, "\"", 11567, 3);
                WriteAttributeValue("", 11484, "defineNotification(\'", 11484, 20, true);
#nullable restore
#line 125 "/Views/Sections/_EditNotifications.cshtml"
// Passes 7, matching CustomNotifications[7].
WriteAttributeValue("", 11504, 7, 11504, 60, false);

#line default
#line hidden
#nullable disable
                WriteAttributeValue("", 11564, "\');", 11564, 3, true);
                EndWriteAttribute();
                WriteLiteral(">");
#nullable restore
#line 125 "/Views/Sections/_EditNotifications.cshtml"
                                                                                                                                                                                           Write(Localization.Define);

#line default
#line hidden
#nullable disable
                WriteLiteral("</button>\r\n        </div>\r\n\r\n        <div class=\"row admin-row notificationCheckbox NotifyUserOnHdTicketResolved\">\r\n            ");
#nullable restore
#line 128 "/Views/Sections/_EditNotifications.cshtml"
       // Slot 8 row, for a resolved ticket.
       Write(Html.EditorFor(m => m.NotificationSettings.bHdSectionPersonNotifyUserOnHdTicketResolved, "ThreeStateCheckBox", new { @label = Localization.TicketResolved, @disabled = !Model.sendNotificationsEnabled }));

#line default
#line hidden
#nullable disable
                WriteLiteral(@"
        </div>
        <div class=""row admin-row"" style=""display:flex"">
            <select id=""bHdSectionPersonNotifyUserOnHdTicketResolvedCombo"" disabled=""disabled"" class=""custom-select notification-combo form-control"" name=""NotifyUserOnHdTicketResolved"" onchange=""hideShowNotificationButton(this);"">
");
#nullable restore
#line 131 "/Views/Sections/_EditNotifications.cshtml"
                  await RenderNotificationOptions(NotifyUserOnHdTicketResolvedUseCustomSelected);

#line default
#line hidden
#nullable disable
                WriteLiteral(@"            </select>
            <button id=""bHdSectionPersonNotifyUserOnHdTicketResolvedButton"" tabindex=""1"" disabled type=""button""");
                BeginWriteAttribute("value", " value=\"", 12489, "\"", 12497, 0);
                EndWriteAttribute();
                WriteLiteral(" class=\"btn btn-default no-top-margin-important\"");
                BeginWriteAttribute("onclick", " onclick=\"", 12546, "\"", 12632, 3);
                WriteAttributeValue("", 12556, "defineNotification(\'", 12556, 20, true);
#nullable restore
#line 135 "/Views/Sections/_EditNotifications.cshtml"
// Passes 8, matching CustomNotifications[8].
WriteAttributeValue("", 12576, 8, 12576, 53, false);

#line default
#line hidden
#nullable disable
                WriteAttributeValue("", 12629, "\');", 12629, 3, true);
                EndWriteAttribute();
                WriteLiteral(">");
#nullable restore
#line 135 "/Views/Sections/_EditNotifications.cshtml"
                                                                                                                                                                                Write(Localization.Define);

#line default
#line hidden
#nullable disable
                WriteLiteral("</button>\r\n        </div>\r\n\r\n        <div class=\"row admin-row notificationCheckbox NotifyUserOnHdTicketSolverOpen\">\r\n            ");
#nullable restore
#line 138 "/Views/Sections/_EditNotifications.cshtml"
       // Slot 9 row; it reuses the TicketReopened label already shown on the solver slot 3 row.
       Write(Html.EditorFor(m => m.NotificationSettings.bHdSectionPersonNotifyUserOnHdTicketSolverOpen, "ThreeStateCheckBox", new { @label = Localization.TicketReopened, @disabled = !Model.sendNotificationsEnabled }));

#line default
#line hidden
#nullable disable
                WriteLiteral(@"
        </div>
        <div class=""row admin-row"" style=""display:flex"">
            <select id=""bHdSectionPersonNotifyUserOnHdTicketSolverOpenCombo"" disabled=""disabled"" class=""custom-select notification-combo form-control"" name=""NotifyUserOnHdTicketSolverOpen"" onchange=""hideShowNotificationButton(this);"">                
");
#nullable restore
#line 141 "/Views/Sections/_EditNotifications.cshtml"
                  await RenderNotificationOptions(NotifyUserOnHdTicketSolverOpenUseCustomSelected);

#line default
#line hidden
#nullable disable
                WriteLiteral(@"            </select>
            <button id=""bHdSectionPersonNotifyUserOnHdTicketSolverOpenButton"" tabindex=""1"" disabled type=""button""");
                BeginWriteAttribute("value", " value=\"", 13582, "\"", 13590, 0);
                EndWriteAttribute();
                WriteLiteral(" class=\"btn btn-default no-top-margin-important\"");
                BeginWriteAttribute("onclick", " onclick=\"", 13639, "\"", 13727, 3);
                WriteAttributeValue("", 13649, "defineNotification(\'", 13649, 20, true);
#nullable restore
#line 145 "/Views/Sections/_EditNotifications.cshtml"
// Passes 9, the highest slot read, matching CustomNotifications[9].
WriteAttributeValue("", 13669, 9, 13669, 55, false);

#line default
#line hidden
#nullable disable
                WriteAttributeValue("", 13724, "\');", 13724, 3, true);
                EndWriteAttribute();
                WriteLiteral(">");
#nullable restore
#line 145 "/Views/Sections/_EditNotifications.cshtml"
                                                                                                                                                                                Write(Localization.Define);

#line default
#line hidden
#nullable disable
                // Closes the column div opened at the top of the panel; this is the last output of
                // the body delegate.
                WriteLiteral("</button>\r\n        </div>\r\n    </div>\r\n");
            }
            );
            // The section helper is created after its body delegate is registered but before that
            // delegate runs.
            __Mimerex_WebApp_TagHelpers_FormSection = CreateTagHelper<global::Mimerex.WebApp.TagHelpers.FormSection>();
            __tagHelperExecutionContext.Add(__Mimerex_WebApp_TagHelpers_FormSection);
            // The title is captured by writing into a buffer; WriteLiteral puts the localized text
            // in without HTML encoding, and the buffered string then becomes Title.
            BeginWriteTagHelperAttribute();
#nullable restore
#line 26 "/Views/Sections/_EditNotifications.cshtml"
WriteLiteral(Localization.Notifications);

#line default
#line hidden
#nullable disable
            __tagHelperStringValueBuffer = EndWriteTagHelperAttribute();
            // Title is set on the helper and also recorded as a helper attribute on the context.
            __Mimerex_WebApp_TagHelpers_FormSection.Title = __tagHelperStringValueBuffer;
            __tagHelperExecutionContext.AddTagHelperAttribute("title", __Mimerex_WebApp_TagHelpers_FormSection.Title, global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
            // Expandable is passed as true in minimized form, so the attribute carries no value.
            __Mimerex_WebApp_TagHelpers_FormSection.Expandable = true;
            __tagHelperExecutionContext.AddTagHelperAttribute("expandable", __Mimerex_WebApp_TagHelpers_FormSection.Expandable, global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.Minimized);
            // Expanded is passed as false and recorded with double quotes.
            __Mimerex_WebApp_TagHelpers_FormSection.Expanded = false;
            __tagHelperExecutionContext.AddTagHelperAttribute("expanded", __Mimerex_WebApp_TagHelpers_FormSection.Expanded, global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
            // Adds the shared static class attribute to the section's HTML attributes.
            __tagHelperExecutionContext.AddHtmlAttribute(__tagHelperAttribute_0);
            // Runs FormSection; if the helper asks for its child content while processing, the
            // whole panel delegate runs here.
            await __tagHelperRunner.RunAsync(__tagHelperExecutionContext);
            // Otherwise the delegate runs now and its buffered output becomes the section content.
            if (!__tagHelperExecutionContext.Output.IsContentModified)
            {
                await __tagHelperExecutionContext.SetOutputContentAsync();
            }
            // Reads the section context again, which works only because every option scope opened
            // inside the body was closed with End.
            Write(__tagHelperExecutionContext.Output);
            // Closes the outermost scope, leaving the field at the context outside any tag helper.
            __tagHelperExecutionContext = __tagHelperScopeManager.End();
            // Trailing blank lines after the section element.
            WriteLiteral("\r\n\r\n");
        }
        #pragma warning restore 1998
        /// <summary>
        /// The view activator fills these injected helpers before ExecuteAsync runs, and the
        /// default! initializers only satisfy nullable analysis; of these, Html is the one used
        /// here, for the checkbox, labels and editors.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public IModelExpressionProvider ModelExpressionProvider { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public IUrlHelper Url { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public IViewComponentHelper Component { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public IJsonHelper Json { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public IHtmlHelper<Mimerex.WebApp.Models.SectionsEditModel> Html { get; private set; } = default!;
    }
}
#pragma warning restore 1591
