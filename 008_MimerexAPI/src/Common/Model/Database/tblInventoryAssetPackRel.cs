/*
 * Maps dbo.tblInventoryAssetPackRel for Dapper.Contrib as two nullable int ids;
 * lintInventoryAssetPackId is the explicit key, so Get and Update match rows on it.
 */
namespace Mimerex.API.Common.Model.Database
{
    
    /// <summary> Model pro tabulku dbo.tblInventoryAssetPackRel</summary>
    [global::System.CodeDom.Compiler.GeneratedCode("ModelGenerator", "")]
    [global::Dapper.Contrib.Extensions.Table("dbo.tblInventoryAssetPackRel")]
    public class tblInventoryAssetPackRel
    {
        public virtual int? lintInventoryAssetId { get; set; }
		
        [global::Dapper.Contrib.Extensions.ExplicitKey]
        public virtual int? lintInventoryAssetPackId { get; set; }
    }
}
