/*
 * Configures a selection popup from one SelectionType. The constructor chooses which grid to
 * build, and GridLabel and PopupLabel choose their texts from the same Selection value. Changing
 * Selection afterwards changes the labels but does not rebuild Grid.
 */
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Infrastructure.Data;
using Mimerex.WebApp.Models.Database;
using Mimerex.WebApp.Models.Groups;
using Mimerex.WebApp.Resources;
using Dapper;

namespace Mimerex.WebApp.Models
{
    public class GroupUserSelectorModel
    {
        public GroupUserSelectorModel(SelectionType selection, bool checkRightsForGroups = false)
        {
            Selection = selection;
            // SharedView, Subscribers and RequestParticipants have no case here, so Grid stays
            // null for them. Groups alone passes checkRightsForGroups on, and every other case
            // ignores it.
            switch (selection)
            {
                case SelectionType.Groups:
                    Grid = new GroupsSelectionGrid(checkRightsForGroups);
                    break;
                case SelectionType.UsersAndGroups:
                    Grid = new GroupsUsersSelectionGrid(false);
                    break;
                case SelectionType.UsersAndGroupsWithGuest:
                    Grid = new GroupsUsersSelectionGrid(true);
                    break;
                case SelectionType.Approvers:
                    Grid = new GroupsUsersSelectionGrid(true, true);
                    break;
                case SelectionType.UsersAndGroupsWithEmails:
                    Grid = new GroupsUsersSelectionGrid(false, true);
                    break;
            }
        }

        /// <summary>
        /// Zero is not a member, so default(SelectionType) matches none of the cases below. The
        /// constructor then builds no grid, and both labels fall back to ChooseRoleForMembership.
        /// </summary>
        public enum SelectionType
        {
            Groups = 1,
            UsersAndGroups = 2,
            UsersAndGroupsWithGuest = 3,
            SharedView = 4,
            Approvers = 5,
            Subscribers = 6,
            RequestParticipants = 7,
            UsersAndGroupsWithEmails = 8
        }

        /// <summary>
        /// Declared as GroupsSelectionGrid, so the GroupsUsersSelectionGrid instances assigned
        /// above are of a type derived from it.
        /// </summary>
        public GroupsSelectionGrid Grid { get; set; }

        public string GridLabel
        {
            get
            {
                // Only the two plain users-and-groups variants get no label. Groups and every
                // other value, including Approvers, return ChooseRoleForMembership.
                switch (Selection)
                {
                    case SelectionType.Groups:
                        return Localization.ChooseRoleForMembership;

                    case SelectionType.UsersAndGroups:
                    case SelectionType.UsersAndGroupsWithGuest:
                        return string.Empty;
                }
                return Localization.ChooseRoleForMembership;
            }
        }

        public string PopupLabel
        {
            get
            {
                // Approvers, UsersAndGroupsWithEmails and the values with no grid fall to the
                // default text.
                switch (Selection)
                {
                    case SelectionType.Groups:
                        return Localization.AddMembership;

                    case SelectionType.UsersAndGroups:
                        return Localization.GroupPerson;

                    case SelectionType.UsersAndGroupsWithGuest:
                        return Localization.ChooseUserOrRole;

                    default:
                        return Localization.ChooseRoleForMembership;
                }
            }
        }

        public SelectionType Selection { get; set; }
    }
}
