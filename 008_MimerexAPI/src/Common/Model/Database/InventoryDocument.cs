/*
 * Maps dbo.InventoryDocument rows for Dapper.Contrib as two int columns; InventoryId is the
 * explicit key, so Insert writes the caller's value and Get looks rows up by it.
 */
using System.ComponentModel.DataAnnotations;

namespace Mimerex.API.Common.Model.Database
{
    /// <summary> Model pro tabulku dbo.InventoryDocument</summary>
    [global::System.CodeDom.Compiler.GeneratedCode("ModelGenerator", "")]
    [global::Dapper.Contrib.Extensions.Table("dbo.InventoryDocument")]
    public class InventoryDocument
    {
        public virtual int AMDocumentId { get; set; }
		
        [global::Dapper.Contrib.Extensions.ExplicitKey]
        public virtual int InventoryId { get; set; }
    }
}
