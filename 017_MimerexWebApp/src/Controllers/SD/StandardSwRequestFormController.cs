/*
 * Serves a software installation request form. LoadPage puts two dropdown lists into ViewData:
 * valid products and non-hidden computers. Process turns the posted product and computer ids back
 * into names and files a ticket through CreateTicket. Both methods open a connection scope and run
 * Dapper queries inside its transaction. LoadPage answers 403 Forbidden unless the standard HW/SW
 * request form is activated.
 */
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Infrastructure.Data;
using Mimerex.WebApp.Infrastructure.Custom;
using Mimerex.WebApp.Models;
using Mimerex.WebApp.Resources;
using Dapper;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc.Rendering;
using System.Collections.Generic;
using System.Linq;
using System.Net;

namespace Mimerex.WebApp.Controllers.SD
{
    public class StandardSwRequestFormController : CustomPageController
    {
        public StandardSwRequestFormController(IHttpContextAccessor httpContextAccessor) : base(httpContextAccessor) { }

        protected override void Process(string TicketBody)
        {
            string software;
            string computer;
            using (ScopeInfo scopeInfo = ConnectionScope.Get())
            {
                // The dropdown Value holds the id as text, so int.Parse throws on a non-numeric
                // value, and First throws if no product row matches the id.
                var software_name = scopeInfo.Connection.Query(@"
                SELECT TOP 1 txtProductName
                FROM vProduct
                WHERE intProductId = @productId", new { productId = int.Parse(this.Model.SWDropList.Value) }, scopeInfo.Transaction);
                software = software_name.First().txtProductName;
                // The computer lookup keeps the IsHidden = 0 filter, so the id of a hidden
                // computer returns no row and First throws.
                var computer_name = scopeInfo.Connection.Query(@"
                SELECT txtFullComputerName
                FROM vComputer
                WHERE intNodeId = @nodeId AND IsHidden = 0", new { nodeId = int.Parse(this.Model.PCDropList.Value) }, scopeInfo.Transaction);
                computer = computer_name.First().txtFullComputerName;
            }
            // The sender address passed to CreateTicket is the SectionName of the HdSection stored
            // in the model under the key HdSection1.
            string senderEmail = ((HdSection)this.Model["HdSection1"]).SectionName;
            string ticketSubject = $"{Localization.ApplicationInstallationRequest}: {software} - {computer}";
            // The body puts application, target computer and the Duvod text on three lines joined
            // by \n. For product X on computer PC1, the subject reads
            // "<ApplicationInstallationRequest>: X - PC1".
            string ticketBody = $"{Localization.Application}: {software}\n{Localization.TargetComputer}: {computer}\n{Localization.Reason}: {this.Model.Duvod}";
            this.CreateTicket(senderEmail, ticketSubject, ticketBody);
        }

        protected override void ConfigControls()
        {
        }

        protected override void LoadPage()
        {
            // The check runs before any query, so a disabled form does no database work.
            if (!ActivationHelper.IsStandardHWSWRequestFormActivated)
            {
                throw new CustomHttpException(HttpStatusCode.Forbidden, Localization.IsStandardHWSWRequestFormActivated);
            }
            string computerName = "";
            using (ScopeInfo scopeInfo = ConnectionScope.Get())
            {
                var listOfSW = scopeInfo.Connection.Query(@"
                SELECT txtProductName, intProductId 
                FROM vProduct 
                WHERE ProductStateId = 3 AND bolValid = 1 
                ORDER BY txtProductName", null, scopeInfo.Transaction);
                // Product ids become string option values; Process turns them back into numbers
                // with int.Parse.
                List<SelectListItem> listOfProductSelectListItems = listOfSW.Select(s => new SelectListItem
                {
                    Text = s.txtProductName,
                    Value = s.intProductId.ToString(),
                    Selected = false
                }).ToList();

                // computerName is still empty here, so this branch lists every non-hidden
                // computer. The list is sorted by txtComputerName but shows txtFullComputerName.
                if (computerName == "")
                {
                    var listOfPC = scopeInfo.Connection.Query(@"
                    SELECT txtFullComputerName, intNodeId 
                    FROM vComputer WHERE IsHidden = 0 
                    ORDER BY txtComputerName", null, scopeInfo.Transaction);
                    List<SelectListItem> listOfPCSelectListItem = listOfPC.Select(s => new SelectListItem
                    {
                        Text = s.txtFullComputerName,
                        Value = s.intNodeId.ToString(),
                        Selected = false
                    }).ToList();
                    ViewData["listOfSWs"] = listOfProductSelectListItems;
                    ViewData["listOfPCs"] = listOfPCSelectListItem;
                }
                else
                {
                    // Appending % makes the LIKE a prefix match on txtPath: a value "A" matches
                    // any path that starts with "A".
                    computerName += "%";
                    var listOfPC = scopeInfo.Connection.Query(@"
                    SELECT txtFullComputerName, intNodeId 
                    FROM vComputer 
                    WHERE IsHidden = 0 AND txtPath LIKE @folderName ORDER BY txtComputerName", new { folderName = computerName }, scopeInfo.Transaction);
                    List<SelectListItem> listOfPCSelectListItem = listOfPC.Select(s => new SelectListItem
                    {
                        Text = s.txtFullComputerName,
                        Value = s.intNodeId.ToString(),
                        Selected = false
                    }).ToList();
                    ViewData["listOfSWs"] = listOfProductSelectListItems;
                    ViewData["listOfPCs"] = listOfPCSelectListItem;
                }
            }
        }
    }
}
