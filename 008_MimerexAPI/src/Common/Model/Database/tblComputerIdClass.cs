/*
 * Maps dbo.tblComputerIdClass for Dapper.Contrib with a single nullable int column, lintClassId,
 * which is the explicit key supplied by callers.
 */
namespace Mimerex.API.Common.Model.Database
{
    
    /// <summary> Model pro tabulku dbo.tblComputerIdClass</summary>
    [global::System.CodeDom.Compiler.GeneratedCode("ModelGenerator", "")]
    [global::Dapper.Contrib.Extensions.Table("dbo.tblComputerIdClass")]
    public class tblComputerIdClass
    {
        [global::Dapper.Contrib.Extensions.ExplicitKey]
        public virtual int? lintClassId { get; set; }
    }
}
