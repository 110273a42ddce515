using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc.ModelBinding;
using Mimerex.WebApp.Models;

namespace Mimerex.WebApp.Infrastructure.ModelBinder
{
    /// <summary>
    /// A date (DateTime or DateTime?) that the DateTimeField and DateField editor templates post in
    /// parts (name.RfcLocalDate, name.RfcLocalTime, name.UseRfcDateTime, name.Date, name.Time,
    /// name.HasValue) is read back as those templates read it on a redisplay, by CustomDateTimeModel:
    /// the person's local time as UTC, no value when it has none. A date posted as one value goes to
    /// MVC's own binder.
    /// </summary>
    public class DateTimeModelBinder : IModelBinder
    {
        private readonly IModelBinder plainBinder;

        public DateTimeModelBinder(IModelBinder plainBinder)
        {
            this.plainBinder = plainBinder;
        }

        public Task BindModelAsync(ModelBindingContext bindingContext)
        {
            ArgumentNullException.ThrowIfNull(bindingContext);

            var name = bindingContext.ModelName;
            if (bindingContext.ValueProvider.GetValue(name + ".UseRfcDateTime") == ValueProviderResult.None
                && bindingContext.ValueProvider.GetValue(name + ".Date") == ValueProviderResult.None)
            {
                return plainBinder.BindModelAsync(bindingContext);
            }

            var parts = new CustomDateTimeModel(bindingContext.HttpContext, name);
            if (!parts.Validate())
            {
                bindingContext.ModelState.AddModelError(name, Mimerex.WebApp.Resources.Localization.InvalidFormat);
                bindingContext.Result = ModelBindingResult.Failed();
                return Task.CompletedTask;
            }

            var value = parts.Value;
            if (value == null && bindingContext.ModelType == typeof(DateTime))
            {
                if (bindingContext.ModelMetadata.IsRequired)
                {
                    bindingContext.ModelState.AddModelError(name, Mimerex.WebApp.Resources.Localization.FillInThisField);
                }
                bindingContext.Result = ModelBindingResult.Failed();
                return Task.CompletedTask;
            }

            bindingContext.Result = ModelBindingResult.Success(value);
            return Task.CompletedTask;
        }
    }
}
