/*
 * Declares a query returning object ids with responsibility issues from given ids, and clearing
 * their assignments as a person.
 */
using Mimerex.API.AM.Model;
using Mimerex.API.AM.Repository.Interfaces;
using Mimerex.API.Common.Model.Database;
using Mimerex.API.Common.Service;
using Mimerex.API.AM.Service;

namespace Mimerex.API.AM.Service.Interfaces;

public interface IObjectResponsibilityGuardService
{
    IEnumerable<int> GetObjectsWithResponsibilityIssues(IEnumerable<int> objectIds);
    void ClearResponsibilityAssignments(IEnumerable<int> objectIds, int personId);
}
