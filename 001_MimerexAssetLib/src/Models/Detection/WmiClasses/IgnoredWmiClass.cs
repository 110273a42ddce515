/*
 * Stores nothing for the classes mapped to it and returns 0, so LoadHwData records no relpath and
 * no relations for them.
 */
using Mimerex.Asset.Lib.Repository;
using Microsoft.Extensions.Logging;
using System.Xml;
using IDetectionRepository = Mimerex.Asset.Lib.Repository.IDetectionRepository;

namespace Mimerex.Asset.Lib.Models.Detection.WmiClasses
{
  internal class IgnoredWmiClass : WmiClassBase
  {
    public override long Store(string wmiClassName, XmlNode objectNode, int detectId, IDetectionRepository detectionRepository, ILogger logger)
    {
      return 0;
    }
  }
}
