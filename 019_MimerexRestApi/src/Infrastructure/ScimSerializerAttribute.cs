/*
 * Makes object results from the actions it marks serialize through Newtonsoft.Json, leaving out
 * null properties.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;
using System.Buffers;
using Microsoft.AspNetCore.Mvc.Formatters;
using Newtonsoft.Json;

namespace Mimerex.RestApi.Infrastructure;

public class ScimSerializerAttribute : ActionFilterAttribute
{
    public override void OnResultExecuting(ResultExecutingContext context)
    {
        if (context.Result is ObjectResult obj)
        {
            // Formatters on the result itself take precedence over the app-wide ones, so only this
            // response drops null members, and results that are not ObjectResult keep their
            // default output.
            var jsonFormat = new NewtonsoftJsonOutputFormatter(
                                new Newtonsoft.Json.JsonSerializerSettings()
                                {
                                    NullValueHandling = NullValueHandling.Ignore
                                },
                                ArrayPool<char>.Shared,
                                new MvcOptions(),
                                new MvcNewtonsoftJsonOptions());
            obj.Formatters.Add(jsonFormat);
        }

        base.OnResultExecuting(context);
    }
}
