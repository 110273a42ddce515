/*
 * Lists enabled languages and time zones. The SelectListItem results fit ASP.NET Core select
 * lists, and time zones come in both synchronous and asynchronous forms.
 */
using Mimerex.API.Common.Model;
using Microsoft.AspNetCore.Mvc.Rendering;
using System.Threading.Tasks;

namespace Mimerex.WebApp.Service.Common.Interfaces
{
    public interface ILocaleService
    {
        IEnumerable<LanguageNameModel> GetEnabledLanguageNames();
        Task<IEnumerable<SelectListItem>> GetAllTimeZonesAsync(CancellationToken cancellationToken);
        IEnumerable<SelectListItem> GetAllTimeZones();
        IEnumerable<SelectListItem> GetEnabledLanguages();
    }
}
