/*
 * Groups an object's properties into named blocks of cards for display. Block and total counts are
 * derived from the items on each read rather than stored. An item can be shallow-copied, for
 * example to place it in more than one block.
 */
using Mimerex.WebApp.Models;
using Mimerex.WebApp.Resources;

namespace Mimerex.WebApp.ViewModels.AM.Object;

public class PropertyCardsViewModel
{
    public int ObjectId { get; set; }

    public bool IsCommentForRecipientUsed { get; set; }

    /// <summary>
    /// Sums the item counts of every block, for example blocks of 3 and 5 items give 8.
    /// </summary>
    public int PropertyCount => this.Blocks.Sum(b => b.Items.Count);

    public List<PropertyCardBlockViewModel> Blocks { get; set; } = new();

    public static string GeneralCategoryName => Localization.General;

    public PropertyCardsViewModel()
    {
    }
}

public class PropertyCardBlockViewModel
{
    public string Name { get; set; }

    public string Key { get; set; }

    public bool IsGeneral { get; set; }

    /// <summary>
    /// Counts the items that are required while their display value is blank.
    /// </summary>
    public int RequiredEmptyCount => this.Items.Count(i => i.IsRequiredAndEmpty);

    public List<PropertyCardItemViewModel> Items { get; set; } = new();

    public PropertyCardBlockViewModel()
    {
    }
}

public class PropertyCardItemViewModel
{
    public int KindId { get; set; }
    
    public int NodeId { get; set; }

    public string Name { get; set; }

    public string DisplayValue { get; set; }

    public EditPropertyValueViewModel Value { get; set; }

    public bool CanModify { get; set; }

    public bool IsInherited { get; set; }

    public string InheritedFromName { get; set; }

    public bool IsDetected { get; set; }

    public bool IsFromAd { get; set; }

    public bool IsRequired { get; set; }

    /// <summary>
    /// Null, empty and whitespace-only text such as "  " all count as empty.
    /// </summary>
    public bool IsEmpty => string.IsNullOrWhiteSpace(this.DisplayValue);

    public bool IsRequiredAndEmpty => this.IsRequired && this.IsEmpty;

    public bool IsUsedInName { get; set; }

    public int Order { get; set; }

    public string FieldPrefix { get; set; }

    public string RowDataJson { get; set; }
    
    public List<string> Categories { get; set; } = new List<string>();

    public string State { get; set; }

    /// <summary>
    /// An inherited item with a known source shows the localized "inherited from" text; otherwise
    /// the plain `State` is shown.
    /// </summary>
    public string StateDescription => this.IsInherited && !string.IsNullOrEmpty(this.InheritedFromName)
        ? string.Format(Localization.InheritedFrom, this.InheritedFromName)
        : this.State;

    /// <summary>
    /// The copy shares reference members such as `Value` and `Categories` with the original.
    /// </summary>
    public PropertyCardItemViewModel MemberwiseCloneItem() => (PropertyCardItemViewModel)this.MemberwiseClone();
}
