/*
 * For each detection kind, gives the default detection method's name and whether detection is
 * enabled.
 */
using Mimerex.API.AM.Model.Detection;

namespace Mimerex.Service.Repository;

internal interface IDetectProfileRepository
{
    Task<string> GetDefaultDetectionMethodNameAsync(Detection.Kind kind, CancellationToken cancellationToken);
    Task<bool> IsDetectionMethodEnabledAsync(Detection.Kind kind, CancellationToken cancellationToken);
}
