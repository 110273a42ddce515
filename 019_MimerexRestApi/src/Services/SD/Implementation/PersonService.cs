/*
 * Person lookups and display helpers. It fetches people by id or unique email, reads portraits,
 * derives initials and a stable portrait color from a name, and caches each person's culture.
 */
using Mimerex.API.Common;
using Mimerex.API.Common.Model.Database;
using Mimerex.API.SD.Repository;
using Mimerex.API.Utils;
using Mimerex.Context.DB;
using Mimerex.RestApi.Repositories.SD;
using Mimerex.RestApi.Services.Common.Implementation;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net.Http;

namespace Mimerex.RestApi.Services.SD.Implementation
{
    internal class PersonService : BaseService, IPersonService
    {
        private readonly IDbContext dbContext;
        private readonly IPersonRepository personRepository;
        private readonly IAccountRepository apiAccountRepository;
        private readonly Mimerex.API.Common.Repository.IPersonRepository apiPersonRepository;

        public PersonService(IDbContext dbContext, IPersonRepository personRepository, IAccountRepository apiAccountRepository, Mimerex.API.Common.Repository.IPersonRepository apiPersonRepository)
        {
            this.dbContext = dbContext;
            this.personRepository = personRepository;
            this.apiAccountRepository = apiAccountRepository;
            this.apiPersonRepository = apiPersonRepository;
        }

        public tPerson GetPersonById(int personId)
        {
            // Ids below 1 are rejected before the repository is queried.
            if (personId < 1)
                throw new ArgumentException("Argument $personId cant be 0 or lower.");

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
                return String.Empty;
            }

            // The first letter or digit of each space-separated part is taken and upper-cased, and
            // at most two are kept. For example, "john doe-smith" gives "JD", "anna" gives "A",
            // and "a b c" gives "AB".
            List<string> nameParts = name.Split(' ', StringSplitOptions.RemoveEmptyEntries).ToList();
            string firstLetters = string.Empty;

            nameParts.ForEach(x => firstLetters += x.FirstOrDefault(y => Char.IsLetterOrDigit(y)));

            firstLetters = firstLetters?.ToUpper();

            return firstLetters?.Length <= 1 ? firstLetters : firstLetters?.Substring(0, 2) ?? "";
        }

        public string GetPortraitColorByName(string name)
        {
            string[] colors = new[]
            {
                # region linkCSS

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
                "Gray20"

                #endregion
            };

            var n = string.IsNullOrEmpty(name) ? string.Empty : name;
            int size = colors.Length;
            // The same name always picks the same color. The absolute hash modulo the 20 colors
            // gives the index: a hash of -45 gives 45 % 20 = 5, which is "Green10". A null or
            // empty name is hashed as the empty string.
            int index = Math.Abs(n.GetStableHashCode()) % size;

            return colors.ElementAt(index);
        }

        public CultureInfo GetPersonCultureInfoOrDefault(tPerson person)
        {
            // The cache key includes the person id, so each person's culture is cached separately
            // and reused on later calls.
            string key = "CultureForPerson:" + person.iPersonId.ToString();
          
            return Mimerex.API.Utils.CacheUtil.GetOrCreateCachedItem(key, () => Person.GetCultureInfoOrDefault(person), 10);
        }

   
        public tPerson GetByEmailUnique(string email)
        {
            // Null or empty emails are rejected before the repository's unique-email lookup.
            if (string.IsNullOrEmpty(email))
                throw new ArgumentException("Argument $email can't be empty or null.");

            return personRepository.GetByEmailUnique(email);
        }
    }
}
