/*
 * Manages the Graph change-notification settings stored for each service section and, through
 * them, the status of the linked Graph subscription. Create replaces a section's settings with a
 * fresh record carrying a random client state inside a transaction. Update(tHdSection) reacts to
 * the section's GraphChangeNotificationEnabled flag by either flagging the linked subscription as
 * changed or creating settings. The remaining methods pass lookups, updates and deletes straight
 * to the settings repository.
 */
using Mimerex.API.Common.Model.Database;
using Mimerex.Context.DB;
using NLog;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

using GraphSubscriptionStatusModel = Mimerex.API.Common.Model.Database.GraphSubscriptionStatus;
using GraphSubscriptionRepository = Mimerex.API.Common.Repository.Interfaces.IGraphSubscriptionRepository;
using GraphSubscriptionSectionSettingsRepository = Mimerex.API.Common.Repository.Interfaces.IGraphSubscriptionSectionSettingsRepository;
using Mimerex.API.Common.Service.Interfaces;

namespace Mimerex.API.Common.Service
{
    internal class GraphSubscriptionSectionSettingsService : ServiceBase, IGraphSubscriptionSectionSettingsService
    {
        private IDbContext dbContext;
        private GraphSubscriptionSectionSettingsRepository graphSubscriptionSectionSettingsRepository;
        private GraphSubscriptionRepository graphApiSubscriptionRepository;

        public GraphSubscriptionSectionSettingsService(IDbContext dbContext, GraphSubscriptionSectionSettingsRepository graphSubscriptionSectionSettingsRepository, GraphSubscriptionRepository graphApiSubscriptionRepository)
        {
            this.dbContext = dbContext;
            this.graphSubscriptionSectionSettingsRepository = graphSubscriptionSectionSettingsRepository;
            this.graphApiSubscriptionRepository = graphApiSubscriptionRepository;
        }

        public async Task<GraphSubscriptionSectionSettings> GetByIdAsync(int id, CancellationToken cancellationToken)
        {
            Log.Trace("{Id}", id);

            return await graphSubscriptionSectionSettingsRepository.GetByIdAsync(id, cancellationToken);
        }

        public GraphSubscriptionSectionSettings GetBySectionId(int sectionId)
        {
            Log.Trace("{SectionId}", sectionId);

            return graphSubscriptionSectionSettingsRepository.GetBySectionId(sectionId);
        }

        public GraphSubscriptionSectionSettings GetByGraphSubscriptionId(int graphSubscriptionId)
        {
            Log.Trace("{GraphSubscriptionId}", graphSubscriptionId);

            return graphSubscriptionSectionSettingsRepository.GetByGraphSubscriptionId(graphSubscriptionId);
        }

        public async Task<IEnumerable<GraphSubscriptionSectionSettings>> GetNotActivatedAsync(CancellationToken cancellationToken)
        {
            Log.Trace("");

            return await graphSubscriptionSectionSettingsRepository.GetNotActivatedAsync(cancellationToken);
        }

        /// <summary>
        /// Deletes whatever settings the section has and inserts a new record holding only
        /// SectionId and a new GUID ClientState, so no subscription is linked yet. Both steps run
        /// inside one transaction that is committed only after both have returned.
        /// </summary>
        public void Create(tHdSection section)
        {
            Log.Trace("{Section}", section);

            var settings = new GraphSubscriptionSectionSettings
            {
                SectionId = section.iHdSectionId,
                ClientState = Guid.NewGuid().ToString(),
            };
            
            using var connectionScope = dbContext.GetScope();
            connectionScope.BeginTransaction();

            graphSubscriptionSectionSettingsRepository.DeleteBySectionId(section.iHdSectionId);
            graphSubscriptionSectionSettingsRepository.Create(settings);

            connectionScope.CommitTransaction();
        }

        /// <summary>
        /// If the settings are linked to a subscription, that subscription is marked
        /// ServiceConfigurationChanged whether notifications are enabled or disabled. If they are
        /// enabled but there are no settings or no linked subscription, Create is called, and if
        /// they are disabled and unlinked nothing changes. Example: a section switched on for the
        /// first time has no settings, so Create builds them.
        /// </summary>
        public void Update(tHdSection section)
        {
            Log.Trace("{Section}", section);

            using var connectionScope = dbContext.GetScope();
            connectionScope.BeginTransaction();

            var settings = graphSubscriptionSectionSettingsRepository.GetBySectionId(section.iHdSectionId);
            if(section.GraphChangeNotificationEnabled)
            {
                if (settings != null && settings.GraphSubscriptionId.HasValue)
                {
                    graphApiSubscriptionRepository.UpdateStatus(settings.GraphSubscriptionId.Value, GraphSubscriptionStatusModel.GraphSubscriptionStatusId.ServiceConfigurationChanged);
                }
                else
                {
                    // Create opens its own scope and transaction while this method's scope is
                    // still open.
                    Create(section);
                }
            }
            else
            {
                if (settings != null && settings.GraphSubscriptionId.HasValue)
                {
                    graphApiSubscriptionRepository.UpdateStatus(settings.GraphSubscriptionId.Value, GraphSubscriptionStatusModel.GraphSubscriptionStatusId.ServiceConfigurationChanged);
                }
            }
            
            // Reached only if the branch above finished without throwing.
            connectionScope.CommitTransaction();
        }

        /// <summary>
        /// Writes the settings object as given, without opening a scope or a transaction.
        /// </summary>
        public void Update(GraphSubscriptionSectionSettings settings)
        {
            Log.Trace("{Settings}", settings);

            graphSubscriptionSectionSettingsRepository.Update(settings);
        }

        public async Task DeleteByIdAsync(int id, CancellationToken cancellationToken)
        {
            Log.Trace("{Id}", id);

            await graphSubscriptionSectionSettingsRepository.DeleteByIdAsync(id, cancellationToken);
        }
    }
}
