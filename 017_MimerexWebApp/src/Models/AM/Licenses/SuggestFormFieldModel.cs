/*
 * Carries a text form-field suggestion with an Id, and the query that narrows suggestions by field
 * type and an optional license.
 */
using Mimerex.WebApp.Resources;

namespace Mimerex.WebApp.Models.AM.Licenses
{
    public class SuggestFormFieldModel
    {
        public string txtValue { get; set; }
        public int Id { get; set; }

        public SuggestFormFieldModel(string name)
        {
            this.txtValue = name;
        }
    }

    public class FormFieldSuggestQuery : SuggestQueryModel
    {
        public PropertyFieldType FormFieldType { get; set; }
        public int? LicenseId { get; set; }
    }
}
