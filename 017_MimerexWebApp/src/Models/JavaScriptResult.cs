/*
 * Wraps a script string as an MVC content result sent with the application/javascript content
 * type.
 */
using Microsoft.AspNetCore.Mvc;

namespace Mimerex.WebApp.Models
{
    public class JavaScriptResult : ContentResult
    {
        public JavaScriptResult(string script)
        {
            Content = script;
            ContentType = "application/javascript";
        }
    }
}
