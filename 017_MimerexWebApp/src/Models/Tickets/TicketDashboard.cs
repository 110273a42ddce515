/*
 * Holds one ticket's dashboard entry: its request id, SLA, service, deadline, an inactivity flag,
 * and a category whose enum values are numbered explicitly from 1 to 4.
 */
using Mimerex.API.Common.Model;
using Mimerex.WebApp.Infrastructure.Data;
using Mimerex.WebApp.Models.Database;
using Dapper;
using System;

namespace Mimerex.WebApp.Models.Tickets;

public class TicketDashboard
{
    public int RequestId { get; set; }
    public string SLA { get; set; }
    public string Service { get; set; }
    public DateTime Deadline { get; set; }
    public bool Inactivity { get; set; }

    public enum TicketDashboardTicketCategory
    {
        DeadlineExceeded = 1,
        DeadlineToday = 2,
        Inactive = 3,
        Ok = 4
    };
    public TicketDashboardTicketCategory Category { get; set; }
}
