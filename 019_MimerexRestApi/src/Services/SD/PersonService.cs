/*
 * Person helpers built on several injected repositories. Lookups by id, by e-mail and of the
 * portrait go to repositories after argument checks. Initials and a portrait color name are worked
 * out locally from a display name. A person's culture is cached under a key built from the person
 * id.
 */
using System.Globalization;
using Mimerex.API;
using Mimerex.API.Common;
using Mimerex.API.Common.Model.Database;
using IApiPersonRepository = Mimerex.API.Common.Repository.Interfaces.IPersonRepository;
using Mimerex.API.SD;
using Mimerex.API.SD.Repository;
using Mimerex.API.SD.Repository.Interfaces;
using Mimerex.API.Utils;
using Mimerex.Context.DB;
using Mimerex.RestApi.Infrastructure;
using Mimerex.RestApi.Repositories.SD.Interfaces;
using Mimerex.RestApi.Services.Common;
using Mimerex.RestApi.Services.SD.Interfaces;

namespace Mimerex.RestApi.Services.SD
{
    internal class PersonService(
        IDbContext dbContext,
        IPersonRepository personRepository,
        IAccountRepository apiAccountRepository,
        IApiPersonRepository apiPersonRepository)
        : BaseService, IPersonService
    {
        private readonly IDbContext dbContext = dbContext;
        private readonly IPersonRepository personRepository = personRepository;
        private readonly IAccountRepository apiAccountRepository = apiAccountRepository;
        private readonly IApiPersonRepository apiPersonRepository = apiPersonRepository;

        public tPerson GetPersonById(int personId)
        {
            // Ids of zero or below are rejected before any repository call.
            if (personId < 1)
            {
                throw new ArgumentException($"Argument $personId cant be 0 or lower.");
            }

            return personRepository.GetPersonById(personId);
        }

        public byte[] GetPersonPortrait(int personId)
        {
            return apiPersonRepository.GetPortrait(personId);
        }

        public string GetInitials(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return string.Empty;
            }

            // Splitting on spaces and dropping empty entries turns "ann  lee " into ["ann",
            // "lee"]. A name made only of spaces yields no words and so gives an empty result.
            List<string> names = [.. name.Split(' ', StringSplitOptions.RemoveEmptyEntries)];
            var firstLetters = string.Empty;
            names.ForEach((x) =>
            {
                // Takes the first letter or digit in each word and skips any leading punctuation,
                // so "(ann)" contributes 'a'.
                char firstLetter = x.FirstOrDefault((y) => char.IsLetterOrDigit(y));
                firstLetters += firstLetter;
            });
            firstLetters = firstLetters?.ToUpper();
            // Keeps at most two characters: "mary ann lee" builds "MAL", which is cut to "MA",
            // while the single word "ann" stays "A".
            return (firstLetters?.Length <= 1 ? firstLetters : firstLetters?[..2]) ?? "";
        }

        public string GetPortraitColorByName(string name)
        {
            var allColors = new[]
            {
                "PinkRed10",
                "Red20",
                "Red10",
                "Orange20",
                "OrangeYellow20",
                "Green10",
                "Green20",
                "Cyan20",
                "Cyan30",
                "CyanBlue10",
                "CyanBlue20",
                "Blue10",
                "BlueMagenta30",
                "BlueMagenta20",
                "Magenta20",
                "Magenta10",
                "MagentaPink10",
                "Orange30",
                "Gray30",
                "Gray20",
            };
            // Null and empty names both become the empty string, so they map to the same color.
            var orString = string.IsNullOrEmpty(name) ? string.Empty : name;
            int colorsCount = allColors.Length;
            // The stable hash is made non-negative and reduced modulo the 20 entries. For example,
            // a hash of -45 gives 45 % 20 = 5, which is "Green10". The same name therefore always
            // lands on the same entry.
            int colorIndex = Math.Abs(orString.GetStableHashCode()) % colorsCount;
            return allColors.ElementAt(colorIndex);
        }

        public CultureInfo GetPersonCultureInfoOrDefault(tPerson person)
        {
            var cacheKey = $"CultureForPerson:{person.iPersonId}";
            // The factory that asks Person for the culture runs only when CacheUtil has no entry
            // for this person's key.
            CultureInfo personCulture = CacheUtil.GetOrCreateCachedItem(cacheKey, () => Person.GetCultureInfoOrDefault(person), 10);
            return personCulture;
        }

        public tPerson GetByEmailUnique(string email)
        {
            // Null or empty input is refused up front, and finding the single match is left to the
            // repository.
            if (string.IsNullOrEmpty(email))
            {
                throw new ArgumentException($"Argument $email can't be empty or null.");
            }

            return personRepository.GetByEmailUnique(email);
        }
    }
}
