#pragma warning disable 1591

using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Mimerex.API.AI.Model;
using Mimerex.Global;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Models.SD.Ticket.Detail;
using Mimerex.WebApp.Resources;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Razor;
using Microsoft.AspNetCore.Mvc.Razor.Internal;
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.AspNetCore.Mvc.ViewFeatures;
using Microsoft.AspNetCore.Razor.Hosting;

[assembly: global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemAttribute(typeof(AspNetCoreGeneratedDocument.Views_SD_Ticket_Detail__Assistant), @"mvc.1.0.view", @"/Views/SD/Ticket/Detail/_Assistant.cshtml")]
namespace AspNetCoreGeneratedDocument
{
    [RazorSourceChecksum("Sha256", "cd17fcf0fb1ce8d5f6107fa9018bb4298b900ddcb7bbd0fd1f80b52db19d84bd", "/Views/SD/Ticket/Detail/_Assistant.cshtml")]
    [RazorSourceChecksum("Sha256", "3c46c3baf2c536c263d1ec031a7f299845bdb0884230357533b772cc2c138e03", "/Views/_ViewImports.cshtml")]
    [RazorCompiledItemMetadata("Identifier", "/Views/SD/Ticket/Detail/_Assistant.cshtml")]
    internal sealed class Views_SD_Ticket_Detail__Assistant : RazorPage<TicketAssistantTabModel>
    {
        private const string TicketTileView = "~/Views/Shared/Tiles/_TicketTile.cshtml";
        private const string BaseTileView = "~/Views/Shared/Tiles/_BaseTile.cshtml";

        [RazorInject]
        public IModelExpressionProvider ModelExpressionProvider { get; private set; }

        [RazorInject]
        public IUrlHelper Url { get; private set; }

        [RazorInject]
        public IViewComponentHelper Component { get; private set; }

        [RazorInject]
        public IJsonHelper Json { get; private set; }

        [RazorInject]
        public IHtmlHelper<TicketAssistantTabModel> Html { get; private set; }

        public override async Task ExecuteAsync()
        {
            WriteLiteral("\r\n");
            WriteLiteral("\r\n");

            AssistantTicketTabModel data = Model.Data;
            EntityInfo ticketInfo = data.EntityInfo;

            string layout = string.Empty;
            int activeStandardSectionsCount = new[] { ticketInfo.ShowSummary, ticketInfo.RecommendServicesForTickets, ticketInfo.FindSimilarTickets }.Count(condition => condition);

            if (!ticketInfo.DetectMajorIncident && !ticketInfo.FindTicketsSolution && !ticketInfo.ShowSolutionProposal)
                layout = "ai-assistant__layout__wrapper__one-column";
            else if (!ticketInfo.DetectMajorIncident)
                layout = "ai-assistant__layout__wrapper__without-major-incident";
            else if (!ticketInfo.FindTicketsSolution && !ticketInfo.ShowSolutionProposal)
                layout = "ai-assistant__layout__wrapper__without-solution";
            else if (activeStandardSectionsCount == 0)
                layout = "ai-assistant__layout__wrapper__without-first-column";
            else
                layout = "ai-assistant__layout__wrapper__everything";

            if (activeStandardSectionsCount < 3)
                layout = $"{layout} ai-assistant__layout__wrapper__rows__1";
            else
                layout = $"{layout} ai-assistant__layout__wrapper__rows__auto";

            WriteLiteral("\r\n<div class=\"ai-assistant__layout__wrapper ");
            Write(layout);
            WriteLiteral("\">\r\n");

            if (ticketInfo.ShowSummary)
            {
                WriteLiteral("        <div class=\"ai-assistant__summary\">\r\n");
                await WriteAssistantBlock("summary");
                WriteLiteral("        </div>\r\n");
            }

            if (ticketInfo.RecommendServicesForTickets)
            {
                WriteLiteral("        <div class=\"ai-assistant__service\">\r\n");
                await WriteAssistantBlock("services");
                WriteLiteral("        </div>\r\n");
            }

            if (ticketInfo.DetectMajorIncident)
            {
                WriteLiteral("        <div class=\"ai-assistant__major-incident\">\r\n");
                await WriteAssistantBlock("majorIncident");
                WriteLiteral("        </div>\r\n");
            }

            if (ticketInfo.FindSimilarTickets)
            {
                WriteLiteral("        <div class=\"ai-assistant__similar-ticket\">\r\n");
                await WriteAssistantBlock("tickets");
                WriteLiteral("        </div>\r\n");
            }

            if (ticketInfo.FindTicketsSolution || ticketInfo.ShowSolutionProposal)
            {
                WriteLiteral("        <div class=\"ai-assistant__solution\">\r\n");
                await WriteAssistantBlock("solution");
                WriteLiteral("        </div>\r\n");
            }

            WriteLiteral("</div>\r\n\r\n\r\n\r\n");
            WriteLiteral(
                "\r\n<script language=\"javascript\">\r\n" +
                "    var originalWindowWidth = $('.item-detail__detail__body').width();\r\n" +
                "    var init = true;\r\n" +
                "\r\n" +
                "    $(window).resize(function () {\r\n" +
                "        const THRESHOLD = 1470;\r\n" +
                "        var newWindowWidth = $('.item-detail__detail__body').width();\r\n" +
                "\r\n" +
                "        if ((originalWindowWidth <= THRESHOLD && newWindowWidth > THRESHOLD) || (originalWindowWidth > THRESHOLD && newWindowWidth <= THRESHOLD) || init) {\r\n" +
                "            if (newWindowWidth > THRESHOLD) {\r\n" +
                "                $('.ai-assistant__layout__wrapper').removeClass('ai-assistant__layout__responsive');\r\n" +
                "                $('.collapsable-trigger').off('click.section.toggle')\r\n" +
                "                $(\".ai-assistant__tile-header\").removeClass(\"collapsable-trigger\");\r\n" +
                "                $(\".collapsable-content\").show();\r\n" +
                "            } else {\r\n" +
                "                $('.ai-assistant__layout__wrapper').addClass('ai-assistant__layout__responsive');\r\n" +
                "                $(\".ai-assistant__tile-header\").addClass(\"collapsable-trigger\");\r\n" +
                "                initComponents('.modal', false);\r\n" +
                "\r\n" +
                "                if (init) {\r\n" +
                "                    $(\".collapsable-content:not(:first)\").hide();\r\n" +
                "                }\r\n" +
                "            }\r\n" +
                "\r\n" +
                "            init = false;\r\n" +
                "        }\r\n" +
                "\r\n" +
                "        originalWindowWidth = newWindowWidth;\r\n" +
                "\r\n" +
                "    }).trigger('resize');\r\n" +
                "</script>\r\n");
        }

