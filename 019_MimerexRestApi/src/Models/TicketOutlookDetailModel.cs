using Mimerex.RestApi.Models.SD;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Mimerex.RestApi.Models
{
    /// <summary>
    /// TicketOutlookDetail Model
    /// </summary>
    [DataContract]
    public class TicketOutlookDetailModel
    {
        /// <summary>
        /// ticketId
        /// </summary>   
        [DataMember(Name = "ticketId")]
        public int TicketId { get; set; }

        /// <summary>
        /// ticketName
        /// </summary> 
        [DataMember(Name = "ticketName")]
        public string TicketName { get; set; }

        /// <summary>
        /// ticketSectionIconId
        /// </summary> 
        [DataMember(Name = "ticketSectionIconId")]
        public int TicketSectionIconId { get; set; }

        /// <summary>
        /// ticketSectionTileColor
        /// </summary> 
        [DataMember(Name = "ticketSectionTileColor")]
        public string TicketSectionTileColor { get; set; }

        /// <summary>
        /// ticketHeaderData
        /// </summary> 
        [DataMember(Name = "ticketHeaderData")]
        public List<TicketData> TicketHeaderData { get; set; }

        /// <summary>
        /// ticketGeneralData
        /// </summary> 
        [DataMember(Name = "ticketGeneralData")]
        public List<TicketData> TicketGeneralData { get; set; }

        /// <summary>
        /// ticketTabs
        /// </summary> 
        [DataMember(Name = "ticketTabs")]
        public List<TicketTabs> TicketTabs { get; set; }
        
        /// <summary>
        /// requesterId
        /// </summary> 
        [DataMember(Name = "requesterId")]
        public int RequesterId { get; set; }
    }
}
