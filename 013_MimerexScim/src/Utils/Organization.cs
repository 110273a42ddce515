/*
 * Maps a company name to an account id by looking the account up by name, and creates one stamped
 * with the system person when none exists.
 */
namespace Mimerex.Scim.Utils;

/// <summary>
/// SCIM -> Mimerex.Organization
/// </summary>
public class Organization
{
    public static int? GetOrCreate(string companyName)
    {
        // Blank or whitespace names yield null, so no account is looked up or created.
        if (string.IsNullOrWhiteSpace(companyName)) return null;

        var org = API.SD.Organization.GetByName(companyName);
        if (org is null)
        {
            int accountId = API.SD.Organization.Create(new API.Common.Model.Database.tAccount()
            {
                sAccount = companyName,
                dCreated = DateTime.UtcNow,
                dModified = DateTime.UtcNow,
                liCreatedPersonId = Mimerex.API.Common.Person.GetSystem().iPersonId
            });

            return accountId;
        }

        return org.iAccountId;
    }
}
