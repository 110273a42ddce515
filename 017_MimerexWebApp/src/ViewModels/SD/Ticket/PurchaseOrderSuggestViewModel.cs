/*
 * Defines suggestion rows for purchase orders: a base row with id, name and icon, extended by a
 * product row and a vendor row. The vendor row builds its Address the same way as the site model
 * does, as a JSON string of its four address parts.
 */
using Newtonsoft.Json;

namespace Mimerex.WebApp.ViewModels.SD.Ticket
{
    public class PurchaseOrderSuggestViewModel
    {
        public int Id { get; set; }

        public string Name { get; set; }
        public int? IconId { get; set; }
        public string IconUrl { get; set; }
    }

    public class PurchaseOrderProductViewModel : PurchaseOrderSuggestViewModel
    {
        public string Category { get; set; }
        public string PartNumber { get; set; }
        /// <summary>
        /// Price is kept as text and is not parsed or checked here.
        /// </summary>
        public string Price { get; set; }
        public int Quantity { get; set; }

    }

    public class PurchaseOrderVendorViewModel : PurchaseOrderSuggestViewModel
    {
        public string Street { get; set; }
        public string City { get; set; }
        public string State { get; set; }
        public string Country { get; set; }
        public string Phone { get; set; }
        public string Email { get; set; }
        public string Web { get; set; }
        public string Currency { get; set; }
        /// <summary>
        /// Rebuilt on each read, and Phone, Email, Web and Currency are left out of the JSON.
        /// </summary>
        public string Address => JsonConvert.SerializeObject(new
        {
            Street = this.Street,
            City = this.City,
            State = this.State,
            Country = this.Country
        });
    }
}
