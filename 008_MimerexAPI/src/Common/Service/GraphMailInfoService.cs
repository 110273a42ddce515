/*
 * Keeps per-message processing records for Graph mail, keyed by message id, on top of the mail
 * info repository. The insert methods first look a record up by message id and then either update
 * it or create it, so a message that already has a record is updated rather than inserted again.
 * Successful processing stamps DateProcessed, while a failure stores the error text and starts a
 * new record at ErrorCount 1. Cleanup is handed to the repository, either by subscription or by
 * error-count and age limits.
 */
using Mimerex.API.Common.Model.Database;
using Mimerex.API.Common.Repository;
using NLog;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Mimerex.API.Common.Repository.Interfaces;
using Mimerex.API.Common.Service.Interfaces;

namespace Mimerex.API.Common.Service
{
    internal class GraphMailInfoService : ServiceBase, IGraphMailInfoService
    {
        private IGraphMailInfoRepository graphMailInfoRepository;

        public GraphMailInfoService(IGraphMailInfoRepository graphMailInfoRepository)
        {
            this.graphMailInfoRepository = graphMailInfoRepository;
        }

        public async Task<IEnumerable<GraphMailInfo>> GetUnprocessedByGraphSubscriptionIdAsync(int graphSubscriptionId, CancellationToken cancellationToken)
        {
            Log.Trace("{GraphSubscriptionId}", graphSubscriptionId);

            return await graphMailInfoRepository.GetUnprocessedByGraphSubscriptionIdAsync(graphSubscriptionId, cancellationToken);
        }

        /// <summary>
        /// Marks a message as processed. An existing record only gets DateProcessed set to the
        /// current UTC time, while a new one is created with both dates set to now and ErrorCount
        /// 0. No cancellation token is passed to the insert, so cancellation reaches only the
        /// lookup and the update.
        /// </summary>
        public async Task InsertOrUpdateAsync(string messageId, CancellationToken cancellationToken)
        {
            Log.Trace("{MessageId}", messageId);

            var graphMailInfo = await graphMailInfoRepository.GetByMessageIdAsync(messageId, cancellationToken);
            if (graphMailInfo != null)
            {
                await graphMailInfoRepository.UpdateDateProcessedAsync(DateTime.UtcNow, graphMailInfo.MessageId, cancellationToken);
            }
            else
            {
                var newGraphMailInfo = new GraphMailInfo
                {
                    MessageId = messageId,
                    DateCreated = DateTime.UtcNow,
                    DateProcessed = DateTime.UtcNow,

                    ErrorCount = 0
                };
                await graphMailInfoRepository.InsertAsync(newGraphMailInfo);
            }
        }

        /// <summary>
        /// Inserts the given record only when no record with its MessageId exists; otherwise the
        /// call does nothing and the stored record stays unchanged.
        /// </summary>
        public async Task InsertAsync(GraphMailInfo graphMailInfo, CancellationToken cancellationToken)
        {
            Log.Trace("{MessageId}", graphMailInfo.MessageId);

            var graphMailInfoDb = await graphMailInfoRepository.GetByMessageIdAsync(graphMailInfo.MessageId, cancellationToken);
            if (graphMailInfoDb == null)
            {
                await graphMailInfoRepository.InsertAsync(graphMailInfo);
            }
        }

        public async Task DeleteByMessageIdAsync(string messageId, CancellationToken cancellationToken)
        {
            Log.Trace("{MessageId}", messageId);

            await graphMailInfoRepository.DeleteByMessageIdAsync(messageId, cancellationToken);
        }

        /// <summary>
        /// An existing record is updated through the repository with the new error message. A
        /// message seen for the first time gets a record with ErrorCount 1, the error text and no
        /// DateProcessed.
        /// </summary>
        public async Task InsertOrUpdateMailErrorDataAsync(string messageId, string errorMessage, CancellationToken cancellationToken)
        {
            Log.Trace("{MessageId} {ErrorMessage}", messageId, errorMessage);

            var graphMailInfo = await graphMailInfoRepository.GetByMessageIdAsync(messageId, cancellationToken);
            if (graphMailInfo != null)
            {
                await graphMailInfoRepository.UpdateMailErrorDataAsync(messageId, errorMessage, cancellationToken);
            }
            else
            {
                var newGraphMailInfo = new GraphMailInfo
                {
                    MessageId = messageId,
                    DateCreated = DateTime.UtcNow,
                    ErrorCount = 1,
                    LastErrorMessage = errorMessage
                };
                await graphMailInfoRepository.InsertAsync(newGraphMailInfo);
            }
        }

        public async Task DeleteByGraphSubscriptionIdAsync(int graphSubscriptionId, CancellationToken cancellationToken)
        {
            Log.Trace("{GraphSubscriptionId}", graphSubscriptionId);

            await graphMailInfoRepository.DeleteByGraphSubscriptionIdAsync(graphSubscriptionId, cancellationToken);
        }

        /// <summary>
        /// Both limits are passed to the repository unchanged; which records qualify for deletion
        /// is decided there.
        /// </summary>
        public async Task DeleteUnnecessaryMessagesAsync(int maxErrorCount, int maxHoursForMessages, CancellationToken cancellationToken)
        {
            Log.Trace("{MaxErrorCount} {MaxHoursForMessages}", maxErrorCount, maxHoursForMessages);

            await graphMailInfoRepository.DeleteUnnecesaryMessagesAsync(maxErrorCount, maxHoursForMessages, cancellationToken);
        }
    }
}
