/*
 * Looks up accounts by name or id, and Create adds one and returns an int.
 */
using Mimerex.API.Common.Model.Database;

namespace Mimerex.API.SD.Service.Interfaces;

interface IOrganizationService
{
    tAccount GetByName(string name);
    int Create(tAccount organization);
    tAccount GetById(int id);
}
