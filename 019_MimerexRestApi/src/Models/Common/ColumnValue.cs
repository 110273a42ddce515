using System.Runtime.Serialization;

namespace Mimerex.RestApi.Models.Common
{
    /// <summary>
    /// database reader column value model
    /// </summary>
    [DataContract]
    public class ColumnValue
    {
        /// <summary>
        /// Id
        /// </summary>
        [DataMember(Name = "id")]
        public int Id { get; set; }

        /// <summary>
        /// Value.
        /// </summary>
        [DataMember(Name = "value")]
        public string Value { get; set; }

        /// <summary>
        /// ValueShort.
        /// </summary>
        [DataMember(Name = "valueShort")]
        public string ValueShort { get; set; }
    }
}
