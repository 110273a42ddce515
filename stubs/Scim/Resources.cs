// A replacement for the SCIM library (Microsoft.SCIM), written for this project: the SCIM 2.0
// resources (users with the enterprise extension, groups) and their parts, as the Mimerex SCIM
// providers read and fill them, with their SCIM JSON names, and the list response of a query.
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Microsoft.SCIM
{
    public static class SchemaIdentifiers
    {
        public const string Core2User = "urn:ietf:params:scim:schemas:core:2.0:User";
        public const string Core2Group = "urn:ietf:params:scim:schemas:core:2.0:Group";
        public const string Core2EnterpriseUser = "urn:ietf:params:scim:schemas:extension:enterprise:2.0:User";
    }

    /// <summary>A SCIM resource: its id here, its id in the provisioning client, its schemas.</summary>
    public abstract class Resource
    {
        [JsonProperty("schemas")]
        public IEnumerable<string> Schemas { get; set; }

        [JsonProperty("id")]
        public string Identifier { get; set; }

        [JsonProperty("externalId")]
        public string ExternalIdentifier { get; set; }
    }

    /// <summary>The answer to a query: a SCIM 2.0 list response.</summary>
    public class QueryResponse<TResource> where TResource : Resource
    {
        public QueryResponse(IReadOnlyCollection<TResource> resources)
        {
            Resources = resources;
            TotalResults = resources.Count;
            ItemsPerPage = resources.Count;
        }

        [JsonProperty("schemas")]
        public IEnumerable<string> Schemas { get; } = new[] { "urn:ietf:params:scim:api:messages:2.0:ListResponse" };

        [JsonProperty("totalResults")]
        public int TotalResults { get; set; }

        [JsonProperty("itemsPerPage")]
        public int ItemsPerPage { get; set; }

        [JsonProperty("startIndex")]
        public int StartIndex { get; set; } = 1;

        [JsonProperty("Resources")]
        public IReadOnlyCollection<TResource> Resources { get; }
    }

    public class Member
    {
        [JsonProperty("value")]
        public string Value { get; set; }

        [JsonProperty("type")]
        public string TypeName { get; set; }

        [JsonProperty("display")]
        public string Display { get; set; }
    }

    public class Core2Group : Resource
    {
        public Core2Group()
        {
            Schemas = new[] { SchemaIdentifiers.Core2Group };
        }

        [JsonProperty("displayName")]
        public string DisplayName { get; set; }

        [JsonProperty("description")]
        public string Description { get; set; }

        [JsonProperty("members")]
        public IEnumerable<Member> Members { get; set; }

        /// <summary>The directory tenant the group belongs to (kept here, not sent).</summary>
        [JsonIgnore]
        public int? TenantId { get; set; }
    }

    /// <summary>A typed, multi-valued attribute entry ("work", "mobile", ...).</summary>
    public abstract class TypedItem
    {
        [JsonProperty("type")]
        public string ItemType { get; set; }

        [JsonProperty("primary")]
        public bool Primary { get; set; }
    }

    public abstract class TypedValue : TypedItem
    {
        [JsonProperty("value")]
        public string Value { get; set; }
    }

    public class ElectronicMailAddress : TypedValue
    {
    }

    public class PhoneNumber : TypedValue
    {
    }

    public class Address : TypedItem
    {
        [JsonProperty("formatted")]
        public string Formatted { get; set; }

        [JsonProperty("streetAddress")]
        public string StreetAddress { get; set; }

        [JsonProperty("locality")]
        public string Locality { get; set; }

        [JsonProperty("region")]
        public string Region { get; set; }

        [JsonProperty("postalCode")]
        public string PostalCode { get; set; }

        [JsonProperty("country")]
        public string Country { get; set; }
    }

    public class Name
    {
        [JsonProperty("formatted")]
        public string Formatted { get; set; }

        [JsonProperty("familyName")]
        public string FamilyName { get; set; }

        [JsonProperty("givenName")]
        public string GivenName { get; set; }

        [JsonProperty("middleName")]
        public string MiddleName { get; set; }

        [JsonProperty("honorificPrefix")]
        public string HonorificPrefix { get; set; }

        [JsonProperty("honorificSuffix")]
        public string HonorificSuffix { get; set; }
    }

    public class Manager
    {
        [JsonProperty("value")]
        public string Value { get; set; }
    }

    /// <summary>The enterprise user extension (urn:ietf:params:scim:schemas:extension:enterprise:2.0:User).</summary>
    public class ExtensionAttributeEnterpriseUser2
    {
        [JsonProperty("employeeNumber")]
        public string EmployeeNumber { get; set; }

        [JsonProperty("costCenter")]
        public string CostCenter { get; set; }

        [JsonProperty("organization")]
        public string Organization { get; set; }

        [JsonProperty("division")]
        public string Division { get; set; }

        [JsonProperty("department")]
        public string Department { get; set; }

        [JsonProperty("manager")]
        public Manager Manager { get; set; }
    }

    /// <summary>
    /// Microsoft.SCIM's Core2EnterpriseUser has no TenantId, PersonCustExtension or
    /// TblPropertyExtension, but this stub adds all three. TenantId is marked JsonIgnore. The other
    /// two have neither JsonProperty nor JsonIgnore, so Newtonsoft includes them in the JSON by
    /// default, beside the SCIM attributes.
    /// </summary>
    public class Core2EnterpriseUser : Resource
    {
        public Core2EnterpriseUser()
        {
            Schemas = new[] { SchemaIdentifiers.Core2User, SchemaIdentifiers.Core2EnterpriseUser };
        }

        [JsonProperty("userName")]
        public string UserName { get; set; }

        [JsonProperty("name")]
        public Name Name { get; set; }

        [JsonProperty("displayName")]
        public string DisplayName { get; set; }

        [JsonProperty("title")]
        public string Title { get; set; }

        [JsonProperty("preferredLanguage")]
        public string PreferredLanguage { get; set; }

        [JsonProperty("locale")]
        public string Locale { get; set; }

        [JsonProperty("timezone")]
        public string TimeZone { get; set; }

        [JsonProperty("active")]
        public bool Active { get; set; }

        [JsonProperty("emails")]
        public IEnumerable<ElectronicMailAddress> ElectronicMailAddresses { get; set; }

        [JsonProperty("phoneNumbers")]
        public IEnumerable<PhoneNumber> PhoneNumbers { get; set; }

        [JsonProperty("addresses")]
        public IEnumerable<Address> Addresses { get; set; }

        [JsonProperty(SchemaIdentifiers.Core2EnterpriseUser)]
        public ExtensionAttributeEnterpriseUser2 EnterpriseExtension { get; set; }

        /// <summary>The directory tenant the user belongs to (kept here, not sent).</summary>
        [JsonIgnore]
        public int? TenantId { get; set; }

        /// <summary>The person's custom columns, by column name (none when the request names none).</summary>
        public IDictionary<string, dynamic> PersonCustExtension { get; set; } = new Dictionary<string, dynamic>();

        /// <summary>The person's template properties, as "kindId_N".</summary>
        public IDictionary<string, object> TblPropertyExtension { get; set; }
    }
}
