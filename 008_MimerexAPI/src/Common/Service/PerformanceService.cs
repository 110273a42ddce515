/*
 * Decides which application operations get performance records, and builds those records.
 * ShouldWriteRecord drops operations on the skipped list, and drops all operations when the stored
 * every-nth setting is zero or less. Operations on the filtered app or task lists are sampled at
 * random, and all others are kept. CreateAndAddPerfRecord converts stopwatch timings to seconds
 * and substitutes the system person when no valid user id is given. In multitenant mode it tags
 * the record with the tenant domain, then appends it to the shared Performance.Instance.Data
 * collection.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Security.Cryptography;
using Mimerex.API.Common.Repository.Interfaces;
using Mimerex.API.Common.Service.Interfaces;
using Mimerex.Global;
using Mimerex.Global.Connection;
using Mimerex.Global.Performance;
using Mimerex.Global.Performance.Models;

namespace Mimerex.API.Common.Service;

internal class PerformanceService : ServiceBase, IPerformanceService
{
    private readonly IPropertyRepository propertyRepository;
    private readonly IPersonRepository personRepository;
    private readonly IApplicationContextService applicationContextService;
    /// <summary>
    /// Supplies every random sampling decision made by this instance.
    /// </summary>
    private Random Rand = new Random();

    public PerformanceService(
        IPropertyRepository propertyRepository, 
        IPersonRepository personRepository, 
        IApplicationContextService applicationContextService)
    {
        this.propertyRepository = propertyRepository;
        this.personRepository = personRepository;
        this.applicationContextService = applicationContextService;
    }

    public bool ShouldWriteRecord(string operationName)
    {
        if (Performance.SkippedRecordsApps.Contains(operationName))
        {
            return false;
        }

        var nthRecord = this.propertyRepository.StoreEveryNthRecord.Value;
        if (nthRecord <= 0)
        {
            return false;
        }

        // Unfiltered operations are recorded whatever the setting. A setting of 1 records every
        // filtered call as well, without a random draw.
        if (!IsInAnyFilteredList(operationName) || nthRecord == 1)
        {
            return true;
        }

        var nthToProbability = 1.0 / nthRecord;

        // For example, a setting of 4 gives a probability of 0.25, so about one in four filtered
        // calls is recorded.
        return Rand.NextDouble() < nthToProbability;
    }

    public bool ShouldWriteRecord(AppOperation.OperationType operationType)
    {
        return this.ShouldWriteRecord(Performance.Instance.AppOperations.GetOperationByType(operationType).Type.ToString());
    }

    public void CreateAndAddPerfRecord(AppOperation.OperationType operationType, AppOperationData[] appOperationData,
        DateTime operationStart, Stopwatch serverDuration = null, Stopwatch clientDuration = null, int? personId = null)
    {
        // A null, zero or negative id is replaced by the system person's id, so every record has a
        // user.
        if (personId == null || personId <= 0)
        {
            personId = personRepository.GetSystem().iPersonId;
        }

        float server = 0.0f;
        float client = 0.0f;

        if (serverDuration != null)
        {
            // ElapsedMilliseconds is a whole number, so 1500 ms becomes 1.5 seconds and any
            // fraction of a millisecond is lost. A missing stopwatch counts as 0.
            server = serverDuration.ElapsedMilliseconds / 1000.0f;
        }

        if (clientDuration != null)
        {
            client = clientDuration.ElapsedMilliseconds / 1000.0f;
        }

        // The float arguments select the overload below, which builds and stores the record.
        this.CreateAndAddPerfRecord(operationType, appOperationData, operationStart, server, client, personId);
    }

    public void CreateAndAddPerfRecord(AppOperation.OperationType operationType, AppOperationData[] appOperationData,
        DateTime operationStart, float serverDuration = 0, float clientDuration = 0, int? personId = null)
    {
        if (personId == null || personId <= 0)
        {
            personId = personRepository.GetSystem().iPersonId;
        }
        
        var perfRecord = new AppOperationRecord()
        {
            AppOperation = Performance.Instance.AppOperations.GetOperationByType(operationType),
            ServerDurationSeconds = serverDuration,
            OperationStart = operationStart,
            ClientDurationSeconds = clientDuration,
            UserPersonId = personId.Value,
            AppOperationData = appOperationData
        };

        try
        {
            // If the organization cannot be mapped to a tenant, Domain stays unset and the record
            // is still added.
            if (Multitenant.IsEnabled)
            {
                perfRecord.Domain = Multitenant.GetDomainFromOrganizationName(this.applicationContextService.GetOrganization());
            }
        }
        catch (UnknownTenantException)
        {
            // nothing happens
        }

        Performance.Instance.Data.Add(perfRecord);
    }

    private bool IsInAnyFilteredList(string operationName)
    {
        return Performance.FilteredRecordsApps.Any(app => app == operationName) || Performance.FilteredTasks.Any(app => app == operationName);
    }
}
