/*
 * Data contract holding an agent's version string, keyed, defaulting to "0.0.0".
 */
using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;

namespace Mimerex.RestApi.Models.AM
{
    [DataContract]
    public class Agent
    {
        [Key]
        [DataMember(Name = "version")]
        public string Version { get; set; } = "0.0.0";
    }
}
