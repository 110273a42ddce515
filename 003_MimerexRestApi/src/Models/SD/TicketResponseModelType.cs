/*
 * Ticket response kinds numbered from 1, serialized as "default" and "appDetail" through
 * EnumMember.
 */
using System.Runtime.Serialization;

namespace Mimerex.Rest.Api.Models.SD
{
    public enum TicketResponseModelType
    {
        [EnumMember(Value = "default")]
        Default = 1,
        [EnumMember(Value = "appDetail")]
        AppDetail = 2
    }
}
