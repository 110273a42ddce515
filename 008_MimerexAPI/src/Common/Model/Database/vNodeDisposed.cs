using Dapper.Contrib.Extensions;

namespace Mimerex.API.Common.Model.Database
{
    [System.CodeDom.Compiler.GeneratedCode("ModelGenerator", "")]
    [Table("dbo.vNodeDisposed")]
    public class vNodeDisposed
    {
        public virtual int NodeId { get; set; }
    }
}
