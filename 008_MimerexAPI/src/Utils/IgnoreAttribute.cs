/*
 * Marks a property that Dapper.Contrib leaves out of its insert and update statements.
 */
using Dapper.Contrib.Extensions;

namespace Mimerex.API.Utils
{
    public class IgnoreAttribute : WriteAttribute
    {
        public IgnoreAttribute() : base(false)
        {
        }
    }
}
