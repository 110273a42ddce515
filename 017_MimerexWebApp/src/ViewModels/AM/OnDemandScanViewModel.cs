/*
 * Posts the chosen computers as one string, along with their count and the scan profile id.
 */
namespace Mimerex.WebApp.ViewModels.AM
{
    public class OnDemandScanViewModel
    {
        public string ComputerIds { get; set; }

        public int ComputerCount { get; set; }

        public int ProfileId { get; set; }
    }
}
