/*
 * Describes a registry entry by root key id, path, name and value as an internal data contract.
 * Its strings default to empty.
 */
using System.Runtime.Serialization;

namespace Mimerex.API.AM.Model.SwLibrary
{
    [DataContract]
    class SwLibUnknownRegister
    {
        [DataMember(Name = "rootRegKeyId")]
        public short RootRegKeyId { get; set; }

        [DataMember(Name = "path")]
        public string Path { get; set; } = string.Empty;

        [DataMember(Name = "name")]
        public string Name { get; set; } = string.Empty;

        [DataMember(Name = "value")]
        public string Value { get; set; } = string.Empty;
    }
}
