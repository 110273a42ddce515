/*
 * Returns the detections loader to use for given service settings.
 */
using Mimerex.API.Common.Model.Database;

namespace Mimerex.Service.Providers.Detection;

public interface IDetectionsLoaderProvider
{
  IDetectionsLoader GetLoader(MimerexServiceSettings asSettings);
}
