/*
 * Declares the ticket side of the AI services: similarity lookups over tickets and over a
 * requester's tickets, and hooks for created, changed and removed acts and for changed tickets or
 * objects. It also has batch description-vector, update and reindex calls. Each hook takes plain
 * ids, while its job form carries a one-hour JobExpiration and takes data models and a
 * cancellation token instead.
 */
using Mimerex.API.AI.Model;
using Mimerex.API.Common.Model;
using Mimerex.API.Setting.Hangfire;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Mimerex.API.AI.Service.Interfaces
{
    public interface ITicketAIService
    {
        Task CalculateDescriptionVectorAsync(IEnumerable<int> ticketIds, DateTime endTime, CancellationToken cancellationToken = default);
        Task<IEnumerable<SimilarEntityResult>> GetSimilarRequestersTicketsAsync(string text, int personId, int count, double? similarityPercent = null, CancellationToken cancellationToken = default);
        Task<IEnumerable<SimilarEntityResult>> GetSimilarTicketsAsync(string text, int personId, int count, double? similarityPercent = null, CancellationToken cancellationToken = default);
        void OnActChanged(int actId);
        [JobExpiration(hours: 1)]
        Task OnActChangedJobAsync(TicketActAssistantDataModel dataModel, CancellationToken cancellationToken = default);
        void OnActCreated(int actId);
        [JobExpiration(hours: 1)]
        Task OnActCreatedJobAsync(TicketActAssistantDataModel dataModel, CancellationToken cancellationToken = default);
        void OnActRemoved(int actId);
        [JobExpiration(hours: 1)]
        Task OnActRemovedJobAsync(TicketActAssistantDataModel dataModel, CancellationToken cancellationToken = default);
        Task<bool> ReindexEmbeddingsAsync(int prevModelId, int newModelId, int maxCount, CancellationToken cancellationToken = default);
        /// <summary>
        /// properties is a params collection over IEnumerable&lt;string&gt;, so callers may list
        /// property names inline; the job form takes them as a List&lt;string&gt;.
        /// </summary>
        void UpdateTicketOnChange(int ticketId, params IEnumerable<string> properties);
        [JobExpiration(hours: 1)]
        Task UpdateTicketOnChangeJobAsync(TicketAssistantDataModel dataModel, List<string> properties, CancellationToken cancellationToken = default);
        /// <summary>
        /// Unlike the description-vector call, this one returns an int and is told which VectorType
        /// to work on.
        /// </summary>
        Task<int> UpdateTicketsAsync(IEnumerable<int> ticketIds, DateTime endTime, VectorType vectorType, CancellationToken cancellationToken = default);
        /// <summary>
        /// The job form keeps the spelling propertKindId as well and also receives a list of ticket
        /// data models.
        /// </summary>
        void UpdateTicketsOnObjectChange(int objectId, int propertKindId);
        [JobExpiration(hours: 1)]
        Task UpdateTicketsOnObjectChangeJobAsync(int objectId, int propertKindId, List<TicketAssistantDataModel> dataModels, CancellationToken cancellationToken = default);
    }
}