        private async Task WriteAssistantBlock(string type)
        {
            string icon = string.Empty;
            string name = string.Empty;
            string similarityCount = string.Empty;
            bool critical = false;

            switch (type)
            {
                case "summary":
                    icon = "sparkle_20_filled";
                    name = Localization.Summary;
                    break;

                case "majorIncident":
                    icon = "error_circle_20_regular";
                    name = Localization.MajorIncidenScore;
                    similarityCount = $"{Model.Data.MajorIncident.Score:0}%";
                    critical = Model.Data.MajorIncident.Score >= 85;
                    break;

                case "tickets":
                    icon = "slide_multiple_20_regular";
                    name = Localization.SimilarTickets;
                    similarityCount = FormatCount(Model.Data.SimilarTickets.Count);
                    break;

                case "solution":
                    icon = "lightbulb_20_regular";
                    name = Localization.PossibleSolutions;
                    similarityCount = GetSolutionCount();
                    break;

                case "services":
                    icon = "grid_20_regular";
                    name = Localization.PreferableServices;
                    similarityCount = FormatCount(Model.Data.SimilarServices.Where(x => x.Id != Model.Data.EntityInfo.SectionId).ToList().Count);
                    break;
            }

            WriteLiteral("        <div class=\"entity-block ai-assistant__layout__block collapsable-wrapper\">\r\n");
            WriteTileHeader(icon, name, similarityCount, critical);
            WriteLiteral("\r\n            <div class=\"entity-block__body tile-list ai-assistant__layout__block__content collapsable-content\">\r\n");

            switch (type)
            {
                case "summary":
                    Write(Html.Raw(Model.Data.EntityInfo.Summary));

                    if (string.IsNullOrEmpty(Model.Data.EntityInfo.Summary)) { WriteError(); }
                    break;

                case "majorIncident":
                    MajorIncidentModel majorIncidentInfo = Model.Data.MajorIncident;
                    var incidentSimilarity = majorIncidentInfo.SimilarIncidents.FirstOrDefault();

                    if (incidentSimilarity != null)
                    {
                        WriteSubsection(Localization.IncidentIsSimilarToMajorIncident);
                        await WriteTiles(new List<SimilarEntity> { incidentSimilarity }, 1);
                    }

                    if (majorIncidentInfo.CriticalServiceSection != null || majorIncidentInfo.CriticalServiceNodes.Count > 0)
                    {
                        WriteSubsection(Localization.IncidentRelatesToCriticalServices);

                        if (majorIncidentInfo.CriticalServiceSection != null)
                        { await WriteTiles(new List<SimilarEntity> { majorIncidentInfo.CriticalServiceSection }, 1); }

                        await WriteTiles(Model.Data.MajorIncident.CriticalServiceNodes, 5);
                    }

                    if (majorIncidentInfo.RecentIncidents.Count > 0)
                    {
                        WriteSubsection(string.Format(Localization.ThereWereSimilarIncidentsInTheLastHours, majorIncidentInfo.RecentIncidents.Count, majorIncidentInfo.RecentIncidentHours));
                        await WriteTiles(Model.Data.MajorIncident.RecentIncidents, 5);
                    }

                    if (majorIncidentInfo.RecentChanges.Count > 0)
                    {
                        WriteSubsection(Localization.ThereAreChangesOnTheRelatedAssets);
                        await WriteTiles(majorIncidentInfo.RecentChanges, 5);
                    }

                    if (majorIncidentInfo.BadHealthServices.Count > 0)
                    {
                        WriteSubsection(Localization.ThereAreAssetsWithBadHealth);
                        await WriteTiles(majorIncidentInfo.BadHealthServices, 5);
                    }

                    if (majorIncidentInfo.IsError) { WriteError(); }
                    break;

                case "tickets":
                    await WriteTiles(Model.Data.SimilarTickets, 5);

                    if (Model.Data.IsSimilarTicketsError) { WriteError(); }
                    break;

                case "solution":
                    if (Model.Data.SimilarSolutions.Any())
                    {
                        WriteSubsection(Localization.AlreadyResolvedSimilarTickets);
                        await WriteTiles(Model.Data.SimilarSolutions, 5);
                    }

                    if (Model.Data.SimilarKnowledgeArticles.Any())
                    {
                        WriteSubsection(Localization.KnowledgeBaseArticlesRelatedToTheTopic);
                        await WriteTiles(Model.Data.SimilarKnowledgeArticles, 5);
                    }

                    if (Model.Data.EntityInfo.ShowSolutionProposal && !string.IsNullOrEmpty(Model.Data.EntityInfo.SolutionProposal))
                    {
                        WriteLiteral("                            <div class=\"ai-assistant__block__subsection\">\r\n                                ");
                        Write(Localization.OtherSolutionsAIGenerated);
                        WriteLiteral("\r\n                            </div>\r\n                            <p>\r\n                                ");
                        Write(Html.Raw(StringLib.ReplaceNewLinesWithBr(WebUtility.HtmlEncode(Model.Data.EntityInfo.SolutionProposal))));
                        WriteLiteral("\r\n                            </p>\r\n                            <div class=\"ai-assistant__block__ai-generated-note\">\r\n                                ");
                        Write(Localization.AIGeneratedContentMayBeIncorrect);
                        WriteLiteral("\r\n                            </div>\r\n");
                    }

                    if (Model.Data.IsSimilarSolutionsError || Model.Data.IsSimilarKnowledgeArticlesError || (Model.Data.EntityInfo.ShowSolutionProposal && string.IsNullOrEmpty(Model.Data.EntityInfo.SolutionProposal))) { WriteError(); }
                    break;

                case "services":
                    await WriteServiceTiles(Model.Data.SimilarServices, 5);

                    if (Model.Data.IsSimilarServicesError) { WriteError(); }
                    break;
            }

            WriteLiteral("            </div>\r\n        </div>\r\n");
        }

