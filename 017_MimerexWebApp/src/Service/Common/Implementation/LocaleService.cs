/*
 * Builds dropdown items for the enabled languages and for time zones, marking the configured
 * default as selected. Languages come from the static Locale list and are compared with
 * DbProperty.DefaultLanguageId. Time zones come from the locale repository, in a synchronous and
 * an asynchronous variant, and are compared with the default time zone held by the property
 * repository.
 */
using Mimerex.API.Common;
using Mimerex.API.Common.Model;
using Mimerex.API.Common.Repository;
using Mimerex.WebApp.Models.Settings;
using Mimerex.WebApp.Repository.Common;
using Microsoft.AspNetCore.Mvc.Rendering;

namespace Mimerex.WebApp.Service.Common.Implementation
{
    public class LocaleService : ILocaleService
    {
        private readonly ILocaleRepository localeRepository;
        private readonly IPropertyRepository propertyRepository;
        public LocaleService(ILocaleRepository localeRepository, IPropertyRepository propertyRepository)
        {
            this.localeRepository = localeRepository;
            this.propertyRepository = propertyRepository;
        }

        public IEnumerable<LanguageNameModel> GetEnabledLanguageNames()
        {
            return Locale.GetEnabledLanguageNames();
        }

        public IEnumerable<SelectListItem> GetEnabledLanguages()
        {
            // Select is deferred, so the default language id is read each time the result is
            // enumerated, not when this method returns.
            return GetEnabledLanguageNames()
                .Select(x => new SelectListItem
                {
                    Text = x.Name,
                    Value = x.Id.ToString(),
                    Selected = x.Id == DbProperty.DefaultLanguageId
                });
        }

        public async Task<IEnumerable<SelectListItem>> GetAllTimeZonesAsync(CancellationToken cancellationToken)
        {
            // The default is read once, before the query; the Id comparison is ordinal and
            // case-sensitive, so an id differing only in case is not selected.
            var defaultTz = propertyRepository.DefaultTimeZone.Value;
            IEnumerable<TimeZoneItem> tzList = await localeRepository.GetTimeZonesAsync(cancellationToken);
            return tzList
                .Select(timeZone => new SelectListItem
                {
                    Selected = defaultTz == timeZone.Id,
                    Value = timeZone.Id,
                    Text = timeZone.DisplayName,
                });
        }

        public IEnumerable<SelectListItem> GetAllTimeZones()
        {
            var defaultTz = propertyRepository.DefaultTimeZone.Value;
            // Same mapping as the async variant, with the zones fetched synchronously.
            IEnumerable<TimeZoneItem> tzList = localeRepository.GetTimeZones();
            return tzList
                .Select(timeZone => new SelectListItem
                {
                    Selected = defaultTz == timeZone.Id,
                    Value = timeZone.Id,
                    Text = timeZone.DisplayName,
                });
        }
    }
}
