/*
 * Models email subscriptions as two categories, each created with its Category already set and an
 * empty Subscribers list, so neither is null unless it is reassigned. Each subscriber carries a
 * subscription type, a name, a description and an email address, plus an optional portrait hash,
 * person id and role id.
 */
using System.Collections.Generic;

namespace Mimerex.API.Common.Model;

public class EmailSubscriptionsModel
{
  public EmailSubscriptionCategoryModel ServiceAndTechnical { get; set; } = new() { Category = EmailSubscriptionsType.ServiceAndTechnical };
  public EmailSubscriptionCategoryModel ProductUpdates { get; set; } = new() {Category = EmailSubscriptionsType.ProductUpdates };
}

public class  EmailSubscriptionCategoryModel
{
  public EmailSubscriptionsType Category { get; set; }
  public List<EmailSubscriptionModel> Subscribers { get; set; } = [];
}

public class EmailSubscriptionModel
{
  public int Id { get; set; }

  public EmailSubscriptionsType EmailSubscriptionTypeId { get; set; }

  public string Name { get; set; }

  public string Description { get; set; }

  public string Email { get; set; }

  public string? PortraitHash { get; set; }

  public int? PersonId { get; set; }

  public int? RoleId { get; set; }
}
