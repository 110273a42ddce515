/*
 * Renders the header of one diary entry on a ticket detail page: a subject link, inline command
 * buttons and an overflow menu, the sender with a portrait or system avatar, the To and Cc lists,
 * a kind icon with its timestamp, and optional attachment links. ExecuteAsync first reads the
 * dynamic Model (the entry), the ViewData keys isFirst and attachments, and
 * ViewBag.MobileDeviceOrOA. It then decides in plain C# which commands exist, collecting up to two
 * button fragments and an ordered list of menu fragments from DiaryDetailCommandHelpers. The
 * markup section after that only reads these precomputed variables. Which commands a viewer gets
 * depends on the current person's ticket roles, read through PersonPrincipal.CurrentPerson. Text
 * values go through Write, which HTML-encodes them, while command fragments and recipient strings
 * are written through Html.Raw.
 */
#pragma warning disable 1591

[assembly: global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemAttribute(typeof(AspNetCoreGeneratedDocument.Views_SD_Ticket_Detail__DiaryDetailHeader), @"mvc.1.0.view", @"/Views/SD/Ticket/Detail/_DiaryDetailHeader.cshtml")]
namespace AspNetCoreGeneratedDocument
{
    #line default
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using HtmlAgilityPack;
    using Microsoft.AspNetCore;
    using Microsoft.AspNetCore.Authentication;
    using Microsoft.AspNetCore.Hosting;
    using Microsoft.AspNetCore.Html;
    using Microsoft.AspNetCore.Mvc;
    using Microsoft.AspNetCore.Mvc.Localization;
    using Microsoft.AspNetCore.Mvc.Rendering;
    using Microsoft.AspNetCore.Mvc.TagHelpers;
    using Microsoft.Extensions.Configuration;
    using Microsoft.Extensions.Localization;
    using Microsoft.Extensions.Primitives;
    using Microsoft.Graph;
    using Newtonsoft.Json;
    using NLog;
    using NLog.Conditions;
    using NLog.Config;
    using NLog.Layouts;
    using NLog.LayoutRenderers;
    using NLog.Targets;
    using NLog.Targets.Wrappers;
    using Mimerex.WebApp;
    using Mimerex.WebApp.Controllers;
    using Mimerex.WebApp.Controllers.SD;
    using Mimerex.WebApp.Infrastructure;
    using Mimerex.WebApp.Models;
    using Mimerex.WebApp.Resources;
    using Mimerex.WebApp.TagHelpers;
    using Mimerex.WebApp.Views.SD.Ticket.Detail;
    using Mimerex.WebApp.Models.Common;
    
    #line default
    #line hidden
    using Mimerex.API.SD.Model;
    using Mimerex.API.SD;
    using Mimerex.API.SD.Model.Ticket;
    using Mimerex.Apps.Model;
    using Mimerex.API.Common.Model;
    using Mimerex.Global;
    using System.Net.Mail;
    using Microsoft.Kiota.Abstractions;
    using Markdig;
    
    #line default
    #line hidden
    #nullable restore
    #line 1 "/Views/_ViewImports.cshtml"
    using Mimerex.WebApp.Models;
    
    #line default
    #line hidden
    #nullable disable
    
    #nullable restore
    #line 2 "/Views/_ViewImports.cshtml"
    using Mimerex.WebApp.Resources;
    
    #line default
    #line hidden
    #nullable disable
    
    #nullable restore
    #line 3 "/Views/_ViewImports.cshtml"
    using Mimerex.WebApp.Models.Common;
    
    #line default
    #line hidden
    #nullable disable
    #nullable restore
    #line 1 "/Views/SD/Ticket/Detail/_DiaryDetailHeader.cshtml"
    
    #line default
    #line hidden
    #nullable disable
    #nullable restore
    #line 2 "/Views/SD/Ticket/Detail/_DiaryDetailHeader.cshtml"
    
    #line default
    #line hidden
    #nullable disable
    
    #nullable restore
    #line 3 "/Views/SD/Ticket/Detail/_DiaryDetailHeader.cshtml"
    using Mimerex.WebApp.Infrastructure;
    
