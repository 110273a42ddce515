/*
 * Declares user reads by id and by query, applicant and requested-for suggestions from a text
 * sample, and a duplicate check on login and email.
 */
using Mimerex.RestApi.Models.Common;

namespace Mimerex.RestApi.Repositories.Common.Interfaces;

public interface IUserRepository
{    
    /// <summary>
    /// The result is nullable, so callers must handle a missing user.
    /// </summary>
    Task<UserBase?> GetById(int userId);
    Task<IEnumerable<QueryResult<User>>> GetByParamsAsync(IQueryParams queryParams, bool checkRights, bool isAmActivated, CancellationToken cancellationToken); 
    Task<IEnumerable<UserBase>> SuggestApplicantAsync(string sample, int rightLimitationPersonId, CancellationToken cancellationToken); 
    Task<IEnumerable<UserBase>> SuggestRequestedForAsync(string sample, int sectionId, int rightLimitationPersonId, CancellationToken cancellationToken);     
    /// <summary>
    /// Synchronous; userId defaults to 0 when omitted.
    /// </summary>
    bool CheckDuplicity(string login, string email, int userId = 0);
}
