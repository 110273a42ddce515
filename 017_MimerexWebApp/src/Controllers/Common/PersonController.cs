/*
 * Holds the dependencies of a partial ASP.NET Core MVC controller. Its constructor receives eleven
 * services through dependency injection and stores each in a readonly field. It also passes a
 * fixed area key and application id to the base controller.
 */
using Mimerex.WebApp.Models;
using Mimerex.WebApp.Service.AM.Interfaces;
using Mimerex.WebApp.Service.Common.Commands.Interfaces;
using Mimerex.WebApp.Service.Common.Interfaces;
using Mimerex.WebApp.Service.Common.Person.Interfaces;
using Mimerex.WebApp.Service.SD.Ticket.Interfaces;
using Azure.Core;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Kiota.Abstractions;
using Microsoft.Kiota.Abstractions.Authentication;
using Newtonsoft.Json;
using System.Net.Http.Headers;

namespace Mimerex.WebApp.Controllers.Common
{
    public partial class PersonController : Infrastructure.Controller
    {
        /// <summary>
        /// Each field is set once in the constructor and read by the controller's actions. ASP.NET
        /// Core builds a new controller per request by default, so these references last only for
        /// that request.
        /// </summary>
        private readonly Repository.Common.Interfaces.IDbRepository dbRepository;
        private readonly Microsoft.AspNetCore.Http.IHttpContextAccessor httpContextAccessor;
        private readonly Service.Common.Interfaces.ICurrentPersonService currentPersonService;
        private readonly Service.Common.Interfaces.ILocaleService localeService;
        /// <summary>
        /// The full name selects the IPersonService interface from the API namespace, whatever
        /// same-named types the using directives bring in.
        /// </summary>
        private readonly API.Common.Service.Interfaces.IPersonService personService;
        private readonly IAssetConfirmationService assetConfirmationService;
        private readonly ITicketService ticketService;
        private readonly IHttpClientFactory httpClientFactory;
        private readonly ICommandsWrapperService commandsWrapperService;
        private readonly IEntraService entraService;
        private readonly IPersonAbsenceService personAbsenceService;

        /// <summary>
        /// The base call binds every instance to "teamManagement" and AppIds.SD, whatever services
        /// are injected.
        /// </summary>
        public PersonController(
            Repository.Common.Interfaces.IDbRepository dbRepository, 
            Microsoft.AspNetCore.Http.IHttpContextAccessor httpContextAccessor,
            Service.Common.Interfaces.ICurrentPersonService currentPersonService,
            Service.Common.Interfaces.ILocaleService localeService,
            API.Common.Service.Interfaces.IPersonService personService,
            IAssetConfirmationService assetConfirmationService,
            ITicketService ticketService,
            IHttpClientFactory httpClientFactory,
            ICommandsWrapperService commandsWrapperService,
            IEntraService entraService,
            IPersonAbsenceService personAbsenceService
            ) : base("teamManagement", Models.AppIds.SD)
        {
            // No argument is null-checked, and the order of the assignments does not matter. A
            // service the container cannot resolve makes activation fail before this body runs.
            this.commandsWrapperService = commandsWrapperService;
            this.dbRepository = dbRepository;
            this.httpContextAccessor = httpContextAccessor;
            this.currentPersonService = currentPersonService;
            this.localeService = localeService;
            this.personService = personService;
            this.assetConfirmationService = assetConfirmationService;
            this.ticketService = ticketService;
            this.httpClientFactory = httpClientFactory;
            this.entraService = entraService;
            this.personAbsenceService = personAbsenceService;
        }
    }
}