    #line default
    #line hidden
    #nullable disable
    #nullable restore
    internal sealed partial class Views_SD_Ticket_Detail__DiaryDetailHeader : Microsoft.AspNetCore.Mvc.Razor.RazorPage<dynamic>
    #nullable disable
    {
        #pragma warning disable 1998
        /// <summary>
        /// Runs the render in one pass: the C# preamble computes every flag, URL and command
        /// fragment, then the writes follow in document order. Only a leading newline is written
        /// before the preamble, so a missing ViewData or ViewBag value fails at its cast with
        /// almost nothing emitted.
        /// </summary>
        public async override global::System.Threading.Tasks.Task ExecuteAsync()
        {
            WriteLiteral("\r\n");
            
            #line 8 "/Views/SD/Ticket/Detail/_DiaryDetailHeader.cshtml"
   
    // act is the dynamic Model, so every member access below is bound at run time; an absent
    // property fails only when this view renders, not at build.
    var act = Model;
    // Unboxing a missing ViewData entry to bool throws, so callers must always pass isFirst; false
    // adds the hidden modifier class to the root div.
    var isFirst = (bool)ViewData["isFirst"];
    // ViewBag.MobileDeviceOrOA must likewise hold a bool, or this dynamic cast throws.
    bool mobileDeviceOrOA = (bool)ViewBag.MobileDeviceOrOA;
    // Ids are cast to int? so a null from the dynamic model stays null and drives the actId !=
    // null checks below; liActKindId is cast to plain int and so needs a value.
    int? actId = (int?)act.iActId;
    int? approvalItemId = (int?)act.liActHdTicketApprovalItemId;
    int liActKindId = (int)act.liActKindId;
    List<EmailModel> to;
    // Without a separate address, the To list comes from parsing sActTo with ParseMulti (second
    // argument false) and taking Item1 of its tuple. If that yields no entries, the raw sActTo
    // text is kept as a single EmailModel with a null first argument, so the text is not dropped
    // from the list.
    if (string.IsNullOrEmpty(act.sActToEmail))
    {
        to = Mimerex.API.SD.Message.ParseMulti(act.sActTo, false).Item1;
        if (to.Count == 0)
            to = new List<EmailModel>
            {
                new EmailModel(null, act.sActTo)
            };
    }
    else
    {
        // With sActToEmail set, exactly one recipient is built from the stored address and sActTo,
        // and sActTo is not parsed at all.
        to = new List<EmailModel>
        {
        
            new EmailModel(act.sActToEmail, act.sActTo)
        };
    }
    // Cc is always parsed, even from an empty sActCc; whether the Cc block renders depends on
    // sActCc itself, not on cc.Count.
    List<EmailModel> cc = Mimerex.API.SD.Message.ParseMulti(act.sActCc, false).Item1;
    // Reply commands use actToUrl, which targets action New on controller Act in ReplyToAll mode,
    // and Forward commands use actToAllUrl in ForwardMessage mode; both carry the Email act kind
    // as id and the current actId.
    string actToUrl = Url.DefaultAction("New", "Act",
        new { id = Mimerex.API.Common.Model.Database.tActKind.ActKind.Email, mode = ActNewModel.SendingModes.ReplyToAll, actId = actId });
    string actToAllUrl = Url.DefaultAction("New", "Act",
        new { id = Mimerex.API.Common.Model.Database.tActKind.ActKind.Email, mode = ActNewModel.SendingModes.ForwardMessage, actId = actId });
    // editUrl stays null without an actId, and the Edit menu item is added only when it is
    // non-null; isTicketEdit=true travels with the id.
    string editUrl = actId == null
        ? null
        : Url.DefaultAction("Edit", "Act", new { id = actId.Value, isTicketEdit = true });

    // Conversation and GroupConversation entries, and entries without an id, take the reduced else
    // branch below; every other kind with an id gets the full command set.
    bool canShowActions = liActKindId != (int)Mimerex.API.Common.Model.Database.tActKind.ActKind.Conversation &&
                          liActKindId != (int)Mimerex.API.Common.Model.Database.tActKind.ActKind.GroupConversation &&
                          actId != null;

    // typeOfChangeMark through ticketTaskId, together with removed and completedTask, are read
    // only to build diaryOpenDetailUrl.
    int? typeOfChangeMark = (int?)act.TicketChangeId;
    int? relationId = (int?)act.RelationId;
    int? slaAlertId = (int?)act.SlaAlertId;
    int? messageId = (int?)act.TicketNodeId;
    int? ticketTaskId = (int?)act.TicketTaskId;
    // Each flag is true only when the dynamic timestamp equals the entry's own dAct, for example a
    // TicketTaskCompleted value identical to dAct; a null or different value gives false.
    bool removed = act.Removed == act.dAct;
    bool completedTask = act.TicketTaskCompleted == act.dAct;
    // A missing ticket id becomes 0, which is then handed unchanged to both role checks.
    int ticketId = ((int?)act.iHdTicketId).GetValueOrDefault();
    // One call checks the current person against seven section and ticket roles combined with |;
    // the result only gates the Important and Request solution toggles at the end of the preamble.
    bool isPersonSolver = PersonPrincipal.CurrentPerson.HaveTicketRole(ticketId,
        role: Mimerex.API.Common.Model.Database.tPerson.TicketRoles.SectionSolver |
              Mimerex.API.Common.Model.Database.tPerson.TicketRoles.SectionOperator |
              Mimerex.API.Common.Model.Database.tPerson.TicketRoles.SectionManager |
              Mimerex.API.Common.Model.Database.tPerson.TicketRoles.TicketSolver |
              Mimerex.API.Common.Model.Database.tPerson.TicketRoles.TicketApprovalAuthority |
              Mimerex.API.Common.Model.Database.tPerson.TicketRoles.SectionExceptionalSolver |
              Mimerex.API.Common.Model.Database.tPerson.TicketRoles.TicketSolverGroupMember);

    // Chooses between the Reply and Forward pair and the requester variant, which offers Reply
    // alone plus optional translation items.
    bool isOnlyTicketAnyRequesterRole = PersonPrincipal.CurrentPerson.IsOnlyTicketAnyRequesterRole(ticketId);

    // Becomes the href of the subject link, so clicking the subject opens this entry's detail with
    // all the context ids gathered above.
    string diaryOpenDetailUrl = Url.DefaultAction("Index", "Act",
        ActDetailModel.GetActParameters(actId, approvalItemId, typeOfChangeMark, relationId, slaAlertId,
            messageId, ticketTaskId, removed, completedTask, ticketId));

    // Each icon name is passed to both the button and the menu-item helper of a command, so its
    // two forms share one icon.
    const string iconReply = "arrow_reply_20_regular";
    const string iconForward = "arrow_forward_20_regular";
    const string iconEdit = "edit_20_regular";
    const string iconTranslate = "translate_20_regular";
    const string iconDelete = "delete_20_regular";

    // Only an exact 1 counts; null, 0 or any other value leaves brief mode off and so suppresses
    // the translation items.
    bool showInBriefMode = act.ShowInBriefMode == 1;

    // firstCommand and secondCommand become inline buttons and commandList becomes the overflow
    // menu in insertion order. Each Reply or Forward action is added to both, so it appears as a
    // button and again as a menu entry. If all three stay empty, neither buttons nor menu are
    // rendered.
    HtmlString firstCommand = null;
    HtmlString secondCommand = null;
    var commandList = new List<HtmlString>();
    if (canShowActions)
    {
        // Non-requester roles get Reply and Forward as buttons and as the first two menu entries.
        if (!isOnlyTicketAnyRequesterRole)
        {
            firstCommand = DiaryDetailCommandHelpers.CommandButton(actToUrl, iconReply, Localization.Reply);
            secondCommand = DiaryDetailCommandHelpers.CommandButton(actToAllUrl, iconForward, Localization.Forward);
            commandList.Add(DiaryDetailCommandHelpers.MenuItem(actToUrl, iconReply, Localization.Reply));
            commandList.Add(DiaryDetailCommandHelpers.MenuItem(actToAllUrl, iconForward, Localization.Forward));
        }
        else
        {
            // A person holding only requester roles gets Reply without Forward, so secondCommand
            // stays null.
            firstCommand = DiaryDetailCommandHelpers.CommandButton(actToUrl, iconReply, Localization.Reply);
            commandList.Add(DiaryDetailCommandHelpers.MenuItem(actToUrl, iconReply, Localization.Reply));

            // Translation items need all three: the ActivationHelper flag, the DbProperty setting
            // and brief mode; any one false leaves Reply as the only entry so far.
            if (ActivationHelper.IsAutomaticContentTranslationActivated && Mimerex.API.Common.DbProperty.AutomaticContentTranslation_Enabled && 
                showInBriefMode)
            {
                // actId.Value cannot throw here because canShowActions already required actId !=
                // null. The element id translCmd-{actId} makes the item addressable per entry,
                // e.g. translCmd-42 for act 42.
                commandList.Add(DiaryDetailCommandHelpers.MenuItemWithClick(
                    $"translateAct({actId.Value}, translationSucceededCallBackDiary, translationStartedCallbackDiary)",
                    iconTranslate,
                    Localization.Translate, $"translCmd-{actId.Value}"));
                // The show-original item reuses the translate icon, gets its own id
                // showOriginalCmd-{actId} and an extra hide argument.
                commandList.Add(DiaryDetailCommandHelpers.MenuItemWithClick($"showOriginalDiary({actId.Value})",
                    iconTranslate,
                    Localization.ShowOriginal, $"showOriginalCmd-{actId.Value}", "hide"));
            }
        }

        // The delete right is decided by DeleteActModel from the act id and the ticket's starting
        // act id; the Delete item is added only when HasRightToDelete returns true.
        DeleteActModel actDeleteDialogModel = new DeleteActModel(act.iActId, act.liHdTicketStartingActId);
        bool hasRightToDelete = actId != null && actDeleteDialogModel.HasRightToDelete();

        if (editUrl != null)
        {
            // Edit follows Reply, Forward and any translation items; the extra true argument is
            // passed only for this item.
            commandList.Add(DiaryDetailCommandHelpers.MenuItem(editUrl, iconEdit, Localization.Edit, true));
        }

        if (hasRightToDelete)
        {
            // A divider precedes Delete, so Delete is the last entry of this branch.
            commandList.Add(DiaryDetailCommandHelpers.MenuDivider());
            commandList.Add(DiaryDetailCommandHelpers.MenuItemWithClick(
                $"deleteAct({actId.Value}, deleteSucceededCallback, false)", iconDelete, Localization.Delete2));
        }
    }
    else 
    {
        // Here canShowActions is false. Only a non-requester viewing a Conversation entry can get
        // commands; GroupConversation entries, and other kinds that landed here only for lack of
        // an id, never qualify.
        bool shouldUseReply = !isOnlyTicketAnyRequesterRole && 
                              liActKindId == (int)Mimerex.API.Common.Model.Database.tActKind.ActKind.Conversation;
        
        // Commands are added only for ActOperationId 2, 3, 4, 5, 6, 7, 9 or 10; any other value,
        // e.g. 1 or 8, leaves the header without Reply or Forward. This branch never adds Edit,
        // Delete or translation items.
        if (shouldUseReply && (act.ActOperationId == 2 || act.ActOperationId == 9 || act.ActOperationId == 10 ||
                               act.ActOperationId == 6 || act.ActOperationId == 5 || act.ActOperationId == 7 ||
                               act.ActOperationId == 3 || act.ActOperationId == 4))
        {
            firstCommand = DiaryDetailCommandHelpers.CommandButton(actToUrl, iconReply, Localization.Reply);
            secondCommand = DiaryDetailCommandHelpers.CommandButton(actToAllUrl, iconForward, Localization.Forward);
            commandList.Add(DiaryDetailCommandHelpers.MenuItem(actToUrl, iconReply, Localization.Reply));
            commandList.Add(DiaryDetailCommandHelpers.MenuItem(actToAllUrl, iconForward, Localization.Forward));
        }
    }

    // Runs after either branch, so for a solver the two mark toggles always come after the other
    // commands, opened by a divider.
    if (actId != null && isPersonSolver)
    {
        commandList.Add(DiaryDetailCommandHelpers.MenuDivider());

        const string iconFlag = "flag_20_regular";
        string iMarkAsImportant = string.Format(Localization.MarkAs, Localization.Important2);
        string iUnmarkAsImportant = string.Format(Localization.UnmarkAs, Localization.Important2);
        // The toggle starts marked when ActMarkId is 1; a null mark gives false. Its label pair
        // comes from the MarkAs and UnmarkAs format strings filled with the Important2 text.
        commandList.Add(DiaryDetailCommandHelpers.MenuItemToggle((int)actId, "act-important-switch", iconFlag,
            iMarkAsImportant, iUnmarkAsImportant,
            (int?)act.ActMarkId == 1));

        const string iconResolution = "checkmark_20_regular";
        string iMarkAsResolution = string.Format(Localization.MarkAs, Localization.RequestSolution);
        string iUnmarkAsResolution = string.Format(Localization.UnmarkAs, Localization.RequestSolution);
        // Same pattern for ActMarkId 2; since both toggles read the same field, at most one starts
        // in the marked state.
        commandList.Add(DiaryDetailCommandHelpers.MenuItemToggle((int)actId, "act-resolution-switch", iconResolution,
            iMarkAsResolution, iUnmarkAsResolution,
            (int?)act.ActMarkId == 2));
    }

    // as yields null for a missing key or a value of another type, and the attachments block below
    // is then skipped.
    var attachments = ViewData["attachments"] as IEnumerable<Mimerex.WebApp.Models.Database.tDocument>;

#line default
#line hidden
#nullable disable
            // Root element of the header; its data attributes let client code locate the header by
            // act id and approval item.
            WriteLiteral("\r\n<div");
            BeginWriteAttribute("class", " class=\"", 7073, "\"", 7160, 2);
            WriteAttributeValue("", 7081, "act-diary__detail__header", 7081, 25, true);
#nullable restore
#line 171 "/Views/SD/Ticket/Detail/_DiaryDetailHeader.cshtml"
// Only the first header is visible by default; every other one gets the hidden modifier class.
WriteAttributeValue(" ", 7106, isFirst ? "" : "act-diary__detail__header--hidden", 7107, 53, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            // data-act-id and data-actid both carry the act id and fall back to 0 when it is null,
            // as data-approval-item-id does for the approval item, so these attributes are never
            // empty.
            WriteLiteral(" data-act-id=\"");
#nullable restore
#line 171 "/Views/SD/Ticket/Detail/_DiaryDetailHeader.cshtml"
                                                                                                                          Write(actId.GetValueOrDefault());

#line default
#line hidden
#nullable disable
            WriteLiteral("\" data-actid=\"");
#nullable restore
#line 171 "/Views/SD/Ticket/Detail/_DiaryDetailHeader.cshtml"
                                                                                                                                                  Write(actId.GetValueOrDefault());

#line default
#line hidden
#nullable disable
            WriteLiteral("\" data-approval-item-id=\"");
#nullable restore
#line 171 "/Views/SD/Ticket/Detail/_DiaryDetailHeader.cshtml"
                                                                                                                                                                                  Write(approvalItemId.GetValueOrDefault());

#line default
#line hidden
#nullable disable
            WriteLiteral(@""">
    <div class=""act-diary__detail__header__content"">
        <div class=""act-diary__detail__header__row"">
            <fluent-button appearance=""subtle"" icon-only class=""act-diary__detail__header__back""");
            // Back button at the start of the first row, titled with the LogCommunication text.
            BeginWriteAttribute("title", " title=\"", 7470, "\"", 7508, 1);
#nullable restore
#line 174 "/Views/SD/Ticket/Detail/_DiaryDetailHeader.cshtml"
WriteAttributeValue("", 7478, Localization.LogCommunication, 7478, 30, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral(">\r\n                <div");
            BeginWriteAttribute("class", " class=\"", 7532, "\"", 7574, 2);
            WriteAttributeValue("", 7540, "icon-ic_fluent_", 7540, 15, true);
            WriteAttributeValue("", 7555, "arrow_left_20_filled", 7555, 19, false);
            EndWriteAttribute();
            WriteLiteral("></div>\r\n            </fluent-button>\r\n            <a");
            BeginWriteAttribute("id", " id=\"", 7628, "\"", 7668, 1);
#nullable restore
#line 176 "/Views/SD/Ticket/Detail/_DiaryDetailHeader.cshtml"
// Concatenating null adds nothing: act 42 gives the id actSubject42, a null actId gives plain
// actSubject.
WriteAttributeValue("", 7633, "actSubject" + (actId != null ? actId.ToString() : null), 7633, 35, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            BeginWriteAttribute("href", " href=\"", 7669, "\"", 7690, 1);
#nullable restore
#line 176 "/Views/SD/Ticket/Detail/_DiaryDetailHeader.cshtml"
WriteAttributeValue("", 7676, diaryOpenDetailUrl, 7676, 14, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            BeginWriteAttribute("title", " title=\"", 7691, "\"", 7708, 1);
#nullable restore
#line 176 "/Views/SD/Ticket/Detail/_DiaryDetailHeader.cshtml"
// The full subject is repeated in the title so it stays readable when the visible text is
// truncated.
WriteAttributeValue("", 7699, act.sAct, 7699, 9, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral(" class=\"act-diary__detail__header__link act-detail-link undecorated-link\">\r\n                ");
            // The subject is rendered through the mimerex-text tag helper with heading intent and
            // truncation. Write encodes the subject text.
            __tagHelperExecutionContext = __tagHelperScopeManager.Begin("mimerex-text", global::Microsoft.AspNetCore.Razor.TagHelpers.TagMode.StartTagAndEndTag, "a07e39667e3d9b24434bd416e60ecdb7a48c7194902c81db5c437fdb792c0f6417603", async() => {
                WriteLiteral("\r\n                    ");
#nullable restore
#line 177 "/Views/SD/Ticket/Detail/_DiaryDetailHeader.cshtml"
                Write(act.sAct);

#line default
#line hidden
#nullable disable
                WriteLiteral("\r\n                ");
            }
            );
            // Tag helper lifecycle, repeated for every text element below: Begin opened a scope
            // with the child content delegate, the helper is created and its properties set,
            // RunAsync processes it, content is taken from the child delegate only if the helper
            // did not set its own, the output is written, and End closes the scope.
            __Mimerex_WebApp_TagHelpers_Text = CreateTagHelper<global::Mimerex.WebApp.TagHelpers.Text>();
            __tagHelperExecutionContext.Add(__Mimerex_WebApp_TagHelpers_Text);
            __Mimerex_WebApp_TagHelpers_Text.Intent = global::Mimerex.WebApp.TagHelpers.TextIntent.heading;
            __tagHelperExecutionContext.AddTagHelperAttribute("intent", __Mimerex_WebApp_TagHelpers_Text.Intent, global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
            __Mimerex_WebApp_TagHelpers_Text.Truncate = true;
            __tagHelperExecutionContext.AddTagHelperAttribute("truncate", __Mimerex_WebApp_TagHelpers_Text.Truncate, global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.Minimized);
            __Mimerex_WebApp_TagHelpers_Text.Class = (string)__tagHelperAttribute_0.Value;
            __tagHelperExecutionContext.AddTagHelperAttribute(__tagHelperAttribute_0);
            await __tagHelperRunner.RunAsync(__tagHelperExecutionContext);
            if (!__tagHelperExecutionContext.Output.IsContentModified)
            {
                await __tagHelperExecutionContext.SetOutputContentAsync();
            }
            Write(__tagHelperExecutionContext.Output);
            // End pairs with the Begin above and restores the outer execution context before the
            // next element starts.
            __tagHelperExecutionContext = __tagHelperScopeManager.End();
            WriteLiteral("\r\n            </a>\r\n\r\n            <div class=\"act-diary__detail__header__actions\">\r\n");
#nullable restore
#line 181 "/Views/SD/Ticket/Detail/_DiaryDetailHeader.cshtml"
                // The light-background toggle is offered only where the full command set applies.
                if (canShowActions)
                {

#line default
#line hidden
#nullable disable
            WriteLiteral("                    <fluent-button appearance=\"subtle\" icon-only tabindex=\"0\"");
            BeginWriteAttribute("title", "\r\n                                   title=\"", 8162, "\"", 8244, 1);
#nullable restore
#line 183 "/Views/SD/Ticket/Detail/_DiaryDetailHeader.cshtml"
WriteAttributeValue("", 8206, Localization.ViewWithALightBackground, 8206, 38, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            // The toggle's onclick calls preventCollapse(event,false) before
            // changeDiaryActTheme(this); the inline command wrappers also pass false, while the
            // menu passes true.
            WriteLiteral("\r\n                                   onclick=\"preventCollapse(event,false); changeDiaryActTheme(this);\"\r\n                                   class=\"command__button act-diary__detail__header__dark-mode-toggle\">\r\n                        <div class=\"command-img icon-ic_fluent_weather_sunny_20_regular\"></div>\r\n                    </fluent-button>\r\n");
#nullable restore
#line 187 "/Views/SD/Ticket/Detail/_DiaryDetailHeader.cshtml"
                }

#line default
#line hidden
#nullable disable
#nullable restore
#line 188 "/Views/SD/Ticket/Detail/_DiaryDetailHeader.cshtml"
                 // secondCommand is checked only inside this block; the preamble never sets it
                 // without also setting firstCommand.
                 if (firstCommand != null)
                {

#line default
#line hidden
#nullable disable
            WriteLiteral("                    <div onclick=\"preventCollapse(event,false);\">\r\n                        ");
#nullable restore
#line 190 "/Views/SD/Ticket/Detail/_DiaryDetailHeader.cshtml"
                   // The HtmlString fragments from DiaryDetailCommandHelpers are written as
                   // markup, not as encoded text.
                   Write(Html.Raw(firstCommand));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n                    </div>\r\n");
#nullable restore
#line 192 "/Views/SD/Ticket/Detail/_DiaryDetailHeader.cshtml"
                    if (secondCommand != null)
                    {

#line default
#line hidden
#nullable disable
            WriteLiteral("                        <div onclick=\"preventCollapse(event,false);\">\r\n                            ");
#nullable restore
#line 194 "/Views/SD/Ticket/Detail/_DiaryDetailHeader.cshtml"
                       Write(Html.Raw(secondCommand));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n                        </div>\r\n");
#nullable restore
#line 196 "/Views/SD/Ticket/Detail/_DiaryDetailHeader.cshtml"
                    }
                }

#line default
#line hidden
#nullable disable
#nullable restore
#line 197 "/Views/SD/Ticket/Detail/_DiaryDetailHeader.cshtml"
                     // No menu button at all is rendered when no command or toggle was collected.
                     if (commandList.Count > 0)
                    {

#line default
#line hidden
#nullable disable
            WriteLiteral("                        <fluent-menu onclick=\"preventCollapse(event,true);\">\r\n                            <fluent-menu-button slot=\"trigger\"\r\n                                                appearance=\"subtle\"\r\n                                                icon-only\r\n                                                tabindex=\"0\"");
            BeginWriteAttribute("aria-label", "\r\n                                                aria-label=\"", 9469, "\"", 9549, 1);
#nullable restore
#line 202 "/Views/SD/Ticket/Detail/_DiaryDetailHeader.cshtml"
WriteAttributeValue("", 9531, Localization.More, 9531, 18, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral("\r\n                                                aria-haspopup=\"true\"\r\n                                                aria-expanded=\"false\"\r\n                                                class=\"command__button\">\r\n                                <div slot=\"end\"");
            BeginWriteAttribute("class", " class=\"", 9814, "\"", 9886, 4);
            WriteAttributeValue("", 9822, "command-img", 9822, 11, true);
            WriteAttributeValue(" ", 9833, "command-img__more", 9834, 18, true);
            WriteAttributeValue(" ", 9851, "icon-ic_fluent_", 9852, 16, true);
            WriteAttributeValue("", 9867, "more_horizontal_20_regular", 9867, 19, false);
            EndWriteAttribute();
            WriteLiteral("></div>\r\n                            </fluent-menu-button>\r\n                            <fluent-menu-list focusgroup=\"menu\" popover>\r\n");
#nullable restore
#line 210 "/Views/SD/Ticket/Detail/_DiaryDetailHeader.cshtml"
                                // Entries are written in the order they were added in the
                                // preamble, dividers included.
                                for (int i = 0; i < commandList.Count; i++)
                                {

#line default
#line hidden
#nullable disable
#nullable restore
#line 212 "/Views/SD/Ticket/Detail/_DiaryDetailHeader.cshtml"
                               Write(Html.Raw(commandList[i]));

#line default
#line hidden
#nullable disable
#nullable restore
#line 213 "/Views/SD/Ticket/Detail/_DiaryDetailHeader.cshtml"
                                }

#line default
#line hidden
#nullable disable
            WriteLiteral("                            </fluent-menu-list>\r\n                        </fluent-menu>\r\n");
#nullable restore
#line 216 "/Views/SD/Ticket/Detail/_DiaryDetailHeader.cshtml"
                    }

#line default
#line hidden
#nullable disable
#nullable restore
#line 217 "/Views/SD/Ticket/Detail/_DiaryDetailHeader.cshtml"

#line default
#line hidden
#nullable disable
            WriteLiteral("            </div>\r\n        </div>\r\n        <div class=\"act-diary__detail__header__row act-diary__detail__header__row-second\">\r\n");
#nullable restore
#line 220 "/Views/SD/Ticket/Detail/_DiaryDetailHeader.cshtml"
             // A sender person id selects the portrait partial; without one, a bot avatar is shown
             // instead.
             if (act.liActFromPersonId != null)
            {

#line default
#line hidden
#nullable disable
            WriteLiteral("                ");
            __tagHelperExecutionContext = __tagHelperScopeManager.Begin("partial", global::Microsoft.AspNetCore.Razor.TagHelpers.TagMode.SelfClosing, "a07e39667e3d9b24434bd416e60ecdb7a48c7194902c81db5c437fdb792c0f6426412", async() => {
            }
            );
            __Microsoft_AspNetCore_Mvc_TagHelpers_PartialTagHelper = CreateTagHelper<global::Microsoft.AspNetCore.Mvc.TagHelpers.PartialTagHelper>();
            __tagHelperExecutionContext.Add(__Microsoft_AspNetCore_Mvc_TagHelpers_PartialTagHelper);
            // The partial's view name comes from a static attribute, and it has no child content,
            // only the model set below.
            __Microsoft_AspNetCore_Mvc_TagHelpers_PartialTagHelper.Name = (string)__tagHelperAttribute_1.Value;
            __tagHelperExecutionContext.AddTagHelperAttribute(__tagHelperAttribute_1);
#nullable restore
#line 222 "/Views/SD/Ticket/Detail/_DiaryDetailHeader.cshtml"
            // The portrait uses the sender name, a hasPortrait flag that is true only for a
            // non-empty PersonPortraitHash, the sender person id and the small size; opensDetail
            // is true, and the act id and directory object id are passed along.
            __Microsoft_AspNetCore_Mvc_TagHelpers_PartialTagHelper.Model = new PortraitModel(act.sActFrom, !string.IsNullOrEmpty(act.PersonPortraitHash), act.liActFromPersonId, Mimerex.WebApp.Models.Common.PortraitModel.PortraitSizeEnum.Small, actId: act.iActId, userAzureObjectId: act.AzureAdObjectId, opensDetail: true);

#line default
#line hidden
#nullable disable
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
#line 223 "/Views/SD/Ticket/Detail/_DiaryDetailHeader.cshtml"
            }
            else
            {

#line default
#line hidden
#nullable disable
            WriteLiteral(@"                <fluent-avatar size=""40"" class=""act-diary__detail__header__system-avatar"">
                    <div class=""icon-ic_fluent_bot_20_regular""></div>
                </fluent-avatar>
");
#nullable restore
#line 227 "/Views/SD/Ticket/Detail/_DiaryDetailHeader.cshtml"
            }

#line default
#line hidden
#nullable disable
            WriteLiteral("            <div class=\"act-diary__detail__header__column\">\r\n                <div class=\"act-diary__detail__header__sender\">\r\n                    ");
            __tagHelperExecutionContext = __tagHelperScopeManager.Begin("mimerex-text", global::Microsoft.AspNetCore.Razor.TagHelpers.TagMode.StartTagAndEndTag, "a07e39667e3d9b24434bd416e60ecdb7a48c7194902c81db5c437fdb792c0f6429520", async() => {
                WriteLiteral("\r\n                        ");
#nullable restore
#line 230 "/Views/SD/Ticket/Detail/_DiaryDetailHeader.cshtml"
                    // Shows sActFrom, or sActFromEmail when the name is null or empty; Write
                    // encodes either.
                    Write(!string.IsNullOrEmpty(act.sActFrom) ? act.sActFrom : act.sActFromEmail);

#line default
#line hidden
#nullable disable
                WriteLiteral("\r\n                    ");
            }
            );
            __Mimerex_WebApp_TagHelpers_Text = CreateTagHelper<global::Mimerex.WebApp.TagHelpers.Text>();
            __tagHelperExecutionContext.Add(__Mimerex_WebApp_TagHelpers_Text);
            __Mimerex_WebApp_TagHelpers_Text.Intent = global::Mimerex.WebApp.TagHelpers.TextIntent.title;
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
            WriteLiteral("\r\n                </div>\r\n");
#nullable restore
#line 233 "/Views/SD/Ticket/Detail/_DiaryDetailHeader.cshtml"
                 // The To block appears when at least one recipient has ShouldDisplay set, but the
                 // loop then writes every entry of to, including those without it.
                 if (to.Any(m => m.ShouldDisplay))
                {

#line default
#line hidden
#nullable disable
            WriteLiteral("                    ");
            __tagHelperExecutionContext = __tagHelperScopeManager.Begin("mimerex-text", global::Microsoft.AspNetCore.Razor.TagHelpers.TagMode.StartTagAndEndTag, "a07e39667e3d9b24434bd416e60ecdb7a48c7194902c81db5c437fdb792c0f6432034", async() => {
                WriteLiteral("\r\n                        <span>");
#nullable restore
#line 235 "/Views/SD/Ticket/Detail/_DiaryDetailHeader.cshtml"
                         Write(Localization.ToColon);

#line default
#line hidden
#nullable disable
                WriteLiteral("</span>\r\n                        <mimerex-overflow-list truncate>\r\n");
#nullable restore
#line 237 "/Views/SD/Ticket/Detail/_DiaryDetailHeader.cshtml"
                             for (int i = 0; i < to.Count; i++)
                            {

#line default
#line hidden
#nullable disable
                WriteLiteral("                                <span>");
#nullable restore
#line 239 "/Views/SD/Ticket/Detail/_DiaryDetailHeader.cshtml"
                                 // Each recipient string goes through StringLib.HtmlEncode2 with
                                 // true and is then written with Html.Raw, so Razor does not
                                 // encode it a second time.
                                 Write(Html.Raw(StringLib.HtmlEncode2(to[i].ToString(), true)));

#line default
#line hidden
#nullable disable
#nullable restore
#line 239 "/Views/SD/Ticket/Detail/_DiaryDetailHeader.cshtml"
                                                                                      // A semicolon follows every entry but the last:
                                                                                      // recipients a, b and c give the spans a;, b; and c.
                                                                                      Write(i < to.Count - 1 ? ";" : "");

#line default
#line hidden
#nullable disable
                WriteLiteral("</span>\r\n");
#nullable restore
#line 240 "/Views/SD/Ticket/Detail/_DiaryDetailHeader.cshtml"
                            }

#line default
#line hidden
#nullable disable
                WriteLiteral("                        </mimerex-overflow-list>\r\n                    ");
            }
            );
            __Mimerex_WebApp_TagHelpers_Text = CreateTagHelper<global::Mimerex.WebApp.TagHelpers.Text>();
            __tagHelperExecutionContext.Add(__Mimerex_WebApp_TagHelpers_Text);
            __Mimerex_WebApp_TagHelpers_Text.Intent = global::Mimerex.WebApp.TagHelpers.TextIntent.small;
            __tagHelperExecutionContext.AddTagHelperAttribute("intent", __Mimerex_WebApp_TagHelpers_Text.Intent, global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
            // To and Cc share the small intent and the same static class attribute, so both lines
            // are styled alike.
            __Mimerex_WebApp_TagHelpers_Text.Class = (string)__tagHelperAttribute_3.Value;
            __tagHelperExecutionContext.AddTagHelperAttribute(__tagHelperAttribute_3);
            await __tagHelperRunner.RunAsync(__tagHelperExecutionContext);
            if (!__tagHelperExecutionContext.Output.IsContentModified)
            {
                await __tagHelperExecutionContext.SetOutputContentAsync();
            }
            Write(__tagHelperExecutionContext.Output);
            __tagHelperExecutionContext = __tagHelperScopeManager.End();
            WriteLiteral("\r\n");
#nullable restore
#line 244 "/Views/SD/Ticket/Detail/_DiaryDetailHeader.cshtml"
                }

#line default
#line hidden
#nullable disable
#nullable restore
#line 245 "/Views/SD/Ticket/Detail/_DiaryDetailHeader.cshtml"
                 // Keyed on the raw sActCc text, not on cc.Count, so a Cc value that parses to no
                 // entries still renders the label with an empty list.
                 if (!string.IsNullOrEmpty(act.sActCc))
                {

#line default
#line hidden
#nullable disable
            WriteLiteral("                    ");
            __tagHelperExecutionContext = __tagHelperScopeManager.Begin("mimerex-text", global::Microsoft.AspNetCore.Razor.TagHelpers.TagMode.StartTagAndEndTag, "a07e39667e3d9b24434bd416e60ecdb7a48c7194902c81db5c437fdb792c0f6435634", async() => {
                WriteLiteral("\r\n                        <span>");
#nullable restore
#line 247 "/Views/SD/Ticket/Detail/_DiaryDetailHeader.cshtml"
                         Write(Localization.CopyColon);

#line default
#line hidden
#nullable disable
                WriteLiteral("</span>\r\n                        <mimerex-overflow-list truncate>\r\n");
#nullable restore
#line 249 "/Views/SD/Ticket/Detail/_DiaryDetailHeader.cshtml"
                             for (int i = 0; i < cc.Count; i++)
                            {

#line default
#line hidden
#nullable disable
                WriteLiteral("                                <span>");
#nullable restore
#line 251 "/Views/SD/Ticket/Detail/_DiaryDetailHeader.cshtml"
                                 Write(Html.Raw(StringLib.HtmlEncode2(cc[i].ToString(), true)));

#line default
#line hidden
#nullable disable
#nullable restore
#line 251 "/Views/SD/Ticket/Detail/_DiaryDetailHeader.cshtml"
                                                                                      Write(i < cc.Count - 1 ? ";" : "");

#line default
#line hidden
#nullable disable
                WriteLiteral("</span>\r\n");
#nullable restore
#line 252 "/Views/SD/Ticket/Detail/_DiaryDetailHeader.cshtml"
                            }

#line default
#line hidden
#nullable disable
                WriteLiteral("                        </mimerex-overflow-list>\r\n                    ");
            }
            );
            __Mimerex_WebApp_TagHelpers_Text = CreateTagHelper<global::Mimerex.WebApp.TagHelpers.Text>();
            __tagHelperExecutionContext.Add(__Mimerex_WebApp_TagHelpers_Text);
            __Mimerex_WebApp_TagHelpers_Text.Intent = global::Mimerex.WebApp.TagHelpers.TextIntent.small;
            __tagHelperExecutionContext.AddTagHelperAttribute("intent", __Mimerex_WebApp_TagHelpers_Text.Intent, global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
            __Mimerex_WebApp_TagHelpers_Text.Class = (string)__tagHelperAttribute_3.Value;
            __tagHelperExecutionContext.AddTagHelperAttribute(__tagHelperAttribute_3);
            await __tagHelperRunner.RunAsync(__tagHelperExecutionContext);
            if (!__tagHelperExecutionContext.Output.IsContentModified)
            {
                await __tagHelperExecutionContext.SetOutputContentAsync();
            }
            Write(__tagHelperExecutionContext.Output);
            __tagHelperExecutionContext = __tagHelperScopeManager.End();
            WriteLiteral("\r\n");
#nullable restore
#line 256 "/Views/SD/Ticket/Detail/_DiaryDetailHeader.cshtml"
                }

#line default
#line hidden
#nullable disable
            WriteLiteral("            </div>\r\n\r\n            <div class=\"act-diary__detail__header__row\">\r\n                <div class=\"act-diary__detail__header__icon\">");
#nullable restore
#line 259 "/Views/SD/Ticket/Detail/_DiaryDetailHeader.cshtml"
                                                        // The kind icon comes from the ActIcon display
                                                        // template applied to liActKindId.
                                                        Write(Html.DisplayFor(x => liActKindId, "ActIcon"));

#line default
#line hidden
#nullable disable
            WriteLiteral("</div>\r\n                <mimerex-date-display class=\"act-diary__detail__header__date\"");
            BeginWriteAttribute("datetime", " datetime=\"", 13146, "\"", 13194, 1);
#nullable restore
#line 260 "/Views/SD/Ticket/Detail/_DiaryDetailHeader.cshtml"
// dAct is cast to DateTime, so a null value throws here; the s format gives a sortable
// yyyy-MM-ddTHH:mm:ss value, which the date display element shows in datetime mode.
WriteAttributeValue("", 13157, ((DateTime)act.dAct).ToString("s"), 13157, 37, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral(" mode=\"datetime\"></mimerex-date-display>\r\n            </div>\r\n        </div>\r\n");
#nullable restore
#line 263 "/Views/SD/Ticket/Detail/_DiaryDetailHeader.cshtml"
         // Count() enumerates the sequence once for the check and the foreach enumerates it again;
         // a null or empty list skips the divider and the attachment row.
         if (attachments != null && attachments.Count() > 0)
        {

#line default
#line hidden
#nullable disable
            WriteLiteral(@"            <fluent-divider appearance=""subtle""></fluent-divider>
            <div class=""act-diary__detail__header__attachments"">
                <div");
            BeginWriteAttribute("class", " class=\"", 13497, "\"", 13561, 3);
            WriteAttributeValue("", 13505, "attachment-icon", 13505, 15, true);
            WriteAttributeValue(" ", 13520, "icon-ic_fluent_", 13521, 16, true);
            WriteAttributeValue("", 13536, "attach_20_regular", 13536, 25, false);
            EndWriteAttribute();
            BeginWriteAttribute("title", " title=\"", 13562, "\"", 13595, 1);
#nullable restore
#line 267 "/Views/SD/Ticket/Detail/_DiaryDetailHeader.cshtml"
WriteAttributeValue("", 13570, Localization.Attachments, 13570, 25, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral("></div>\r\n                <mimerex-overflow-list truncate>\r\n");
#nullable restore
#line 269 "/Views/SD/Ticket/Detail/_DiaryDetailHeader.cshtml"
                     foreach (var doc in attachments)
                    {

#line default
#line hidden
#nullable disable
#nullable restore
#line 271 "/Views/SD/Ticket/Detail/_DiaryDetailHeader.cshtml"
                   // Each document is rendered by the DocumentLink display template, which
                   // receives openInNewWindow as a single space and shouldBlock as true through
                   // additional view data.
                   Write(Html.DisplayFor(x => doc, "DocumentLink", new { openInNewWindow = " ", shouldBlock = true }));

#line default
#line hidden
#nullable disable
#nullable restore
#line 272 "/Views/SD/Ticket/Detail/_DiaryDetailHeader.cshtml"
                    }

#line default
#line hidden
#nullable disable
            WriteLiteral("                </mimerex-overflow-list>\r\n            </div>\r\n");
#nullable restore
#line 275 "/Views/SD/Ticket/Detail/_DiaryDetailHeader.cshtml"
        }

#line default
#line hidden
#nullable disable
            // Closes the content div and the root header div opened at the start.
            WriteLiteral("    </div>\r\n</div>\r\n");
        }
        #pragma warning restore 1998
    }
}
#pragma warning restore 1591
