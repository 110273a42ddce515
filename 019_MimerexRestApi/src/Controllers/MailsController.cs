/*
 * Passes a mail key from the route to the Outlook add-in service and returns the recipient set it
 * builds. The injected service is the controller's only state, and the controller adds no checks
 * of its own.
 */
using Mimerex.RestApi.Infrastructure;
using Mimerex.RestApi.Models.Common;
using Mimerex.RestApi.Services.Addins.Interfaces;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.OData.Formatter;

namespace Mimerex.RestApi.Controllers
{
    /// <summary>
    /// The Outlook add-in's mails: the recipients of a mail, read through Microsoft Graph.
    /// </summary>
    [RequiredModule(RequiredModuleAttribute.ModulesCombination.OA)]
    public class MailsController : BaseApiController
    {
        private readonly IOutlookAddinService outlookAddinService;

        public MailsController(IOutlookAddinService outlookAddinService)
        {
            this.outlookAddinService = outlookAddinService;
        }

        [HttpGet("v1/mails/{key}/recipients")]
        public async Task<GraphMailRecipients> Recipients([FromODataUri] string key)
        {
            // The key goes on as received, and a null result is returned as is, since nothing here
            // maps it to a 404.
            return await outlookAddinService.GetMailRecipientsAsync(key);
        }
    }
}
