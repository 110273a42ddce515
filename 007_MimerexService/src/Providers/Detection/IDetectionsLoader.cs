using System.IO;
using System.Threading;
using Mimerex.API.Common.Model.Database;

namespace Mimerex.Service.Providers.Detection;
public interface IDetectionsLoader
{
  /// <summary>
  /// Receives one detection's data stream, its name and the manual request id, which is null for
  /// ordinary loading.
  /// </summary>
  delegate bool LoadDetectionCallback(Stream detectionData, string detectionName, int? manualRequestId, CancellationToken cancellationToken);


  /// <summary>
  /// Lists detections from source and calls <paramref name="loadDetection"/>
  /// for every detection found.
  /// </summary>
  /// <param name="loadDetection">Called for every detection found</param>
  /// <param name="maximumDetectionsToLoad">Number of detections that will be passed to <paramref name="loadDetection"/></param>
  void LoadDetections(LoadDetectionCallback loadDetection, int maximumDetectionsToLoad, MimerexServiceSettings asSettings, CancellationToken cancellationToken);

  /// <summary>
  /// Lists remote detections from source and call <paramref name="loadDetection"/> 
  /// for detection with ID=<paramref name="detectionId"/> if found.
  /// </summary>
  /// <param name="loadDetection">Called for every detection found</param>
  void LoadSpecificDetection(int detectionId, LoadDetectionCallback loadDetection, MimerexServiceSettings asSettings, CancellationToken cancellationToken);
}
