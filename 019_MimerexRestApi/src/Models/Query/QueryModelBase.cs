/*
 * Gives each derived query model an "id" key and a CustomItems dictionary that starts empty rather
 * than null.
 */
using System.ComponentModel.DataAnnotations;

namespace Mimerex.RestApi.Models.Query
{
    public class QueryModelBase
    {
        [Key]
        [DataMember(Name = "id")]
        public virtual int Id { get; set; }
        /// <summary>
        /// CustomItems has no DataMember attribute, so serializers that honour data contracts skip
        /// it.
        /// </summary>
        public Dictionary<string, object> CustomItems { get; set; } = [];
    }
}
