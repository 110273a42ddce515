namespace Mimerex.API.Common.Model;

/// <summary>
/// Category of e-mails a person, role or address is subscribed to (EmailSubscriptionTypeId).
/// </summary>
public enum EmailSubscriptionsType
{
    ServiceAndTechnical = 1,
    ProductUpdates = 2
}
