/*
 * Maps dbo.tEmailSignature for Dapper.Contrib: a signature's name, HTML and text bodies, and an
 * optional person id, keyed by a database-generated iEmailSignatureId.
 */
using Mimerex.API.Utils;
using Dapper;
using Dapper.Contrib.Extensions;
namespace Mimerex.API.Common.Model.Database
{
    [Table("dbo.tEmailSignature")]
    public class tEmailSignature
    {
        
		public virtual string EmailSignatureHtml { get; set; } 
        
		[Key]
		public virtual int iEmailSignatureId { get; set; } 
        
		public virtual int? liEmailSignaturePersonId { get; set; } 
        
		public virtual string mEmailSignatureText { get; set; } 
        
		public virtual string sEmailSignature { get; set; } 
	}
}
