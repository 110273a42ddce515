
/*
 * Organization name plus the nullable time the last license change request was sent.
 */
namespace Mimerex.WebApp.ViewModels.Admin.License.LicenseChange
{
    public class LicenseChangeViewModel
    {
        public string Organization { get; set; }

        public DateTime? LastRequestSent { get; set; }        
    }
}
