/*
 * Request body for a new ticket: priority, impact and urgency from the base class, plus requester,
 * service, name, HTML description, SLA, custom items, linked object ids and message, device and
 * organization fields.
 */
using Mimerex.Rest.Api.Infrastructure.Helpers;
using Mimerex.API.Common.Model;
using Mimerex.Rest.Api.Models.Common;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Text.Json.Serialization;

namespace Mimerex.Rest.Api.Models.SD
{
	[DataContract]
	public class CreateTicket : PriorityImpactUrgencyFields
	{
		[DataMember(Name = "attachments")]
        public List<Attachment> Attachments { get; set; }

		[DataMember(Name = "requester")]
		public UserBase Requester { get; set; }

		[DataMember(Name = "requestedForPersonId")]
		public int? RequestedForPersonId { get; set; }

		/// <summary>
		/// Not nullable, so a body without serviceId binds as 0 rather than null.
		/// </summary>
		[DataMember(Name = "serviceId")]
		public int ServiceId { get; set; }

		[DataMember(Name = "name")]
		public string Name { get; set; }

		[DataMember(Name = "descriptionHtml")]
		public string DescriptionHtml { get; set; }

		[DataMember(Name = "slaId")]
		public int? SlaId { get; set; }

        /// <summary>
        /// Custom items arrive in a CustomItemWrapper, whose ToColumnValues turns them into column
        /// values.
        /// </summary>
        [DataMember(Name = "customItems")]
        public CustomItemWrapper CustomItems { get; set; }

		/// <summary>
		/// Ids of linked objects; null when omitted, which differs from an empty list.
		/// </summary>
		[DataMember(Name = "objects")]
		public List<int> Objects { get; set; }

		[DataMember(Name = "messageId")]
		public string MessageId { get; set; }

		[DataMember(Name = "deviceNumber")]
		public string DeviceNumber { get; set; }

		[DataMember(Name = "relatedOrganization")]
		public string RelatedOrganization { get; set; }
	}
}
