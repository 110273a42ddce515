using System.Runtime.Serialization;

namespace Mimerex.RestApi.Models.SD
{
    /// <summary>
    /// Options for the selections of acts inside ticket
    /// </summary>
    public enum ActsModeEnum
    {

        /// <summary>
        /// All activities, not attachments.
        /// </summary>
        [EnumMember(Value = "communication")]
        Communication = 1,
        /// <summary>
        /// All acts with iActKind == ActKind3.
        /// </summary>
        [EnumMember(Value = "important")]
        Important = 2,
        /// <summary>
        /// All acts
        /// </summary>
        [EnumMember(Value = "detailed")]
        Detailed = 3,
        /// <summary>
        /// All acts with attachments or iActKind == ActKind3.
        /// </summary>
        [EnumMember(Value = "attachments")]
        Attachments = 4,
        /// <summary>
        /// First 5 acts.
        /// </summary>
        [EnumMember(Value = "requester")]
        Requester = 5
    }
}
