/*
 * Lets the current person sign documents, singly or in a batch, and records the workstation they
 * signed from. Both actions follow one sequence: work out the client address from the forwarded
 * header, server variables, connection or host, then try to turn it into a host name. Next they
 * optionally recheck the password, and then either sign each document through Document or write a
 * failed-signing audit record. The JSON result is true when signing went ahead and false when the
 * password check failed.
 */
using System;
using System.Linq;
using System.Net;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Mimerex.API.Common;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Infrastructure.Attributes;
using Mimerex.WebApp.Models;
using Mimerex.WebApp.Models.Database;
using Mimerex.WebApp.Service.AM.Interfaces;
using Mimerex.WebApp.Service.Common.Interfaces;
using Controller = Mimerex.WebApp.Infrastructure.Controller;

namespace Mimerex.WebApp.Controllers.AM
{
    /// <summary>
    /// Requires the AMandEHF module combination; neither action adds a role restriction of its own.
    /// </summary>
    [AccessAuthorize(RequiredModules = AccessAuthorizeAttribute.ModulesCombination.AMandEHF)]
    public class MyDocumentsController : Controller
    {
        private readonly IHttpContextAccessor _httpContextAccessor;
        private readonly IObjectPrintService objectPrintService;
        private readonly ICurrentPersonService currentPersonService;
        private readonly IAuthenticationService authenticationService;

        public MyDocumentsController(IHttpContextAccessor _httpContextAccessor, IObjectPrintService objectPrintService,
            ICurrentPersonService currentPersonService, IAuthenticationService authenticationService) : base("Documents", AppIds.AM)
        {
            this._httpContextAccessor = _httpContextAccessor;
            this.objectPrintService = objectPrintService;
            this.currentPersonService = currentPersonService;
            this.authenticationService = authenticationService;
        }

        public ActionResult Index()
        {
            return RedirectToAction("Detail", "Person", new { tab = "documents" });
        }

        /// <summary>
        /// psswd is read only when the person uses forms authentication and the transfer
        /// confirmation config requires user authentication; in every other case signing proceeds
        /// without it.
        /// </summary>
        [HttpPost]
        public ActionResult Sign(int id, string psswd = null)
        {
            string workstation = "";
            bool isSigning = true;

            // Any exception while resolving the address or host name is swallowed, so signing goes
            // ahead regardless. workstation keeps the last value assigned before the failure,
            // possibly the empty string.
            try
            {
                string remoteIpAddress = _httpContextAccessor.HttpContext.GetServerVariable("HTTP_X_FORWARDED_FOR");
                if (string.IsNullOrEmpty(remoteIpAddress))
                {
                    remoteIpAddress = _httpContextAccessor.HttpContext.GetServerVariable("remote_addr");
                    if (string.IsNullOrEmpty(remoteIpAddress))
                    {
                        remoteIpAddress = _httpContextAccessor.HttpContext.Connection.RemoteIpAddress.ToString();
                        if (string.IsNullOrEmpty(remoteIpAddress))
                            remoteIpAddress = _httpContextAccessor.HttpContext.Request.Host.Value;
                    }
                }
                else
                {
                    remoteIpAddress = remoteIpAddress.Split(',').Last().Trim();
                }
                // The address is stored before the reverse DNS lookup, so if GetHostEntry throws,
                // the workstation is still recorded as the IP rather than left empty.
                workstation = remoteIpAddress;
                workstation = System.Net.Dns.GetHostEntry(remoteIpAddress).HostName;
            }
            catch(Exception) 
            { 
            
            }

            if (currentPersonService.GetCurrentPersonAuthenticationType().GetValueOrDefault() == IAuthenticationService.AuthenticationType.Forms
                && TransferConfirmAlertConfig.Get().RequireUserAuthentication)
            {
                // A positive result from AuthenticateByPassword counts as success; zero or a
                // negative value blocks signing.
                isSigning = authenticationService.AuthenticateByPassword(currentPersonService.GetCurrentPerson().sPersonLogin, psswd, false, false) > 0;
            }

            if (isSigning)
            {
                Document documentService = new Document(objectPrintService);
                documentService.Sign(id, workstation);
            }
            else
            {
                // The failure is audited with an empty detail dictionary, so the record carries no
                // document id.
                AuditLog.LogAuditRecord(AuditLog.MessageType.SIGNED_TRANSFER_PROTOCOL_FAILED, new System.Collections.Generic.SortedDictionary<string, string>(), true);
            }

            return Json(isSigning);
        }

        /// <summary>
        /// Same address and password logic as Sign, but one check and one workstation value cover
        /// the whole batch.
        /// </summary>
        [HttpPost]
        public ActionResult SignMultipleDocuments(System.Collections.Generic.IEnumerable<int> documentIds, string psswd = null)
        {
            string workstation = "";
            bool isSigning = true;

            try
            {
                string remoteIpAddress = _httpContextAccessor.HttpContext.GetServerVariable("HTTP_X_FORWARDED_FOR");
                if (string.IsNullOrEmpty(remoteIpAddress))
                {
                    remoteIpAddress = _httpContextAccessor.HttpContext.GetServerVariable("remote_addr");
                    if (string.IsNullOrEmpty(remoteIpAddress))
                    {
                        remoteIpAddress = _httpContextAccessor.HttpContext.Connection.RemoteIpAddress.ToString();
                        if (string.IsNullOrEmpty(remoteIpAddress))
                            remoteIpAddress = _httpContextAccessor.HttpContext.Request.Host.Value;
                    }
                }
                else
                {
                    remoteIpAddress = remoteIpAddress.Split(',').Last().Trim();
                }
                workstation = remoteIpAddress;
                workstation = System.Net.Dns.GetHostEntry(remoteIpAddress).HostName;
            }
            catch(Exception) 
            { 
            
            }

            if (currentPersonService.GetCurrentPersonAuthenticationType().GetValueOrDefault() == IAuthenticationService.AuthenticationType.Forms
                && TransferConfirmAlertConfig.Get().RequireUserAuthentication)
            {
                isSigning = authenticationService.AuthenticateByPassword(currentPersonService.GetCurrentPerson().sPersonLogin, psswd, false, false) > 0;
            }

            if (isSigning)
            {
                Document documentService = new Document(objectPrintService);
                // An empty id list signs nothing yet still returns true; an exception from Sign
                // propagates and leaves the remaining ids unsigned.
                foreach (var documentId in documentIds)
                {
                    documentService.Sign(documentId, workstation);
                }
            }
            else
            {
                AuditLog.LogAuditRecord(AuditLog.MessageType.SIGNED_TRANSFER_PROTOCOL_FAILED, new System.Collections.Generic.SortedDictionary<string, string>(), true);
            }

            return Json(isSigning);
        }
    }
}
