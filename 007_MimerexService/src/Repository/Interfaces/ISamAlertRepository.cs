using Mimerex.Service.Models.AM.Detection;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Mimerex.Service.Repository.Interfaces
{
    /// <summary>
    /// Data access for SAM alerts, used for extra detections and for resolving missing-license
    /// tickets.
    /// </summary>
    internal interface ISamAlertRepository
    {
        /// <summary>
        /// Collects extra detection data which are not ordinary DetectionModel, but are relevant when SAM alert triggers. For example, MS Office Pro Plus has two detection types: software installed and users assigned.
        /// </summary>
        /// <returns>List of ExtraDetections</returns>
        Task<IEnumerable<ExtraDetectionModel>> GetExtraDetections();

        /// <summary>
        /// Updates missing license tickets when license missing is resolved.
        /// </summary>
        Task<int> CheckResolvedMissingLicenses();
    }
}