        private void WriteSubsection(string text)
        {
            WriteLiteral("                            <div class=\"ai-assistant__block__subsection\">\r\n                                ");
            Write(text);
            WriteLiteral("\r\n                            </div>\r\n");
        }

        private async Task WritePartial(string viewName, SimilarEntity entity, ViewDataDictionary viewData)
        {
            WriteLiteral("                ");
            Write(await Html.PartialAsync(viewName, entity, viewData));
            WriteLiteral("\r\n");
        }

        private async Task WriteTiles(IEnumerable<SimilarEntity> entities, int maxCount)
        {
            if (entities == null || !entities.Any()) { return; }

            foreach (SimilarEntity entity in entities.Take(maxCount))
            {
                if (entity is TicketTile)
                {
                    await WritePartial(TicketTileView, entity, new ViewDataDictionary(ViewData) { { "targetBlank", true } });
                }
                else if (entity is KnowledgeTile || entity is ObjectTile || entity is ServiceTile)
                {
                    await WritePartial(BaseTileView, entity, new ViewDataDictionary(ViewData) { { "targetBlank", true } });
                }
            }
        }

        private async Task WriteServiceTiles(IEnumerable<SimilarEntity> entities, int maxCount)
        {
            if (entities == null || !entities.Any()) { WriteGraphicalContent("hourglass_half_20_regular", "fabric-icon__grey", Localization.INeedMoreTime, Localization.PleaseComeBackLater); }

            EntityInfo currentTicket = Model.Data.EntityInfo;

            if (entities.Count() == 1 && currentTicket.SectionId == entities.First().Id)
            {
                WriteGraphicalContent("checkmark_circle_20_regular", "fabric-icon__green", Localization.ThisTicketIsCategorizedCorrectly, string.Empty);
            }
            else
            {
                foreach (SimilarEntity entity in entities.Take(maxCount).Where(x => x.Id != currentTicket.SectionId))
                {
                    await WritePartial(BaseTileView, entity, new ViewDataDictionary(ViewData) { { "targetBlank", !Model.NewPage }, { "openPopup", !Model.NewPage }, { "url", Url.DefaultAction("MoveToService", "Ticket", new { id = currentTicket.Id, sectionId = entity.Id }) } });
                }

                SimilarEntity selected = entities.FirstOrDefault(x => x.Id == currentTicket.SectionId);

                if (selected != null)
                {
                    WriteLiteral("                <div class=\"ai-assistant__block__subsection\">\r\n                    ");
                    Write(Localization.CurrentService);
                    WriteLiteral("\r\n                </div>\r\n");
                    await WritePartial(BaseTileView, selected, new ViewDataDictionary(ViewData) { { "disabled", true } });
                }
            }
        }

