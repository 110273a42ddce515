/*
 * Repository contract with a single lookup that takes a feature name string and returns an int
 * about services with that feature enabled.
 */
using Mimerex.API.Common.Helpers;
using Mimerex.API.Common.Model.Constants;
using Mimerex.API.Common.Model.Database;
using Dapper;


namespace Mimerex.Service.Repository
{
    public interface IExternalServiceRepository
    {
        int ServicesWithEnabledFeature(string feature);
    }
}
