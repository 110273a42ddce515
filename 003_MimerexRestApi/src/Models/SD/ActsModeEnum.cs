/*
 * Act modes numbered from 1, with EnumMember giving the lower-case names used in serialized text.
 */
using System.Runtime.Serialization;

namespace Mimerex.Rest.Api.Models.SD
{
    public enum ActsModeEnum
    {
        [EnumMember(Value = "communication")]
        Communication = 1,
        [EnumMember(Value = "important")]
        Important = 2,
        [EnumMember(Value = "detailed")]
        Detailed = 3
    }
}
