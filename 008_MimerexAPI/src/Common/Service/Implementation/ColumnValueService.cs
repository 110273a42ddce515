/*
 * Reads and deletes the values of lookup columns, taking the display language from the current
 * person when no locale is given. The three GetDefault methods look up a ticket column id by table
 * and column name, load all of that column's values and pick one by a fixed rule. Deletion runs
 * three repository steps in a set order.
 */
using Mimerex.API.Common.Model.Database;
using Mimerex.API.Common.Repository;
using Mimerex.API.Common.Service.Interface;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Mimerex.API.Common.Service.Implementation
{
    internal class ColumnValueService : ServiceBase, IColumnValueService
    {
        private IColumnRepository columnRepository;
        private IColumnValueRepository columnValueRepository;
        private ICurrentPersonService currentPersonService;

        /// <summary>
        /// Order position used as the default for both Impact and Urgency: the first value with
        /// nOrder 2 is returned, or null when the column has none.
        /// </summary>
        private readonly int ImpactUrgencyDefault = 2;
        
        public ColumnValueService(IColumnRepository columnRepository, IColumnValueRepository columnValueRepository, ICurrentPersonService currentPersonService)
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
            return columnValueRepository
                .Get(columnRepository.GetId("tHdTicket", "Impact"))
                .Where(cv => cv.nOrder == ImpactUrgencyDefault)
                .FirstOrDefault();
        }

        public tColumnValue GetDefaultPriority()
        {
            // Unlike Impact and Urgency, the default priority is chosen by the text field sExtra1
            // equal to "1", not by order. The first match wins, and null comes back if none
            // matches.
            return columnValueRepository
                .Get(columnRepository.GetId("tHdTicket", "Priority"))
                .Where(cv => cv.sExtra1 == "1")
                .FirstOrDefault();
        }

        public tColumnValue GetDefaultUrgency()
        {
            return columnValueRepository
                .Get(columnRepository.GetId("tHdTicket", "Urgency"))
                .Where(cv => cv.nOrder == ImpactUrgencyDefault)
                .FirstOrDefault();
        }

        public IEnumerable<vColumnValueLoc> LocalizedValues(int columnId, int? localeId = null)
        {
            // Only null falls back to the current person's locale; an explicit 0 is passed through
            // unchanged.
            int localeIdFinal = localeId.HasValue ? localeId.Value : currentPersonService.GetLocaleId();
            return columnValueRepository.LocalizedValues(columnId, localeIdFinal);
        }

        public async Task DeleteColumnValueAsync(int columnId, int columnValueId, System.Threading.CancellationToken cancellationToken)
        {
            Log.Trace("{ColumnId} {ColumnValueId}", columnId, columnValueId);
            // The value is deleted first, so the order and value-path updates that follow run on
            // the column without it.
            await columnValueRepository.DeleteAsync(columnValueId, cancellationToken);
            await columnValueRepository.UpdateOrderAsync(columnId, cancellationToken);
            await columnValueRepository.UpdateValuePathsAsync(columnId, cancellationToken);
        }
    }
}
