using System;
using Microsoft.AspNetCore.Mvc.ModelBinding;

namespace Mimerex.WebApp.Infrastructure.ModelBinder
{
    public class CustomBinderProvider : IModelBinderProvider
    {
        /// <summary>
        /// Strings, ints and doubles, nullable or not, get the custom binders; null lets MVC fall
        /// back to its default binders.
        /// </summary>
        public IModelBinder GetBinder(ModelBinderProviderContext context)
        {
            ArgumentNullException.ThrowIfNull(context);

            if (context.Metadata.ModelType == typeof(string))
            {
                return new StringModelBinder();
            }

            if (context.Metadata.ModelType == typeof(int) || context.Metadata.ModelType == typeof(int?))
            {
                return new IntModelBinder();
            }

            if (context.Metadata.ModelType == typeof(double) || context.Metadata.ModelType == typeof(double?))
            {
                return new DoubleModelBinder();
            }

            return null;
        }
    }
}
