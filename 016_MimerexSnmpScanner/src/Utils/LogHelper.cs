/*
 * Renders an object into a StringBuilder for logging. Any non-string enumerable is expanded
 * recursively as braces around comma-separated items, and everything else uses ToString.
 */
using System.Collections;
using System.Text;

namespace Mimerex.Snmp.Scanner.Utils
{
    internal class LogHelper
    {
        internal static void ExpandObject(StringBuilder stringBuilder, object o)
        {
            if (o == null)
            {
                return;
            }

            IEnumerable oAsEnumerable = o as IEnumerable;
            // The exact type check keeps strings as text rather than lists of characters.
            if (oAsEnumerable != null && o.GetType() != typeof(string))
            {
                int i = 0;
                stringBuilder.Append('{');
                foreach (var item in oAsEnumerable)
                {
                    if (i > 0)
                    {
                        stringBuilder.Append(", ");
                    }
                    // A null item appends nothing, but its separator stays, so [1, null, 2]
                    // becomes "{1, , 2}".
                    ExpandObject(stringBuilder, item);
                    i++;
                }
                stringBuilder.Append('}');
            }
            else
            {
                stringBuilder.Append(o.ToString());
            }

        }
    }
}
