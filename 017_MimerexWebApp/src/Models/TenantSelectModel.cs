/*
 * Holds the tenants offered for selection, the URL to return to and a flag for showing a new
 * login.
 */
namespace Mimerex.WebApp.Models
{
    using System.Collections.Generic;
    using Mimerex.API.Common.Model.Database;

    public class TenantSelectModel
    {
        public IEnumerable<AzureAdTenant> Tenants { get; set; }
        public string ReturnUrl { get; set; }
        public bool ShowNewLogin { get; set; }
    }
}
