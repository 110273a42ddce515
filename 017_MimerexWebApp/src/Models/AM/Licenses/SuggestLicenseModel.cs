/*
 * Describes one license offered as a suggestion, with its name, icon, primary product, counts,
 * start of validity and inventory number. The full constructor also builds the display text for
 * the remaining licenses. The short constructor sets only Id and Name and leaves
 * ShownLicensesCount null.
 */
using Mimerex.WebApp.Resources;
using System;

namespace Mimerex.WebApp.Models.AM.Licenses
{
    public class SuggestLicenseModel
    {
        public int Id { get; set; }
        public int? ItemId { get; set; }
        public string Name { get; set; }
        public string Icon { get; set; }
        public string PrimaryProduct { get; set; }
        public int Count { get; set; }
        public int AvailableLicenses { get; set; }
        public string ShownLicensesCount { get; set; }
        public DateTime ValidFrom { get; set; }
        public string InventoryNumber { get; set; }

        public SuggestLicenseModel() { }

        public SuggestLicenseModel(int id, string name, string icon, string primaryProduct, int count, int availableLicenses, DateTime validFrom, int? itemId = null, string inventoryNumber = null)
        {
            Id = id;
            Name = name;
            Icon = icon;
            PrimaryProduct = primaryProduct;
            // An available count of 999999 shows the localized unlimited text; any other value
            // shows available over total, e.g. 3 and 10 give "3/10".
            ShownLicensesCount = availableLicenses == 999999 ? Localization.Unlimited2 : $"{availableLicenses}/{count}";
            Count = count;
            AvailableLicenses = availableLicenses;
            ValidFrom = validFrom;
            // A null inventory number is stored as an empty string.
            InventoryNumber = inventoryNumber != null ? inventoryNumber : "";
            ItemId = itemId;
        }

        public SuggestLicenseModel(int id, string name)
        {
            Id = id;
            Name = name;
        }
    }
}
