/*
 * Loads one SLA right for the edit dialog, or a prefilled blank one for a new right, and turns its
 * comma-separated person and role id strings into entries for a user-or-group picker. GetRight
 * reads the row with Dapper inside the current connection scope and its transaction.
 * GetSuggestModel works from PersonsIds and RolesIds, which the caller fills in beforehand.
 */
using Mimerex.API.Common.Model.Database;
using Mimerex.WebApp.Infrastructure.Data;
using Mimerex.WebApp.Models.Common;
using Mimerex.WebApp.Models.Database;
using Mimerex.WebApp.Models.Rights;
using Dapper;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Mimerex.WebApp.Models.Slas
{
    public class EditSlaRightsModel : tSlaRights
    {
        public int SectionRightsMemberId { get; set; }

        public string SectionIds { get; set; }

        public string PersonsIds { get; set; }

        public string RolesIds { get; set; }

        public bool IsPerson { get; set; }

        public Admin.Rights.TypeEnum Type { get; set; }

        /// <summary>
        /// Id 0 means a new right: the role field is preset to the role returned by
        /// GetRegisteredUsers (or empty if none), and the SLA to the lowest SLA's id (or 0).
        /// </summary>
        public static EditSlaRightsModel GetRight(int id)
        {
            if (id == 0)
            {
                return new EditSlaRightsModel()
                {
                    RolesIds = tRole.GetRegisteredUsers()?.iRoleId.ToString() ?? "",
                    liSlaRightsSlaId = tSla.GetLowest()?.iSlaId ?? 0
                };
            }
            using (ScopeInfo sInfo = ConnectionScope.Get())
            {
                // SectionRightsMemberId takes the role id when set and the person id otherwise;
                // SingleOrDefault returns null when no row matches.
                EditSlaRightsModel sectionRight = sInfo.Connection.Query<EditSlaRightsModel>(@"
                    SELECT *,
ISNULL(liSlaRightsRoleId, liSlaRightsPersonId) AS SectionRightsMemberId
FROM tSlaRights
where iSlaRightsId = @slaRightsId", new { slaRightsId = id }, sInfo.Transaction).SingleOrDefault();
                return sectionRight;
            }
        }

        public List<SuggestUserOrGroupModel> GetSuggestModel()
        {
            IEnumerable<SuggestUserOrGroupModel> personSuggest = null, roleSuggest = null, both = null;
            if (!String.IsNullOrEmpty(PersonsIds) || !String.IsNullOrEmpty(RolesIds))
            {
                if (!String.IsNullOrEmpty(PersonsIds))
                {
                    // Ids are split on commas without trimming, and Int32.Parse throws on empty or
                    // non-numeric parts, e.g. "3,,5"; the Select is lazy, so parsing and lookups
                    // only run at ToList.
                    var personIds = PersonsIds.Split(',');
                    personSuggest = personIds.Select(personIdStr =>
                    {
                        int id = Int32.Parse(personIdStr);
                        var person = tPerson.Get(id);
                        return new SuggestUserOrGroupModel(person.iPersonId,
                            person.sPerson,
                            null,
                            null,
                            null,
                            null,
                            true,
                            false,
                            null);
                    });
                }
                if (!String.IsNullOrEmpty(RolesIds))
                {
                    var roleIds = RolesIds.Split(',');
                    roleSuggest = roleIds.Select(roleIdStr =>
                    {
                        int id = Int32.Parse(roleIdStr);
                        var role = tRole.GetById(id);
                        var result = new SuggestUserOrGroupModel(role.iRoleId,
                            role.sRole,
                            null,
                            null,
                            null,
                            null,
                            false,
                            false,
                            null);
                        // Role entries get the 20-pixel portrait size; person entries keep
                        // whatever the constructor set.
                        result.Portrait.PortraitSize = PortraitModel.PortraitSizeEnum.Size20;
                        return result;
                    });
                }
                // Only the non-null sequence is used, and persons come before roles, e.g.
                // PersonsIds "4" and RolesIds "2,7" give person 4, then roles 2 and 7.
                if (personSuggest == null) both = roleSuggest;
                else if (roleSuggest == null) both = personSuggest;
                else both = personSuggest.Concat(roleSuggest);

                return both.ToList();
            }
            // With both strings empty the result is an empty list, never null.
            return new List<SuggestUserOrGroupModel>();
        }
    }
}
