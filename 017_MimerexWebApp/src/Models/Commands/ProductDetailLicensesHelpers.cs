/*
 * Defines product-detail tab helpers that inherit the shared SoftwareHelper state and add license,
 * component or recognition-rule flags.
 */
using Mimerex.API.Common.Model.Database;

namespace Mimerex.WebApp.Models.Commands
{
    public class ProductDetailObjectsHelper : SoftwareHelper
    {
        public bool AssignLicense { get; set; }
        public bool UnassignLicense { get; set; }

        /// <summary>
        /// Sets both license flags to false explicitly, which matches their defaults.
        /// </summary>
        public ProductDetailObjectsHelper()
        {
            this.AssignLicense = false;
            this.UnassignLicense = false;
        }
    }

    public class ProductDetailComponentsHelper : SoftwareHelper
    {
        public bool IsCertifiedByMIMEREX { get; set; }
        public bool AnySelection { get; set; }

        public ProductDetailComponentsHelper() { }
        /// <summary>
        /// A call with no arguments binds to the parameterless constructor rather than this one,
        /// because C# prefers the overload that needs no default filled in; both leave the flags
        /// false.
        /// </summary>
        public ProductDetailComponentsHelper(bool isCertifiedByMIMEREX = false)
        {
            IsCertifiedByMIMEREX = isCertifiedByMIMEREX;
            AnySelection = false;
        }
    }

    public class ProductDetailRecognitionRulesHelper : SoftwareHelper
    {
        public bool ShowEnabled { get; set; }
        public bool ShowDisabled { get; set; }
        public bool IsOnlyOneSelected { get; set; }

        public string RuleIds { get; set; }

        public ProductDetailRecognitionRulesHelper() { }
    }
}
