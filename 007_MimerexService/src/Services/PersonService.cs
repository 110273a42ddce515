/*
 * Answers person lookups for the service layer. Most methods pass straight through to the shared
 * API person and special-person-type services. E-mail lookup goes to the repository with a
 * uniqueness rule, and one method hashes portrait bytes.
 */
using Mimerex.Service.Repository.Interfaces;
using Mimerex.Service.Services.Interfaces;
using Microsoft.Extensions.Logging;
using System.Globalization;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Text;
using apiDB = Mimerex.API.Common.Model.Database;
using APIServices = Mimerex.API.Common.Service.Interfaces;

namespace Mimerex.Service.Services;

public class PersonService : ServiceBase, IPersonService
{
    private readonly IPersonRepository personRepository;
    private readonly APIServices.IPersonService personService;
    private readonly APIServices.ISpecialPersonTypeService specialPersonTypeService;

    public PersonService(ILogger<PersonService> logger, IPersonRepository personRepository, APIServices.IPersonService personService,
        APIServices.ISpecialPersonTypeService specialPersonTypeService) : base(logger)
    {
        this.personRepository = personRepository;
        this.personService = personService;
        this.specialPersonTypeService = specialPersonTypeService;
    }

    public async Task<apiDB.tPerson> GetByEmailAsync(string email, CancellationToken cancellationToken)
    {
        logger.LogTrace("{Email}", email);

        // A null e-mail skips the repository and returns null; an empty string is still queried.
        if (email != null)
        {
            var persons = await personRepository.GetAllByEmailAsync(email, cancellationToken);
            // Returns a match only when exactly one person has this e-mail, or exactly one of
            // several is not disabled. The first row is returned; the repository lists enabled
            // accounts first, so with several rows that is the enabled one.
            if (persons.Count() == 1 || persons.Count(p => !p.bPersonAccountDisabled) == 1)
            {
                return persons.First();
            }
        }

        // Zero matches, or several matches without exactly one enabled account, also end here with
        // null.
        return null;
    }

    public apiDB.tPerson GetById(int personId)
    {
        return personService.GetById(personId);
    }

    public apiDB.tPerson GetGuest()
    {
        return specialPersonTypeService.GetGuest();
    }

    public apiDB.tPerson GetSystem()
    {
        return specialPersonTypeService.GetSystem();
    }

    public void InsertToEmailUsage(int personId, string email)
    {
        personService.InsertToEmailUsage(personId, email);
    }

    /// <summary>
    /// SHA-1 yields 20 bytes, written as 40 uppercase hex digits, two per byte; for example, byte
    /// 0x0A becomes 0A. Null input returns an empty string, while an empty array still hashes to a
    /// full 40-digit value.
    /// </summary>
    public string CalculatePortraitHash(byte[] img)
    {
        using var hasher = SHA1.Create();
        if (img != null)
        {
            byte[] imgHash = hasher.ComputeHash(img);
            var hash = new StringBuilder();
            foreach (var b in imgHash)
            {
                hash.Append(b.ToString("X2"));
            }

            return hash.ToString();
        }

        return string.Empty;
    }

    public CultureInfo GetCultureInfoOrDefaultFromId(int? personId)
    {
        // A null personId is passed on unchanged; how null is handled is left to GetLanguage.
        return personService.GetLanguage(personId);
    }
}
