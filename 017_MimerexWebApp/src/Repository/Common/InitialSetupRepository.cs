/*
 * Reads and writes the initial-setup state kept in tSmtp, tHdSection, tPerson and AzureAdTenant
 * through the inherited QueryFirstOrDefaultAsync and ExecuteAsync helpers. The setters store
 * outbound mail settings, one section's mailbox connection and a shared email address. The checks
 * use SQL "case when exists" expressions that come back as 1 or 0 and map to bool. The helper
 * returns the type's default on an empty result, so a missing row reads as false or 0 rather than
 * failing.
 */
using Mimerex.API.Context;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Infrastructure.Data;
using Mimerex.WebApp.Models.Admin.InitialSetup;
using Mimerex.WebApp.Models.Database;
using Mimerex.WebApp.Repository.Common.Interfaces;
using Dapper;

namespace Mimerex.WebApp.Repository.Common;

public class InitialSetupRepository : RepositoryBase, IInitialSetupRepository
{
    /// <summary>
    /// Inserts a new row without deleting first, so calling it twice leaves two tSmtp rows, and the
    /// readers below take whichever row comes back first; DeleteOutboundMessageSettingAsync is what
    /// clears older rows.
    /// </summary>
    public async Task SetOutboundMessageSettingAsync(tSmtp model, CancellationToken cancellationToken)
    {
        await ExecuteAsync(@"
                insert into tSmtp ([sSmtpAddress], [sSmtpLogin], [ClientId], [TenantId], [ClientSecret], [SendEmailMethodTypeId], [nSmtpPort], [bSmtpSsl])
                values(@sSmtpAddress, @sSmtpLogin, @ClientId, @TenantId, @ClientSecret, @SendEmailMethodTypeId, @nSmtpPort, @bSmtpSsl)", model, cancellationToken);
    }

    public async Task DeleteOutboundMessageSettingAsync(CancellationToken cancellationToken)
    {
        // There is no where clause, so every tSmtp row is removed.
        await ExecuteAsync("delete from tSmtp", new { }, cancellationToken);
    }

    /// <summary>
    /// Points the one section whose id is LoadIntoServiceId at the given mailbox connection, with
    /// both message flags fixed to true instead of taken from the model; an unknown id updates no
    /// rows and nothing reports it.
    /// </summary>
    public async Task SetLoadingMessagesForServiceAsync(OutboundInboundEmailsModel model, CancellationToken cancellationToken)
    {
        await ExecuteAsync(@"update tHdSection 
                set
                    [MailServerConnectionTypeId] = @MailServerConnectionTypeId,
                    [EwsClientId] = @ApplicationClientId,
                    [EwsTenantId] = @ApplicationTenantId,
                    [EwsClientSecret] = @ClientSecret,
                    [sHdSectionMailboxLogin] = @MailboxAddress,
                    [bHdSectionMessageMarkRead] = @bHdSectionMessageMarkRead,
                    [bHdSectionMessageReadOnlyUnread] = @bHdSectionMessageReadOnlyUnread
                where [iHdSectionId] = @LoadIntoServiceId", new
        {
            model.MailServerConnectionTypeId,
            model.ApplicationClientId,
            model.ApplicationTenantId,
            model.ClientSecret,
            model.MailboxAddress,
            model.LoadIntoServiceId,
            bHdSectionMessageMarkRead = true,
            bHdSectionMessageReadOnlyUnread = true
        }, cancellationToken);
    }

    public async Task SetEmailFoAllServicesAsync(string? emailAddress, CancellationToken cancellationToken)
    {
        // There is no where clause, so the same address, or NULL when emailAddress is null, is
        // written to every section.
        await ExecuteAsync("update tHdSection set [sHdSectionEmail] = @emailAddress", new { emailAddress }, cancellationToken);
    }

    public async Task<OutboundInboundEmailsModel?> GetOutboundInboundEmailsModelAsync(CancellationToken cancellationToken)
    {
        // Starts from tSmtp, so with no tSmtp row the result is null. The outer apply keeps the
        // tSmtp row even when no section has connection type 2, leaving the mailbox, outbound
        // address and service id null. Because top 1 has no order by, any matching section may be
        // picked.
        var res = await QueryFirstOrDefaultAsync<OutboundInboundEmailsModel, object>(@"
            select 
                S.[SendEmailMethodTypeId],
                S.ClientId as [ApplicationClientId],
                S.TenantId as [ApplicationTenantId],
                tS.sHdSectionMailboxLogin as [MailboxAddress],
                tS.sHdSectionEmail as [OutboundAddress],
                tS.iHdSectionId as [LoadIntoServiceId]
            from tSmtp S
            outer apply (select top 1 * from tHdSection where MailServerConnectionTypeId = @mailServerConTypeId) as tS
            ", new
        {
            // Only this type of connection means the message sending and loading.
            mailServerConTypeId = 2
        }, cancellationToken);

        return res;
    }

    public async Task<int> GetSendEmailMethodTypeIdForOutboundEmailsAsync(CancellationToken cancellationToken)
    {
        // Returns 0, the default of int, when tSmtp is empty; with several rows, the first one
        // returned wins because no order is given.
        var res = await QueryFirstOrDefaultAsync<int, object>("select SendEmailMethodTypeId from tSmtp", new { }, cancellationToken);

        return res;
    }

    public async Task<bool> ExistsSectionWithNonGraphApiConnectionTypeAsync(CancellationToken cancellationToken)
    {
        // Only type ids strictly greater than 2 make this true; type 2 itself, lower ids and NULL
        // types do not.
        var res = await QueryFirstOrDefaultAsync<bool, object>(@"select case when exists(
                select 1 from tHdSection 
                where MailServerConnectionTypeId > @mailServerConTypeId) then 1 else 0 end", new
        {
            // Only this type of connection means the message sending and loading.
            mailServerConTypeId = 2
        }, cancellationToken);

        return res;
    }

