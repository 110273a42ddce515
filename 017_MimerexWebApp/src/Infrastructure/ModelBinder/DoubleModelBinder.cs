/*
 * Binds double and double? parameters from the first submitted value. It parses with the current
 * person's locale and turns empty, malformed or out-of-range input into localized model-state
 * errors. Raw input is recorded in model state before parsing, so a form can redisplay what was
 * typed. Any other model type receives the raw string.
 */
using System;
using System.Threading.Tasks;
using Mimerex.API.Utils;
using Microsoft.AspNetCore.Mvc.ModelBinding;

namespace Mimerex.WebApp.Infrastructure.ModelBinder
{
    public class DoubleModelBinder : IModelBinder
    {
        public Task BindModelAsync(ModelBindingContext bindingContext)
        {

            ArgumentNullException.ThrowIfNull(bindingContext);

            var valueProviderResult = bindingContext.ValueProvider.GetValue(bindingContext.ModelName);
            // When the key is absent, nothing is recorded and Result stays unset.
            if (valueProviderResult != ValueProviderResult.None)
            {
                // Recorded before parsing, so the attempted value can be shown again even when an
                // error is added below.
                bindingContext.ModelState.SetModelValue(bindingContext.ModelName, valueProviderResult);

                // Only the first value is used when several are posted under the same name.
                var value = valueProviderResult.FirstValue;

                if (bindingContext.ModelType == typeof(double))
                {
                    // A required field left empty fails with the fill-in message, while an empty
                    // optional field becomes 0 below.
                    if (bindingContext.ModelMetadata.IsRequired && string.IsNullOrEmpty(value))
                    {
                        bindingContext.ModelState.AddModelError(bindingContext.ModelName, Mimerex.WebApp.Resources.Localization.FillInThisField);
                        bindingContext.Result = ModelBindingResult.Failed();
                    }
                    else
                    {
                        try
                        {
                            // Trimmed input is converted using the current person's locale id, and
                            // empty input yields 0.
                            var result = string.IsNullOrEmpty(value) ? 0 : value.Trim().ToDoubleValue(PersonPrincipal.CurrentPerson.LocaleId());

                            bindingContext.Result = ModelBindingResult.Success(result);
                        }
                        catch (FormatException)
                        {
                            ModelBindingResult.Failed();
                            // A FormatException from the conversion adds the number-format error,
                            // and an OverflowException adds the range error instead.
                            bindingContext.ModelState.AddModelError(bindingContext.ModelName, Mimerex.WebApp.Resources.Localization.EnterNumberInRightFormatSentence);
                        }
                        catch (OverflowException)
                        {
                            ModelBindingResult.Failed();
                            bindingContext.ModelState.AddModelError(bindingContext.ModelName, Mimerex.WebApp.Resources.Localization.EnterNumberInRightRange);
                        }
                    }
                }
                else if (bindingContext.ModelType == typeof(double?))
                {
                    // Same rules as the double case, except that an empty optional field binds to
                    // null rather than 0.
                    if (bindingContext.ModelMetadata.IsRequired && string.IsNullOrEmpty(value))
                    {
                        bindingContext.ModelState.AddModelError(bindingContext.ModelName, Mimerex.WebApp.Resources.Localization.FillInThisField);
                        bindingContext.Result = ModelBindingResult.Failed();
                    }
                    else
                    {
                        try
                        {
                            double? result = !string.IsNullOrEmpty(value) ? value.Trim().ToDoubleValue(PersonPrincipal.CurrentPerson.LocaleId()) : null;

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
                    // Reached only when this binder serves a type other than double or double?,
                    // and returns the raw first value unparsed.
                    bindingContext.Result = ModelBindingResult.Success(value);
                }
            }
            return Task.CompletedTask;
        }
    }
}
