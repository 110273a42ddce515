/*
 * Renders one page of a ticket's activity log as HTML by walking Model.Log in order and sending
 * each entry to a partial view. Runs of consecutive notification entries are wrapped between a
 * group-start partial and a group-end partial, with each entry in the run drawn by a
 * notification-item partial. Every other entry goes to the normal-item partial, along with viewer
 * permission flags that are computed once before the loop. The loop carries id, groups, inGroup
 * and lastActKindId from one entry to the next, so entries must be processed strictly in sequence.
 */
#pragma warning disable 1591

[assembly: global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemAttribute(typeof(AspNetCoreGeneratedDocument.Views_Ticket__TicketLogList), @"mvc.1.0.view", @"/Views/Ticket/_TicketLogList.cshtml")]
namespace AspNetCoreGeneratedDocument
{
    using System;
    using System.Linq;
    using System.Threading.Tasks;
    using Microsoft.AspNetCore.Mvc;
    using Microsoft.AspNetCore.Mvc.ModelBinding;
    using Microsoft.AspNetCore.Mvc.Razor;
    using Microsoft.AspNetCore.Mvc.Razor.Internal;
    using Microsoft.AspNetCore.Mvc.Rendering;
    using Microsoft.AspNetCore.Mvc.ViewFeatures;
    using Mimerex.WebApp.Infrastructure;
    using Mimerex.WebApp.Models;
    using Mimerex.WebApp.Models.Database;
    using Mimerex.WebApp.Resources;

