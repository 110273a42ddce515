/*
 * Answers the root and healthStatus GET routes by running a query against tDb through a connection
 * scope, then reports either the failure or the service version.
 */
using Microsoft.AspNetCore.Mvc;
using System.Reflection;
using Dapper;
using Mimerex.Context;
using Mimerex.CustomApps.WebService.AAD;
using System;

namespace Mimerex.CustomApps.WebService.Controllers
{
    public class RootController : Controller
    {
        [AADAuthorize]
        [HttpGet]
        [Route("")]
        public IActionResult Root()
        {
            return HealthStatus();
        }

        [AADAuthorize]
        [HttpGet]
        [Route("healthStatus")]
        public IActionResult HealthStatus()
        {
            try
            {
                using (var cookies = MimerexContext.GetConnectionScope())
                {
                    // Success only requires the query to complete, and its rows are discarded.
                    cookies.Connection.Query("select * from tDb");
                }
            }
            catch (Exception ex)
            {
                // Any failure, including opening the scope, becomes a 500 whose body is the
                // exception message.
                return StatusCode(500, ex.Message);
            }

            return Ok("MIMEREX Custom Apps WebService " + Assembly.GetExecutingAssembly()?.GetName()?.Version?.ToString(4));
        }
    }
}
