/*
 * Decides whether a performance record should be stored and builds records into the shared
 * Performance.Instance.Data collection. ShouldWriteRecord checks the skip list first, then the
 * StoreEveryNthRecord setting, and samples at random only the operations in the filtered lists.
 * The Stopwatch overload of CreateAndAddPerfRecord converts both durations to seconds and hands
 * off to the float overload. That overload fills the user, the operation and, in multitenant mode,
 * the domain.
 */
using System;
using System.Diagnostics;
using System.Linq;
using Mimerex.API.Common.Repository;
using Mimerex.Global.Connection;
using Mimerex.Global.Performance;
using Mimerex.Global.Performance.Models;

namespace Mimerex.API.Common.Service.Implementation
{
    internal class PerformanceService : ServiceBase, IPerformanceService
    {
        private readonly IPropertyRepository propertyRepository;
        private readonly IPersonRepository personRepository;
        private readonly IApplicationContextService applicationContextService;

        /// <summary>
        /// One generator per service instance, used only to sample filtered operations.
        /// </summary>
        private Random Rand = new Random();

        public PerformanceService(IPropertyRepository propertyRepository, IPersonRepository personRepository, IApplicationContextService applicationContextService)
        {
            this.propertyRepository = propertyRepository;
            this.personRepository = personRepository;
            this.applicationContextService = applicationContextService;
        }

        public bool ShouldWriteRecord(string operationName)
        {
            if (Global.Performance.Performance.SkippedRecordsApps.Contains(operationName))
            {
                return false;
            }

            // Read as N, where one record in N is kept for filtered operations; zero or a negative
            // value stops all writing, filtered or not.
            var recordProba = propertyRepository.StoreEveryNthRecord.Value;

            if (recordProba <= 0)
            {
                return false;
            }

            // When N is positive, operations outside the filtered lists are always recorded.
            if (!IsInAnyFilteredList(operationName) || recordProba == 1)
            {
                return true;
            }

            // For example, N = 4 gives 0.25, and NextDouble, which falls in [0, 1), is below that
            // on about one call in four.
            double prob = 1.0 / recordProba;
            return Rand.NextDouble() < prob;
        }

        public bool ShouldWriteRecord(AppOperation.OperationType operationType)
        {
            // The operation's Type name is the string compared against the skip and filtered
            // lists.
            return ShouldWriteRecord(Global.Performance.Performance.Instance.AppOperations.GetOperationByType(operationType).Type.ToString());
        }

        public void CreateAndAddPerfRecord(AppOperation.OperationType operationType, AppOperationData[] appOperationData, DateTime operationStart, Stopwatch? serverDuration = null, Stopwatch? clientDuration = null, int? personId = null)
        {
            // A lifted comparison on a null personId is false, so null, zero or a negative id all
            // become the system person.
            personId = personId > 0 ? personId : personRepository.GetSystem().iPersonId;
            float serverDurationSec = 0;
            float clientDurationSec = 0;
            // Whole milliseconds turn into seconds, for example 1234 ms gives 1.234; a missing
            // stopwatch leaves 0.
            if (serverDuration != null) serverDurationSec = serverDuration.ElapsedMilliseconds / 1000f;
            if (clientDuration != null) clientDurationSec = clientDuration.ElapsedMilliseconds / 1000f;
            CreateAndAddPerfRecord(operationType, appOperationData, operationStart, serverDurationSec, clientDurationSec, personId);
        }

        public void CreateAndAddPerfRecord(AppOperation.OperationType operationType, AppOperationData[] appOperationData, DateTime operationStart, float serverDuration = 0, float clientDuration = 0, int? personId = null)
        {
            // Repeated here because callers can use this overload directly.
            personId = personId > 0 ? personId : personRepository.GetSystem().iPersonId;
            var record = new AppOperationRecord()
            {
                AppOperation = Global.Performance.Performance.Instance.AppOperations.GetOperationByType(operationType),
                ServerDurationSeconds = serverDuration,
                OperationStart = operationStart,
                ClientDurationSeconds = clientDuration,
                UserPersonId = (int)personId,
                AppOperationData = appOperationData,
            };

            try
            {
                if (Multitenant.IsEnabled)
                {
                    // The domain comes from the organization of the current application context.
                    record.Domain = Multitenant.GetDomainFromOrganizationName(applicationContextService.GetOrganization());
                }
            }
            catch (UnknownTenantException)
            {
                // When the tenant is unknown, we simply insert the record without filling the domain
            }

            Global.Performance.Performance.Instance.Data.Add(record);
        }

        /// <summary>
        /// Names must match exactly, by ordinal string equality, in either list.
        /// </summary>
        private bool IsInAnyFilteredList(string operationName) => Global.Performance.Performance.FilteredRecordsApps.Any(app => app == operationName) || Global.Performance.Performance.FilteredTasks.Any(app => app == operationName);
    }
}
