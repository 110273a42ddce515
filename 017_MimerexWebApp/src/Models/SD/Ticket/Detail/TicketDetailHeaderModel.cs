/*
 * Builds the display values for a ticket detail header from the one TicketDetailsModel given to
 * the constructor, which also sets the partial view path, the header name and the link to the
 * ticket's Index page. Every computed property reads that model on each get, so nothing is cached
 * and each read of a portrait property builds a new PortraitModel. The IsGuestMode flag is shared
 * by all portraits: when set, pictures are hidden and the portrait does not open the person's
 * detail. ShowRequestedForHeaderColumn and ShowSolverGroup decide whether the requested-for and
 * solver-group portraits exist at all.
 */
using Mimerex.WebApp.Models.Common;
using Mimerex.WebApp.Models.Database;
using Mimerex.WebApp.ViewModels.SD.Ticket;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Models.Detail;
using Mimerex.API.Utils;
using Mimerex.API.SD;
using Mimerex.WebApp.Resources;


namespace Mimerex.WebApp.Models.SD.Ticket.Detail
{
    public class TicketDetailHeaderModel : DetailBaseHeaderInfoModel
    {
        public TicketDetailsModel TicketDetails { get; set; }
        /// <summary>
        /// Portrait size for every portrait here except the requester's, which uses it only under
        /// insider preview.
        /// </summary>
        private PortraitModel.PortraitSizeEnum size = PortraitModel.PortraitSizeEnum.Size20;

        /// <summary>
        /// The general copy button is hidden for users with insider preview on.
        /// </summary>
        public override bool ShowGeneralCopyButton => !PersonPrincipal.Current.InsiderPreview;
        public bool IsGuestMode { get; set; }

        /// <summary>
        /// Joins requester name and account with a comma, e.g. name "Name" and account "acct" give
        /// "Name, acct"; with an empty or null account only the name is returned.
        /// </summary>
        public string RequesterWithAccount
        {
            get
            {
                if (!string.IsNullOrEmpty(this.TicketDetails.sUserAccount))
                {
                    return this.TicketDetails.sHdTicketUser + ", " + this.TicketDetails.sUserAccount;
                }
                return this.TicketDetails.sHdTicketUser;
            }
        }

        /// <summary>
        /// Same joining rule as RequesterWithAccount, applied to the person the ticket was
        /// requested for.
        /// </summary>
        public string RequestedForWithAccount
        {
            get
            {
                if (!string.IsNullOrEmpty(this.TicketDetails.RequestedForAccountName))
                {
                    return this.TicketDetails.RequestedForName + ", " + this.TicketDetails.RequestedForAccountName;
                }
                return this.TicketDetails.RequestedForName;
            }
        }

        /// <summary>
        /// Yields null when no solver person id is set, so an unassigned ticket shows no solver;
        /// the account is appended only when the solver has an account record.
        /// </summary>
        public string SolverWithAccount
        {
            get
            {
                var solver = this.TicketDetails.liHdTicketSolverPersonId == null ? null : this.TicketDetails.sHdTicketSolverPerson;
                if (this.TicketDetails.liHdTicketSolverPersonId != null && this.TicketDetails.SolverPerson.Account != null)
                {
                    return solver + ", " + this.TicketDetails.SolverPerson.Account.sAccount;
                }
                return solver;
            }
        }


        public bool ShowSolverGroup
        {
            get
            {
                return this.TicketDetails.SolverGroupRoleId != null;
            }
        }

        public bool ShowRequestedForHeaderColumn
        {
            get
            {
                return this.TicketDetails.IsTicketRequestedForDifferentUser;
            }
        }

