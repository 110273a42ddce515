/*
 * Accepts objects of classes routed here without storing anything, and always returns 0 as the id.
 */
using Mimerex.Service.Repository;
using System.Xml;

namespace Mimerex.Service.Models.Detection.WmiClasses
{
    class IgnoredWmiClass : WmiClassBase
    {
        public override long Store(string wmiClassName, XmlNode objectNode, int detectId, IDetectionRepository detectionRepository)
        {            
            return 0;
        }
    }
}
