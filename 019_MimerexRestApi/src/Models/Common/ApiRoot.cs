using System.Runtime.Serialization;

namespace Mimerex.RestApi.Models.Common
{
    /// <summary>
    /// restapi service root model
    /// </summary>
    [DataContract]
    public class ApiRoot
    {
        /// <summary>
        /// name
        /// </summary>
        [DataMember(Name = "name")]
        public string Name { get; set; }
        /// <summary>
        /// mimerexVersion
        /// </summary>
        [DataMember(Name = "mimerexVersion")]
        public string MimerexVersion { get; set; }
        /// <summary>
        /// apiVersion
        /// </summary>
        [DataMember(Name = "apiVersion")]
        public string ApiVersion { get; set; }
        /// <summary>
        /// doc
        /// </summary>
        [DataMember(Name = "doc")]
        public string Doc { get; set; }
    }
}
