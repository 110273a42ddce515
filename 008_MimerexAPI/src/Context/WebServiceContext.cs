/*
 * Queues notification actions for the custom apps client and decides when they run. Outside a
 * database transaction an action is sent at once; inside one it is held under the closest
 * savepoint name. The first queued action subscribes to the context's commit, inner-commit and
 * rollback events: commit sends the whole queue, an inner commit re-keys entries to the new
 * closest savepoint, and rollback clears by the rolled-back savepoint name. The lazily created
 * event object gets the same re-keys and clears.
 */
using Mimerex.API.Common.Model.Database;
using Mimerex.Context.DB;
using Mimerex.API.Utils;
using NLog;
using System;
using System.Linq;
using Mimerex.API.Common.Service.Interfaces;
using Microsoft.Extensions.DependencyInjection;
using Mimerex.API.Common.Model;

namespace Mimerex.API.Context
{
    //-------------------------------------------------------------------
    internal class WebServiceContext : IWebServiceContext
    {
        private readonly IDbContext dbContext;
        private readonly IClearableWebServiceEventFactory eventFactory;
        private readonly ItPropertyRepositoryFactory propertyRepositoryFactory;
        /// <summary>
        /// Created on first read with this context as parent; later reads return the same instance.
        /// </summary>
        public IWebServiceEvent Events
        {
            get
            {
                if (Event == null)
                {
                    Event = eventFactory.CreateWSEventContext(this);
                }
                return Event;
            }
        }
        /// <summary>
        /// Stays null until Events is read, which is why the savepoint handlers use
        /// null-conditional calls.
        /// </summary>
        private IClearableWebServiceEvent Event;
        private readonly TransactionDelayedNotifications<ICustomAppsClientService> DelayedNotifications = new();
        private ICustomAppsClientService customAppsClientService;

        private readonly ILogger Log;
        private readonly IServiceScopeFactory scopeFactory;

        //----------------------
        public WebServiceContext(
            IDbContext dbContext,
            IClearableWebServiceEventFactory eventFactory,
            ItPropertyRepositoryFactory propertyRepositoryFactory,
            ICustomAppsClientService customAppsClientService,
            IServiceScopeFactory scopeFactory
        )
        {
            Log = LogUtils.GetLoggerForClass(GetType());
            this.dbContext = dbContext;
            this.eventFactory = eventFactory;
            this.propertyRepositoryFactory = propertyRepositoryFactory;

            Log.Trace("WebServiceContext Constructor");
            this.customAppsClientService = customAppsClientService;
            this.scopeFactory = scopeFactory;
        }


        //----------------------
        public void PrepareNotification(Action<ICustomAppsClientService> notification)
        {
            Log.Trace("PrepareNotification");
            // The action is queued before the transaction check, so in the no-transaction branch
            // it goes out with the immediate send.
            DelayedNotifications.Add(GetClosestSavePointName(), notification);

            if (IsTransactionActive())
            {
                Log.Trace("PrepareNotification - transaction is active");
                // A count of one means this action is the only one queued, so the three handlers
                // are attached only when the queue goes from empty to one entry.
                if (DelayedNotifications.TotalActionsCount <= 1) // first notification
                {
                    Log.Debug("PrepareNotification - register transaction events");
                    dbContext.TransactionCommited += SendNotifications;
                    dbContext.InnerTransactionCommited += RecalculateSavepoints;
                    dbContext.TransactionRolledBack += ClearNotifications;
                }
            }
            else
            {
                Log.Trace("PrepareNotification - transaction is not active");
                SendNotifications(this, new EventArgs());
            }
        }

        //----------------------
        public ReturnType DirectCall<ReturnType>(Func<ICustomAppsClientService, ReturnType> notification)
        {
            Log.Trace("");
            if (IsTransactionActive())
            {
                // The result is read synchronously, which only works when PrepareNotification
                // sends at once, so an open transaction is rejected.
                throw new InvalidOperationException("Transaction cannot be active.");
            }

            ReturnType result = default(ReturnType);
            PrepareNotification(WS =>
            {
                result = notification(WS);
            });
            // With no transaction active, the lambda has already run and assigned result by this
            // point.
            return result;
        }

        //----------------------
        public void DirectCall(Action<ICustomAppsClientService> action)
        {
            DirectCall<object>(WS =>
            {
                action(WS);
                return null;
            });
        }

        //----------------------
        public string GetClosestSavePointName()
        {
            using (var scope = dbContext.GetScope())
            {
                return scope.ClosestSavePointName;
            }
        }

        //----------------------
        protected bool IsTransactionActive()
        {
            using (var scope = dbContext.GetScope())
            {
                return scope.Transaction != null;
            }
        }

        //----------------------
        protected void SendNotifications(object sender, EventArgs e)
        {
            Log.Debug("Send {0} notifications from queue.", DelayedNotifications.TotalActionsCount);
            // A DI scope stays open while the actions run and is disposed when the method returns.
            using var scope = scopeFactory.CreateScope();

            var actionsList = DelayedNotifications.ToLinearArray();
            // The queue is copied before it is cleared, so the loop runs over the copy.
            DelayedNotifications.Clear(null);

            foreach (var action in actionsList)
            {
                action(customAppsClientService);
            }
        }

        //----------------------
        protected void RecalculateSavepoints(object sender, TransactionEventArgs e)
        {
            Log.Trace("");
            if (string.IsNullOrWhiteSpace(e.SavePointName))
            {
                // Transaction started from cmd -> context1 -> cmd, is detected as transaction commit/rollback without any savepoint
                return;
            }

            // After a savepoint commits, its queued entries are re-keyed to whatever savepoint is
            // now closest, so they stay tied to the enclosing transaction level.
            var newSavePointName = GetClosestSavePointName();
            DelayedNotifications.ChangeSavePoint(e.SavePointName, newSavePointName);
            Event?.ChangeSavePoint(e.SavePointName, newSavePointName);
        }

        //----------------------
        protected void ClearNotifications(object sender, TransactionEventArgs e)
        {
            Log.Trace("ClearNotifications()");

            // Both the queue and the event object receive the rolled-back savepoint name to clear
            // by.
            DelayedNotifications.Clear(e.SavePointName);
            Event?.ClearAllEvents(e.SavePointName);
        }
    }
}
