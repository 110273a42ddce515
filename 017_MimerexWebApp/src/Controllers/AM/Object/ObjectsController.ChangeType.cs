/*
 * Changes the object type (class) of one or more asset nodes, running a chain of checks before the
 * change and a fixed sequence of repository updates after it. Every outcome is JSON with
 * Forbidden, CheckResultOk, MessageText and MessageTitle: Forbidden true blocks the change, while
 * Forbidden false with CheckResultOk true is a warning that is only returned when SkipCheck is
 * false, so the same request with SkipCheck set goes past it. A single id takes a per-node path
 * that compares the old and new class; any other count takes a batch path that first narrows the
 * ids to the nodes the caller may edit. Both paths end by recalculating names and
 * required-property checks and notifying the assistant of each requested id.
 */
using Mimerex.API;
using Mimerex.API.Common.Model.Database;
using Newtonsoft.Json;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Infrastructure.Attributes;
using Mimerex.WebApp.Models;
using Mimerex.WebApp.Models.Database;
using Mimerex.WebApp.Models.Objects;
using Mimerex.WebApp.Repository.AM.Interfaces;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Collections.Generic;
using System.Linq;
using static Mimerex.API.Common.Constants;

namespace Mimerex.WebApp.Controllers.AM.Object
{
    public partial class ObjectsController : WebApp.Infrastructure.Controller
    {
        /// <summary>
        /// Posted from the change-type dialog; a missing TypeId re-renders that dialog as a partial
        /// view, and every other outcome is JSON.
        /// </summary>
        [HttpPost]
        public ActionResult ChangeType(ChangeObjectTypeModel model)
        {
            // Cap on how many lost properties are listed in a warning; the rest are summarised as
            // a count.
            int maxNumberOfPropertiesDisplayed = 20;

            try
            {
                // The ids arrive as a JSON array string; a malformed string throws here and the
                // catch below turns it into an error JSON.
                model.Ids = JsonConvert.DeserializeObject<IEnumerable<int>>(model.IdsJson);
                if (!model.TypeId.HasValue)
                {
                    // The field error is shown by the re-rendered partial view; nothing has been
                    // changed at this point.
                    ModelState.AddModelError("TypeId", Resources.Localization.FillInThisField);
                    return PartialView("~/Views/AM/Objects/_ChangeObjectType.cshtml", model);
                }
                // The new type's template node drives which properties survive the change, so a
                // type without one is refused outright.
                int? newTemplateId = objectTypeRepository.GetTemplateNodeId(model.TypeId.Value);
                if (!newTemplateId.HasValue)
                {
                    ObjectTypeModel newType = objectTypeRepository.GetById(model.TypeId.Value);
                    return Json(new { Forbidden = true, CheckResultOk = false, MessageText = String.Format(Resources.Localization.NoDefaultTemplate, newType.Name), MessageTitle = Resources.Localization.Error });
                }

                // Exactly one id takes the single-object path; zero or several ids take the batch
                // path.
                if (model.Ids.Count() == 1)
                {
                    // SINGLE OBJECT

                    int nodeId = model.Ids.First();
                    // Loaded under the current person's id; its lintClassId is the old class used
                    // in every comparison below.
                    tblNode originalNode = Mimerex.API.AM.Object.GetById(PersonPrincipal.CurrentPersonId, nodeId);
                    // When the class is unchanged nothing is updated, but the required-property
                    // check at the end of this branch still runs.
                    if (originalNode.lintClassId != model.TypeId)
                    {
                        // COMPUTER CHECK
                        if (model.TypeId == (int)Class.ClassCode.clcScrappedFolder)
                        {
                            // CHANGE OF CLASS TO SCRAPED ALERT
                            if (!model.SkipCheck)
                                return Json(new { Forbidden = false, CheckResultOk = true, MessageText = Resources.Localization.ChangeClassToScraped, MessageTitle = Resources.Localization.Warning });

                            // Moving to the scrapped class strips licences and their details only
                            // when the old class counts as a computer and the scrapped class does
                            // not.
                            if (!objectTypeRepository.IsComputer((int)model.TypeId) && objectTypeRepository.IsComputer(originalNode.lintClassId))
                                objectTypeRepository.RemoveLicAndDetForComputers(new int[] { nodeId });
                        }
                        else if (originalNode.lintClassId == (int)Class.ClassCode.clcUser)
                        {
                            // PERSON IS RESPONSIBLE FOR ASSET
                            IEnumerable<object> otherAssets = objectRepository.IsPersonResponsibleForAsset(nodeId);
                            // A person who is still responsible for assets cannot be retyped; this
                            // block ignores SkipCheck, so confirming does not get past it.
                            if (otherAssets.Any())
                            {
                                string propertiesToAssets = string.Empty;

                                IEnumerable<object> assetsListed = otherAssets;
                                // Example: 13 assets gives 10 links plus an "and 3 more" note; 10
                                // or fewer are all linked with no note.
                                if (otherAssets.Count() > 10)
                                {
                                    // can only display maximum of 10 assets
                                    assetsListed = assetsListed.Take(10);
                                    foreach (dynamic asset in assetsListed)
                                    {
                                        // Each link opens the asset's page in a new tab; the name
                                        // is HTML-encoded because the text is inserted as markup
                                        // into the message.
                                        propertiesToAssets += "<a href=\"" + Url.DefaultAction("Index", "Object", new { Id = asset.NodeId }) + "\" target=\"_blank\">" + System.Web.HttpUtility.HtmlEncode(asset.NodeName) + "</a><br>";
                                    }
                                    string andMore = String.Format(Resources.Localization.AndXMoreProperties, (otherAssets.Count() - 10));
                                    propertiesToAssets += andMore;
                                    propertiesToAssets = string.Format(Resources.Localization.UserIsResponsibleWarning, System.Web.HttpUtility.HtmlEncode(originalNode.txtName), propertiesToAssets);
                                }
                                else
                                {
                                    foreach (dynamic asset in assetsListed)
                                    {
                                        propertiesToAssets += "<a href=\"" + Url.DefaultAction("Index", "Object", new { Id = asset.NodeId }) + "\" target=\"_blank\">" + System.Web.HttpUtility.HtmlEncode(asset.NodeName) + "</a><br>";
                                    }
                                    propertiesToAssets = string.Format(Resources.Localization.UserIsResponsibleWarning, System.Web.HttpUtility.HtmlEncode(originalNode.txtName), propertiesToAssets);
                                }

                                // Returned as Forbidden, so the client gets an error rather than a
                                // confirmable warning.
                                return Json(new { Forbidden = true, CheckResultOk = false, MessageText = propertiesToAssets, MessageTitle = Resources.Localization.Error });
                            }

                        }
                        else if (!objectTypeRepository.IsComputer((int)model.TypeId) && objectTypeRepository.IsComputer(originalNode.lintClassId))
                        {
                            // CHANGE WILL END WITH REMOVING ALL LICENSES
                            if (!model.SkipCheck)
                                return Json(new { Forbidden = false, CheckResultOk = true, MessageText = Resources.Localization.RemoveLicensesWarning, MessageTitle = Resources.Localization.Warning });

                            // Reached only after confirmation (SkipCheck), so licences are removed
                            // only once the user has accepted the warning.
                            objectTypeRepository.RemoveLicAndDetForComputers(new int[] { nodeId });
                        }

                        // Supplies the icon and type id written onto the node below.
                        ObjectTypeModel type = objectTypeRepository.GetById((int)model.TypeId);
                        // Lists the node's property values that the new template has no place for,
                        // i.e. those lost by the change.
                        IEnumerable<object> missingPropertiesVsTemplate = objectTypeRepository.MissingPropertiesVsTemplate(nodeId, (int)newTemplateId);   // missing template properties after change
                        if (missingPropertiesVsTemplate.Any() && !model.SkipCheck)
                        {
                            IEnumerable<object> objectsToDisplay = missingPropertiesVsTemplate;
                            string andMore = string.Empty;
                            string propertiesToDelete = string.Empty;
                            // Example: 27 missing properties lists the first 20 and appends "and 7
                            // more".
                            if (missingPropertiesVsTemplate.Count() > maxNumberOfPropertiesDisplayed)
                            {
                                objectsToDisplay = objectsToDisplay.Take(maxNumberOfPropertiesDisplayed);
                                andMore = String.Format(Resources.Localization.AndXMoreProperties, missingPropertiesVsTemplate.Count() - maxNumberOfPropertiesDisplayed);
                            }
                            foreach (dynamic property in objectsToDisplay)
                            {
                                // Each line shows node name, property kind and value, all
                                // HTML-encoded since the message is rendered as markup.
                                propertiesToDelete += "<p>" + System.Web.HttpUtility.HtmlEncode(property.NodeName) + ": " + System.Web.HttpUtility.HtmlEncode(property.KindName) + " = " + System.Web.HttpUtility.HtmlEncode(property.PropertyValue) + "</p>";
                            }
                            propertiesToDelete += andMore;
                            return Json(new { Forbidden = false, CheckResultOk = true, MessageText = String.Format(Resources.Localization.ChangeObjectKindProperties, propertiesToDelete), MessageTitle = Resources.Localization.Warning });
                        }

                        // Property locks are recalculated and deleted properties logged while the
                        // node still carries its old class; the class and icon are written only
                        // afterwards.
                        propertyRepository.RecalcImportedObjectsPropLocks(new List<int> { nodeId }, type.TypeId);
                        objectTypeRepository.LogDeletedProperties(new List<int> { nodeId }, type.TypeId, PersonPrincipal.CurrentPersonId);
                        objectTypeRepository.UpdateNodeClass(nodeId, type.IconId, type.TypeId);

                        if (newTemplateId != null)
                        {
                            // Brings the node's properties in line with the new template, as the
                            // warning above announced.
                            objectTypeRepository.UnifyNodesPropertiesToTemplate(new List<int> { nodeId }, (int)newTemplateId, PersonPrincipal.CurrentPersonId);
                        }

                        // Names are recalculated after unification because they are derived from
                        // the node's properties; the subtree call covers descendants as well.
                        propertyRepository.RecalcObjectName(nodeId);
                        propertyRepository.RecalcObjectNameSubtree(nodeId);
                        // Records old and new class for the audit log.
                        objectTypeRepository.LogTypeChange(nodeId, originalNode.lintClassId, (int)model.TypeId, PersonPrincipal.CurrentPersonId);
                    }

                    // Takes a comma-separated id string, hence the ToString on a single id.
                    requiredClassKindRepository.RecalcRequiredPropertyValueCheck(nodeId.ToString(), false);
                }
                else
                {
                    // MULTIPLE OBJECTS

                    IEnumerable<dynamic> originalNodesToEdit = objectTypeRepository.GetNodesToEdit(String.Join(",", model.Ids));
                    // Ids of the nodes the caller may edit; used later to decide which originals
                    // were computers.
                    IEnumerable<int> originalNodesToEditIds = originalNodesToEdit.Select(m => (int)m.NodeId);
                    IEnumerable<dynamic> nodesToChange = originalNodesToEdit;
                    var moreNonComputers = false;
                    var isAssetAdmin = PersonPrincipal.CurrentPerson.HaveGlobalRoles(tPerson.GlobalRoles.AssetAdministrators, true);
                    // An empty result means none of the requested nodes can be written, which
                    // blocks the whole request.
                    if (!originalNodesToEdit.Any())
                        return Json(new { Forbidden = true, CheckResultOk = false, MessageText = Resources.Localization.NotAuthorizedToWriteObjects, MessageTitle = Resources.Localization.Error });
                    // PERMISSION CHECK
                    if (originalNodesToEdit.Count() != model.Ids.Count() && !model.SkipCheck)
                        return Json(new { Forbidden = false, CheckResultOk = true, MessageText = Resources.Localization.NotAuthorizedToWriteSomeObjects, MessageTitle = Resources.Localization.Warning });
                    // Narrows the editable nodes further by the asset-admin flag; nodeIds below,
                    // not model.Ids, is the set every later update works on.
                    nodesToChange = objectTypeRepository.GetNodesForUnification(originalNodesToEditIds, isAssetAdmin);

                    IEnumerable<int> nodeIds = nodesToChange.Select(m => (int)m.NodeId);

                    // PERSON IS RESPONSIBLE FOR ASSET
                    if (model.TypeId != (int)Class.ClassCode.clcScrappedFolder)
                    {
                        // Skips nodes that are not persons or already have the target class; the
                        // first person still responsible for assets blocks the whole batch,
                        // SkipCheck or not.
                        foreach (int on in nodeIds)
                        {
                            tblNode originalNode = Mimerex.API.AM.Object.GetById(PersonPrincipal.CurrentPersonId, on);
                            if (originalNode.lintClassId != (int)Class.ClassCode.clcUser || originalNode.lintClassId == model.TypeId)
                                continue;
                            IEnumerable<object> otherAssets = objectRepository.IsPersonResponsibleForAsset(on);
                            if (otherAssets.Any())
                            {
                                string propertiesToAssets = string.Empty;
                                // Same 10-link limit as the single path; the note gives the
                                // remainder beyond 10.
                                foreach (dynamic asset in otherAssets.Take(10))
                                {
                                    propertiesToAssets += "<a href=\"" + Url.DefaultAction("Index", "Object", new { Id = asset.NodeId }) + "\" target=\"_blank\">" + System.Web.HttpUtility.HtmlEncode(asset.NodeName) + "</a><br>";
                                }
                                if (otherAssets.Count() > 10)
                                    propertiesToAssets += String.Format(Resources.Localization.AndXMoreProperties, (otherAssets.Count() - 10));
                                propertiesToAssets = string.Format(Resources.Localization.UserIsResponsibleWarning, System.Web.HttpUtility.HtmlEncode(originalNode.txtName), propertiesToAssets);
                                // Blocks the whole batch: no node has been changed yet at this
                                // point.
                                return Json(new { Forbidden = true, CheckResultOk = false, MessageText = propertiesToAssets, MessageTitle = Resources.Localization.Error });
                            }
                        }
                    }

                    // CHECKS OF CHANGES OF INDIVIDUAL NODES
                    string andMorePropertiesOverall = string.Empty;
                    // Lines from all nodes are gathered into one warning instead of one warning
                    // per node.
                    string propertiesToDeleteOverall = string.Empty;
                    // Running total over all nodes; the "and N more" note always uses this total
                    // minus 20.
                    int numberOfPropertiesToDeleteOverall = 0;
                    if (!model.SkipCheck)
                    {
                        // EVERY NODE HAS A SPECIFIC LIST OF PROPERTIES TO BE DELETED
                        foreach (int on in nodeIds)
                        {
                            // REQUIRED PROPERTIES CHECK
                            IEnumerable<object> missingPropertiesVsTemplate = objectTypeRepository.MissingPropertiesVsTemplate(on, (int)newTemplateId);
                            if (missingPropertiesVsTemplate.Any())
                            {
                                IEnumerable<object> objectsToDisplay = missingPropertiesVsTemplate;
                                numberOfPropertiesToDeleteOverall += missingPropertiesVsTemplate.Count();
                                // Example: nodes with 15 and then 10 missing properties bring the
                                // total to 25, so the note becomes "and 5 more".
                                if (numberOfPropertiesToDeleteOverall > maxNumberOfPropertiesDisplayed)
                                {
                                    objectsToDisplay = objectsToDisplay.Take(maxNumberOfPropertiesDisplayed);
                                    andMorePropertiesOverall = String.Format(Resources.Localization.AndXMoreProperties, (numberOfPropertiesToDeleteOverall - maxNumberOfPropertiesDisplayed));
                                }
                                foreach (dynamic property in objectsToDisplay)
                                {
                                    propertiesToDeleteOverall += "<p>" + System.Web.HttpUtility.HtmlEncode(property.NodeName) + ": " + System.Web.HttpUtility.HtmlEncode(property.KindName) + " = " + System.Web.HttpUtility.HtmlEncode(property.PropertyValue) + "</p>";
                                }
                            }
                        }
                    }
                    // Non-empty only when SkipCheck was false and some node would lose properties.
                    if (!String.IsNullOrEmpty(propertiesToDeleteOverall))
                    {
                        propertiesToDeleteOverall += andMorePropertiesOverall;
                        return Json(new { Forbidden = false, CheckResultOk = true, MessageText = String.Format(Resources.Localization.ChangeObjectKindProperties, propertiesToDeleteOverall), MessageTitle = Resources.Localization.Warning });
                    }

                    // The type change is logged for the batch before any of the updates below run.
                    objectTypeRepository.LogTypeChangeOnNodes(nodeIds, (int)model.TypeId, PersonPrincipal.CurrentPersonId);
                    propertyRepository.RecalcImportedObjectsPropLocks(nodeIds, (int)model.TypeId);

                    if (!isAssetAdmin)
                    {
                        // Reports non-computer nodes for a non-administrator; when true, a
                        // warning is returned after the update, which already ran.
                        moreNonComputers = objectTypeRepository.AnyNonComputerNodes(nodeIds);
                    }

                    // Deleted properties are logged before UpdateProps rewrites the nodes,
                    // mirroring the order of the single path.
                    objectTypeRepository.LogDeletedProperties(nodeIds, (int)model.TypeId, PersonPrincipal.CurrentPersonId);
                    objectTypeRepository.UpdateProps((int)model.TypeId, nodeIds, isAssetAdmin);

                    // Unlike the single path, the icon is taken from the new template node rather
                    // than from the type record.
                    int? iconId = Mimerex.API.AM.Object.GetById(PersonPrincipal.CurrentPersonId, (int)newTemplateId).lintIconId;
                    objectTypeRepository.SetNodesIcon(nodeIds, iconId);   // change node icons to match new kind

                    if (newTemplateId != null)
                    {
                        objectTypeRepository.UnifyNodesPropertiesToTemplate(nodeIds, (int)newTemplateId, PersonPrincipal.CurrentPersonId);
                    }

                    // The later recalculations take the ids as one comma-separated string.
                    string csvList = String.Join(",", nodeIds);
                    propertyRepository.RecalcObjectNameList(csvList);
                    if (!objectTypeRepository.IsComputer((int)model.TypeId)) // if changing to a computer, nothing to be removed
                    {
                        // Only nodes whose original record was flagged Computer lose licences and
                        // details.
                        IEnumerable<int> assetsRemoveLicense = nodeIds.Where(on => originalNodesToEdit.Any(n => on == n.NodeId && n.Computer));
                        objectTypeRepository.RemoveLicAndDetForComputers(assetsRemoveLicense);
                    }
                    // Re-evaluates required-property checks for the whole changed set in one call.
                    requiredClassKindRepository.RecalcRequiredPropertyValueCheck(csvList, false);
                    if (moreNonComputers)
                    {
                        // The assistant is notified of every requested id here because this early
                        // return skips the notification at the end.
                        model.Ids.ToList().ForEach(Mimerex.API.AI.Assistant.OnObjectPropertyModified);
                        // Sent only after all updates above have run, marked Forbidden so the
                        // client treats it as a final message rather than a confirmation.
                        return Json(new { Forbidden = true, CheckResultOk = false, MessageText = Resources.Localization.KindOfCertainObjectNotChanged, MessageTitle = Resources.Localization.Warning });
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception becomes an error JSON carrying its message; updates completed
                // before the throw are not undone in this method.
                return Json(new { Forbidden = true, CheckResultOk = false, MessageText = ex.Message, MessageTitle = Resources.Localization.Error });
            }

            // Model-binding errors are only looked at here, after the change has run, and they
            // select the form view instead of the success JSON.
            if (ModelState.IsValid)
            {
                // Notifies the assistant for each requested id, including ids that were filtered
                // out of the batch.
                model.Ids.ToList().ForEach(Mimerex.API.AI.Assistant.OnObjectPropertyModified);
                // All flags false with empty text marks plain success.
                return Json(new { Forbidden = false, CheckResultOk = false, MessageText = "", MessageTitle = "" });
            }
            else
            {
                return PartialView("~/Views/AM/Objects/_ChangeObjectType.cshtml", model);
            }
        }
    }
}
