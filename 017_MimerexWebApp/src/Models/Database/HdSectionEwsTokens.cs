/*
 * Dapper.Contrib mapping for dbo.HdSectionEwsTokens: one row per section with access and refresh
 * tokens, access-token expiry and the last error text.
 */
using Dapper.Contrib.Extensions;
using System;


namespace Mimerex.WebApp.Models.Database
{
    [Table("dbo.HdSectionEwsTokens")]
    public class HdSectionEwsTokens
    {
        /// <summary>
        /// ExplicitKey means the caller supplies the section id on insert rather than the database
        /// generating it.
        /// </summary>
        [ExplicitKey]
        public virtual int HdSectionId { get; set; }

        public virtual DateTime? AccessTokenExpiration { get; set; }
        public virtual string AccessToken { get; set; }
        public virtual string RefreshToken { get; set; }
        public virtual string LastErrorMessage { get; set; }
    }
}
