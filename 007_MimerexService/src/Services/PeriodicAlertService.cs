/*
 * Passes the request for periodic alerts due to be sent straight to the repository and returns its
 * result unchanged, adding only trace logging.
 */
using Mimerex.API.Common.Model.Database;
using Mimerex.Service.Repository.Interfaces;
using Mimerex.Service.Services.Interfaces;
using Dapper;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Threading;
using System.Threading.Tasks;

namespace Mimerex.Service.Services;

internal class PeriodicAlertService : ServiceBase, IPeriodicAlertService
{
    private readonly IPeriodicAlertRepository periodicAlertRepository;

    public PeriodicAlertService(
        ILogger<PeriodicAlertService> logger,
        IPeriodicAlertRepository periodicAlertRepository) : base(logger)
    {
        this.periodicAlertRepository = periodicAlertRepository;
    }

    public async Task<IEnumerable<PeriodicAlert>> GetAllToSendAsync(CancellationToken cancellationToken)
    {
        logger.LogTrace("");

        // Which alerts count as due is decided entirely by the repository query.
        var items = await periodicAlertRepository.GetAllToSendAsync(cancellationToken);
        return items;
    }
}
