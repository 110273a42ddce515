/*
 * Runs the mail sender service's RunAll pass repeatedly, waiting the number of seconds from
 * MailSendIntervalSeconds after each run ends. Any exception from the pass is logged and not
 * rethrown.
 */
using Mimerex.API.Common.Service;
using Mimerex.Service.Services;
using Microsoft.Extensions.Logging;

namespace Mimerex.Service.Tasks.Implementation;

public class MailSenderTask : PeriodicAfterPreviousTask
{
    private readonly IPropertyService propertyService;
    private readonly IMailSenderService mailSenderService;

    public MailSenderTask(ILogger<MailSenderTask> logger, IServiceScopeFactory serviceScopeFactory, IActivationKeyService activationKeyService,
        IPropertyService propertyService, IMailSenderService mailSenderService) : base(logger, serviceScopeFactory, activationKeyService)
    {
        this.propertyService = propertyService;
        this.mailSenderService = mailSenderService;
    }

    /// <summary>
    /// Read from the property on every access rather than fixed at construction.
    /// </summary>
    protected override int PeriodSeconds => propertyService.MailSendIntervalSeconds;
    protected override PeriodicAfterMoment PeriodicAfter => PeriodicAfterMoment.PreviousEnded;

    public override async Task<Task> Action(CancellationToken cancellationToken)
    {
        try
        {
            // Awaited inside the try so that asynchronous failures are caught too, not only
            // synchronous ones.
            await mailSenderService.RunAll(cancellationToken);
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "Error during mail sender.");
        }

        return Task.CompletedTask;
    }
}
