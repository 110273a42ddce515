/*
 * Picks a custom model binder by exact model type, so each listed primitive is bound through this
 * project's own parsing and trimming rules rather than MVC's.
 */
using System;
using Microsoft.AspNetCore.Mvc.ModelBinding;
using Microsoft.AspNetCore.Mvc.ModelBinding.Binders;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace Mimerex.WebApp.Infrastructure.ModelBinder
{
    public class CustomBinderProvider : IModelBinderProvider
    {
        /// <summary>
        /// Strings, ints, doubles and dates, nullable or not, and bools get the custom binders; null lets MVC
        /// fall back to its default binders.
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

            // Only non-nullable bool is matched, so bool? gets MVC's default binder.
            if (context.Metadata.ModelType == typeof(bool))
            {
                // The bool binder receives a SimpleTypeModelBinder for bool, built with the
                // ILoggerFactory from request services; GetRequiredService throws if none is
                // registered.
                return new BoolModelBinder(new SimpleTypeModelBinder(typeof(bool), context.Services.GetRequiredService<ILoggerFactory>()));
            }

            if (context.Metadata.ModelType == typeof(DateTime) || context.Metadata.ModelType == typeof(DateTime?))
            {
                // Passes the actual model type, so the inner SimpleTypeModelBinder targets
                // DateTime or DateTime? as requested.
                return new DateTimeModelBinder(new SimpleTypeModelBinder(context.Metadata.ModelType, context.Services.GetRequiredService<ILoggerFactory>()));
            }

            return null;
        }
    }
}
