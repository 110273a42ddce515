using System;
using Dapper.Contrib.Extensions;

namespace Mimerex.API.Common.Model.Database
{
    /// <summary>
    /// Script row in Apps.Script, keyed by id: one C# source of a custom app. Library code
    /// (IsLibCode) is compiled into the other scripts of its app; IsCompilable and Warning keep the
    /// outcome of the last compilation. A script with Codesign set is a certified one.
    /// </summary>
    [Table("Apps.Script")]
    public class Script
    {
        [Key]
        public virtual int id { get; set; }
        public virtual int AppId { get; set; }
        public virtual string Name { get; set; }
        public virtual string Code { get; set; }
        public virtual string Codesign { get; set; }
        public virtual bool IsLibCode { get; set; }
        public virtual bool IsCompilable { get; set; }
        public virtual bool Warning { get; set; }
        public virtual DateTime? LastChanged { get; set; }
    }
}
