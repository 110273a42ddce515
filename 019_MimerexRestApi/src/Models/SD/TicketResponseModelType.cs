/*
 * Ticket response shapes, serialized as the strings default and appDetail.
 */
using System.Runtime.Serialization;

namespace Mimerex.RestApi.Models.SD
{
    public enum TicketResponseModelType
    {
        [EnumMember(Value="default")]
        Default = 1,
        [EnumMember(Value="appDetail")]
        AppDetail = 2,
    }
}
