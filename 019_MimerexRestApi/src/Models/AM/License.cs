/*
 * Describes one software licence as a JSON data contract: its kind, how many units it covers, how
 * many are assigned, its product and its validity window.
 */
namespace Mimerex.RestApi.Models.AM
{
    /// <summary>
    /// A software licence (LicenseRepository's columns).
    /// </summary>
    [DataContract]
    public class License
    {
        [DataMember(Name = "id")]
        public int Id { get; set; }

        [DataMember(Name = "name")]
        public string Name { get; set; }

        [DataMember(Name = "type")]
        public string Type { get; set; }

        [DataMember(Name = "quantityUnit")]
        public string QuantityUnit { get; set; }

        /// <summary>
        /// Nullable, so a licence may carry no quantity, while AssignedNumber is always a number.
        /// </summary>
        [DataMember(Name = "quantity")]
        public int? Quantity { get; set; }

        [DataMember(Name = "assignedNumber")]
        public int AssignedNumber { get; set; }

        [DataMember(Name = "productName")]
        public string ProductName { get; set; }

        /// <summary>
        /// Either end of the validity window may be null, which means that end is not set.
        /// </summary>
        [DataMember(Name = "validFrom")]
        public DateTimeOffset? ValidFrom { get; set; }

        [DataMember(Name = "validTo")]
        public DateTimeOffset? ValidTo { get; set; }
    }
}
