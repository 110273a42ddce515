/*
 * Provides a root endpoint that checks the database and reports the service version, plus an
 * AADAuthorize-protected endpoint that returns the current Windows identity name.
 */
using Mimerex.Context;
using Mimerex.Context.DB;
using Mimerex.Custom.Apps.WebService.AAD;
using Dapper;
using System;
using System.Reflection;
using System.Security.Claims;
using System.Security.Principal;
using System.Web.Http;

namespace Mimerex.Custom.Apps.WebService.Controllers
{
    public class RootController : ApiController
    {
        [HttpGet]
        [Route("")]
        public IHttpActionResult Root()
        {
            using (IConnectionScope scope = MimerexContext.GetConnectionScope())
            {
                try
                {
                    scope.Connection.Query("select * from tDb");
                }
                catch (Exception e)
                {
                    return InternalServerError(e);
                }

                return Ok("MIMEREX Custom Apps WebService " + Assembly.GetExecutingAssembly().GetName().Version.ToString(4));
            }
        }

        [AADAuthorize]
        [HttpGet]
        [Route("GetIdentity")]
        public IHttpActionResult GetIdentity()
        {
            return Ok(WindowsIdentity.GetCurrent().Name);
        }

    }
}
