/*
 * Maps dbo.CustomThemeProperty as name-value text pairs; with no key property, Dapper.Contrib's
 * Get, Update and Delete don't apply.
 */
using Dapper.Contrib.Extensions;

namespace Mimerex.API.Common.Model.Database
{
    [Table("dbo.CustomThemeProperty")]
    public partial class CustomThemeProperty
    {
        public virtual string Name { get; set; }

        public virtual string Value { get; set; }
    }
}