    public async Task<bool> IsAnyOtherEntraUserInDatabaseAsync(CancellationToken cancellationToken)
    {
        // A person counts if either Entra identifier column is set, but the current person is
        // excluded by id, so a database holding only the caller gives false.
        var res = await QueryFirstOrDefaultAsync<bool, object>(@"select case when exists(
                    select * from tPerson 
                        where (AzureAdObjectId is not null
                        or sPersonAdGuid is not null)
                        and iPersonId <> @currentPersonId
            ) then 1 else 0 end", new
        {
            // We should also consider the current user because he might be the only user who logged in in this session.
            currentPersonId = PersonPrincipal.CurrentPersonId
        }, cancellationToken);

        return res;
    }

    public async Task<bool> IsServiceCatalogDefaultAsync(CancellationToken cancellationToken)
    {
        // True when some root section, one with no parent, has an id outside 1 to 4; with only
        // those root sections, or none, it is false.
        var res = await QueryFirstOrDefaultAsync<bool, object>(@"select case when exists( 
                select * from tHdSection 
                where liHdSectionParentHdSectionId is null 
                    and iHdSectionId not in (1, 2, 3, 4)
               ) then 1 else 0 end", new { }, cancellationToken);

        return res;
    }

    public async Task<bool> WasAnyUserImportedAsync(CancellationToken cancellationToken)
    {
        // True when an active, non-removed Entra person was created after the SCIM token was last
        // generated. With no AzureAdTenant row or a NULL generation time, the comparison is
        // unknown for every person, so the result is false.
        var res = await QueryFirstOrDefaultAsync<bool, object>(@"select case when exists(
                    select * from tPerson P
                    outer apply (select ScimSecretTokenHashLastGenerated LastGenerated from AzureAdTenant) Token
                        where P.AzureAdObjectId is not null 
                            and P.dPersonRemoved is null 
                            and P.bPersonAccountDisabled = 0
                            and Token.LastGenerated < P.dPersonCreated
                ) then 1 else 0 end", new { }, cancellationToken);

        return res;
    }

    public async Task<bool> IsEntraFeatureEnabledAsync(
        IWebServiceAuthenticationProvider.ApplicationType feature,
        CancellationToken cancellationToken = default)
    {
        // A column name cannot be a query parameter, so it goes into the SQL text; only the fixed
        // names returned by GetDbColumnFromApplicationType can reach it.
        var dbColumn = GetDbColumnFromApplicationType(feature);
        var query = $"""
           select top 1 {dbColumn}
           from AzureAdTenant
           order by id
           """;

        // Returns false with no AzureAdTenant row; otherwise it returns the flag of the row with
        // the lowest id.
        var res = await QueryFirstOrDefaultAsync<bool, object>(query, new { }, cancellationToken);

        return res;
    }

    public async Task<bool> WasSecretTokenGeneratedAsync(CancellationToken cancellationToken)
    {
        // Looks only at the tenant row with the lowest id; an empty table gives false.
        var query = $"""
            select top 1 case when ScimSecretTokenHashLastGenerated is not null then 1 else 0 end
              from AzureAdTenant
              order by id
            """;

        var res = await QueryFirstOrDefaultAsync<bool, object>(query, new { }, cancellationToken);

        return res;
    }

    /// <summary>
    /// Maps each supported application type to its AzureAdTenant column; any other value throws
    /// before any SQL runs.
    /// </summary>
    private string GetDbColumnFromApplicationType(IWebServiceAuthenticationProvider.ApplicationType feature)
    {
        switch (feature)
        {
            case IWebServiceAuthenticationProvider.ApplicationType.UserPortraitSynchronization:
                return "UserPortraits";
            case IWebServiceAuthenticationProvider.ApplicationType.UsersPresence:
                return "UserPresence";
            case IWebServiceAuthenticationProvider.ApplicationType.Intune:
                return "Intune";
            case IWebServiceAuthenticationProvider.ApplicationType.M365Licenses:
                return "M365Licenses";
            case IWebServiceAuthenticationProvider.ApplicationType.AutomaticReplies:
                return "AutomaticReplies";
            case IWebServiceAuthenticationProvider.ApplicationType.Calendar:
                return "Calendar";
            case IWebServiceAuthenticationProvider.ApplicationType.Shifts:
                return "Shifts";
            default:
                throw new Exception($"Unsupported feature: {feature}");
        }
    }
}
