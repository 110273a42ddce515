/*
 * Data contract for a file record tied to an asset check, with timestamps, owner ids, a note and a
 * web flag, plus a read-only _links block that is rebuilt from its ids on every read.
 */
using System;
using System.Runtime.Serialization;
using System.Web;

namespace Mimerex.Rest.Api.Models.AM
{
	[DataContract]
	public class AssetCheckReaderFile
	{
		[DataMember(Name = "created", EmitDefaultValue = false)]
		public virtual DateTimeOffset? Created { get; set; }

		[DataMember(Name = "exported", EmitDefaultValue = false)]
		public virtual DateTimeOffset? Exported { get; set; }

		[DataMember(Name = "imported", EmitDefaultValue = false)]
		public virtual DateTimeOffset? Imported { get; set; }

		/// <summary>
		/// With EmitDefaultValue false, an Id of 0 and a Web of false are left out of the output,
		/// just like the null members.
		/// </summary>
		[DataMember(Name = "id", EmitDefaultValue = false)]
		public virtual int Id { get; set; }

		[DataMember(Name = "assetCheckId", EmitDefaultValue = false)]
		public virtual int? AssetCheckId { get; set; }

		[DataMember(Name = "personId", EmitDefaultValue = false)]
		public virtual int? PersonId { get; set; }

		[DataMember(Name = "note", EmitDefaultValue = false)]
		public virtual string Note { get; set; }

		[DataMember(Name = "name", EmitDefaultValue = false)]
		public virtual string Name { get; set; }

		[DataMember(Name = "web", EmitDefaultValue = false)]
		public virtual bool Web { get; set; }

		[DataMember(Name = "_links", EmitDefaultValue = false)]
		public AssetCheckReaderFileLinks Links
		{
			get
			{
				// Built fresh on each get from Id and AssetCheckId, so Id 5 gives
				// "assetChecksReaderFiles/5/assets"; a null AssetCheckId interpolates as empty,
				// giving "assetChecks/".
				return new AssetCheckReaderFileLinks
				{
					Self = new Link($"assetChecksReaderFiles/{Id}"),
					Assets = new Link($"assetChecksReaderFiles/{Id}/assets"),
					AssetCheck = new Link($"assetChecks/{AssetCheckId}"),
				};
			}
			// Incoming _links values are dropped, because the getter derives the links.
			set { }
		}
	}
}
