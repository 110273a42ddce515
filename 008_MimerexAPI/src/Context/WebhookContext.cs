/*
 * Holds webhook notifications back until the database transaction they were raised in commits.
 * Each queued action is filed under the innermost savepoint at that time. While a transaction is
 * open, the context's commit, inner-commit and rollback events send the queue, move a committed
 * savepoint's entries to another savepoint name, or drop a rolled-back savepoint's entries.
 * Without a transaction the queue is sent at once. The event context from the factory is moved and
 * cleared in step with the queue.
 */
using Mimerex.API.Common.Service.Interfaces;
using Mimerex.API.Utils;
using Mimerex.Context.DB;
using Microsoft.Extensions.DependencyInjection;
using NLog;
using System;

namespace Mimerex.API.Context;

internal class WebhookContext : IWebhookContext
{
    private readonly IDbContext dbContext;
    private readonly IWebhookEventFactory webhookEventFactory;
    private readonly IWebhookService webhookService;
    private IWebhookEvent Event;
    private readonly ILogger Log;
    private readonly IServiceScopeFactory scopeFactory;
    private readonly TransactionDelayedNotifications<IWebhookService> DelayedNotifications = new();

    /// <summary>
    /// Created on first access and reused; the savepoint handlers below touch it only once it
    /// exists.
    /// </summary>
    public IWebhookEvent Events
    {
        get
        {
            if (Event == null)
            {
                Event = webhookEventFactory.CreateWebhookEventContext(this);
            }

            return Event;
        }
    }

    public WebhookContext(IDbContext dbContext, IWebhookEventFactory webhookEventFactory, IWebhookService webhookService, IServiceScopeFactory scopeFactory)
    {
        Log = LogUtils.GetLoggerForClass(GetType());
        this.dbContext = dbContext;
        this.webhookEventFactory = webhookEventFactory;
        this.webhookService = webhookService;
        this.scopeFactory = scopeFactory;
    }

    /// <summary>
    /// Handlers are attached only when this is the only queued action, which holds at a
    /// transaction's first notification because a send or full rollback empties the queue and the
    /// context drops all subscriptions then. Without a transaction, SendNotifications runs at once
    /// and flushes this action together with anything still queued.
    /// </summary>
    public void PrepareNotification(Action<IWebhookService> notification)
    {
        Log.Trace("");

        DelayedNotifications.Add(GetClosestSavePointName(), notification);

        if (IsTransactionActive())
        {
            Log.Trace("Transaction is active");
            if (DelayedNotifications.TotalActionsCount <= 1)
            {
                Log.Debug("PrepareNotification - register transaction events");
                // only on first registration
                dbContext.TransactionCommited += SendNotifications;
                dbContext.InnerTransactionCommited += RecalculateSavepoints;
                dbContext.TransactionRolledBack += ClearNotifications;
            }
        }
        else
        {
            Log.Trace("Transaction is not active");
            SendNotifications(this, new EventArgs());
        }
    }

    /// <summary>
    /// Opens and disposes a scope just to read it; when no other scope is active this fetches and
    /// releases a connection.
    /// </summary>
    public string GetClosestSavePointName()
    {
        using (var dbConnectionScope = dbContext.GetScope())
        {
            return dbConnectionScope.ClosestSavePointName;
        }
    }

    protected bool IsTransactionActive()
    {
        using (var dbConnectionScope = dbContext.GetScope())
        {
            return dbConnectionScope.Transaction != null;
        }
    }

    /// <summary>
    /// The queue is copied and emptied before any action runs, so each action runs once even if one
    /// queues another. Actions run inside a new dependency-injection scope, against the injected
    /// webhook service.
    /// </summary>
    protected void SendNotifications(object sender, EventArgs e)
    {
        Log.Debug("Sending {0} notifications from queue.", DelayedNotifications.TotalActionsCount);

        using (scopeFactory.CreateScope())
        {
            var notifications = DelayedNotifications.ToLinearArray();
            DelayedNotifications.Clear();
            foreach (var notification in notifications)
            {
                notification(webhookService);
            }
        }
    }

    /// <summary>
    /// An inner commit without a savepoint leaves the buckets as they are; otherwise entries under
    /// the committed savepoint move to whatever name GetClosestSavePointName reports at that
    /// moment.
    /// </summary>
    protected void RecalculateSavepoints(object sender, TransactionEventArgs e)
    {
        Log.Trace("");

        if (string.IsNullOrWhiteSpace(e.SavePointName))
            return;

        var closestSavePointName = GetClosestSavePointName();
        DelayedNotifications.ChangeSavePoint(e.SavePointName, closestSavePointName);
        Event?.ChangeSavePoint(e.SavePointName, closestSavePointName);
    }

    /// <summary>
    /// A full rollback carries a null name and so clears every bucket; a savepoint rollback clears
    /// only that savepoint's bucket.
    /// </summary>
    protected void ClearNotifications(object sender, TransactionEventArgs e)
    {
        Log.Trace("");

        DelayedNotifications.Clear(e.SavePointName);
        Event?.ClearAllEvents(e.SavePointName);
    }
}
