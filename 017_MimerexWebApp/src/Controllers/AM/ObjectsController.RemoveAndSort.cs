/*
 * Handles object removal, splits ids for sorting, and serves the object selection table.
 * RemoveAsync walks the ids in order and removes each object's descendants before the object
 * itself. It returns at the first id that is the carrier or, unless forceCheck is set, that needs
 * confirmation, so ids processed before that point are already removed. Both POST actions report
 * failures as JSON instead of throwing.
 */
using Mimerex.API.AM;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Infrastructure.Attributes;
using Mimerex.WebApp.Models.Objects;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Object = Mimerex.API.AM.Object;

namespace Mimerex.WebApp.Controllers.AM
{
    public partial class ObjectsController : Infrastructure.Controller
    {
        [HttpPost]
        public async Task<ActionResult> RemoveAsync(IEnumerable<int> ids, bool forceCheck = false, CancellationToken cancellationToken = default)
        {
            try
            {
                foreach (var id in ids)
                {
                    // The carrier can never be removed; the loop ends here and any later ids are
                    // left untouched.
                    if (id == CarrierId)
                    {
                        return Json(new JsonMsgError(true, Localizer["CarrierDeleteNotPossible"].Value));
                    }

                    // The confirmation reply carries the Remove action URL; calling again with
                    // forceCheck true skips this check.
                    if(!forceCheck && await Object.IsBornToHireSupplierAsync(id))
                    {
                        return Json(new JsonMsgCheck(true, Localizer["BornToHireSupplierDelete"].Value,
                            Url.Action("Remove")));
                    }

                    // Descendants go first so the parent is removed last.
                    foreach (Object item in await Object.GetDescendantsAsync(id))
                    {
                        item.Remove();
                    }

                    (await Object.GetAsync(id)).Remove();
                }

                return Json(new JsonMsgSuccess(true));
            }
            catch (Exception exception)
            {
                // Any exception thrown while removing becomes a JSON error carrying the exception
                // message.
                return Json(new JsonMsgError(true, exception.Message));
            }
        }

        [HttpPost]
        public ActionResult SortObjectsPosition(IEnumerable<int> ids)
        {
            try
            {
                // Ids returned by the filter are sent back as sortedIds.
                IEnumerable<int> idsWithSortableChildren = Object.FilterDescendantsOf(ids, 2);
                // Except yields the ids not in the filtered set, with duplicates dropped.
                IEnumerable<int> restIds = ids.Except(idsWithSortableChildren);

                return Json(new
                {
                    sortedIds = idsWithSortableChildren,
                    restIds = restIds,
                });
            }
            catch (Exception exception)
            {
                return Json(new
                {
                    error = true,
                    message = exception.Message,
                });
            }
        }

        [OverrideAuthorization]
        [AccessAuthorize(RequiredModules = AccessAuthorizeAttribute.ModulesCombination.AM)]
        public ActionResult ObjectsSelectionTable(ObjectsSelectionTablePurpose purpose = ObjectsSelectionTablePurpose.Default, int? excludeLicenseId = null)
        {
            // Purpose and excludeLicenseId are passed unchanged to the model the partial view
            // renders.
            ObjectsTableSelectorModel model = new ObjectsTableSelectorModel(purpose, excludeLicenseId);

            return PartialView("~/Views/AM/Objects/_ObjectsTableSelector.cshtml", model);
        }
    }
}
