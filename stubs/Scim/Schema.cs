// A replacement for the SCIM library (Microsoft.SCIM), written for this project: the schema
// description types (a resource type and its attributes) the Mimerex SCIM providers publish.
using System;
using System.Collections.Generic;

namespace Microsoft.SCIM
{
#pragma warning disable IDE1006 // the values are written as SCIM names them
    public enum AttributeDataType
    {
        @string,
        boolean,
        @decimal,
        integer,
        dateTime,
        binary,
        reference,
        complex,
    }

    public enum Mutability
    {
        immutable,
        readOnly,
        readWrite,
        writeOnly,
    }

    public enum Returned
    {
        always,
        never,
        @default,
        request,
    }

    public enum Uniqueness
    {
        none,
        server,
        @global,
    }
#pragma warning restore IDE1006

    /// <summary>One attribute of a resource type.</summary>
    public class AttributeScheme
    {
        private List<AttributeScheme> subAttributes;
        private List<string> canonicalValues;

        public AttributeScheme()
        {
            OnInitialization();
            OnInitialized();
        }

        public string Name { get; set; }
        public AttributeDataType DataType { get; set; }
        public bool Plural { get; set; }
        public string Description { get; set; }
        public bool CaseExact { get; set; }
        public bool Required { get; set; }
        public Mutability Mutability { get; set; }
        public Returned Returned { get; set; }
        public Uniqueness Uniqueness { get; set; }
        public IReadOnlyCollection<AttributeScheme> SubAttributes => subAttributes;
        public IReadOnlyCollection<string> CanonicalValues => canonicalValues;

        public void AddSubAttribute(AttributeScheme attribute) => subAttributes.Add(attribute ?? throw new ArgumentNullException(nameof(attribute)));

        // Run when the scheme is made, and again by callers that set it up by hand (after
        // deserialization): they make the lists that hold the sub-attributes and values.
        private void OnInitialization()
        {
            subAttributes ??= new List<AttributeScheme>();
            canonicalValues ??= new List<string>();
        }

        private void OnInitialized()
        {
        }
    }

    /// <summary>A resource type's schema (e.g. urn:ietf:params:scim:schemas:core:2.0:Group).</summary>
    public class TypeScheme
    {
        private readonly List<AttributeScheme> attributes = new();

        public string Identifier { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public IReadOnlyCollection<AttributeScheme> Attributes => attributes;

        public void AddAttribute(AttributeScheme attribute)
            => attributes.Add(attribute ?? throw new ArgumentNullException(nameof(attribute)));
    }
}
