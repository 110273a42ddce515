/*
 * Declares locale lookups: the time-zone list, in both awaitable and synchronous form, and the
 * default database locale id.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Mimerex.WebApp.Models.Settings;

namespace Mimerex.WebApp.Repository.Common.Interfaces;

public interface ILocaleRepository
{
	Task<IEnumerable<TimeZoneItem>> GetTimeZonesAsync(CancellationToken cancellationToken);
	IEnumerable<TimeZoneItem> GetTimeZones();
	Task<int> GetDefaultDbLocaleIdAsync(CancellationToken cancellationToken);
}
