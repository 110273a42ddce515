using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc.ModelBinding;

namespace Mimerex.WebApp.Infrastructure.ModelBinder
{
    /// <summary>
    /// A ticked "…Enabled" box of the multi-edit forms posts "1" (its value attribute; the hidden "false" follows it):
    /// it is read as true, and kept so for a redisplay of the form. Any other value goes to MVC's own binder.
    /// </summary>
    public class BoolModelBinder : IModelBinder
    {
        private readonly IModelBinder plainBinder;

        public BoolModelBinder(IModelBinder plainBinder)
        {
            this.plainBinder = plainBinder;
        }

        public Task BindModelAsync(ModelBindingContext bindingContext)
        {
            ArgumentNullException.ThrowIfNull(bindingContext);

            if (bindingContext.ValueProvider.GetValue(bindingContext.ModelName).FirstValue != "1")
            {
                return plainBinder.BindModelAsync(bindingContext);
            }

            bindingContext.ModelState.SetModelValue(bindingContext.ModelName, true, "true");
            bindingContext.Result = ModelBindingResult.Success(true);
            return Task.CompletedTask;
        }
    }
}
