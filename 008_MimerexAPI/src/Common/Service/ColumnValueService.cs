/*
 * Looks up stored values of configurable columns and picks the default impact, urgency and
 * priority for tHdTicket. Values are read in a locale that falls back to the current person's,
 * taken from ICurrentPersonService. Each default loads every value of the named column and takes
 * the first that matches a marker, so it returns null when none matches. Deleting a value also
 * reorders and re-paths its column.
 */
using System.Collections.Generic;
using Mimerex.API.Common.Exceptions;
using Mimerex.API.Common.Model.Database;
using Mimerex.API.Common.Repository.Interfaces;
using Mimerex.API.Common.Service.Interfaces;
using System.Linq;
using System;
using System.Threading.Tasks;
using System.Threading;

namespace Mimerex.API.Common.Service
{
    internal class ColumnValueService : ServiceBase, IColumnValueService
    {
        private IColumnRepository columnRepository;
        private IColumnValueRepository columnValueRepository;
        private ICurrentPersonService currentPersonService;
        /// <summary>
        /// Shared marker for impact and urgency: their default is the value whose nOrder equals it,
        /// while priority uses sExtra1 instead.
        /// </summary>
        private readonly int ImpactUrgencyDefault = 2;

        public ColumnValueService(
            IColumnRepository columnRepository,
            IColumnValueRepository columnValueRepository,
            ICurrentPersonService currentPersonService)
        {
            this.columnRepository = columnRepository;
            this.columnValueRepository = columnValueRepository;
            this.currentPersonService = currentPersonService;
        }

        public tColumnValue Get(int columnValueId)
        {
            return columnValueRepository.Get(columnValueId, currentPersonService.GetLocaleId());
        }

        public tColumnValue GetDefaultImpact()
        {
            // The column id is resolved by table and column name on every call; the first match in
            // repository order wins.
            return columnValueRepository.Get(columnRepository.GetId("tHdTicket", "Impact"))
                .Where(cv => cv.nOrder == ImpactUrgencyDefault)
                .FirstOrDefault();
        }

        public tColumnValue GetDefaultPriority()
        {
            // Exact string compare, so only sExtra1 equal to "1" marks the default; "01" or " 1"
            // do not.
            return columnValueRepository.Get(columnRepository.GetId("tHdTicket", "Priority"))
                .Where(cv => cv.sExtra1 == "1")
                .FirstOrDefault();
        }

        public tColumnValue GetDefaultUrgency()
        {
            return columnValueRepository.Get(columnRepository.GetId("tHdTicket", "Urgency"))
                .Where(cv => cv.nOrder == ImpactUrgencyDefault)
                .FirstOrDefault();
        }

        public IEnumerable<vColumnValueLoc> LocalizedValues(int columnId, int? localeId = null)
        {
            // Only null falls back; an explicit locale id, even 0, is passed on unchanged.
            var actualLocaleId = localeId ?? currentPersonService.GetLocaleId();
            return columnValueRepository.LocalizedValues(columnId, actualLocaleId);
        }

        public async Task DeleteColumnValueAsync(int columnId, int columnValueId, CancellationToken cancellationToken)
        {
            Log.Trace("{ColumnId} {ColumnValueId}", columnId, columnValueId);

            // The delete runs first and each step is awaited, so a failure stops the order and
            // path updates that follow.
            await columnValueRepository.DeleteAsync(columnValueId, cancellationToken);
            await columnValueRepository.UpdateOrderAsync(columnId, cancellationToken);
            await columnValueRepository.UpdateValuePathsAsync(columnId, cancellationToken);
        }
    }
}
