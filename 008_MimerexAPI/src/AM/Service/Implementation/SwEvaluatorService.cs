/*
 * Matches a detection's scanned registry and file entries against a software library and saves the
 * best image id for each entry. EvaluateThreaded loads both datasets and splits them into chunks
 * of 20 on one shared concurrent queue. It then starts MaxThreadCount lowest-priority background
 * threads, which drain the queue and record results in two concurrent dictionaries keyed by entry
 * id. After every thread is joined, both dictionaries are written back. The library is built from
 * the database and cached locally for 60 minutes; ClearImageCache drops it so the next evaluation
 * reloads it.
 */
using System.Collections.Concurrent;
using System.Diagnostics;

using Mimerex.API.AM.Model.Detection.Software;
using Mimerex.API.AM.Repository;
using Mimerex.API.Common.Repository;
using Mimerex.API.Common.Service;
using Mimerex.API.Common.Service.Implementation;
using Mimerex.API.Utils;

using Dapper;

using NLog;

namespace Mimerex.API.AM.Service.Implementation;

internal class SwEvaluatorService : ServiceBase, ISwEvaluatorService
{
    private readonly ITenantLogService tenantLogService;
    private readonly IDetectionRepository detectionRepository;
    private readonly IPropertyRepository propertyRepository;

    private const string MaxThreadCountCacheName = "SwEvaluatorMaxThreadCount";
    private const string SwLibraryCacheName = "SwEvaluatorSwLibrary";

    public SwEvaluatorService(ITenantLogService tenantLogService, IDetectionRepository detectionRepository, IPropertyRepository propertyRepository)
    {
        this.tenantLogService = tenantLogService;
        this.detectionRepository = detectionRepository;
        this.propertyRepository = propertyRepository;
    }

    private int MaxThreadCount
    {
        get
        {
            var result = propertyRepository.AM_SwScanEvaluatorThreadCount.Value;
            if (result < 0)
            {
                tenantLogService.GetDiagnosticsLogger().Warn("{ServiceName}: Error in setting 'AM.SwScanEvaluatorThreadCount' < 0, using default (0)", nameof(SwEvaluatorService));
                result = 0;
            }
            // A setting of 0, or a negative one reset to 0, falls back to the processor count; a
            // setting of 4 gives 4 threads.
            return result != 0 ? result : Environment.ProcessorCount;
        }
    }

    private ThreadPriority ThreadPriority => ThreadPriority.Lowest;
    private SwEvalSwLibrary SwLibraryCached => CacheUtil.GetOrCreateCachedItem(SwLibraryCacheName, () =>
    {
        var library = new SwEvalSwLibrary();
        library.LoadFromDb(detectionRepository);

        return library;
    },
    TimeSpan.FromMinutes(60), CacheUtil.SpecialCacheFlags.LocalOnly);

    public void ClearImageCache()
    {
        CacheUtil.RemoveItem(SwLibraryCacheName);
    }

    /// <summary>
    /// With 45 items and chunkSize 20 this enqueues chunks of 20, 20 and 5. Each full list is
    /// enqueued as is and replaced by a new list, so a queued chunk is never changed afterwards.
    /// </summary>
    private void EnqueueChunks<T>(ConcurrentQueue<IEnumerable<T>> queue, IEnumerable<T> source, int chunkSize)
    {
        var list = new List<T>(chunkSize);
        foreach (var item in source)
        {
            list.Add(item);

            if (list.Count == chunkSize)
            {
                queue.Enqueue(list);
                list = new List<T>();
            }
        }

        if (list.Count > 0)
            queue.Enqueue(list.ToList());
    }

    public void EvaluateThreaded(int detectId, CancellationToken cancellationToken)
    {
        var stopwatch = Stopwatch.StartNew();

        var datasetReg = detectionRepository.GetScanRegsForEval(detectId);
        var datasetFile = detectionRepository.GetScanFilesForEval(detectId);
        // With nothing to evaluate, the method returns before saving or logging anything.
        if (datasetReg.Count == 0 && datasetFile.Count == 0)
            return;

        var queue = new ConcurrentQueue<IEnumerable<SwEvalDataBase>>();
        // Read once so that every thread shares the same library instance even if the cache entry
        // expires during the run.
        var swLibrary = SwLibraryCached;

        // Thread queue from resources
        EnqueueChunks(queue, datasetReg, 20);
        EnqueueChunks(queue, datasetFile, 20);

        // Create and run threads
        var threads = new List<Thread>();
        var regEvalDict = new ConcurrentDictionary<int, int>();
        var fileEvalDict = new ConcurrentDictionary<int, int>();
        for (var i = 0; i < MaxThreadCount; i++)
        {
            var thread = new Thread(() =>
            {
                while (true)
                {
                    // Nothing is enqueued after the threads start, so an empty queue means all
                    // work is taken and the thread ends.
                    if (!queue.TryDequeue(out IEnumerable<SwEvalDataBase>? datasetChunk))
                        break;
                    // Cancellation is checked only between chunks, so a chunk already started is
                    // finished. After the threads end, the results gathered so far are still saved
                    // below.
                    if (cancellationToken.IsCancellationRequested)
                        return;

                    foreach (SwEvalDataBase data in datasetChunk)
                    {
                        int imgId = swLibrary.FindBestImageId(data);

                        if (data is SwEvalDataReg)
                        {
                            // TryAdd keeps the first result if the same id appears twice.
                            regEvalDict.TryAdd(data.Id, imgId);
                        }
                        else if (data is SwEvalDataFile)
                        {
                            fileEvalDict.TryAdd(data.Id, imgId);
                        }
                        else throw new InvalidCastException("Unexpected cast");
                    }
                }
            })
            { Priority = ThreadPriority, IsBackground = true };

            threads.Add(thread);
            thread.Start();
        }

        // Wait for all threads
        foreach (var thread in threads)
            thread.Join();

        // Save (update) data
        detectionRepository.UpdateSwScanEvalRegs(detectId, regEvalDict.ToDictionary());
        // Runs only after every thread has joined, so both dictionaries are complete when copied.
        detectionRepository.UpdateSwScanEvalFiles(detectId, fileEvalDict.ToDictionary());

        Log.Info("SW scan was evaluated. Took {elapsed} ms", stopwatch.ElapsedMilliseconds);
    }
}
