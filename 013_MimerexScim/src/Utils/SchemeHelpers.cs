/*
 * Extension helpers that register attribute schemes on a type scheme. Before an attribute is
 * added, its non-public OnInitialization and OnInitialized methods are invoked through reflection,
 * in that order.
 */
namespace Mimerex.Scim.Utils
{
    using System.Reflection;

    static class SchemeHelpers
    {
        public static AttributeScheme Initialize(this AttributeScheme scheme)
        {
            // If either method is absent, GetMethod returns null and the call throws
            // NullReferenceException.
            scheme.GetType().GetMethod("OnInitialization", BindingFlags.Instance | BindingFlags.NonPublic)
                .Invoke(scheme, new object[0]);
            scheme.GetType().GetMethod("OnInitialized", BindingFlags.Instance | BindingFlags.NonPublic)
                .Invoke(scheme, new object[0]);
            return scheme;
        }

        public static void AddAttributeCustom(this TypeScheme scheme, AttributeScheme attr)
        {
            Initialize(attr);
            scheme.AddAttribute(attr);
        }

        /// <summary>
        /// Shortcut for a readWrite string attribute that is returned by default and has no
        /// uniqueness; only the name and the required flag vary.
        /// </summary>
        public static void AddRWStringAttribute(this TypeScheme scheme, string name, bool required = false)
        {
            scheme.AddAttributeCustom(new AttributeScheme()
            {
                Name = name,
                DataType = AttributeDataType.@string,
                Mutability = Mutability.readWrite,
                Returned = Returned.@default,
                Uniqueness = Uniqueness.none,
                Required = required
            });
        }
    }
}
