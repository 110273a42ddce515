/*
 * Describes one site offered on a purchase order, including its currency and logo. Address packs
 * the four address parts into a JSON object string.
 */
using Newtonsoft.Json;

namespace Mimerex.WebApp.ViewModels.SD.Ticket
{
    public class PurchaseOrderSiteViewModel
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string Street { get; set; }
        public string City { get; set; }
        public string State { get; set; }
        public string Country { get; set; }
        public bool Main { get; set; }
        public int? LogoId { get; set; }
        public string Currency { get; set; }
        /// <summary>
        /// Serialized again with Newtonsoft.Json on every read, and null parts are written as JSON
        /// null, so Street "A" with the other parts null gives
        /// {"Street":"A","City":null,"State":null,"Country":null}.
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
