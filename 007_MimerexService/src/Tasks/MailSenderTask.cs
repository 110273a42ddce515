/*
 * Sends queued e-mails by running the mail sender service. The interval in seconds is read from
 * MailSendIntervalSeconds and counted from the end of the previous run. Failures are logged as
 * errors and do not escape Action.
 */
using Mimerex.API.Common.Exceptions;
using Mimerex.API.Common.Service.Interfaces;
using Mimerex.Service.Services.Interfaces;
using Mimerex.Service.Tasks.Interfaces;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Mimerex.Service.Tasks;

/// <summary>
/// Periodic task that sends e-mails from the queue.
/// </summary>
public class MailSenderTask : PeriodicAfterPreviousTask
{
    private readonly IPropertyService propertyService;
    private readonly IMailSenderService mailSenderService;

    /// <summary>
    /// Because this property is expression-bodied, a changed MailSendIntervalSeconds value is
    /// picked up on the next read.
    /// </summary>
    protected override int PeriodSeconds => propertyService.MailSendIntervalSeconds;
    protected override PeriodicAfterMoment PeriodicAfter => PeriodicAfterMoment.PreviousEnded;

    public MailSenderTask(ILogger<MailSenderTask> logger, IServiceScopeFactory serviceScopeFactory, IActivationKeyService activationKeyService,
                          IPropertyService propertyService, IMailSenderService mailSenderService)
        : base(logger, serviceScopeFactory, activationKeyService)
    {
        this.propertyService = propertyService;
        this.mailSenderService = mailSenderService;
    }

    public override async Task<Task> Action(CancellationToken cancellationToken)
    {
        try
        {
            // A cancellation through the token also lands in the catch below and is logged as an
            // error.
            await mailSenderService.RunAll(cancellationToken);
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "Error during mail sender.");
        }

        return Task.CompletedTask;
    }
}
