/*
 * Email subscription settings for two fixed types, service and technical, and product updates.
 * Each type has a view model preset with that type.
 */
using Mimerex.WebApp.Models.Rights;

namespace Mimerex.WebApp.ViewModels.Admin.Settings;

public class EmailSubscriptionsViewModel
{

    /// <summary>
    /// Builds a new two-item array on each read. It always reflects what the two properties hold at
    /// that moment, in this fixed order.
    /// </summary>
    public IEnumerable<EmailSubscriptionViewModel> All => new[]
    {
        ServiceAndTechnicalNotifications,
        ProductUpdatesDescriptionNotifications
    };

    public EmailSubscriptionViewModel ServiceAndTechnicalNotifications { get; set; } = new()
    {
        SubscriptionsType = API.Common.Model.EmailSubscriptionsType.ServiceAndTechnical
    };

    public EmailSubscriptionViewModel ProductUpdatesDescriptionNotifications { get; set; } = new()
    {
        SubscriptionsType = API.Common.Model.EmailSubscriptionsType.ProductUpdates
    };
}

public class EmailSubscriptionViewModel
{
    public API.Common.Model.EmailSubscriptionsType SubscriptionsType { get; set; }
    public int Id { get; set; }
    public string? RoleIds { get; set; }
    public string? UserIds { get; set; }
    public string? Emails { get; set; }
    /// <summary>
    /// Not initialized here, so it is null until assigned.
    /// </summary>
    public List<SuggestUserOrGroupModel> Subscribers { get; set; }
}
