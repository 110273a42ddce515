/*
 * A ticket state with id, name, order, custom items and a behavior value from the nested
 * BehaviorEnum. Order is a plain int that defaults to 0. Behavior also defaults to 0, which
 * matches no member of the enum.
 */
using Mimerex.RestApi.Models.Common;
using System.Runtime.Serialization;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Mimerex.RestApi.Models.SD
{
    [DataContract]
    public class TicketState : ICustomItemEntity
    {
        [DataMember(Name = "id")]
        public int Id { get; set; }


        [DataMember(Name = "name")]
        public string Name { get; set; }


        [DataMember(Name = "customItems")]
        public CustomItemWrapper CustomItems { get; set; }


        [DataMember(Name = "order")]
        public int Order { get; set; }


        [DataMember(Name = "behavior")]
        public BehaviorEnum Behavior { get; set; }


        /// <summary>
        /// The converter writes member names as strings under System.Text.Json, while data contract
        /// serializers use the EnumMember values. The two agree only because each value equals its
        /// member name.
        /// </summary>
        [JsonConverter(typeof(JsonStringEnumConverter))]
        public enum BehaviorEnum
        {
            /// <summary>
            /// Numbers are explicit and not contiguous, so keep each existing number when adding or
            /// reordering members.
            /// </summary>
            [EnumMember(Value = "NewRequest")]
            NewRequest = 1,


            [EnumMember(Value = "AssignToSolver")]
            AssignToSolver = 2,


            [EnumMember(Value = "Resolve")]
            Resolve = 3,


            [EnumMember(Value = "Reopen")]
            Reopen = 4,


            [EnumMember(Value = "Delete")]
            Delete = 6,


            [EnumMember(Value = "RestoreDeleted")]
            RestoreDeleted = 7,


            [EnumMember(Value = "ApprovingExpired")]
            ApprovingExpired = 9,


            [EnumMember(Value = "ManualStateChange")]
            ManualStateChange = 10,


            [EnumMember(Value = "Closed")]
            Closed = 11
        }

    }
}
