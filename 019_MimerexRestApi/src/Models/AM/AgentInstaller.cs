/*
 * Data contract for an installer payload: content held as a string, plus a file name that defaults
 * to the AgentMsiName constant.
 */
using System.Runtime.Serialization;

namespace Mimerex.RestApi.Models.AM
{
    [DataContract]
    public class AgentInstaller
    {
        public const string AgentMsiName = "MimerexAssetAgent.msi";

        [DataMember(Name = "contentBytes")]
        public string ContentBytes { get; set; }
        [DataMember(Name = "name")]
        public string Name { get; set; } = AgentMsiName;
    }
}
