/*
 * A single cancellable call that fetches feedback forms.
 */
using System.Threading;
using System.Threading.Tasks;

namespace Mimerex.Service.Services.Interfaces
{
    public interface IFeedbackFormService
    {
        Task RunFetchFeedbackForms(CancellationToken cancellationToken);
    }
}
