/*
 * Asset-management models for objects, their properties and links to other objects, plus a request
 * body for creating an object; each response type exposes a _links block computed from its ids on
 * every read, and its setter ignores incoming values.
 */
using static Mimerex.API.AM.Model.Kind;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Mimerex.RestApi.Models.AM
{
	/// <summary>
	/// A link from one object to another, with custom items and whether the link is direct; Id 0,
	/// ObjectId 0, a null Type and IsDirect false are left out of the output.
	/// </summary>
	[DataContract]
	public class ObjectLink : Common.ICustomItemEntity
	{
		[DataMember(Name = "customItems")]
		public SD.CustomItemWrapper CustomItems { get; set; }

		[DataMember(Name = "id", EmitDefaultValue = false)]
		public int Id { get; set; }

		[DataMember(Name = "type", EmitDefaultValue = false)]
		public string Type { get; set; }

		[DataMember(Name = "objectId", EmitDefaultValue = false)]
		public int ObjectId { get; set; }

		[DataMember(Name = "isDirect", EmitDefaultValue = false)]
		public bool IsDirect { get; set; }

		[DataMember(Name = "_links", EmitDefaultValue = false)]
		public ObjectLinkLinks _Links
		{
			// Built from ObjectId, not Id, so ObjectId 12 gives a self link "objects/12".
			get { return new ObjectLinkLinks { Object = new Link($"objects/{ObjectId}") }; }
			set { }
		}
	}

	[DataContract]
	public class ObjectLinkLinks
	{
		/// <summary>
		/// Named Object in code but written as "self".
		/// </summary>
		[DataMember(Name = "self")]
		public Link Object { get; set; }
	}

	[DataContract]
	public class PropertyLinks
	{
		[DataMember(Name = "parent")]
		public Link Parent { get; set; }
	}

	[DataContract]
	public class ObjectLinks
	{
		[DataMember(Name = "self")]
		public Link Self { get; set; }

		[DataMember(Name = "parent")]
		public Link Parent { get; set; }

		[DataMember(Name = "properties")]
		public Link Properties { get; set; }
	}

	[DataContract]
	public class Link
	{
		/// <summary>
		/// The only constructor takes the href, which is stored as given, a relative path such as
		/// "objects/12".
		/// </summary>
		public Link(string href)
		{
			Href = href;
		}

		[DataMember(Name = "href")]
		public string Href { get; set; }
	}

	[DataContract]
	public class CreateObject
	{
		/// <summary>
		/// Every member starts as null.
		/// </summary>
		public CreateObject() { }

		/// <summary>
		/// The new object is made from a template or as a copy of an object: one of the two ids
		/// is given.
		/// </summary>
		[DataMember(Name = "templateObjectId")]
		public int? TemplateObjectId { get; set; }

		[DataMember(Name = "duplicatedObjectId")]
		public int? DuplicatedObjectId { get; set; }

		/// <summary>
		/// Properties, by id, whose generated values the new object does not take.
		/// </summary>
		[DataMember(Name = "excludeGeneratingPropertyKindIds")]
		public List<ObjectProperty> ExcludeGeneratingPropertyKindIds { get; set; }

		[DataMember(Name = "parentObjectId")]
		public int? ParentObjectId { get; set; }
	}

	/// <summary>
	/// A property of an object; ObjectId is excluded from serialization and only feeds the parent
	/// link, so an unset ObjectId yields "objects/0".
	/// </summary>
	[DataContract]
	public class ObjectProperty : ObjectPropertyBase
	{
		[DataMember(Name = "id")]
		public int? Id { get; set; }

		[DataMember(Name = "nameOrder")]
		public int? NameOrder { get; set; }

		/// <summary>
		/// The name of the property's data type (e.g. "number") and, for numbers, its decimal places.
		/// </summary>
		[DataMember(Name = "dataType")]
		public string DataType { get; set; }

		[DataMember(Name = "precision")]
		public int? Precision { get; set; }

		[IgnoreDataMember]
		public int ObjectId { get; set; }

		[DataMember(Name = "_links", EmitDefaultValue = false)]
		public PropertyLinks Links
		{
			get { return new PropertyLinks { Parent = new Link($"objects/{ObjectId}") }; }
			set { }
		}

		/// <summary>
		/// Has no [DataMember], so it is not part of the serialized form.
		/// </summary>
		public KindCode KindCode { get; set; }
	}

	[DataContract]
	public class ObjectPropertyBase
	{
		[DataMember(Name = "name")]
		public string Name { get; set; }

		[DataMember(Name = "value")]
		public string Value { get; set; }
	}

	/// <summary>
	/// An asset object with its kind, path, flags, outgoing links and properties; most members are
	/// omitted when null, but links and DynamicProperties are written even when null.
	/// </summary>
	[DataContract]
	public class Object
	{
		[DataMember(Name = "id", EmitDefaultValue = false)]
		public int? Id { get; set; }

		[DataMember(Name = "name", EmitDefaultValue = false)]
		public string Name { get; set; }

		[DataMember(Name = "path", EmitDefaultValue = false)]
		public string Path { get; set; }

		[DataMember(Name = "kindId", EmitDefaultValue = false)]
		public int? KindId { get; set; }

		[DataMember(Name = "kindName", EmitDefaultValue = false)]
		public string KindName { get; set; }

		[DataMember(Name = "hidden", EmitDefaultValue = false)]
		public bool? Hidden { get; set; }

		[DataMember(Name = "parentObjectId", EmitDefaultValue = false)]
		public int? ParentObjectId { get; set; }

		/// <summary>
		/// Serialized as "links", separate from the computed "_links" block below.
		/// </summary>
		[DataMember(Name = "links")]
		public List<ObjectLink> Links { get; set; }

		[DataMember(Name = "_links", EmitDefaultValue = false)]
		public ObjectLinks _Links
		{
			get
			{
				// Id 12 with parent 3 gives self "objects/12", properties "objects/12/properties"
				// and parent "objects/3"; with no parent, Parent is null, and a null Id leaves its
				// segment empty, as in "objects/".
				return new ObjectLinks
				{
					Parent = ParentObjectId.HasValue ? new Link($"objects/{ParentObjectId}") : null,
					Self = new Link($"objects/{Id}"),
					Properties = new Link($"objects/{Id}/properties"),
				};
			}
			set { }
		}

		/// <summary>
		/// No Name is given, so the member name DynamicProperties is the key that is used.
		/// </summary>
		[DataMember]
		public IDictionary<string, object> DynamicProperties { get; set; }

		[DataMember(Name = "properties", EmitDefaultValue = false)]
		public IEnumerable<ObjectProperty> Properties { get; set; }

		[DataMember(Name = "isTemplate", EmitDefaultValue = false)]
		public bool? IsTemplate { get; set; }

		[DataMember(Name = "isActive", EmitDefaultValue = false)]
		public bool? IsActive { get; set; }

		/// <summary>
		/// The object's properties by name, filled on $expand=propertyMap.
		/// </summary>
		[DataMember(Name = "propertyMap", EmitDefaultValue = false)]
		public ObjectPropertyMap PropertyMap { get; set; }

		/// <summary>
		/// The services offered for the object's class, filled on $expand=services.
		/// </summary>
		[DataMember(Name = "services", EmitDefaultValue = false)]
		public IEnumerable<Mimerex.RestApi.Models.SD.Service> Services { get; set; }
	}
}
