/*
 * Describes a ticket state with its id, name, custom items, order and behavior. BehaviorEnum ties
 * each state to a lifecycle action and is written as its EnumMember string.
 */
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Mimerex.Rest.Api.Models.SD
{
    [DataContract]
    public class TicketState
    {
        #region Properties

        [DataMember(Name = "id")]
        public int Id { get; set; }

        [DataMember(Name = "name")]
        public string Name { get; set; }

        [DataMember(Name = "customItems")]
        public CustomItemWrapper CustomItems { get; set; }

        /// <summary>
        /// The sort position of the state among the others.
        /// </summary>
        [DataMember(Name = "order")]
        public int Order { get; set; }

        /// <summary>
        /// Not nullable, so a state sent without a behavior gets the default 0, which names no
        /// member.
        /// </summary>
        [DataMember(Name = "behavior")]
        public BehaviorEnum Behavior { get; set; }

        /// <summary>
        /// The numbers skip 5 and 8, and the stored values depend on these exact assignments, so
        /// add new members with unused numbers. The wire strings match the member names exactly.
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        public enum BehaviorEnum
        {
            [EnumMember(Value = "NewRequest")] NewRequest = 1,
            [EnumMember(Value = "AssignToSolver")] AssignToSolver = 2,
            [EnumMember(Value = "Resolve")] Resolve = 3,
            [EnumMember(Value = "Reopen")] Reopen = 4,
            [EnumMember(Value = "Delete")] Delete = 6,
            [EnumMember(Value = "RestoreDeleted")] RestoreDeleted = 7,
            [EnumMember(Value = "ApprovingExpired")] ApprovingExpired = 9,
            [EnumMember(Value = "ManualStateChange")] ManualStateChange = 10,
            [EnumMember(Value = "Closed")] Closed = 11,
        };
        #endregion
    }
}
