using System.Runtime.Serialization;

namespace Mimerex.RestApi.Models.Common
{
    /// <summary>
    /// module model
    /// </summary>
    [DataContract]
    public class Module
    {
        /// <summary>
        /// id
        /// </summary>
        [DataMember(Name = "id")]
        public int Id { get; set; }

        /// <summary>
        /// name.
        /// </summary>
        [DataMember(Name = "name")]
        public string Name { get; set; }
    }
}
