/*
 * Resolves people for the service layer. Email lookups go to the local repository, while calls by
 * id, for special persons, for email usage and for language pass through to the common API person
 * and special-person services. It also turns portrait image bytes into an uppercase hex SHA-1
 * digest.
 */
using Mimerex.API.Common.Service;
using System.Security.Cryptography;
using System.Text;
using Mimerex.Service.Repository;
using Mimerex.API.Common.Model.Database;
using Mimerex.API.Common.Model;
using System.Globalization;

namespace Mimerex.Service.Services.Implementation
{
    public class PersonService : ServiceBase, IPersonService
    {
        private readonly IPersonRepository personRepository;
        private readonly API.Common.Service.IPersonService personService;
        private readonly ISpecialPersonTypeService specialPersonTypeService; 

        public PersonService(ILogger<PersonService> logger, IPersonRepository personRepository, API.Common.Service.IPersonService personService, ISpecialPersonTypeService specialPersonTypeService)
            : base(logger)
        {
            this.personRepository = personRepository;
            this.personService = personService;
            this.specialPersonTypeService = specialPersonTypeService;
        }

        /// <summary>
        /// A null email returns null without a query. Zero rows, or several rows with none or more
        /// than one enabled, also yield null; for example, two enabled rows for one address count
        /// as ambiguous.
        /// </summary>
        public async Task<tPerson> GetByEmailAsync(string email, CancellationToken cancellationToken)
        {
            logger.LogTrace("{Email}", email);

            if (email != null)
            {
                var rows = await personRepository.GetAllByEmailAsync(email, cancellationToken);
                // Accepts a match when exactly one row exists, or when exactly one of several rows
                // is enabled. In the second case the first row is returned, which is the enabled
                // one, as the repository lists enabled rows first.
                if (rows.Count() == 1 || rows.Count(p => !p.bPersonAccountDisabled) == 1)
                {
                    return rows.First();
                }
            }

            return null;
        }

        public tPerson GetById(int personId)
        {
            return personService.GetById(personId);
        }

        /// <summary>
        /// Guest and system persons come from the special person type service, not from the
        /// repository.
        /// </summary>
        public tPerson GetGuest()
        {
            return specialPersonTypeService.GetGuest();
        }

        public tPerson GetSystem()
        {
            return specialPersonTypeService.GetSystem();
        }

        public void InsertToEmailUsage(int personId, string email)
        {
            this.personService.InsertToEmailUsage(personId, email);
        }

        /// <summary>
        /// Returns 40 uppercase hex characters for the 20-byte SHA-1 digest, two per byte, so the
        /// byte 0x0A becomes '0A'. A null image gives an empty string, while an empty array is
        /// still hashed.
        /// </summary>
        public string CalculatePortraitHash(byte[] img)
        {
            using (SHA1 sha = SHA1.Create())
            {
                if (img != null)
                {
                    byte[] hash = sha.ComputeHash(img);
                    StringBuilder stringBuilder = new StringBuilder();
                    foreach (byte returnByte in hash)
                    {
                        stringBuilder.Append(returnByte.ToString("X2"));
                    }

                    return stringBuilder.ToString();
                }

                return string.Empty;
            }
        }

        /// <summary>
        /// A null id is passed through unchanged; picking a default culture is left to the common
        /// person service.
        /// </summary>
        public CultureInfo GetCultureInfoOrDefaultFromId(int? personId)
        {
            return this.personService.GetLanguage(personId);
        }
    }
}
