using Dapper.Contrib.Extensions;

namespace Mimerex.API.Common.Model.Database
{
    [Table("Apps.Script")]
    public partial class Script
    {
        public virtual int AppId { get; set; }

        public virtual string Code { get; set; }

        public virtual string Codesign { get; set; }

        [Key]
        public virtual int id { get; set; }

        public virtual bool IsCompilable { get; set; }

        public virtual bool IsLibCode { get; set; }

        public virtual DateTime LastChanged { get; set; }

        public virtual string Name { get; set; }

        public virtual string Warning { get; set; }
    }
}
