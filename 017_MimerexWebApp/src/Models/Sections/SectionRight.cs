/*
 * Wraps the section-rights and SLA-rights calls of API.SD.Section for the web layer, turning form
 * input such as comma-separated id strings and edit models into the id arrays and models those
 * calls take. Each method stands alone and shares no state; the acting person is the current
 * principal unless a non-zero authorId is passed. Add/update methods pick one of three paths: a
 * bulk add for role/person lists, a per-section add when section ids are given, or else an update
 * or single add chosen by whether the model's record id is set. SectionRight's own properties hold
 * one row of a section's rights listing.
 */
using Mimerex.API.Common.Model.Database;
using Mimerex.API.SD;
using Mimerex.API.SD.Exceptions;
using Mimerex.API.Utils;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Infrastructure.Data;
using Mimerex.WebApp.Models.Admin.Rights;
using Mimerex.WebApp.Models.Common;
using Mimerex.WebApp.Models.Database;
using Mimerex.WebApp.Models.Rights;
using Mimerex.WebApp.Models.Slas;
using Mimerex.WebApp.Resources;
using Dapper;
using static Mimerex.WebApp.Models.Rights.ReplaceAllRightsModel;
using System;
using System.Linq;

namespace Mimerex.WebApp.Models.Sections
{
    public class SectionRight
    {
        public string Role { get; set; }
        public string Person { get; set; }
        public int? PersonId { get; set; }
        public string PersonPortraitHash { get; set; }
        public bool Solver { get; set; }
        public bool MainSolver { get; set; }
        public bool Manager { get; set; }
        public bool Reader { get; set; }
        public bool ExceptionalSolver { get; set; }
        public bool TicketReporter { get; set; }
        public bool SolverGroup { get; set; }

        /// <summary>
        /// A non-zero destinationSectionId wins over the list, e.g. (5, 3, "7,8") targets only
        /// section 3, while (5, 0, "7,8") targets 7 and 8; when neither is given the array stays
        /// empty and no replace call is made.
        /// </summary>
        public static void ReplaceAllRights(int sourceSectionId, int destinationSectionId, string destinationSectionsIds)
        {
            var model = new int[] { };
            if (destinationSectionId != 0)
            {
                model = new int[] { destinationSectionId };
            }
            else if (!string.IsNullOrEmpty(destinationSectionsIds))
            {
                // Convert.ToInt32 tolerates surrounding whitespace, so "7, 8" parses to 7 and 8.
                model = destinationSectionsIds.Split(',').Select(n => Convert.ToInt32(n)).ToArray();
            }

            if (model.Any())
            {
                API.SD.Section.ReplaceRights(sourceSectionId, model, PersonPrincipal.CurrentPersonId);
            }
        }

        /// <summary>
        /// An authorId of 0 means "use the current principal's person id", so callers acting for
        /// someone else must pass a non-zero id.
        /// </summary>
        public static void AddOUpdateSlaRight(EditSlaRightsModel model, int authorId = 0)
        {
            var finalPersonId = authorId == 0 ? PersonPrincipal.CurrentPersonId : authorId;

            if (model.Type == TypeEnum.Section)
            {
                // A Section-type model carrying role or person id lists takes the bulk path and
                // returns here, skipping the single-member mapping and the SectionIds handling
                // below.
                if (!string.IsNullOrEmpty(model.RolesIds) || !string.IsNullOrEmpty(model.PersonsIds))
                {
                    var persIds = model.PersonsIds.ToIntList();
                    var rolesIds = model.RolesIds.ToIntList();
                    API.SD.Section.AddSlaRights(model, rolesIds, persIds, finalPersonId);
                    return;
                }
            }

            // SectionRightsMemberId holds either a person id or a role id, and IsPerson decides
            // which; the other field is set to null so only one member kind is sent.
            if (model.Type == TypeEnum.Section)
            {
                model.liSlaRightsPersonId = model.IsPerson ? model.SectionRightsMemberId : (int?)null;
                model.liSlaRightsRoleId = model.IsPerson ? (int?)null : model.SectionRightsMemberId;
            }

            if (!string.IsNullOrEmpty(model.SectionIds))
            {
                var modelSectionIds = model.SectionIds.Split(',').Select(n => Convert.ToInt32(n)).ToArray();
                // The same model is reused for every section, with only liHdSectionId changed
                // before each add, so each added right gets the fields set above.
                foreach (var sectionId in modelSectionIds)
                {
                    model.liHdSectionId = sectionId;
                    API.SD.Section.AddSlaRight(model, finalPersonId);
                }
            }
            else if (model.iSlaRightsId != 0)
            {
                API.SD.Section.UpdateSlaRight(model, finalPersonId);
            }
            else
            {
                API.SD.Section.AddSlaRight(model, finalPersonId);
            }
        }

