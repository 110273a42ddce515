/*
 * Routes a tab request to the service registered for the active tab name. Names that match no
 * built-in tab are resolved as custom tabs for the ticket and the current person.
 */
using Mimerex.API.Common.Model.CustomApps;
using Mimerex.WebApp.Models.Detail;
using Mimerex.WebApp.Models.SD.Ticket.Detail;
using Mimerex.WebApp.Service.Common.Detail.Interfaces;
using Mimerex.WebApp.Service.Common.Interfaces;
using Mimerex.WebApp.Service.SD.Ticket.TabDetails.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Mimerex.WebApp.Service.SD.Ticket.TabDetails
{
	public class TicketTabDetailFactory : ITicketTabDetailFactory
	{
		private readonly Dictionary<string, ITicketTabDetailService> services;
		private readonly ICustomTabsService customTabsService;
		private readonly ICurrentPersonService currentPersonService;

		public TicketTabDetailFactory(IEnumerable<ITicketTabDetailService> tabDetailServices, ICustomTabsService customTabsService,
			ICurrentPersonService currentPersonService)
		{
			// Tab names are matched ignoring case. Two services whose names differ only by case,
			// such as "general" and "GENERAL", make ToDictionary throw when the factory is
			// constructed.
			services = tabDetailServices.ToDictionary(s => s.TabName, StringComparer.OrdinalIgnoreCase);
			this.customTabsService = customTabsService;
			this.currentPersonService = currentPersonService;
		}

		public async Task<DetailBaseTabDetailModel> CreateTabDetailAsync(TicketDetailContentModel model, CancellationToken cancellationToken)
		{
			if (services.TryGetValue(model.ActiveTab, out ITicketTabDetailService service))
			{
				return await service.CreateTabDetailAsync(model, cancellationToken);
			}

			// Unknown names fall through to custom tabs, using the model Id rather than the ticket
			// model's id.
			return customTabsService.GetCustomActiveTab(model.ActiveTab, Entity.Ticket, model.Id, currentPersonService.GetCurrentPersonId());
		}
	}
}
