/*
 * Keeps the purpose of an object-selection popup and builds its selection grid for that purpose,
 * optionally excluding a license. The popup title is derived from the purpose.
 */
using Mimerex.WebApp.Models.Groups;
using Mimerex.WebApp.Resources;

namespace Mimerex.WebApp.Models.Objects
{
    public class ObjectsTableSelectorModel
    {
        public ObjectsSelectionGrid Grid { get; set; }

        public string PopupLabel
        {
            get
            {
                // Only Users and Computers have a label; any other purpose gives an empty title.
                // The label is computed on each read, so changing Purpose later updates it but
                // leaves Grid as built.
                return Purpose switch
                {
                    ObjectsSelectionTablePurpose.Users => Localization.Users,
                    ObjectsSelectionTablePurpose.Computers => Localization.Computers,
                    _ => string.Empty,
                };
            }
        }
        public ObjectsSelectionTablePurpose Purpose { get; set; }

        public ObjectsTableSelectorModel(ObjectsSelectionTablePurpose purpose, int? excludeLicenseId)
        {
            Purpose = purpose;
            Grid = new ObjectsSelectionGrid(purpose, excludeLicenseId);
        }
    }
}
