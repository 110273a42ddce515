/*
 * Changes the object type (class) of one or more nodes through a dialog. ChangeTypePost renders
 * the dialog for the selected ids, and the dialog's form posts to ChangeType. ChangeType runs a
 * chain of checks, and each check can stop the request with a JSON answer. Answers with
 * lastWarning true are confirmations that a later post with SkipCheck set bypasses; answers with
 * wasWarned true are errors that SkipCheck does not bypass. Once the checks pass, the single-node
 * and multi-node paths apply the change, and every requested id is then reported to
 * Assistant.OnObjectPropertyModified.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.CSharp.RuntimeBinder;

using Newtonsoft.Json;

using Mimerex.API.AM;
using Mimerex.API.AI;
using Mimerex.API.Common.Model.Database;
using Mimerex.Context;
using Mimerex.WebApp.Repository.AM;
using Mimerex.WebApp.Models.Database;

using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Infrastructure.Attributes;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using Mimerex.WebApp.Models.Objects;

namespace Mimerex.WebApp.Controllers.AM
{
    public partial class ObjectsController : Infrastructure.Controller
    {

        /// <summary>
        /// Opens the dialog: the model is built from the selected ids, and the view gets a help
        /// link for the type-change page.
        /// </summary>
        [HttpPost]
        public ActionResult ChangeTypePost(IEnumerable<int> ids)
        {
            ChangeObjectTypeModel model = new ChangeObjectTypeModel(ids);
            ViewBag.HelpUrl = Help.GetUrl("ui/objects/object/change-object-type");
            return PartialView("~/Views/AM/Objects/_ChangeObjectType.cshtml", model);
        }

        [HttpPost]
        public ActionResult ChangeType(ChangeObjectTypeModel model) {
            // Upper limit on how many missing-property lines a warning lists; the remainder is
            // reported as a count through AndXMoreProperties.
            const int MAX_SHOW_PROPERTIES_COUNT = 20;
            // Template node of the target type: node properties it lacks are listed as lost, nodes
            // are unified to it, and in the multi-node path it also supplies the icon.
            int? templateNodeId;
            try {
                //Array of objects may not be in order of selected nodes but in database order.
                //I don't know why...
                model.Ids = JsonConvert.DeserializeObject<IEnumerable<int>>(model.IdsJson);

                // A missing type re-renders the dialog with a field error instead of returning
                // JSON, so the user stays in the form.
                if (!model.TypeId.HasValue) {
                    ModelState.AddModelError("TypeId", Resources.Localization.FillInThisField);
                    return PartialView("~/Views/AM/Objects/_ChangeObjectType.cshtml", model);
                }

                // A type without a template node cannot be applied, so the request stops with an
                // error naming that type; the name is HTML-encoded because the warning is shown as
                // HTML.
                templateNodeId = objectTypeRepository.GetTemplateNodeId(model.TypeId.Value);
                if (!templateNodeId.HasValue) {
                    var newKind = objectTypeRepository.GetById(model.TypeId.Value);
                    return Json(new { wasWarned = true, lastWarning = false, warning = string.Format(Resources.Localization.NoDefaultTemplate, HttpUtility.HtmlEncode(newKind.Name)), warningHeader = Resources.Localization.Error });
                };
                // Exactly one id takes the single-node path, which works on one node and also
                // renames its subtree; any other count goes to the bulk path, which filters by
                // write rights first.
                if (model.Ids.Count() == 1) {
                    //single node edit
                    var nodeId = model.Ids.First();
                    var node = Mimerex.API.AM.Object.GetById(PersonPrincipal.CurrentPersonId, nodeId);

                    // When the node already has the target class, nothing is changed and only the
                    // required-property check below runs.
                    if (node.lintClassId != model.TypeId) {
                        // Scrapped-folder target: the first post only asks for confirmation, and
                        // the confirmed post removes licence data when the node's current class is
                        // a computer class and the scrapped class is not.
                        if (model.TypeId == (int)Class.ClassCode.clcScrappedFolder) {
                            if (!model.SkipCheck) {
                                return Json(new { wasWarned = false, lastWarning = true, warning = Resources.Localization.ChangeClassToScraped, warningHeader = Resources.Localization.Warning });
                            }
                            else if (!objectTypeRepository.IsComputer(model.TypeId.Value) && objectTypeRepository.IsComputer(node.lintClassId))
                                objectTypeRepository.RemoveLicAndDetForComputers(new[] { nodeId });
                        }
                        else if (node.lintClassId == (int)Class.ClassCode.clcUser) {
                            // A user node moving to another class is blocked while the person is
                            // responsible for assets; SkipCheck does not bypass this.
                            var responsibleAssets = objectRepository.IsPersonResponsibleForAsset(nodeId);
                            if (responsibleAssets.Any()) {
                                string redirectLink = "";
                                var assetsToDisplay = responsibleAssets;
                                // At most 10 asset links are listed; for example, 13 assets give
                                // 10 links plus an AndXMoreProperties text for 3.
                                if (responsibleAssets.Count() > 10) {
                                    assetsToDisplay = assetsToDisplay.Take(10);
                                    foreach (var asset in assetsToDisplay)
                                        redirectLink += "<a href=\"" + Url.DefaultAction("Index", "Object", new { id = asset.NodeId }) + "\" target=\"_blank\">" + HttpUtility.HtmlEncode(asset.NodeName) + "</a><br>";
                                    string andMore = string.Format(Resources.Localization.AndXMoreProperties, responsibleAssets.Count() - 10);
                                    redirectLink += andMore;
                                }
                                else {
                                    foreach (var asset in assetsToDisplay)
                                        redirectLink += "<a href=\"" + Url.DefaultAction("Index", "Object", new { id = asset.NodeId }) + "\" target=\"_blank\">" + HttpUtility.HtmlEncode(asset.NodeName) + "</a><br>";
                                }

                                // The user's name and each asset name are HTML-encoded before they
                                // go into the warning, because the link list is markup.
                                redirectLink = string.Format(Resources.Localization.UserIsResponsibleWarning, HttpUtility.HtmlEncode(node.txtName), redirectLink);
                                return Json(new { wasWarned = true, lastWarning = false, warning = redirectLink, warningHeader = Resources.Localization.Error });
                            }
                        }
                        else if (!objectTypeRepository.IsComputer(model.TypeId.Value) && objectTypeRepository.IsComputer(node.lintClassId)) {
                            //user wants to change PC to non-PC -> delete license
                            if (!model.SkipCheck)
                                return Json(new { wasWarned = false, lastWarning = true, warning = Resources.Localization.RemoveLicensesWarning, warningHeader = Resources.Localization.Warning });
                            else {
                                // Licence data is removed only on the confirmed post that turns a
                                // computer into a non-computer; the first post only warns.
                                objectTypeRepository.RemoveLicAndDetForComputers(new[] { nodeId });
                            }
                        }

                        //List properties which would be deleted (if new class is not subclass nor etc.)
                        var newNodeType = objectTypeRepository.GetById(model.TypeId.Value);
                        // Properties of the node that the template lacks and that would be lost.
                        // For example, 25 of them give 20 listed lines plus a note for 5 more.
                        var missingProp = objectTypeRepository.MissingPropertiesVsTemplate(nodeId, templateNodeId.Value);
                        // SkipCheck suppresses this warning, so the confirmed post goes straight
                        // on to the update.
                        if (missingProp.Any() && !model.SkipCheck) { //warning about missing properties according to default/selected template
                            var props = missingProp;
                            string andMore = "";
                            string warning = "";
                            if (missingProp.Count() > MAX_SHOW_PROPERTIES_COUNT) {
                                props = props.Take(MAX_SHOW_PROPERTIES_COUNT);
                                andMore = string.Format(Resources.Localization.AndXMoreProperties, missingProp.Count() - MAX_SHOW_PROPERTIES_COUNT);
                            }
                            foreach (var p in props)
                                warning += "<p>" + HttpUtility.HtmlEncode(p.NodeName) + ": " + HttpUtility.HtmlEncode(p.KindName) + " = " + HttpUtility.HtmlEncode(p.PropertyValue) + "</p>";
                            warning += andMore;
                            return Json(new { wasWarned = false, lastWarning = true, warning = string.Format(Resources.Localization.ChangeObjectKindProperties, warning), warningHeader = Resources.Localization.Warning });
                        }
                        // Locks are recalculated and deleted properties logged before
                        // UpdateNodeClass and the unification, so both see the node as it was
                        // before the change.
                        propertyRepository.RecalcImportedObjectsPropLocks(new List<int> { nodeId }, newNodeType.TypeId);
                        objectTypeRepository.LogDeletedProperties(new[] { nodeId }, newNodeType.TypeId, PersonPrincipal.CurrentPersonId);
                        objectTypeRepository.UpdateNodeClass(nodeId, newNodeType.IconId, newNodeType.TypeId);
                        // Always true here, because a missing template already ended the request
                        // above.
                        if(templateNodeId.HasValue)
                            objectTypeRepository.UnifyNodesPropertiesToTemplate(new[] { nodeId }, templateNodeId.Value, PersonPrincipal.CurrentPersonId);
                        // The name is recalculated after the class and properties change, because
                        // it depends on them; child nodes are recalculated as well.
                        propertyRepository.RecalcObjectName(nodeId);
                        propertyRepository.RecalcObjectNameSubtree(nodeId); //recalc all child objects, may not be worth it if user wants more object in selection, but list is nice 
                        objectTypeRepository.LogTypeChange(nodeId, node.lintClassId, model.TypeId.Value, PersonPrincipal.CurrentPersonId);
                    }
                    // Runs even when the type did not change, so the required-property state is
                    // refreshed on every successful single-node post.
                    requiredClassKindRepository.RecalcRequiredPropertyValueCheck(nodeId.ToString(), false);
                }
                else {  //multiple node edit
                    // The ids are passed as one comma-separated string; the rows returned are the
                    // nodes this user may write, and later code reads their NodeId and Computer
                    // fields.
                    IEnumerable<dynamic> originalNodesToEdit = objectTypeRepository.GetNodesToEdit(string.Join(",", model.Ids));
                    IEnumerable<int> nodesToEdit = originalNodesToEdit.Select(m => (int)m.NodeId);
                    IEnumerable<dynamic> edittableNodes = originalNodesToEdit;
                    bool moreNonComputers = false;
                    bool isUserAsAdmin = PersonPrincipal.CurrentPerson.HaveGlobalRoles(tPerson.GlobalRoles.AssetAdministrators, true);

                    // No writable node at all is a hard error.
                    if (!originalNodesToEdit.Any()) {
                        return Json(new { wasWarned = true, lastWarning = false, warning = Resources.Localization.NotAuthorizedToWriteObjects, warningHeader = Resources.Localization.Error });
                    }
                    else if (originalNodesToEdit.Count() != model.Ids.Count() && !model.SkipCheck) {
                        // Only some nodes are writable: the first post asks for confirmation, and
                        // the confirmed post goes on with the writable subset.
                        return Json(new { wasWarned = false, lastWarning = true, warning = Resources.Localization.NotAuthorizedToWriteSomeObjects, warningHeader = Resources.Localization.Warning });
                    }

                    // Narrows the writable nodes again with the admin flag; from here on, only
                    // these ids are changed.
                    edittableNodes = objectTypeRepository.GetNodesForUnification(nodesToEdit, isUserAsAdmin);
                    IEnumerable<int> edittableNodeIds = edittableNodes.Select(m => (int)m.NodeId);

                    // The responsibility check is skipped for a scrapped-folder target, as in the
                    // single-node path, where the scrapped branch comes first.
                    if (model.TypeId != (int)Class.ClassCode.clcScrappedFolder) {
                        foreach (var nodeId in edittableNodeIds) {
                            var editNode = Mimerex.API.AM.Object.GetById(PersonPrincipal.CurrentPersonId, nodeId);
                            // Only user nodes that would actually change class are checked; the
                            // first responsible user found stops the whole batch.
                            if (editNode.lintClassId != (int)Class.ClassCode.clcUser || editNode.lintClassId == model.TypeId)
                                continue;
                            var responsibleAssets = objectRepository.IsPersonResponsibleForAsset(nodeId);
                            if (responsibleAssets.Any()) {
                                string redirectLink = "";
                                // The same cap of 10 links as in the single-node path, with the
                                // rest given as a count.
                                foreach (var asset in responsibleAssets.Take(10))
                                    redirectLink += "<a href=\"" + Url.DefaultAction("Index", "Object", new { id = asset.NodeId }) + "\" target=\"_blank\">" + HttpUtility.HtmlEncode(asset.NodeName) + "</a><br>";
                                if (responsibleAssets.Count() > 10)
                                    redirectLink += string.Format(Resources.Localization.AndXMoreProperties, responsibleAssets.Count() - 10);
                                redirectLink = string.Format(Resources.Localization.UserIsResponsibleWarning, HttpUtility.HtmlEncode(editNode.txtName), redirectLink);
                                return Json(new { wasWarned = true, lastWarning = false, warning = redirectLink, warningHeader = Resources.Localization.Error });
                            }
                        }
                    }

                    //check potential deletion of properties
                    string warning = string.Empty;
                    string andMore = string.Empty;
                    // A running count of missing properties over all nodes. Once it passes 20,
                    // each later node's list is cut to 20, and andMore becomes the total minus 20;
                    // for example, nodes with 15 and then 10 give a total of 25 and a note for 5.
                    int totalPiecesOfProps = 0;
                    // With SkipCheck set, nothing is collected, so the warning stays empty and the
                    // update goes ahead.
                    if (!model.SkipCheck) {
                        foreach (var nodeId in edittableNodeIds) {
                            var missingProp = objectTypeRepository.MissingPropertiesVsTemplate(nodeId, templateNodeId.Value);
                            if (missingProp.Any()) {
                                IEnumerable<dynamic> props = missingProp;
                                totalPiecesOfProps += missingProp.Count();
                                if (totalPiecesOfProps > MAX_SHOW_PROPERTIES_COUNT) {
                                    props = props.Take(MAX_SHOW_PROPERTIES_COUNT);
                                    andMore = string.Format(Resources.Localization.AndXMoreProperties, totalPiecesOfProps - MAX_SHOW_PROPERTIES_COUNT);
                                }
                                foreach (var p in props)
                                    warning += "<p>" + HttpUtility.HtmlEncode(p.NodeName) + ": " + HttpUtility.HtmlEncode(p.KindName) + " = " + HttpUtility.HtmlEncode(p.PropertyValue) + "</p>";
                            }
                        }
                    }
                    // A non-empty warning means at least one node would lose properties; andMore
                    // is appended only at this point, after all nodes are listed.
                    if (!string.IsNullOrEmpty(warning)) { //possible loss of properties
                        warning += andMore;
                        return Json(new { wasWarned = false, lastWarning = true, warning = string.Format(Resources.Localization.ChangeObjectKindProperties, warning), warningHeader = Resources.Localization.Warning });
                    }

                    // The type change is logged before any update, while the nodes still have
                    // their old classes.
                    objectTypeRepository.LogTypeChangeOnNodes(edittableNodeIds, model.TypeId.Value, PersonPrincipal.CurrentPersonId);

                    //pro vsechny nedetekovane podminky vazby na scauty zmenit u dotcenych objektu vazbu na AI format
                    //probihne i na blokovanych polich
                    propertyRepository.RecalcImportedObjectsPropLocks(edittableNodeIds, model.TypeId.Value);

                    // Only non-admins are checked for non-computer nodes; the flag is read before
                    // UpdateProps changes the nodes.
                    if (!isUserAsAdmin) {
                        moreNonComputers = objectTypeRepository.AnyNonComputerNodes(edittableNodeIds);
                    }

                    //promazat vsechno u objektu, ktere nebudou mit novy druh "PC"
                    objectTypeRepository.LogDeletedProperties(edittableNodeIds, model.TypeId.Value, PersonPrincipal.CurrentPersonId);
                    // The class is applied to the nodes; the admin flag is passed on as well.
                    objectTypeRepository.UpdateProps(model.TypeId.Value, edittableNodeIds, isUserAsAdmin);

                    // The icon comes from the template node's object, so all changed nodes share
                    // the template's icon.
                    int? templateNodeObjIconId = Mimerex.API.AM.Object.GetById(PersonPrincipal.CurrentPersonId, templateNodeId.Value).lintIconId;
                    objectTypeRepository.SetNodesIcon(edittableNodeIds, templateNodeObjIconId);

                    // Always true here, because a missing template already ended the request
                    // above.
                    if (templateNodeId.HasValue)
                        objectTypeRepository.UnifyNodesPropertiesToTemplate(edittableNodeIds, templateNodeId.Value, PersonPrincipal.CurrentPersonId);

                    // The comma-separated form is what the name and required-property
                    // recalculations take.
                    string edittableNodeIdsString = string.Join(",", edittableNodeIds);

                    // Only the edited nodes are renamed here; unlike the single-node path, their
                    // subtrees are not.
                    propertyRepository.RecalcObjectNameList(edittableNodeIdsString);
                    if (!objectTypeRepository.IsComputer(model.TypeId.Value)) {
                        // The Computer flag comes from the rows fetched before the update, so
                        // licence data is removed from nodes that were computers before the
                        // change.
                        var nodesToDelete = edittableNodeIds.Where(on => originalNodesToEdit.Any(n => (int)n.NodeId == on && n.Computer));
                        objectTypeRepository.RemoveLicAndDetForComputers(nodesToDelete);
                    }
                    requiredClassKindRepository.RecalcRequiredPropertyValueCheck(edittableNodeIdsString, false);
                    // The changes are already saved when this warning returns, and every requested
                    // id is still reported to the assistant first.
                    if (moreNonComputers) {
                        model.Ids.ToList().ForEach(Assistant.OnObjectPropertyModified);
                        return Json(new { wasWarned = true, lastWarning = false, warning = Resources.Localization.KindOfCertainObjectNotChanged, warningHeader = Resources.Localization.Warning });
                    }
                }
            }
            catch (Exception ex) {
                // Any exception ends the request with its message shown as an error; steps that
                // finished before the throw are not undone here.
                return Json(new { wasWarned = true, lastWarning = false, warning = ex.Message, warningHeader = Resources.Localization.Error });
            }
            // On success, every id in model.Ids is reported, including ids that were filtered out
            // as not writable, and the empty JSON tells the dialog that no warning is pending.
            if (ModelState.IsValid) {
                model.Ids.ToList().ForEach(Assistant.OnObjectPropertyModified);
                return Json(new { wasWarned = false, lastWarning = false, warning = "", warningHeader = "" });
            }
            // An invalid ModelState re-renders the dialog with the posted model.
            return PartialView("~/Views/AM/Objects/_ChangeObjectType.cshtml", model);
        }


    }
}
