/*
 * Maps dbo.tblInventory rows for Dapper.Contrib: a description, a selection-locked flag, and
 * creation and close timestamps that may be null.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace Mimerex.API.Common.Model.Database
{
    /// <summary> Model pro tabulku dbo.tblInventory</summary>
    [global::System.CodeDom.Compiler.GeneratedCode("ModelGenerator", "")]
    [global::Dapper.Contrib.Extensions.Table("dbo.tblInventory")]
    public class tblInventory
    {
        public virtual bool bolSelectionLocked { get; set; }
		
        public virtual DateTime? dteClosed { get; set; }
		
        public virtual DateTime? dteCreated { get; set; }
		
        /// <summary>
        /// Key, unlike ExplicitKey, marks a database-generated identity, so Dapper.Contrib's Insert
        /// leaves this column out and returns the new value.
        /// </summary>
        [global::Dapper.Contrib.Extensions.Key]
        public virtual int intInventoryId { get; set; }
		
        public virtual string txtDesc { get; set; }
    }
}
