/*
 * Carries a source object id, a comma-separated license id string and the target options for
 * moving licenses. The constructor fills only the source object, the license ids and PerMachine;
 * the target object, cost center and move flags stay at their defaults until set.
 */
using Mimerex.WebApp.Infrastructure;

namespace Mimerex.WebApp.ViewModels
{
    public class MoveLicenseViewModel
    {
        public int ObjectId { get; set; }

        public int? TargetObjectId { get; set; }

        public string CostCenter { get; set; }

        /// <summary>
        /// Kept as raw text; nothing here parses it.
        /// </summary>
        public string LicenseIds { get; set; }

        public bool PerMachine { get; set; }

        public bool MoveToObject { get; set; }

        public bool MoveToCostCenter { get; set; }

        public bool IsPopup { get; set; }

        public MoveLicenseViewModel()
        {

        }

        public MoveLicenseViewModel(int objectId, string licenseIds, bool perMachine)
        {
            ObjectId = objectId;
            LicenseIds = licenseIds;
            PerMachine = perMachine;
        }
    }
}