        private static string FormatCount(int count, int maxCount = 5)
        {
            if (count > maxCount) {
                return maxCount.ToString() + '+';
            }
            else {
                return count.ToString();
            }
        }

        private string GetSolutionCount(int maxCount = 5)
        {
            AssistantTicketTabModel data = Model.Data;

            int similarSolutionCount = data.SimilarSolutions.Count;
            int similarKnoweledgeArticlesCount = data.SimilarKnowledgeArticles.Count;
            string instructionalAI = similarSolutionCount > maxCount || similarKnoweledgeArticlesCount > maxCount ? "+" : string.Empty;

            if (similarSolutionCount > maxCount) { similarSolutionCount = maxCount; }
            if (similarKnoweledgeArticlesCount > maxCount) { similarKnoweledgeArticlesCount = maxCount; }

            int aiSolution = !string.IsNullOrEmpty(data.EntityInfo.SolutionProposal) ? 1 : 0;

            return (similarSolutionCount + similarKnoweledgeArticlesCount + aiSolution).ToString() + instructionalAI;
        }

        private void WriteTileHeader(string icon, string name, string similarityCount, bool critical)
        {
            WriteLiteral("        <div class=\"ai-assistant__tile-header collapsable-trigger\">\r\n            <div class=\"entity-block__heading__icon ai-assistant__layout__block__icon ");
            Write(critical ? "ai-assistant__layout__block__icon__critical" : "");
            WriteLiteral("\">\r\n                <div class=\"icon-ic_fluent_");
            Write(icon);
            WriteLiteral("\"></div>\r\n            </div>\r\n            <div class=\"entity-block__heading ai-assistant__layout__block__heading\">\r\n                <div class=\"entity-block__heading__title ai-assistant__block__title\">\r\n                    ");
            Write(name);
            WriteLiteral("\r\n");
            if (!string.IsNullOrEmpty(similarityCount))
            {
                WriteLiteral("                        <span class=\"ai-assistant__block__similarity-value ai-assistant__block__badge ");
                Write(critical ? "ai-assistant__block__badge__critical" : "");
                WriteLiteral("\">");
                Write(similarityCount);
                WriteLiteral("</span>\r\n");
            }
            WriteLiteral("                </div>\r\n            </div>\r\n        </div>\r\n");
        }

        private void WriteGraphicalContent(string icon, string iconClass, string text, string text2)
        {
            WriteLiteral("        <div class=\"ai-assistant__block__graphical-content__wrapper\">\r\n            <div class=\"ai-assistant__block__graphical-content__icon\">\r\n                <div class=\"icon-ic_fluent_");
            Write(icon);
            WriteLiteral(" ");
            Write(iconClass);
            WriteLiteral("\"></div>\r\n            </div>\r\n            <div class=\"ai-assistant__block__graphical-content__text\">");
            Write(text);
            WriteLiteral("</div>\r\n            <div class=\"ai-assistant__block__graphical-content__text\">");
            Write(text2);
            WriteLiteral("</div>\r\n        </div>\r\n");
        }

        private void WriteError()
        {
            WriteLiteral("        <div class=\"ai-assistant__error\">\r\n            <div class=\"ai-assistant__error__head\">");
            Write(Localization.SomethingIsNotRight);
            WriteLiteral("</div>\r\n            <div><i>");
            Write(Localization.WeApologizeCheckBack);
            WriteLiteral("</i></div>\r\n        </div>\r\n");
        }
    }
}
#pragma warning restore 1591