        /// <summary>
        /// Users whose only role is a requester get the requester-specific next action text,
        /// everyone else the general one; null becomes an empty string in both cases.
        /// </summary>
        public string NextAction
        {
            get
            {
                string action = string.Empty;
                if (TicketDetails.UserIsOnlyAnyRequesterRole)
                {
                    action = string.IsNullOrEmpty(TicketDetails.NextActionForRequesterOnly) ? string.Empty : TicketDetails.NextActionForRequesterOnly;
                }
                else
                {
                    action = string.IsNullOrEmpty(TicketDetails.NextAction) ? string.Empty : TicketDetails.NextAction;
                }
                return action;
            }
        }

        /// <summary>
        /// Formats the remaining hours with ToHoursAndMinutesFormat. Empty when there is no value,
        /// and for requester-only users also empty when the next action is an internal target, so
        /// that deadline is not shown to them.
        /// </summary>
        public string NextActionDeadlineHoursLeft
        {
            get
            {
                string hoursLeft = string.Empty;
                if (TicketDetails.UserIsOnlyAnyRequesterRole)
                {
                    hoursLeft = !TicketDetails.NextActionDeadlineHoursLeft.HasValue || TicketDetails.IsNextActionInternalTarget ? string.Empty : StringExtensions.ToHoursAndMinutesFormat(TicketDetails.NextActionDeadlineHoursLeft.ToString());
                }
                else
                {
                    hoursLeft = !TicketDetails.NextActionDeadlineHoursLeft.HasValue ? string.Empty : StringExtensions.ToHoursAndMinutesFormat(TicketDetails.NextActionDeadlineHoursLeft.ToString());
                }
                return hoursLeft;
            }
        }

        /// <summary>
        /// Tile type 0 uses the section's hex colour with a leading "#", e.g. "1A2B3C" gives
        /// "#1A2B3C"; any other tile type gets a transparent background.
        /// </summary>
        public string BackColor
        {
            get
            {
                if (this.TicketDetails.Section.TileType != 0)
                {
                    return "transparent";
                }
                return "#" + this.TicketDetails.Section.TileColorHexaString;
            }
        }

        /// <summary>
        /// Null unless both tag colour and tag name are non-empty, so the view can skip the tag
        /// entirely.
        /// </summary>
        public TicketTagType TicketTag
        {
            get
            {
                if (string.IsNullOrEmpty(this.TicketDetails.TicketTagColor) || string.IsNullOrEmpty(this.TicketDetails.TicketTagName))
                {
                    return null;
                }
                return new TicketTagType
                {
                    Color = this.TicketDetails.TicketTagColor,
                    Name = this.TicketDetails.TicketTagName
                };
            }
        }

        /// <summary>
        /// Always returns a portrait. Under insider preview it uses the shared size field;
        /// otherwise the integer 48 is cast to the size enum. The picture shows only outside guest
        /// mode and when the requester has a portrait hash.
        /// </summary>
        public PortraitModel RequesterPortrait
        {
            get
            {
                return new PortraitModel(
                    name: this.TicketDetails.RequesterPerson.sPerson,
                    shouldShow: !IsGuestMode && !string.IsNullOrEmpty(this.TicketDetails.RequesterPerson.PersonPortraitHash),
                    portraitId: this.TicketDetails.RequesterPerson.iPersonId,
                    portraitSize: (PortraitModel.PortraitSizeEnum)(PersonPrincipal.Current.InsiderPreview ? (int)this.size : 48),
                    ticketId: this.TicketDetails.iHdTicketId,
                    userAzureObjectId: this.TicketDetails.RequesterPerson.AzureAdObjectId,
                    opensDetail: !IsGuestMode
                )
                {
                    TooltipLabel = Localization.Requester,
                    TooltipValue = this.TicketDetails.RequesterPerson.sPerson
                };
            }
        }