    [global::Microsoft.AspNetCore.Razor.Hosting.RazorSourceChecksumAttribute(@"Sha256", @"5b6260d261f9f8c703ca068cd6e2d5df4f249e46a1884f015dd3b5721443ec39", @"/Views/Ticket/_TicketLogList.cshtml")]
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorSourceChecksumAttribute(@"Sha256", @"3c46c3baf2c536c263d1ec031a7f299845bdb0884230357533b772cc2c138e03", @"/Views/_ViewImports.cshtml")]
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemMetadataAttribute("Identifier", "/Views/Ticket/_TicketLogList.cshtml")]
    [global::System.Runtime.CompilerServices.CreateNewOnMetadataUpdate]
    internal sealed class Views_Ticket__TicketLogList : RazorPage<TicketLogModel>
    {
        /// <summary>
        /// Kind id that marks a log entry as a notification; consecutive entries of this kind are
        /// drawn as one group.
        /// </summary>
        private const int NotificationActKindId = 11;

        private const string NotificationGroupStartView = "~/Views/Ticket/_LogNotificationGroupStart.cshtml";
        private const string NotificationItemView = "~/Views/Ticket/_LogNotificationItem.cshtml";
        private const string NotificationGroupEndView = "~/Views/Ticket/_LogNotificationGroupEnd.cshtml";
        private const string NormalItemView = "~/Views/Ticket/_LogNormalItem.cshtml";

        [RazorInject]
        public IModelExpressionProvider ModelExpressionProvider { get; private set; }

        [RazorInject]
        public IUrlHelper Url { get; private set; }

        [RazorInject]
        public IViewComponentHelper Component { get; private set; }

        [RazorInject]
        public IJsonHelper Json { get; private set; }

        [RazorInject]
        public IHtmlHelper<TicketLogModel> Html { get; private set; }

        public override async Task ExecuteAsync()
        {
            WriteLiteral("\r\n");
            // id starts at Model.Start and rises by one per entry, so a page with Start 40 hands
            // its partials 40, 41, 42 and so on.
            int id = Model.Start;
            // groups is incremented before it is first read, so the first notification run reads
            // NotificationGroupInfo[1], the second [2], and so on.
            int groups = 0;
            // Starting at 1 rather than 11 makes a leading notification count as a kind change, so
            // it opens a group, while a leading normal entry emits no group end.
            int lastActKindId = 1;
            // Position of the current entry within its notification run, reset to 0 when a run
            // opens and incremented before use, so the first item is 1.
            int inGroup = 0;
            tPerson person = PersonPrincipal.CurrentPerson;
            // Unlike hasNonRequesterRole below, this check passes no section, leaves out
            // SectionReader and passes false as the last argument.
            bool sectionTeamRole = person.HaveTicketRole(Model.Ticket.iHdTicketId, null,
                tPerson.TicketRoles.SectionSolver | tPerson.TicketRoles.SectionOperator | tPerson.TicketRoles.SectionManager
                | tPerson.TicketRoles.TicketSolver | tPerson.TicketRoles.TicketApprovalAuthority
                | tPerson.TicketRoles.SectionExceptionalSolver | tPerson.TicketRoles.TicketSolverGroupMember, false);
            bool hasNonRequesterRole = person.HaveTicketRole(Model.Ticket.iHdTicketId, Model.Ticket.liHdTicketHdSectionId,
                tPerson.TicketRoles.SectionSolver | tPerson.TicketRoles.SectionOperator | tPerson.TicketRoles.SectionManager
                | tPerson.TicketRoles.SectionReader | tPerson.TicketRoles.TicketSolver | tPerson.TicketRoles.TicketApprovalAuthority
                | tPerson.TicketRoles.SectionExceptionalSolver | tPerson.TicketRoles.TicketSolverGroupMember, true);
            bool onlyAnyRequesterRole = person.IsOnlyTicketAnyRequesterRole(Model.Ticket.iHdTicketId);
            bool canWriteWorkCostHours = person.HaveGlobalRoles(tPerson.GlobalRoles.WorkTime, true);
            bool canViewNoChargeCost = person.CanViewNoChargeCost(Model.Ticket.iHdTicketId);
            // Counts the whole page, not just normal entries, and the same value is passed to
            // every normal item.
            int countAct = Model.Log.Count();
            // A Model.Next of -1 means there is no further page.
            bool logHaveNextPage = Model.Next != -1;
            // Falls back to false when ViewBag has no IsGuestMode value.
            bool isGuestMode = ViewBag.IsGuestMode ?? false;

            // Model.Next is written into the data attribute as is, including -1 when there is no
            // next page.
            WriteLiteral("<div class=\"next-info\" data-page-next=\"");
            Write(Model.Next);
            WriteLiteral("\" ></div>\r\n\r\n");
            // An empty log shows one message, worded for search or for the current mode, and the
            // loop below then writes nothing.
            if (Model.Log.Count() == 0)
            {
                WriteLiteral("    <div class=\"detail-no-content\">");
                Write(Model.IsSearch ? Localization.NoResultsFound : Localization.NoEventsInThisMode);
                WriteLiteral("</div>\r\n");
            }
            WriteLiteral("\r\n");

            foreach (dynamic act in Model.Log)
            {
                if (act.liActKindId == NotificationActKindId)
                {
                    // A switch from any other kind to a notification opens a new group, passing
                    // that group's info as the model of the start partial.
                    if (lastActKindId != NotificationActKindId)
                    {
                        groups++;
                        WriteLiteral("            ");
                        // A fresh ViewDataDictionary means the partial sees only the keys set
                        // here.
                        var groupViewData = new ViewDataDictionary(new EmptyModelMetadataProvider(), new ModelStateDictionary())
                        {
                            { "id", id },
                            { "IsGuestMode", isGuestMode }
                        };
                        Write(await Html.PartialAsync(NotificationGroupStartView, Model.NotificationGroupInfo[groups], groupViewData));
                        WriteLiteral("\r\n");
                        inGroup = 0;
                    }
                    inGroup++;
                    WriteLiteral("        ");
                    var itemViewData = new ViewDataDictionary(new EmptyModelMetadataProvider(), new ModelStateDictionary());
                    itemViewData.Add("data", act);
                    itemViewData.Add("id", id);
                    // The item is marked last when its position equals the group's Count, so a
                    // Count of 3 marks the third item; this holds only if the group info matches
                    // the real run length.
                    itemViewData.Add("lastInGroup", Model.NotificationGroupInfo[groups].Count == inGroup);
                    itemViewData.Add("firstInGroup", inGroup == 1);
                    itemViewData.Add("IsGuestMode", isGuestMode);
                    Write(await Html.PartialAsync(NotificationItemView, itemViewData));
                    WriteLiteral("\r\n");
                }
                else
                {
                    // Leaving a notification run closes the group before the normal entry is
                    // drawn.
                    if (lastActKindId == NotificationActKindId)
                    {
                        WriteLiteral("            ");
                        Write(await Html.PartialAsync(NotificationGroupEndView));
                        WriteLiteral("\r\n");
                    }
                    WriteLiteral("        ");
                    var normalViewData = new ViewDataDictionary(new EmptyModelMetadataProvider(), new ModelStateDictionary());
                    normalViewData.Add("data", act);
                    normalViewData.Add("id", id);
                    normalViewData.Add("sectionTeamRole", sectionTeamRole);
                    normalViewData.Add("hasNonRequesterRole", hasNonRequesterRole);
                    normalViewData.Add("onlyAnyRequesterRole", onlyAnyRequesterRole);
                    normalViewData.Add("canWriteWorkCostHours", canWriteWorkCostHours);
                    normalViewData.Add("canViewNoChargeCost", canViewNoChargeCost);
                    normalViewData.Add("countAct", countAct);
                    normalViewData.Add("logHaveNextPage", logHaveNextPage);
                    normalViewData.Add("darkMode", Model.DarkMode);
                    normalViewData.Add("IsGuestMode", isGuestMode);
                    Write(await Html.PartialAsync(NormalItemView, normalViewData));
                    WriteLiteral("\r\n");
                }
                // The cast is needed because act is dynamic; the kind is kept so the next entry
                // can detect a run opening or closing.
                lastActKindId = (int)act.liActKindId;
                id++;
            }

            WriteLiteral("\r\n");
            // A notification run that reaches the end of the page is closed here, so every opened
            // group gets an end partial.
            if (lastActKindId == NotificationActKindId)
            {
                WriteLiteral("    ");
                Write(await Html.PartialAsync(NotificationGroupEndView));
                WriteLiteral("\r\n");
            }
            WriteLiteral("    ");
        }
    }
}
#pragma warning restore 1591
