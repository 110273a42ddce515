/*
 * Serves report query results only to callers who hold the TenReportm global role behavior. Both
 * public methods run the same check before delegating to their repository, and a failed check
 * throws ForbiddenException before any data is read. The repository results are returned
 * unchanged.
 */
using Mimerex.API.Common.Repository.Interfaces;
using Mimerex.API.Common.Service.Interfaces;
using Mimerex.API.SD.Model;
using Mimerex.RestApi.Models.Common;
using Mimerex.RestApi.Models.Query;
using Mimerex.RestApi.Repositories.Query.Interfaces;
using Mimerex.RestApi.Services.Common;
using Mimerex.RestApi.Services.Query.Interfaces;
using Mimerex.RestApi.Infrastructure;
using Mimerex.RestApi.Exceptions;
using Mimerex.API.Common.Model.Database;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Mimerex.RestApi.Services.Query
{
    public class QueryService : BaseService, IQueryService
    {
        #region Private members

        private readonly IQueryDataRepository queryDataRepository;
        private readonly IObjectRiskManagementRepository objectRiskManagementRepository;
        private readonly IPersonRightsService personRightsService;

        #endregion Private members

        #region Public methods

        public QueryService(IQueryDataRepository queryDataRepository,
                            IObjectRiskManagementRepository objectRiskManagementRepository,
                            IPersonRightsService personRightsService)
        {
            this.queryDataRepository = queryDataRepository;
            this.objectRiskManagementRepository = objectRiskManagementRepository;
            this.personRightsService = personRightsService;
        }

        /// <summary>
        /// Passes prms and the cancellation token straight to the generic repository; T picks the
        /// query model.
        /// </summary>
        public async Task<IEnumerable<QueryResult<T>>> GetQueryAsync<T>(IQueryParams prms, CancellationToken cancellationToken) where T : QueryModelBase
        {
            EnsureCurrentUserIsReportReader();

            var items = await queryDataRepository.GetQuery<T>(prms, cancellationToken);
            return items;
        }

        /// <summary>
        /// Same gate as the generic query, but the object-risk-management data comes from its own
        /// repository.
        /// </summary>
        public async Task<IEnumerable<QueryResult<Models.Query.ObjectRiskManagement>>>
            GetObjectRiskManagementQueryAsync(IQueryParams prms, CancellationToken cancellationToken)
        {
            EnsureCurrentUserIsReportReader();

            var items = await objectRiskManagementRepository.GetQuery(prms, cancellationToken);
            return items;
        }

        #endregion Public methods


        #region Private methods

        /// <summary>
        /// The role is checked for PersonPrincipal.CurrentPersonId with includeRemovedHidden set to
        /// true.
        /// </summary>
        private void EnsureCurrentUserIsReportReader()
        {
            // Проверку делаем без учета прав, чтобы пользователь не мог их видеть
            var v = personRightsService.HaveGlobalRole(PersonPrincipal.CurrentPersonId, RoleBehavior.BehaviorId.TenReportm, includeRemovedHidden: true);

            // A false result throws ForbiddenException, so no repository call happens for a caller
            // outside the reporting readers.
            if (!v)
            {
                throw new ForbiddenException("User must be a member of Reporting readers group to read this resource.");
            }
        }

        #endregion Private methods
    }
}