        /// <summary>
        /// Null unless the ticket was requested for a different user.
        /// </summary>
        public PortraitModel RequestedForPortrait
        {
            get
            {
                if (ShowRequestedForHeaderColumn)
                {
                    // The person is loaded by id only to check for a portrait hash; if no record
                    // is found, the portrait stays hidden instead of failing.
                    var person = tPerson.Get(this.TicketDetails.RequestedForPersonId);
                    return new PortraitModel(
                        name: this.TicketDetails.RequestedForName,
                        shouldShow: !IsGuestMode && person != null && !string.IsNullOrEmpty(person.PersonPortraitHash),
                        portraitId: this.TicketDetails.RequestedForPersonId,
                        portraitSize: size,
                        ticketId: this.TicketDetails.iHdTicketId,
                        userAzureObjectId: this.TicketDetails.RequestedForAzureAdObjectId,
                        opensDetail: !IsGuestMode
                    )
                    {
                        TooltipLabel = Localization.RequestedForShort,
                        TooltipValue = this.TicketDetails.RequestedForName
                    };
                }
                return null;
            }
        }

        /// <summary>
        /// Always returns a portrait, so the solver slot renders even when no one is assigned.
        /// </summary>
        public PortraitModel SolverPortrait
        {
            get
            {
                PortraitModel portrait;
                if (this.TicketDetails.liHdTicketSolverPersonId != null && this.TicketDetails.SolverPerson != null)
                {
                    portrait = new PortraitModel(
                        name: this.TicketDetails.SolverPerson.sPerson,
                        shouldShow: !IsGuestMode && !string.IsNullOrEmpty(this.TicketDetails.SolverPerson.PersonPortraitHash),
                        portraitId: this.TicketDetails.SolverPerson.iPersonId,
                        portraitSize: size,
                        userAzureObjectId: this.TicketDetails.SolverPerson.AzureAdObjectId,
                        opensDetail: !IsGuestMode
                    );
                }
                else
                {
                    // Placeholder with no name, id 0 and no picture, used when the solver id or
                    // the solver person is missing.
                    portrait = new PortraitModel(
                        name: null,
                        shouldShow: false,
                        portraitId: 0,
                        portraitSize: size,
                        userAzureObjectId: null,
                        opensDetail: false
                    );
                }
                
                portrait.TooltipLabel = Localization.Solver;
                // The tooltip falls back to the localized not-assigned text when there is no
                // solver person, including for the placeholder.
                portrait.TooltipValue = this.TicketDetails.SolverPerson != null ? this.TicketDetails.SolverPerson.sPerson : Localization.NotAssigned;

                return portrait;
            }
        }

        /// <summary>
        /// A group portrait never shows a picture or opens a detail; the group name is used as both
        /// label and tooltip. Returns null when no solver group role id is set.
        /// </summary>
        public PortraitModel SolverGroupPortrait
        {
            get
            {
                if (ShowSolverGroup && this.TicketDetails.SolverGroupRoleId != null)
                {
                    return new PortraitModel(
                        name: this.TicketDetails.SolverGroup,
                        shouldShow: false,
                        portraitId: 0,
                        portraitSize: size,
                        ticketId: null,
                        null,
                        userAzureObjectId: null,
                        false,
                        opensDetail: false
                    )
                    {
                        TooltipLabel = Localization.SolverGroup,
                        TooltipValue = this.TicketDetails.SolverGroup
                    };
                }
                else
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Creates a new TicketTagTypes from the ticket's current tag type id and ticket id on
        /// every read.
        /// </summary>
        public TicketTagTypes AvailableTags => new TicketTagTypes(this.TicketDetails.TicketTagTypeId, this.TicketDetails.iHdTicketId);
        public TicketTasksViewModel Tasks { get; set; }

        /// <summary>
        /// TicketDetails must be assigned before Name, because Name is derived from it; a null
        /// model throws at ToString.
        /// </summary>
        public TicketDetailHeaderModel(TicketDetailsModel model)
        {
            this.TicketDetails = model;
            this.Path = "~/Views/SD/Ticket/Detail/_Header.cshtml";
            this.Name = this.TicketDetails.ToString();

            // Link to the Ticket controller's Index action, with the ticket id as the route value.
            this.Url = UrlHelper.Action("Index", "Ticket", new { id = model.iHdTicketId });

        }

    }
}
