/*
 * Static read-only fields give the text for each Seq type choice, readable without creating an
 * instance.
 */
namespace Mimerex.WebApp.ViewModels.Admin.Enums
{
    public class SeqTypeValues
    {
        public SeqTypeValues()
        {
        }

        public static readonly string None = "None";
        public static readonly string System = "System";
        /// <summary>
        /// The stored text differs from the field name here.
        /// </summary>
        public static readonly string Property = "Properties";
        public static readonly string Protocol = "Handover protocols";

    }
}
