// A replacement for the SCIM library (Microsoft.SCIM), written for this project: the provider base
// class, the query, retrieval and patch parameters, the filter (with its parser) and path types, the
// messages the providers throw with, and ProtocolExtensions.Apply, which applies a PATCH request to a
// group or a user.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace Microsoft.SCIM
{
    public enum ComparisonOperator
    {
        BitAnd,
        EndsWith,
        Equals,
        EqualOrGreaterThan,
        GreaterThan,
        EqualOrLessThan,
        LessThan,
        Includes,
        IsMemberOf,
        MatchesExpression,
        NotBitAnd,
        NotEquals,
        NotMatchesExpression,
    }

    public interface IFilter
    {
        IFilter AdditionalFilter { get; set; }
        string AttributePath { get; }
        string ComparisonValue { get; }
        ComparisonOperator FilterOperator { get; }
    }

    public class Filter : IFilter
    {
        public Filter(string attributePath, ComparisonOperator filterOperator, string comparisonValue)
        {
            AttributePath = attributePath;
            FilterOperator = filterOperator;
            ComparisonValue = comparisonValue;
        }

        public IFilter AdditionalFilter { get; set; }
        public string AttributePath { get; }
        public string ComparisonValue { get; }
        public ComparisonOperator FilterOperator { get; }

        private static readonly Regex Comparison = new(
            @"^\s*(?<attr>[A-Za-z$][\w$.:-]*)\s+(?<op>eq|ne|co|sw|ew|gt|ge|lt|le)\s+(?<value>""(?:[^""\\]|\\.)*""|[^\s""]+)\s*",
            RegexOptions.IgnoreCase);

        private static readonly Regex Junction = new(@"^(?<op>and|or)\s+", RegexOptions.IgnoreCase);

        internal static ComparisonOperator ParseOperator(string op) => op.ToLowerInvariant() switch
        {
            "eq" => ComparisonOperator.Equals,
            "ne" => ComparisonOperator.NotEquals,
            "co" => ComparisonOperator.Includes,
            "sw" => ComparisonOperator.MatchesExpression,
            "ew" => ComparisonOperator.EndsWith,
            "gt" => ComparisonOperator.GreaterThan,
            "ge" => ComparisonOperator.EqualOrGreaterThan,
            "lt" => ComparisonOperator.LessThan,
            _ => ComparisonOperator.EqualOrLessThan,
        };

        /// <summary>
        /// Reads a query's filter parameter (e.g. userName eq "bjensen"): comparisons joined by
        /// "and" (chained through AdditionalFilter) and "or" (one alternate filter each).
        /// </summary>
        public static bool TryParse(string filterExpression, out IReadOnlyCollection<IFilter> filters)
        {
            filters = null;
            var alternates = new List<IFilter>();
            IFilter first = null;
            IFilter last = null;
            var rest = filterExpression ?? string.Empty;
            while (true)
            {
                var m = Comparison.Match(rest);
                if (!m.Success)
                    return false;
                var text = m.Groups["value"].Value;
                if (text.Length > 1 && text[0] == '"')
                    text = Regex.Unescape(text.Substring(1, text.Length - 2));
                var filter = new Filter(m.Groups["attr"].Value, ParseOperator(m.Groups["op"].Value), text);
                if (first == null)
                    first = filter;
                else
                    last.AdditionalFilter = filter;
                last = filter;
                rest = rest.Substring(m.Length);
                if (rest.Length == 0)
                    break;
                var j = Junction.Match(rest);
                if (!j.Success)
                    return false;
                rest = rest.Substring(j.Length);
                if (string.Equals(j.Groups["op"].Value, "or", StringComparison.OrdinalIgnoreCase))
                {
                    alternates.Add(first);
                    first = null;
                }
            }
            alternates.Add(first);
            filters = alternates;
            return true;
        }
    }

    public interface IResourceIdentifier
    {
        string Identifier { get; set; }
        string SchemaIdentifier { get; set; }
    }

    public class ResourceIdentifier : IResourceIdentifier
    {
        public string Identifier { get; set; }
        public string SchemaIdentifier { get; set; }
    }

    public interface IRetrievalParameters
    {
        IReadOnlyCollection<string> ExcludedAttributePaths { get; }
        IReadOnlyCollection<string> RequestedAttributePaths { get; }
        string SchemaIdentifier { get; }
    }

    public interface IQueryParameters : IRetrievalParameters
    {
        IReadOnlyCollection<IFilter> AlternateFilters { get; }
    }

    public interface IResourceRetrievalParameters : IRetrievalParameters
    {
        IResourceIdentifier ResourceIdentifier { get; }
    }

    public class QueryParameters : IQueryParameters
    {
        public IReadOnlyCollection<IFilter> AlternateFilters { get; set; } = Array.Empty<IFilter>();
        public IReadOnlyCollection<string> ExcludedAttributePaths { get; set; } = Array.Empty<string>();
        public IReadOnlyCollection<string> RequestedAttributePaths { get; set; } = Array.Empty<string>();
        public string SchemaIdentifier { get; set; }
    }

    public class ResourceRetrievalParameters : IResourceRetrievalParameters
    {
        public IResourceIdentifier ResourceIdentifier { get; set; }
        public IReadOnlyCollection<string> ExcludedAttributePaths { get; set; } = Array.Empty<string>();
        public IReadOnlyCollection<string> RequestedAttributePaths { get; set; } = Array.Empty<string>();
        public string SchemaIdentifier { get; set; }
    }

    /// <summary>An attribute path of a PATCH operation, e.g. members[value eq "12"].display.</summary>
    public interface IPath
    {
        string AttributePath { get; }
        string SchemaIdentifier { get; }
        IReadOnlyCollection<IFilter> SubAttributes { get; }
        IPath ValuePath { get; }
    }

    public class Path : IPath
    {
        private static readonly Regex Pattern = new(
            @"^(?:(?<schema>urn:[^\[]*):)?(?<attr>[A-Za-z$][\w$-]*)(?:\[(?<sub>[\w$.-]+)\s+(?<op>eq|ne|co|sw|ew|gt|ge|lt|le)\s+(?<value>""[^""]*""|\S+)\])?(?:\.(?<rest>.+))?$",
            RegexOptions.IgnoreCase);

        private Path(string attributePath, string schema, IReadOnlyCollection<IFilter> subAttributes, IPath valuePath)
        {
            AttributePath = attributePath;
            SchemaIdentifier = schema;
            SubAttributes = subAttributes;
            ValuePath = valuePath;
        }

        public string AttributePath { get; }
        public string SchemaIdentifier { get; }
        public IReadOnlyCollection<IFilter> SubAttributes { get; }
        public IPath ValuePath { get; }

        public static IPath Create(string pathExpression)
        {
            if (string.IsNullOrWhiteSpace(pathExpression))
                throw new ArgumentNullException(nameof(pathExpression));
            var m = Pattern.Match(pathExpression.Trim());
            if (!m.Success)
                throw new ArgumentException(SystemForCrossDomainIdentityManagementServiceResources.ExceptionInvalidPath + " " + pathExpression);
            var filters = new List<IFilter>();
            if (m.Groups["sub"].Success)
            {
                string value = m.Groups["value"].Value.Trim('"');
                filters.Add(new Filter(m.Groups["sub"].Value, Filter.ParseOperator(m.Groups["op"].Value), value));
            }
            var rest = m.Groups["rest"].Success ? Create(m.Groups["rest"].Value) : null;
            return new Path(m.Groups["attr"].Value, m.Groups["schema"].Success ? m.Groups["schema"].Value : null, filters, rest);
        }

        public override string ToString() => AttributePath;
    }

    public enum OperationName
    {
        Add,
        Remove,
        Replace,
    }

    /// <summary>One PATCH operation; Value is the operation's "value" as JSON text.</summary>
    public class PatchOperation2
    {
        public OperationName Name { get; set; }
        public IPath Path { get; set; }
        /// <summary>
        /// This stub keeps the whole "value" as one string of JSON text, which Apply parses again
        /// for each operation; the library's PatchOperation2 instead carries its value as a
        /// collection of OperationValue entries.
        /// </summary>
        public string Value { get; set; }
    }

    public abstract class PatchRequestBase
    {
    }

    /// <summary>A SCIM 2.0 PATCH request (urn:ietf:params:scim:api:messages:2.0:PatchOp).</summary>
    public class PatchRequest2 : PatchRequestBase
    {
        public PatchRequest2()
        {
        }

        public PatchRequest2(IEnumerable<PatchOperation2> operations)
        {
            Operations = operations.ToList();
        }

        public IReadOnlyCollection<PatchOperation2> Operations { get; set; } = Array.Empty<PatchOperation2>();

        /// <summary>Reads the request's JSON ({"Operations":[{"op":..,"path":..,"value":..}]}).</summary>
        public static PatchRequest2 Parse(string json)
        {
            var root = JObject.Parse(json);
            var ops = (root["Operations"] ?? root["operations"]) as JArray ?? new JArray();
            return new PatchRequest2(ops.OfType<JObject>().Select(o => new PatchOperation2
            {
                Name = Enum.Parse<OperationName>((string)o["op"] ?? "add", ignoreCase: true),
                Path = string.IsNullOrEmpty((string)o["path"]) ? null : Microsoft.SCIM.Path.Create((string)o["path"]),
                Value = o["value"]?.ToString(Newtonsoft.Json.Formatting.None),
            }));
        }
    }

    public interface IPatch
    {
        PatchRequestBase PatchRequest { get; set; }
        IResourceIdentifier ResourceIdentifier { get; set; }
    }

    public class Patch : IPatch
    {
        public PatchRequestBase PatchRequest { get; set; }
        public IResourceIdentifier ResourceIdentifier { get; set; }
    }

    /// <summary>What a resource provider implements: create, read, query, replace, patch, delete, and its schema.</summary>
    public abstract class ProviderBase
    {
        public virtual IReadOnlyCollection<TypeScheme> Schema => Array.Empty<TypeScheme>();

        public abstract Task<Resource> CreateAsync(Resource resource, string correlationIdentifier);

        public abstract Task DeleteAsync(IResourceIdentifier resourceIdentifier, string correlationIdentifier);

        public virtual Task<Resource[]> QueryAsync(IQueryParameters parameters, string correlationIdentifier)
            => throw new NotSupportedException();

        public virtual Task<Resource> ReplaceAsync(Resource resource, string correlationIdentifier)
            => throw new NotSupportedException();

        public abstract Task<Resource> RetrieveAsync(IResourceRetrievalParameters parameters, string correlationIdentifier);

        public abstract Task UpdateAsync(IPatch patch, string correlationIdentifier);
    }

    public static class ProtocolExtensions
    {
        /// <summary>
        /// Applies the operations of a PATCH request to a group: displayName, description,
        /// externalId and members (add; remove all, by a value filter or by the listed values;
        /// replace).
        /// </summary>
        public static void Apply(this Core2Group group, PatchRequest2 patch)
        {
            if (group == null)
                throw new ArgumentNullException(nameof(group));
            if (patch?.Operations == null)
                return;
            foreach (var operation in patch.Operations)
            {
                if (operation.Path == null)
                {
                    // No path: the value is an object of attributes.
                    if (operation.Value != null && JToken.Parse(operation.Value) is JObject values)
                        foreach (var property in values.Properties())
                            ApplyAttribute(group, operation.Name, Path.Create(property.Name), property.Value);
                    continue;
                }
                ApplyAttribute(group, operation.Name, operation.Path, operation.Value == null ? null : JToken.Parse(operation.Value));
            }
        }

        private static string Text(JToken value)
        {
            if (value == null || value.Type == JTokenType.Null)
                return null;
            if (value is JArray array)
                return array.Count == 0 ? null : Text(array[0]);
            if (value is JObject obj && obj["value"] != null)
                return (string)obj["value"];
            return value.ToString();
        }

        private static IEnumerable<Member> Members(JToken value)
        {
            var items = value is JArray array ? array.ToList() : value == null ? new List<JToken>() : new List<JToken> { value };
            return items.Select(i => i is JObject o
                    ? new Member { Value = (string)o["value"], TypeName = (string)o["type"], Display = (string)o["display"] }
                    : new Member { Value = i.ToString() })
                .Where(m => !string.IsNullOrEmpty(m.Value));
        }

        /// <summary>
        /// Applies the operations of a PATCH request to a user: its single-valued attributes, the
        /// name's parts, the e-mails, phone numbers and addresses (whole, or one by its type filter,
        /// e.g. emails[type eq "work"].value) and the enterprise extension's attributes.
        /// </summary>
        public static void Apply(this Core2EnterpriseUser user, PatchRequest2 patch)
        {
            if (user == null)
                throw new ArgumentNullException(nameof(user));
            if (patch?.Operations == null)
                return;
            foreach (var operation in patch.Operations)
            {
                var value = operation.Value == null ? null : JToken.Parse(operation.Value);
                if (operation.Path == null)
                {
                    if (value is JObject values)
                        foreach (var property in values.Properties())
                            ApplyAttribute(user, operation.Name, Path.Create(property.Name), property.Value);
                    continue;
                }
                ApplyAttribute(user, operation.Name, operation.Path, value);
            }
        }

        private static void ApplyAttribute(Core2EnterpriseUser user, OperationName name, IPath path, JToken value)
        {
            string text = name == OperationName.Remove ? null : Text(value);
            string sub = path.ValuePath?.AttributePath;
            string type = path.SubAttributes?.FirstOrDefault(f => string.Equals(f.AttributePath, "type", StringComparison.OrdinalIgnoreCase))?.ComparisonValue;
            if (string.Equals(path.SchemaIdentifier, SchemaIdentifiers.Core2EnterpriseUser, StringComparison.OrdinalIgnoreCase))
            {
                var extension = user.EnterpriseExtension ??= new ExtensionAttributeEnterpriseUser2();
                switch (path.AttributePath.ToLowerInvariant())
                {
                    case "employeenumber": extension.EmployeeNumber = text; break;
                    case "costcenter": extension.CostCenter = text; break;
                    case "organization": extension.Organization = text; break;
                    case "division": extension.Division = text; break;
                    case "department": extension.Department = text; break;
                    case "manager": extension.Manager = text == null ? null : new Manager { Value = text }; break;
                }
                return;
            }
            switch (path.AttributePath.ToLowerInvariant())
            {
                case "username": user.UserName = text; break;
                case "displayname": user.DisplayName = text; break;
                case "title": user.Title = text; break;
                case "externalid": user.ExternalIdentifier = text; break;
                case "preferredlanguage": user.PreferredLanguage = text; break;
                case "locale": user.Locale = text; break;
                case "timezone": user.TimeZone = text; break;
                case "active": user.Active = bool.TryParse(text, out var active) && active; break;
                case "name":
                    if (sub == null && value is JObject parts)
                    {
                        user.Name ??= new Name();
                        foreach (var part in parts.Properties())
                            SetName(user.Name, part.Name, name == OperationName.Remove ? null : Text(part.Value));
                    }
                    else if (sub == null)
                        user.Name = null;
                    else
                        SetName(user.Name ??= new Name(), sub, text);
                    break;
                case "emails":
                    user.ElectronicMailAddresses = Typed(user.ElectronicMailAddresses, name, type, sub, value, (item, attribute, v) => { if (attribute == "value") item.Value = v; });
                    break;
                case "phonenumbers":
                    user.PhoneNumbers = Typed(user.PhoneNumbers, name, type, sub, value, (item, attribute, v) => { if (attribute == "value") item.Value = v; });
                    break;
                case "addresses":
                    user.Addresses = Typed(user.Addresses, name, type, sub, value, SetAddress);
                    break;
            }
        }

        private static void SetName(Name target, string part, string text)
        {
            switch (part.ToLowerInvariant())
            {
                case "formatted": target.Formatted = text; break;
                case "familyname": target.FamilyName = text; break;
                case "givenname": target.GivenName = text; break;
                case "middlename": target.MiddleName = text; break;
                case "honorificprefix": target.HonorificPrefix = text; break;
                case "honorificsuffix": target.HonorificSuffix = text; break;
            }
        }

        private static void SetAddress(Address address, string part, string text)
        {
            switch (part)
            {
                case "formatted": address.Formatted = text; break;
                case "streetaddress": address.StreetAddress = text; break;
                case "locality": address.Locality = text; break;
                case "region": address.Region = text; break;
                case "postalcode": address.PostalCode = text; break;
                case "country": address.Country = text; break;
            }
        }

        /// <summary>
        /// A multi-valued attribute after the operation: without a type filter the listed entries
        /// replace those of their types (or all of them, for replace; remove drops them all); with
        /// one, the entry of that type gets the sub-attribute (or is removed).
        /// </summary>
        private static List<T> Typed<T>(IEnumerable<T> items, OperationName name, string type, string sub, JToken value, Action<T, string, string> set)
            where T : TypedItem, new()
        {
            var list = (items ?? Enumerable.Empty<T>()).ToList();
            if (type == null)
            {
                if (name == OperationName.Remove)
                    return null;
                var listed = (value is JArray array ? array : new JArray(value)).OfType<JObject>().Select(o => o.ToObject<T>()).ToList();
                if (name == OperationName.Replace)
                    list.Clear();
                else
                    list.RemoveAll(i => listed.Any(n => n.ItemType == i.ItemType));
                list.AddRange(listed);
                return list;
            }
            var item = list.FirstOrDefault(i => string.Equals(i.ItemType, type, StringComparison.OrdinalIgnoreCase));
            if (name == OperationName.Remove && sub == null)
            {
                list.Remove(item);
                return list;
            }
            if (item == null)
            {
                item = new T { ItemType = type };
                list.Add(item);
            }
            if (sub == null && value is JObject fields)
                foreach (var field in fields.Properties())
                    set(item, field.Name.ToLowerInvariant(), Text(field.Value));
            else
                set(item, (sub ?? "value").ToLowerInvariant(), name == OperationName.Remove ? null : Text(value));
            return list;
        }

        private static void ApplyAttribute(Core2Group group, OperationName name, IPath path, JToken value)
        {
            switch (path.AttributePath.ToLowerInvariant())
            {
                case "displayname":
                    group.DisplayName = name == OperationName.Remove ? null : Text(value);
                    break;
                case "description":
                    group.Description = name == OperationName.Remove ? null : Text(value);
                    break;
                case "externalid":
                    group.ExternalIdentifier = name == OperationName.Remove ? null : Text(value);
                    break;
                case "members":
                    var members = (group.Members ?? Enumerable.Empty<Member>()).ToList();
                    switch (name)
                    {
                        case OperationName.Add:
                            foreach (var member in Members(value))
                                if (!members.Any(m => m.Value == member.Value))
                                    members.Add(member);
                            break;
                        case OperationName.Replace:
                            members = Members(value).ToList();
                            break;
                        case OperationName.Remove:
                            var filter = path.SubAttributes?.FirstOrDefault(f => string.Equals(f.AttributePath, "value", StringComparison.OrdinalIgnoreCase));
                            if (filter != null)
                                members.RemoveAll(m => m.Value == filter.ComparisonValue);
                            else if (value != null)
                            {
                                var removed = Members(value).Select(m => m.Value).ToHashSet();
                                members.RemoveAll(m => removed.Contains(m.Value));
                            }
                            else
                                members.Clear();
                            break;
                    }
                    group.Members = members;
                    break;
            }
        }
    }

    /// <summary>The messages the SCIM providers throw with.</summary>
    public static class SystemForCrossDomainIdentityManagementServiceResources
    {
        /// <summary>
        /// These messages are fixed English texts in this stub, whereas the library's class reads
        /// each message from its resource file, so the wording there can differ.
        /// </summary>
        public static string ExceptionInvalidParameters => "The parameters are invalid.";
        public static string ExceptionInvalidPatch => "The patch request is invalid.";
        public static string ExceptionInvalidPath => "The attribute path is invalid.";
        public static string ExceptionInvalidResource => "The resource is invalid.";
        public static string ExceptionInvalidRequest => "The request is invalid.";
        public static string UnsupportedComparisonOperator => "The comparison operator is not supported.";
        public static string UnsupportedFilterAttributeGroup => "Filtering groups by this attribute is not supported.";
        public static string UnsupportedFilterAttributeUser => "Filtering users by this attribute is not supported.";
    }
}
