/*
 * Declares switches for the assistant and its vector features, some global, one per section and
 * one per ticket. It also builds an activation model for one section and data models for a batch
 * of tickets.
 */
using Mimerex.API.AI.Model;
using Mimerex.API.AI.Repository.Interfaces;
using Mimerex.API.Common.Model;
using Mimerex.API.Common.Repository.Interfaces;
using System.Collections.Generic;

namespace Mimerex.API.AI.Service.Interfaces
{
    public interface IAssistantActivationService
    {
        TicketAssistantActivationModel GetTicketAssistantActivationModel(int sectionId);
        bool IsArticleVectorEnabled();
        bool IsAssistantEnabled(int sectionId);
        bool IsComputionOfSearchingVectorEnabled();
        bool IsAssistantVectorsEnabled(int ticketId);
        IEnumerable<TicketAssistantDataModel> GetTicketsAssistantDataModels(IEnumerable<int> ticketIds);
        /// <summary>
        /// This is the only check that takes a flag, throwOnMissingModule, and the flag defaults to
        /// true.
        /// </summary>
        bool CheckSdAiAssistantEnabled(bool throwOnMissingModule = true);
    }
}
