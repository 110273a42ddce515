using System;
using System.Security;
using Mimerex.RestApi.Services.Interfaces;
using Dapper;

namespace Mimerex.RestApi.Repositories.Common.Implementation;

public class PropertyRepository : BaseRepository, IPropertyRepository
{
	public PropertyRepository(Mimerex.Context.DB.IDbContext dbContext) : base(dbContext)
	{ }

	/// <summary>
	/// Gets property value from database by property name.
	/// Property name is case insensitive.
	/// </summary>
	/// <param name="propertyName">Name of the property</param>
	/// <returns>Empty string if property doesn't exist</returns>
	public string GetValue(string propertyName)
	{
		// Null, empty or whitespace names return an empty string without opening a connection.
		if (String.IsNullOrWhiteSpace(propertyName))
			return String.Empty;

		using (var scope = Context.MimerexContext.GetConnectionScope())
		{
			// Get the value from database. If it doesn't exist the result is null.
			string? value = scope.Connection.ExecuteScalar<string?>("SELECT TOP 1 sPropertyValue FROM tProperty WHERE sProperty = @propertyName",
					new { propertyName },
					scope.Transaction);

			// A missing row and a stored null both come back as an empty string, so callers cannot
			// tell them apart.
			return value ?? string.Empty;
		};
	}

	public string GetDevOpsIntegrationToken(string tokenNumber)
	{
		if (String.IsNullOrWhiteSpace(tokenNumber))
			return String.Empty;
		// The number is appended as given, so "1" reads the property "DevOpsIntegrationToken1".
		return GetValue($"DevOpsIntegrationToken{tokenNumber}");
	}
}
