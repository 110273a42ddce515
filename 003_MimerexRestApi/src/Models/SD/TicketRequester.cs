/*
 * Contact details of a requester: name, two emails, two phones, a mobile, department, office,
 * position, organization name and other contacts, each written as null when unset.
 */
using System.Runtime.Serialization;

namespace Mimerex.Rest.Api.Models.SD
{
	[DataContract]
	public class TicketRequester
	{
		[DataMember(Name = "id")]
		public int? Id { get; set; }

		[DataMember(Name = "name")]
		public string Name { get; set; }

		[DataMember(Name = "email")]
		public string Email { get; set; }

		[DataMember(Name = "email2")]
		public string Email2 { get; set; }

		[DataMember(Name = "phone")]
		public string Phone { get; set; }

		[DataMember(Name = "phone2")]
		public string Phone2 { get; set; }

		[DataMember(Name = "mobilePhone")]
		public string MobilePhone { get; set; }

		[DataMember(Name = "department")]
		public string Department { get; set; }

		[DataMember(Name = "office")]
		public string Office { get; set; }

		[DataMember(Name = "workPosition")]
		public string WorkPosition { get; set; }

		[DataMember(Name = "organization")]
		public string Organization { get; set; }

		/// <summary>
		/// No [DataMember], so only the organization name is serialized; the id stays out of the
		/// body and is 0 if unset.
		/// </summary>
		public int OrganizationId { get; set; }

		[DataMember(Name = "otherContacts")]
		public string OtherContacts { get; set; }
	}
}
