/*
 * Holds one selectable value of a column, with its id, its full text and a short form, as a JSON
 * object.
 */
using System.Runtime.Serialization;

namespace Mimerex.Rest.Api.Models.Common
{
    [DataContract]
    public class ColumnValue
    {
        #region Properties

        [DataMember(Name = "id")]
        public int Id { get; set; }

        [DataMember(Name = "value")]
        public string Value { get; set; }

        [DataMember(Name = "valueShort")]
        public string ValueShort { get; set; }

        #endregion
    }
}
