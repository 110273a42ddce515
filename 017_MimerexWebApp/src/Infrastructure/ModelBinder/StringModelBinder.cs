/*
 * Binds string parameters, trimming them and turning empty input into null unless the property
 * carries NoTrimAttribute.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Mimerex.WebApp.Infrastructure.Attributes;
using Microsoft.AspNetCore.Mvc.ModelBinding;

namespace Mimerex.WebApp.Infrastructure.ModelBinder
{
    public class StringModelBinder : IModelBinder
    {
        public Task BindModelAsync(ModelBindingContext bindingContext)
        {

            ArgumentNullException.ThrowIfNull(bindingContext);

            var valueProviderResult = bindingContext.ValueProvider.GetValue(bindingContext.ModelName);
            if (valueProviderResult != ValueProviderResult.None)
            {
                bindingContext.ModelState.SetModelValue(bindingContext.ModelName, valueProviderResult);

                var value = valueProviderResult.FirstValue;

                if (bindingContext.ModelType == typeof(string))
                {
                    // Reads the Attributes property by reflection from the runtime metadata type,
                    // and the cast expects a ModelAttributes result.
                    var attr = (ModelAttributes)bindingContext.ModelMetadata.GetType().GetProperty("Attributes").GetValue(bindingContext.ModelMetadata);
                    if (!attr.Attributes.OfType<NoTrimAttribute>().Any())
                        value = string.IsNullOrEmpty(value) ? null : value.Trim();
                }
                bindingContext.Result = ModelBindingResult.Success(value);
            }
            return Task.CompletedTask;
        }
    }
}
