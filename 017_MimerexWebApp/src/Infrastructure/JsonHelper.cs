/*
 * Serializes to compact JSON with HTML-sensitive characters escaped, so the output can be embedded
 * inside a script block.
 */
using Newtonsoft.Json;
using System.Web;

namespace Mimerex.WebApp.Infrastructure
{
	public static class JsonHelper
    {
        public static string Encode(object obj)
        {
            return JsonConvert.SerializeObject(obj, Formatting.None, new JsonSerializerSettings() { StringEscapeHandling = StringEscapeHandling.EscapeHtml });
        }
    }
}
