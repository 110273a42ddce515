// A stand-in for the Azure DevOps client library (Microsoft.VisualStudio.Services.Client), written
// for this project: the exception the web app's Entra service throws when a tenant id is not found.
using System;

namespace Microsoft.VisualStudio.Services.Account
{
    public class AadTenantNotFoundException : Exception
    {
        public AadTenantNotFoundException(string message) : base(message)
        {
        }
    }
}
