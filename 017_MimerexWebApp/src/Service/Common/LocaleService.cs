/*
 * Builds dropdown items for the enabled languages and for the time zones, marking the configured
 * default language or default time zone as selected.
 */
using Mimerex.API.Common;
using Mimerex.WebApp.Repository.Common.Interfaces;
using Mimerex.WebApp.Service.Common.Interfaces;
using Microsoft.AspNetCore.Mvc.Rendering;

namespace Mimerex.WebApp.Service.Common
{
    public class LocaleService(ILocaleRepository localeRepository, API.Common.Repository.Interfaces.IPropertyRepository propertyRepository) : ILocaleService
    {
        public IEnumerable<API.Common.Model.LanguageNameModel> GetEnabledLanguageNames() => Locale.GetEnabledLanguageNames();

        /// <summary>
        /// Select is lazy, so DbProperty.DefaultLanguageId is read when the items are enumerated,
        /// not when this method is called.
        /// </summary>
        public IEnumerable<SelectListItem> GetEnabledLanguages() =>
           GetEnabledLanguageNames().Select(x => new SelectListItem
           {
               Text = x.Name,
               Value = x.Id.ToString(),
               Selected = x.Id == DbProperty.DefaultLanguageId,
           });

        /// <summary>
        /// The default time zone is read once before the list is fetched. Matching is by exact,
        /// case-sensitive Id equality, so at most the zones with that Id are selected.
        /// </summary>
        public async Task<IEnumerable<SelectListItem>> GetAllTimeZonesAsync(CancellationToken cancellationToken)
        {
            var defaultTz = propertyRepository.DefaultTimeZone.Value;
            var result = await localeRepository.GetTimeZonesAsync(cancellationToken);
            return result.Select(timeZone => new SelectListItem
            {
                Selected = defaultTz == timeZone.Id,
                Value = timeZone.Id,
                Text = timeZone.DisplayName
            });
        }

        public IEnumerable<SelectListItem> GetAllTimeZones()
        {
            var defaultTz = propertyRepository.DefaultTimeZone.Value;
            var result = localeRepository.GetTimeZones();
            return result.Select(timeZone => new SelectListItem
            {
                Selected = defaultTz == timeZone.Id,
                Value = timeZone.Id,
                Text = timeZone.DisplayName
            });
        }
    }
}
