/*
 * Declares async reads of two kinds of check results, section loading messages and section
 * coverage, each returned as a list, with an optional CancellationToken.
 */
using Mimerex.WebApp.Models.CheckSettings;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Mimerex.WebApp.Repository.CheckSettings.Interfaces;

public interface ICheckSettingsRepository
{
    Task<List<SectionLoadingMessagesTestResult>> GetSectionLoadingMessagesAsync(CancellationToken cancellationToken = default);

    Task<List<SectionCoverageTestResult>> GetSectionCoverageAsync(CancellationToken cancellationToken = default);
}
