/*
 * Exposes the assistant settings and two availability checks for semantic search, one of them for
 * the database form.
 */
using Mimerex.API.AI.Infrastructure;
using Mimerex.API.AI.Infrastructure.Interfaces;
using Mimerex.API.AI.Model;
using Azure.AI.OpenAI;
using NLog;
using System.Net.Http;

namespace Mimerex.API.AI.Service.Interfaces
{
    public interface IAssistantSettingsService
    {
        AssistantSettings GetSettings();
        bool IsDbSemanticSearchAvailable();
        bool IsSemanticSearchAvailable();
    }
}
