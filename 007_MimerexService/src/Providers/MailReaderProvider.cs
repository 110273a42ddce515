/*
 * Picks the mail reader for a section from its mail server connection type. It creates the reader
 * through ActivatorUtilities, so constructor dependencies come from the service provider. Type 2
 * yields the Graph API reader. Types 3 and 5 yield the EWS reader when an EWS server name is set.
 * Type 4 yields the IMAP reader when an IMAP server is set.
 */
using System;
using Mimerex.API.Common.Model;
using Mimerex.API.Common.Model.Database;
using Mimerex.Service.Repository.Interfaces;
using Mimerex.Service.Services;
using Mimerex.Service.Services.Interfaces;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Mimerex.Service.Providers.Interfaces;

namespace Mimerex.Service.Providers;

public class MailReaderProvider : ServiceBase, IMailReaderProvider
{
    private const int Microsoft365ConnectionTypeId = 2;
    private const int ExchangeConnectionTypeId = 5;
    private const int ExchangeOnlineConnectionTypeId = 3;
    private const int ImapConnectionTypeId = 4;

    private readonly IServiceProvider serviceProvider;

    public MailReaderProvider(ILogger<MailReaderProvider> logger, IServiceProvider serviceProvider)
        : base(logger)
    {
        this.serviceProvider = serviceProvider;
    }

    public IMailReaderService GetMailReaderForSection(tHdSection section)
    {
        if (section.MailServerConnectionTypeId == Microsoft365ConnectionTypeId)
        {
            return (ActivatorUtilities.CreateInstance(serviceProvider, typeof(GraphApiReaderService)) as GraphApiReaderService)
                ?? throw new ArgumentException("Could not create GraphApiReaderService.");
        }

        if (section.MailServerConnectionTypeId == ExchangeConnectionTypeId ||
            section.MailServerConnectionTypeId == ExchangeOnlineConnectionTypeId)
        {
          // An Exchange type without an EWS server name falls through to the final exception,
          // because the IMAP branch checks a different type id.
          if (!String.IsNullOrEmpty(section.EwsServerName))
          {
                return (ActivatorUtilities.CreateInstance(serviceProvider, typeof(EwsReaderService)) as EwsReaderService)
                  ?? throw new ArgumentException("Could not create EwsReaderService.");
            }
        }

        if (section.MailServerConnectionTypeId == ImapConnectionTypeId
            && !String.IsNullOrEmpty(section.sHdSectionImapServer))
        {
            return (ActivatorUtilities.CreateInstance(serviceProvider, typeof(ImapReaderService)) as ImapReaderService)
                  ?? throw new ArgumentException("Could not create ImapReaderService.");
        }
        
        // Any other type, or a matching type whose server name is empty, ends here.
        throw new ArgumentException("Server for reading emails is not properly set.");
    }
}
