/*
 * Contract for person lookups and display helpers; every member is synchronous and takes a person
 * ID, a name, an email or a tPerson record.
 */
using Mimerex.API.Common.Model.Database;

namespace Mimerex.RestApi.Services.SD.Interfaces
{
    public interface IPersonService
    {
        tPerson GetPersonById(int personId);
        byte[] GetPersonPortrait(int personId);
        string GetInitials(string name);
        string GetPortraitColorByName(string name);
        System.Globalization.CultureInfo GetPersonCultureInfoOrDefault(tPerson person);
        tPerson GetByEmailUnique(string email);
    }
}
