/*
 * Holds the search page's state: which of the ticket, diary, person or company grids is active,
 * the search text, and the searched type with its display label. The constructor reads the current
 * route's controller and the searchedType request parameter to choose Type and TypeText. When a
 * module or role is missing, that choice falls back to tickets or objects. SetGrid is called
 * afterwards, once Text is set. It turns the mode string into an enum, builds only that mode's
 * grid with Text as its expression, and loads its state. Grid then returns that instance, and the
 * other grid properties stay null until their mode is chosen.
 */
using Microsoft.AspNetCore.Http;

using Mimerex.WebApp.Models.Tickets;
using Mimerex.WebApp.Models.Grid.Callbacks;
using Mimerex.WebApp.Models.Grid;
using Mimerex.Global;
using Mimerex.WebApp.Models.Database;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Resources;
using Mimerex.WebApp.Models.Companies;
using Mimerex.WebApp.Models.Persons;
using Mimerex.API;
using static Mimerex.WebApp.Models.Knowledge;
using Mimerex.WebApp.Controllers;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;
using static Mimerex.WebApp.Models.Database.tPerson;
using Dapper;
using Mimerex.API.Utils;
using Microsoft.SemanticKernel.Embeddings;
using Microsoft.SemanticKernel;
using Microsoft.SemanticKernel.Connectors.OpenAI;
using Azure;
using Mimerex.WebApp.Resources;

namespace Mimerex.WebApp.Models
{
    public class SearchModel
    {
        public enum SearchMode
        {
            m_Tickets,
            m_Diary,
            m_Persons,
            m_Companies
        }
        /// <summary>
        /// Maps the client's mode string to the enum. An unknown or null string matches no case and
        /// falls back to tickets, so "knowledge" yields m_Tickets.
        /// </summary>
        public SearchMode GetMode(string mode) {
            switch (mode) {
                case "request":
                    return SearchMode.m_Tickets;

                case "diary":
                    return SearchMode.m_Diary;

                case "person":
                    return SearchMode.m_Persons;

                case "company":
                    return SearchMode.m_Companies;

            }
            return SearchMode.m_Tickets;
        }

        /// <summary>
        /// Inverse of GetMode, so GetMode(ModeString) returns Mode for all four enum values.
        /// </summary>
        public string ModeString {
            get {
                switch (this.Mode) {
                    case SearchMode.m_Tickets:
                        return "request";

                    case SearchMode.m_Diary:
                        return "diary";

                    case SearchMode.m_Persons:
                        return "person";

                    case SearchMode.m_Companies:
                        return "company";

                    default:
                        return "request";
                }
            }
        }
        /// <summary>
        /// Get or sets Grid for INSTANCE OF THE CLASS
        /// </summary>
        public SearchTicketsGrid ticketsGrid { get; protected set; }

        public SearchDiaryGrid diaryGrid { get; protected set; }

        public SearchPersonsGrid personsGrid { get; protected set; }

        public SearchCompaniesGrid companiesGrid { get; protected set; }

        /// <summary>
        /// Returns the grid property matching Mode. For a mode whose grid SetGrid has not built
        /// yet, this is null.
        /// </summary>
        public WebGrid Grid {
            get {
                switch (this.Mode) {
                    case SearchMode.m_Tickets:
                        return ticketsGrid;

                    case SearchMode.m_Diary:
                        return this.diaryGrid;

                    case SearchMode.m_Persons:
                        return this.personsGrid;

                    case SearchMode.m_Companies:
                        return this.companiesGrid;

                    default:
                        return ticketsGrid;
                }
            }
        }
        /// <summary>
        /// Сurrent view mode in the instance of the class
        /// </summary>
        public SearchMode Mode { get; protected set; }
        /// <summary>
        /// Search string
        /// </summary>
        public string Text { get; set; }

        public bool FTSEnabled { get; protected set; }
        /// <summary>
        /// Contains searched type for our grid (request, node, knowledge etc)
        /// </summary>
        public string Type { get; set; }
        /// <summary>
        /// This text shows on our webpage(tickets, objects, knowledges etc)
        /// </summary>
        public string TypeText { get; set; }
        /// <summary>
        ///  When we open the search page - we first call constructor, after that we call SetGrid(string mode) method to set a grid.
        /// </summary>
        public SearchModel() {
            Text = null;
            //вытаскиваем контроллер (в 1-м значении ТУРПЛ)
            var accessor = new HttpContextAccessor();
            // Requires a current HTTP request whose route carries a controller value; a missing
            // value would make ToString throw.
            var controller = accessor.HttpContext.Request.RouteValues["controller"].ToString();

            var typeTextPair = SetTypeAndText(controller, accessor.HttpContext.GetParam("searchedType"));
            Type = typeTextPair.Type;
            TypeText = typeTextPair.TypeText;
        }

