/*
 * Maps webhook entities to and from the admin detail view model through Mapperly-generated
 * methods.
 */
using Mimerex.API.Common.Model.Database;
using Mimerex.WebApp.ViewModels.Admin.Settings;
using Riok.Mapperly.Abstractions;
namespace Mimerex.WebApp.Mappers.AM;

[Mapper]
internal static partial class WebhookMapper
{
    /// <summary>
    /// The modification timestamp and author are not shown in the detail view model.
    /// </summary>
    [MapperIgnoreSource(nameof(DbEntity.Modified))]
    [MapperIgnoreSource(nameof(Webhook.ModifiedBy))]
    public static partial WebhookDetailViewModel? ToWebhookDetailViewModel(this Webhook? source);

    public static partial Webhook? ToWebhook(this WebhookDetailViewModel? source);
}
