/*
 * Reads and asynchronously updates absence and out-of-office data; only the out-of-office read
 * takes a person id.
 */
using Mimerex.WebApp.Models;

namespace Mimerex.WebApp.Service.Common.Person.Interfaces
{
    public interface IPersonAbsenceService
    {
        AbsenceModel GetAbsenceModel();
        Task UpdateAbsenceModelAsync(AbsenceModel model, CancellationToken cancellationToken);
        OutOfOfficeModel GetOutOfOfficeModel(int personId);
        Task SetOutOfOfficeAsync(OutOfOfficeModel model, CancellationToken cancellationToken);
    }
}
