/*
 * Maps dbo.tblSwLibUpdate for Dapper.Contrib, holding a nullable start time per txtCollector
 * string; that string is the explicit key, so lookups and updates go by it.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace Mimerex.API.Common.Model.Database
{
    /// <summary> Model pro tabulku dbo.tblSwLibUpdate</summary>
    [global::System.CodeDom.Compiler.GeneratedCode("ModelGenerator", "")]
    [global::Dapper.Contrib.Extensions.Table("dbo.tblSwLibUpdate")]
    public class tblSwLibUpdate
    {
        public virtual DateTime? dteUpdateStart { get; set; }
		
        [global::Dapper.Contrib.Extensions.ExplicitKey]
        public virtual string txtCollector { get; set; }
    }
}
