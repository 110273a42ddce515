/*
 * Collects suggest field names under SuggestViewModel.AutoRefreshSuggestFields as sixteen string
 * constants, each ending in "suggest". Because they are const, they are fixed at compile time and
 * can serve as switch case labels.
 */
namespace Mimerex.WebApp.ViewModels.Common
{
    public class SuggestViewModel
    {
        public struct AutoRefreshSuggestFields
        {
            public const string ApprovalScheme = "approvalschemesuggest";
            public const string CustomField = "customfieldsuggest";
            public const string Icon = "iconsuggest";
            public const string OpeningHours = "openinghourssuggest";
            public const string Process = "processsuggest";
            public const string Product = "productsuggest";
            public const string Property = "propertysuggest";
            public const string Sla = "slasuggest";
            public const string Status = "statussuggest";
            public const string TicketTemplate = "tickettemplatesuggest";
            public const string SoftwareLicense = "softwarelicensesuggest";
            public const string ObjectTemplate = "objecttemplatesuggest";
            public const string SoftwareProfile = "softwareprofilesuggest";
            /// <summary>
            /// Compare against this constant rather than a typed literal, since its text is not
            /// simply the member name followed by suggest.
            /// </summary>
            public const string Company = "companyssuggest";
            public const string ScanProfile = "scanprofilesuggest";
            public const string PropertyList = "propertylistsuggest";
        }
    }
}
