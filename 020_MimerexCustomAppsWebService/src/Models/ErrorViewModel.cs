/*
 * View model for error pages; the request id is shown only when it is non-empty.
 */
namespace Mimerex.CustomApps.WebService.Models
{
    public class ErrorViewModel
    {
        public string RequestId { get; set; }

        public bool ShowRequestId => !string.IsNullOrEmpty(RequestId);
    }
}
