using Dapper.Contrib.Extensions;
using Mimerex.WebApp.Infrastructure.Data;

namespace Mimerex.API.Common.Model.Database;

/// <summary>
/// What the organization views read from an account (the tAccount table class 008 holds): the
/// street, ZIP and city of its two addresses (tAddress).
/// </summary>
public static class tAccountExtensions
{
    extension(tAccount account)
    {
        public string Street1 => GetAddress(account.AddressId)?.Street;

        public string ZIP1 => GetAddress(account.AddressId)?.ZIP;

        public string City1 => GetAddress(account.AddressId)?.City;

        public string Street2 => GetAddress(account.Address2Id)?.Street;

        public string ZIP2 => GetAddress(account.Address2Id)?.ZIP;

        public string City2 => GetAddress(account.Address2Id)?.City;
    }

    /// <summary>The address row; null for no id or an unknown one.</summary>
    private static tAddress GetAddress(int? id)
    {
        if (!id.HasValue)
        {
            return null;
        }
        using (var scope = ConnectionScope.Get())
        {
            return scope.Connection.Get<tAddress>(id.Value, scope.Transaction);
        }
    }
}
