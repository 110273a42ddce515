/*
 * Carries one section's display data for suggestion lists, together with whether the signed-in
 * person may change a request's requester there. The constructor stores the values and evaluates
 * that permission once, against the person current at construction time. GetThisSectionModel
 * builds a fixed "this section" entry with a preset color and the empty-service icon.
 */
using Mimerex.API.Utils;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Resources;

namespace Mimerex.WebApp.Models.Database
{
    public class SuggestSectionModel
    {
        public int iHdSectionId { get; private set; }

        public string LocalizedSection { get; private set; }

        public string LocalizedSectionDesc { get; private set; }
        
        public string LocalizedSectionDescriptionHtml { get; private set; }

        public int? TileType { get; private set; }

        public string TileColorHexaString { get; private set; }

        public string Icon { get; private set; }

        public string sHdSectionNewHdTicketUrl { get; private set; }

        public int? TargetHdSectionId { get; private set; }

        public int? DefaultTicketTemplateId { get; private set; }

        public bool RequesterChangeEnabled { get; private set; }

        /// <summary>
        /// The only property settable after construction; it defaults to Result.
        /// </summary>
        public SuggestionRowType RowType { get; set; } = SuggestionRowType.Result;

        public SuggestSectionModel(int id, string name, string desc, string descHtml, int? tileType, string colorHexaString, string icon,
            string newHdTicketUrl, int? TargetSectionId, int? DefaultTemplateId)
        {
            iHdSectionId = id;
            LocalizedSection = name;
            LocalizedSectionDesc = desc;
            LocalizedSectionDescriptionHtml = descHtml;
            TileType = tileType;
            TileColorHexaString = colorHexaString;
            Icon = icon;
            sHdSectionNewHdTicketUrl = newHdTicketUrl;
            TargetHdSectionId = TargetSectionId;
            DefaultTicketTemplateId = DefaultTemplateId;
            // Ids of zero or below short-circuit the check, so no role lookup happens for them;
            // GetThisSectionModel passes its sectionId through, so a positive id there is still
            // checked.
            RequesterChangeEnabled = (iHdSectionId > 0) && CanChangeRequesterValue(iHdSectionId);
        }

        public static SuggestSectionModel GetThisSectionModel(int sectionId)
        {
            int decColor = 11957002;
            // The decimal color is cast to int? so the nullable-int extension converts it into the
            // hex string stored in TileColorHexaString.
            string hexaColor = ((int?)decColor).GetTileColorHexaString();

            return new SuggestSectionModel(
                 sectionId,
                 Localization.ThisSection,
                 null,
                 null,
                 0,
                 hexaColor,
                 UrlHelper.Content("~/img/empty-service.png"),
                 null, // sHdSectionNewHdTicketUrl
                 null,
                 null
            );
        }

        private bool CanChangeRequesterValue(int sectionId)
        {
            // The four section roles are combined into one flag set, so holding any one of them is
            // enough; being a requests reporter for the section also grants the change.
            return PersonPrincipal.CurrentPerson.HaveTicketRole(null, sectionId, tPerson.TicketRoles.SectionSolver | tPerson.TicketRoles.SectionOperator | tPerson.TicketRoles.SectionManager | tPerson.TicketRoles.SectionExceptionalSolver, false) ||
            PersonPrincipal.CurrentPerson.IsSectionRequestsReporter(sectionId);
        }
    }
}
