/*
 * Maps rows of dbo.AssetCheckReason for Dapper.Contrib; id is an explicit key, so inserts must set
 * it rather than have the database generate it.
 */
namespace Mimerex.API.Common.Model.Database
{
    
    /// <summary> Model pro tabulku dbo.AssetCheckReason</summary>
    [global::System.CodeDom.Compiler.GeneratedCode("ModelGenerator", "")]
    [global::Dapper.Contrib.Extensions.Table("dbo.AssetCheckReason")]
    public class AssetCheckReason
    {
        public virtual string Name { get; set; }
		
        [global::Dapper.Contrib.Extensions.ExplicitKey]
        public virtual int id { get; set; }
    }
}
