using Mimerex.RestApi.Models.Query;
using Microsoft.OData.ModelBuilder;
using System.Reflection;
using System.Threading.Tasks;

namespace Mimerex.RestApi.Helpers
{
    public static class ModelRegistrationExtensions
    {
        /// <summary>
        /// Add an entity set to the OData model for each Get function defined in the controller.
        /// This must be done because we don't have actually a database table we can bind attributes to.
        /// </summary>
        /// <param name="builder">The currently being built OData model</param>
        /// <param name="controllerType">The method will find any methods starting with Get</param>
        public static void RegisterGetFunctionsFromController<BaseType>(this ODataModelBuilder builder, Type controllerType) where BaseType : QueryModelBase
        {
            // Only public methods whose name starts with "Get" and whose unwrapped return type
            // derives from BaseType qualify; BaseType itself does not count, since IsSubclassOf
            // excludes equality.
            IEnumerable<MethodInfo> getFunctions = controllerType
                .GetMethods()
                .Where(m => m.Name.StartsWith("Get") && UnpackType(m.ReturnType).IsSubclassOf(typeof(BaseType)));

            foreach (MethodInfo getFunction in getFunctions)
            {
                Type entityType = UnpackType(getFunction.ReturnType);

                // EntitySet<T> is generic, so it is called through reflection with the runtime
                // entity type; the set is named after the type's simple name.
                builder.GetType()
                    ?.GetMethod(nameof(builder.EntitySet))
                    ?.MakeGenericMethod(entityType)
                    .Invoke(builder, [entityType.Name]);
            }
        }

        /// <summary>
        /// Peels at most one Task&lt;&gt; and then one IEnumerable&lt;&gt;, in that order:
        /// Task&lt;IEnumerable&lt;X&gt;&gt; gives X, but IEnumerable&lt;Task&lt;X&gt;&gt; stays
        /// unchanged, and List&lt;X&gt; is not unwrapped.
        /// </summary>
        public static Type UnpackType(Type type)
        {
            var newType = type;
            if (type.IsConstructedGenericType && type.GetGenericTypeDefinition() == typeof(Task<>))
            {
                newType = type.GenericTypeArguments.Single();
            }

            if (newType.IsConstructedGenericType && newType.GetGenericTypeDefinition() == typeof(IEnumerable<>))
            {
                newType = newType.GenericTypeArguments.Single();
            }

            return newType;
        }
    }
}
