/*
 * Builds the ticket dashboard. Create fetches dashboard rows from TicketsService, treating a
 * missing solver flag as true. The constructor then reduces the rows to three overall counts and
 * one chart row per SLA and service pair.
 */
using Mimerex.WebApp.Models.Tickets;
using Mimerex.WebApp.Service.SD;
using Mimerex.WebApp.Service.SD.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using static Mimerex.WebApp.Models.Tickets.TicketDashboard;

namespace Mimerex.WebApp.ViewModels.SD.Tickets
{
    public class TicketsDashboardViewModel
    {
        public int DeadlineExceeded { get; set; }
        public int DeadlineToday { get; set; }
        public int Inactive { get; set; }
        public IEnumerable<TicketsCategoriesChartViewModel> CategoriesChart { get; set; }

        public static TicketsDashboardViewModel Create(bool? solver = null)
        {
            if (!solver.HasValue)
                solver = true;
            ITicketsService ticketsService = new TicketsService();
            IEnumerable<TicketDashboard> dbmodel = ticketsService.GetDashboardData(solver.Value);
            TicketsDashboardViewModel model = new TicketsDashboardViewModel(dbmodel);
            return model;
        }

        public TicketsDashboardViewModel() { }

        public TicketsDashboardViewModel(IEnumerable<TicketDashboard> dbmodel)
        {
            // Each count walks the whole sequence again; Ok rows are not totalled here, only in
            // the chart.
            DeadlineExceeded = dbmodel.Count(x => x.Category == TicketDashboardTicketCategory.DeadlineExceeded);
            DeadlineToday = dbmodel.Count(x => x.Category == TicketDashboardTicketCategory.DeadlineToday);
            Inactive = dbmodel.Count(x => x.Category == TicketDashboardTicketCategory.Inactive);

            // The anonymous key groups by value, so rows sharing SLA and Service land in one chart
            // entry. The query is deferred and runs each time CategoriesChart is enumerated. For
            // example, rows (A,X,exceeded), (A,X,ok) and (B,X,today) give two entries: A/X with 1
            // exceeded and 1 ok, and B/X with 1 today.
            CategoriesChart = dbmodel.GroupBy(x => new { x.SLA, x.Service })
                .Select(x => new TicketsCategoriesChartViewModel
                {
                    SLA = x.Key.SLA,
                    Service = x.Key.Service,
                    DeadlineExceeded = x.Count(y => y.Category == TicketDashboardTicketCategory.DeadlineExceeded),
                    DeadlineToday = x.Count(y => y.Category == TicketDashboardTicketCategory.DeadlineToday),
                    Inactive = x.Count(y => y.Category == TicketDashboardTicketCategory.Inactive),
                    Ok = x.Count(y => y.Category == TicketDashboardTicketCategory.Ok)
                });
        }
    }
}
