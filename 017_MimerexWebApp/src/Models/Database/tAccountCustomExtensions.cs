namespace Mimerex.API.Common.Model.Database;

/// <summary>
/// An account's custom fields (tAccountCust), as the organization and company views list them.
/// </summary>
public static class tAccountCustomExtensions
{
    extension(tAccount account)
    {
        public Mimerex.WebApp.Models.Database.CustomColumns Custom() => new Mimerex.WebApp.Models.Database.CustomColumns(account.iAccountId, "tAccountCust");
    }
}
