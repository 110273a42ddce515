/*
 * Pairs an application id with its enabled and certified flags.
 */
namespace Mimerex.WebApp.Models.Commands
{
    public class ApplicationsHelper
    {
        public int ApplicationId { get; set; }
        public bool IsEnabled { get; set; }
        public bool IsCertified { get; set; }
    }
}
