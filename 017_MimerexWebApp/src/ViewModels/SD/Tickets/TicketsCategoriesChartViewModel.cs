/*
 * One row of the ticket category chart: a service and SLA pair with counts of tickets per deadline
 * state, serialized under short JSON names.
 */
using Newtonsoft.Json;

namespace Mimerex.WebApp.ViewModels.SD.Tickets
{
    public class TicketsCategoriesChartViewModel
    {
        [JsonProperty("service")]
        public string Service { get; set; }
        
        /// <summary>
        /// Serialized as "y", not "sla".
        /// </summary>
        [JsonProperty("y")]
        public string SLA { get; set; }

        [JsonProperty("exceeded")]
        public int DeadlineExceeded { get; set; }

        [JsonProperty("today")]
        public int DeadlineToday { get; set; }

        [JsonProperty("inactive")]
        public int Inactive { get; set; }

        [JsonProperty("ok")]
        public int Ok { get; set; }
    }
}
