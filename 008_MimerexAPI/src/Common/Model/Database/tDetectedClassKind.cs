/*
 * Maps dbo.tDetectedClassKind rows for Dapper.Contrib as a pair of int ids; liClassId is the
 * explicit key that callers set before insert.
 */
namespace Mimerex.API.Common.Model.Database
{
    
    /// <summary> Model pro tabulku dbo.tDetectedClassKind</summary>
    [global::System.CodeDom.Compiler.GeneratedCode("ModelGenerator", "")]
    [global::Dapper.Contrib.Extensions.Table("dbo.tDetectedClassKind")]
    public class tDetectedClassKind
    {
        [global::Dapper.Contrib.Extensions.ExplicitKey]
        public virtual int liClassId { get; set; }
		
        public virtual int liKindId { get; set; }
    }
}