        /// <summary>
        /// Decides the searched type and its label from the controller that served the page. The
        /// Search controller takes typeParam as given, with null becoming "request". Other
        /// controllers map to their own section's type and fall back to "request" when the matching
        /// module or role is absent. For example, controller "Node" with asset management activated
        /// and an AM role yields ("node", Objects); without them it yields ("request", Tickets).
        /// </summary>
        public (string Type, string TypeText) SetTypeAndText(string controller, string typeParam) {
            string type = "", typeText = "";
            switch (controller) {
                case "Search":
                    // An unrecognized typeParam is kept as Type but gets the Tickets label through
                    // the default branch, so "software" gives ("software", Tickets).
                    type = typeParam ?? "request";
                    switch (typeParam) {
                        case "node":
                            typeText = Resources.Localization.Objects;
                            break;

                        case "company":
                            typeText = Resources.Localization.Organizations;
                            break;

                        case "person":
                            typeText = Resources.Localization.People;
                            break;

                        case "diary":
                            typeText = Resources.Localization.TicketsDiaries;
                            break;

                        case "request":
                        default:
                            typeText = Resources.Localization.Tickets;
                            break;
                    }
                    break;

                case "Diary":
                    // Diary search is offered only when full-text search is enabled for the
                    // current person; otherwise diary pages search tickets.
                    if (PersonPrincipal.CurrentPerson.GetCachedFTSEnabled()) {
                        type = "diary";
                        typeText = Resources.Localization.TicketsDiaries;
                    }
                    else {
                        type = "request";
                        typeText = Resources.Localization.Tickets;
                    }
                    break;

                case "KnowledgeBase":
                case "Knowledge":
                    type = "knowledge";
                    typeText = Resources.Localization.Knowledges;
                    break;
                case "Object":
                case "Node":
                case "Objects":
                case "MyAsset":
                case "LinkDiagram":
                    if (ActivationHelper.IsAmActivated && PersonPrincipal.CurrentPerson.HaveAnyAMRole()) {
                        type = "node";
                        typeText = Resources.Localization.Objects;
                    }
                    else {
                        type = "request";
                        typeText = Resources.Localization.Tickets;
                    }
                    break;

                case "Product":
                case "Software":
                case "SoftwareLicenses":
                case "SoftwareLicense":
                    if (ActivationHelper.IsAmActivated && PersonPrincipal.CurrentPerson.HaveAnyAMRole()) {
                        type = "software";
                        typeText = Resources.Localization.Software;
                    }
                    else {
                        type = "request";
                        typeText = Resources.Localization.Tickets;
                    }
                    break;

                default:
                    // For any other controller, tickets are searched when the service desk module
                    // is activated and the person holds at least one of the listed section or
                    // ticket roles. Otherwise objects are searched.
                    bool canSeeRequests = ActivationHelper.IsSdActivated && PersonPrincipal.CurrentPerson.HaveAnySectionRole(
                            TicketRoles.SectionRequester | TicketRoles.SectionSolver | TicketRoles.SectionOperator | TicketRoles.SectionManager | TicketRoles.SectionReader |
                            TicketRoles.TicketSolver | TicketRoles.TicketApprovalAuthority | TicketRoles.SectionExceptionalSolver | TicketRoles.TicketFollower | TicketRoles.TicketSolverGroupMember
                            );
                    type = canSeeRequests ? "request" : "node"; 
                    typeText = canSeeRequests ? Resources.Localization.Tickets : Resources.Localization.Objects;
                    break;
            }
            return (type, typeText);
        }
        /// <summary>
        /// Creates our grid
        /// </summary>
        /// <param name="mode">This parameter contains a view mode for our grid</param>
        public void SetGrid(string mode) {
            this.SetGrid(this.GetMode(mode));
        }
        /// <summary>
        /// Only the chosen mode's grid is recreated from Text; grids of other modes keep whatever
        /// they held before. Text must be set before this call, or the new grid starts with a null
        /// expression. ShowView is always true here.
        /// </summary>
        public void SetGrid(SearchMode mode) {
            bool ShowView = true;
            this.Mode = mode;
            switch (this.Mode) {
                case SearchMode.m_Tickets:
                    ticketsGrid = new SearchTicketsGrid(this.Text);
                    break;

                case SearchMode.m_Diary:
                    diaryGrid = new SearchDiaryGrid(this.Text);
                    break;

                case SearchMode.m_Persons:
                    personsGrid = new SearchPersonsGrid(this.Text);
                    break;

                case SearchMode.m_Companies:
                    companiesGrid = new SearchCompaniesGrid(this.Text);
                    break;
            }
            // Grid resolves through Mode, which was assigned above, so LoadState and ShowViews act
            // on the grid just created in the switch.
            this.Grid.LoadState();
            this.Grid.ShowViews = ShowView;
        }
    }
}
