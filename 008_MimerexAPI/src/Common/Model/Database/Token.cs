/*
 * Maps a dbo.Token row, an access token and its expiration, identified by the caller-set pair of
 * PersonId and Scope.
 */
using System;

using Dapper;
using Dapper.Contrib.Extensions;


namespace Mimerex.API.Common.Model.Database
{
    [Table("dbo.Token")]
    public class Token
	{
		public virtual string AccessToken { get; set; }

		public virtual DateTime Expiration { get; set; }

		[ExplicitKey]
		public virtual int PersonId { get; set; }

		[ExplicitKey]
		public virtual string Scope { get; set; }
	}
}
