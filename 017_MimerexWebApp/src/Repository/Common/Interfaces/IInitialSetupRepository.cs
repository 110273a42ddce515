/*
 * Declares the asynchronous data contract for initial setup: reading and writing outbound message
 * settings and the inbound and outbound email model, plus yes-or-no checks about what the database
 * already holds. Every member returns a Task and takes a CancellationToken, and only
 * IsEntraFeatureEnabledAsync gives that token a default.
 */
using System.Threading;
using System.Threading.Tasks;
using Mimerex.API.Context;
using Mimerex.WebApp.Models.Admin.InitialSetup;
using Mimerex.WebApp.Models.Database;

namespace Mimerex.WebApp.Repository.Common.Interfaces;

public interface IInitialSetupRepository
{
    Task DeleteOutboundMessageSettingAsync(CancellationToken cancellationToken);
	Task SetOutboundMessageSettingAsync(tSmtp model, CancellationToken cancellationToken);
    Task SetLoadingMessagesForServiceAsync(OutboundInboundEmailsModel model, CancellationToken cancellationToken);
	Task SetEmailFoAllServicesAsync(string emailAddress, CancellationToken cancellationToken);
	Task<OutboundInboundEmailsModel> GetOutboundInboundEmailsModelAsync(CancellationToken cancellationToken);
	Task<int> GetSendEmailMethodTypeIdForOutboundEmailsAsync(CancellationToken cancellationToken);

    Task<bool> ExistsSectionWithNonGraphApiConnectionTypeAsync(CancellationToken cancellationToken);

    Task<bool> IsAnyOtherEntraUserInDatabaseAsync(CancellationToken cancellationToken);
	Task<bool> IsServiceCatalogDefaultAsync(CancellationToken cancellationToken);
	Task<bool> WasAnyUserImportedAsync(CancellationToken cancellationToken);
	/// <summary>
	/// The feature to check is a value of the ApplicationType type nested in
	/// IWebServiceAuthenticationProvider, which comes from the Mimerex.API.Context namespace.
	/// </summary>
	Task<bool> IsEntraFeatureEnabledAsync(IWebServiceAuthenticationProvider.ApplicationType feature, CancellationToken cancellationToken = default);
    Task<bool> WasSecretTokenGeneratedAsync(CancellationToken cancellationToken);
}
