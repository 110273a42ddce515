/*
 * Row of a named profile value of a person (PersonId, ValueName), holding a string, a nullable int
 * and a Backup flag. There is no key.
 */
using Dapper.Contrib.Extensions;

namespace Mimerex.API.Common.Model.Database
{
    [Table("dbo.ProfileValue")]
    public partial class ProfileValue
    {
        public virtual bool Backup { get; set; }

        public virtual int? IntValue { get; set; }

        public virtual int PersonId { get; set; }

        public virtual string StringValue { get; set; }

        public virtual string ValueName { get; set; }
    }
}
