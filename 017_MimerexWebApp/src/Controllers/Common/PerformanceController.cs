/*
 * Receives performance measurements posted as JSON, stamps each with the current person's id and
 * appends it to the shared Performance.Instance.Data collection.
 */
using Mimerex.Global.Performance;
using Mimerex.Global.Performance.Models;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Models;
using Microsoft.AspNetCore.Mvc;

namespace Mimerex.WebApp.Controllers.Common
{
    public class PerformanceController : Infrastructure.Controller
    {
        public PerformanceController()
            : base("", AppIds.Admin) { }

        [HttpPost]
        public ActionResult SaveMeasurement([FromBody] AppOperationRecord appOperationRecord)
        {
            if (appOperationRecord == null)
            {
                // A missing or unreadable body gets an empty content result with the default
                // status, not an error.
                return Content(null);
            }

            // Replaces any person id the client sent with the current principal's id.
            appOperationRecord.UserPersonId = PersonPrincipal.CurrentPersonId;

            Performance.Instance.Data.Add(appOperationRecord);

            // 204 reports success with no body.
            Response.StatusCode = 204;

            return Content(null);
        }
    }
}
