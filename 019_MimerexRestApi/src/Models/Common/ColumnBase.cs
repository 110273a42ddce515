using System.Runtime.Serialization;

namespace Mimerex.RestApi.Models.Common
{
    /// <summary>
    /// database reader column base class
    /// </summary>
    [DataContract]
    public class ColumnBase
    {
        /// <summary>
        /// Unique identifier of column.
        /// </summary>
        [DataMember(Name = "id")]
        public int Id { get; set; }

        /// <summary>
        /// Name of column.
        /// </summary>
        [DataMember(Name = "name")]
        public string Name { get; set; }
    }
}