        public static void DeleteSlaRights(string rightIds)
        {
            var model = (rightIds ?? "").Split(',').Select(int.Parse).ToArray();

            API.SD.Section.DeleteSlaRights(model, PersonPrincipal.CurrentPersonId);
        }

        public static void DeleteSlaRightsBySectionIds(string sectionIds)
        {
            var model = (sectionIds ?? "").Split(',').Select(int.Parse).ToArray();

            API.SD.Section.DeleteAllSlaRights(model, PersonPrincipal.CurrentPersonId);
        }

        /// <summary>
        /// Destination sections are resolved like ReplaceAllRights: a non-zero SectionId beats the
        /// comma-separated SectionsIds, and with neither nothing happens.
        /// </summary>
        public static void ReplaceSlaRights(ReplaceAllRightsModel model)
        {
            var destinationSectionIds = new int[] { };
            if (model.SectionId != 0)
            {
                destinationSectionIds = new int[] { model.SectionId };
            }
            else if (!string.IsNullOrEmpty(model.SectionsIds))
            {
                destinationSectionIds = model.SectionsIds.Split(',').Select(n => Convert.ToInt32(n)).ToArray();
            }

            if (destinationSectionIds.Any())
            {
                // Overwriting copies the SLA rights of ModelSectionId to every destination in one
                // call; any other method instead switches each destination to inherit its rights.
                if (model.ReplaceRights == ReplaceMethod.OverwriteByRequestersOfService)
                {
                    API.SD.Section.ReplaceSlaRights(model.ModelSectionId, destinationSectionIds, PersonPrincipal.CurrentPersonId);
                }
                else
                {
                    var error = string.Empty;
                    // A failure on one section does not stop the loop; later sections are still
                    // attempted and only the last error message survives to be thrown.
                    foreach (var destinationSectionId in destinationSectionIds)
                    {
                        try
                        {
                            API.SD.Section.EnableInheritance(destinationSectionId, true);
                        }
                        catch (Exception e)
                        {
                            // With no model section a localized generic recursion message replaces
                            // the exception text, since the failing sections are several and
                            // unnamed.
                            if (model.ModelSectionId == 0)
                            {
                                error = Localization.InheritanceRecursionMultiple;
                            }
                            else
                            {
                                error = e.Message;
                            }
                        }
                    }
                    // The collected error is raised once, after every destination has been tried,
                    // so earlier successful inheritance changes stay applied.
                    if (!string.IsNullOrEmpty(error))
                    {
                        throw new InheritanceException(error);
                    }
                }
            }
        }

        /// <summary>
        /// Follows AddOUpdateSlaRight's structure, but a section list goes to a single AddRights
        /// call with all ids instead of one add per section.
        /// </summary>
        public static void AddOrUpdateRight(EditRightsModel model, int authorId = 0)
        {
            var finalPersonId = authorId == 0 ? PersonPrincipal.CurrentPersonId : authorId;

            if (model.Type == TypeEnum.Section)
            {
                if (!string.IsNullOrEmpty(model.RolesIds) || !string.IsNullOrEmpty(model.PersonsIds))
                {
                    var persIds = model.PersonsIds.ToIntList();
                    var rolesIds = model.RolesIds.ToIntList();
                    API.SD.Section.AddRights(model, rolesIds, persIds, finalPersonId);
                    return;
                }
            }

            if (!string.IsNullOrEmpty(model.SectionIds))
            {
                var modelSectionIds = model.SectionIds.Split(',').Select(n => Convert.ToInt32(n)).ToArray();
                API.SD.Section.AddRights(model, modelSectionIds, finalPersonId);
            }
            else if (model.iHdSectionRightsId != 0)
            {
                // Both member fields are cleared first so an update that switches a right between
                // person and role leaves no stale id in the other field.
                model.liHdSectionRightsRoleId = model.liHdSectionRightsPersonId = null;
                if (model.IsPerson)
                {
                    model.liHdSectionRightsPersonId = model.SectionRightsMemberId;
                }
                else
                {
                    model.liHdSectionRightsRoleId = model.SectionRightsMemberId;
                }
                API.SD.Section.UpdateRight(model, finalPersonId);
            }
            else
            {
                API.SD.Section.AddRight(model, finalPersonId);
            }
        }

        public static void DeleteRight(int id)
        {
            API.SD.Section.DeleteRight(id, PersonPrincipal.CurrentPersonId);
        }

        public static void DeleteRights(string ids)
        {
            var model = (ids ?? "").Split(',').Select(int.Parse);
            API.SD.Section.DeleteRights(model.ToArray(), PersonPrincipal.CurrentPersonId);
        }

        public static void DeleteRightsBySectionIds(string sectionsIds)
        {
            var model = (sectionsIds ?? "").Split(',').Select(int.Parse).ToArray();
            API.SD.Section.DeleteAllRights(model, PersonPrincipal.CurrentPersonId);
        }
    }
}
