/*
 * Binds int and int? parameters from the first submitted value, trimming whitespace and parsing
 * with int.Parse. Empty, malformed and out-of-range input become localized model-state errors, and
 * other model types get the raw string.
 */
using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc.ModelBinding;

namespace Mimerex.WebApp.Infrastructure.ModelBinder
{
    public class IntModelBinder : IModelBinder
    {
        public Task BindModelAsync(ModelBindingContext bindingContext)
        {

            ArgumentNullException.ThrowIfNull(bindingContext);

            var valueProviderResult = bindingContext.ValueProvider.GetValue(bindingContext.ModelName);
            // Nothing is recorded or bound when no value provider has the key.
            if (valueProviderResult != ValueProviderResult.None)
            {
                // The raw value goes into model state first, so it can be shown again if parsing
                // adds an error.
                bindingContext.ModelState.SetModelValue(bindingContext.ModelName, valueProviderResult);

                var value = valueProviderResult.FirstValue;

                if (bindingContext.ModelType == typeof(int))
                {
                    // A required field left empty fails with the fill-in message, and an empty
                    // optional value binds to 0.
                    if (bindingContext.ModelMetadata.IsRequired && string.IsNullOrEmpty(value))
                    {
                        bindingContext.ModelState.AddModelError(bindingContext.ModelName, Mimerex.WebApp.Resources.Localization.FillInThisField);
                        bindingContext.Result = ModelBindingResult.Failed();
                    }
                    else
                    {

                        try
                        {
                            // int.Parse uses the current culture. For example, " 42 " gives 42,
                            // "12a" throws FormatException, and "2147483648" exceeds int.MaxValue
                            // and throws OverflowException. Whitespace-only input counts as
                            // non-empty, so it trims to "" and raises the format error even on an
                            // optional field.
                            var result = string.IsNullOrEmpty(value) ? 0 : int.Parse(value.Trim());

                            bindingContext.Result = ModelBindingResult.Success(result);
                        }
                        catch (FormatException)
                        {
                            ModelBindingResult.Failed();
                            // Malformed text adds the enter-number-in-right-format message.
                            bindingContext.ModelState.AddModelError(bindingContext.ModelName, Mimerex.WebApp.Resources.Localization.EnterNumberInRightFormatSentence);
                        }
                        catch (OverflowException)
                        {
                            ModelBindingResult.Failed();
                            // Values outside -2147483648..2147483647 add the range message.
                            bindingContext.ModelState.AddModelError(bindingContext.ModelName, Mimerex.WebApp.Resources.Localization.EnterNumberInRightRange);
                        }
                    }
                }
                else if (bindingContext.ModelType == typeof(int?))
                {
                    // For int? the same checks apply, but an empty optional value binds to null.
                    if (bindingContext.ModelMetadata.IsRequired && string.IsNullOrEmpty(value))
                    {
                        bindingContext.ModelState.AddModelError(bindingContext.ModelName, Mimerex.WebApp.Resources.Localization.FillInThisField);
                        bindingContext.Result = ModelBindingResult.Failed();
                    }
                    else
                    {
                        try
                        {
                            int? result = !string.IsNullOrEmpty(value) ? int.Parse(value.Trim()) : null;

                            bindingContext.Result = ModelBindingResult.Success(result);
                        }
                        catch (FormatException)
                        {
                            ModelBindingResult.Failed();
                            bindingContext.ModelState.AddModelError(bindingContext.ModelName, Mimerex.WebApp.Resources.Localization.EnterNumberInRightFormatSentence);
                        }
                        catch (OverflowException)
                        {
                            ModelBindingResult.Failed();
                            bindingContext.ModelState.AddModelError(bindingContext.ModelName, Mimerex.WebApp.Resources.Localization.EnterNumberInRightRange);
                        }
                    }
                }
                else
                {
                    // Reached for any other model type, and returns the unparsed first value.
                    bindingContext.Result = ModelBindingResult.Success(value);
                }
            }
            return Task.CompletedTask;
        }
    }
}
