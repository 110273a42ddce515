/*
 * Person operations: tPerson lookups by id and by email, portrait bytes, initials and a portrait
 * color string from a name, and a CultureInfo for a person.
 */
using Mimerex.API.Common.Model.Database;
using System.Globalization;

namespace Mimerex.Rest.Api.Services.SD
{
    public interface IPersonService
    {
        tPerson GetPersonById(int personId);
        byte[] GetPersonPortrait(int personId);
        string GetInitials(string name);
        string GetPortraitColorByName(string name);
        CultureInfo GetPersonCultureInfoOrDefault(tPerson person);
        tPerson GetByEmailUnique(string email);
    }
}
