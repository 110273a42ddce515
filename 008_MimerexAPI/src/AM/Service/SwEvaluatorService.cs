/*
 * Matches a software scan's registry and file rows against a software library and saves the chosen
 * image id for each row. EvaluateThreaded loads the rows and splits them into chunks of 20 in a
 * shared queue. It then starts low-priority background threads that drain the queue, waits for all
 * of them and saves two maps from row id to image id. The library is built from the database on
 * first use and kept in the cache for 60 minutes, or until ClearImageCache removes it.
 */
using System;
using System.Threading;
using System.Collections.Generic;
using System.Linq;
using Mimerex.API.AM.Repository.Interfaces;
using Mimerex.API.AM.Service.Interfaces;
using Mimerex.API.Common.Service.Interfaces;
using Mimerex.API.Common.Repository.Interfaces;
using System.Diagnostics;
using System.Collections.Concurrent;
using Mimerex.API.AM.Model.Detection.Software;
using Mimerex.API.Utils;

namespace Mimerex.API.AM.Service;

class SwEvaluatorService : Common.Service.ServiceBase, ISwEvaluatorService
{
    private readonly ITenantLogService tenantLogService;
    private readonly IDetectionRepository detectionRepository;
    private readonly IPropertyRepository propertyRepository;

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
            int threadCount = propertyRepository.AM_SwScanEvaluatorThreadCount.Value;
            if (threadCount < 0)
            {
                tenantLogService.GetDiagnosticsLogger().Warn("{ServiceName}: Error in setting 'AM.SwScanEvaluatorThreadCount' < 0, using default (0)", "SwEvaluatorService");
                threadCount = 0;
            }

            // Zero, or a negative setting after the warning, means one thread per processor, so 0
            // on an 8-core machine gives 8.
            return threadCount == 0 ? Environment.ProcessorCount : threadCount;
        }
    }

    private ThreadPriority ThreadPriority => ThreadPriority.Lowest;

    /// <summary>
    /// The loader runs only when the cache has no entry, so the library is read from the database
    /// at most once per cache lifetime.
    /// </summary>
    private SwEvalSwLibrary SwLibraryCached => CacheUtil.GetOrCreateCachedItem(
        SwLibraryCacheName,
        () =>
        {
            var swLibrary = new SwEvalSwLibrary();
            swLibrary.LoadFromDb(detectionRepository);
            return swLibrary;
        },
        TimeSpan.FromMinutes(60),
        CacheUtil.SpecialCacheFlags.LocalOnly);

    public void ClearImageCache()
    {
        CacheUtil.RemoveItem(SwLibraryCacheName);
    }

    private const string MaxThreadCountCacheName = "SwEvaluatorMaxThreadCount";
    private const string SwLibraryCacheName = "SwEvaluatorSwLibrary";

    /// <summary>
    /// Splits source into lists of chunkSize items plus a shorter last one; 45 items with size 20
    /// give chunks of 20, 20 and 5.
    /// </summary>
    void EnqueueChunks<T>(ConcurrentQueue<IEnumerable<T>> queue, IEnumerable<T> source, int chunkSize)
    {
        var chunk = new List<T>(chunkSize);

        foreach (var item in source)
        {
            chunk.Add(item);
            if (chunk.Count == chunkSize)
            {
                queue.Enqueue(chunk);
                // A new list is started rather than clearing the old one, because the queue still
                // holds a reference to the list just enqueued.
                chunk = [];
            }
        }

        if (chunk.Count > 0)
            queue.Enqueue(chunk.ToList());
    }

    public void EvaluateThreaded(int detectId, CancellationToken cancellationToken)
    {
        Stopwatch sw = Stopwatch.StartNew();

        var regs = detectionRepository.GetScanRegsForEval(detectId);
        var files = detectionRepository.GetScanFilesForEval(detectId);

        // With no rows the method returns before the library is loaded, and nothing is saved for
        // this scan.
        if (regs.Count == 0 && files.Count == 0)
            return;

        ConcurrentQueue<IEnumerable<SwEvalDataBase>> queue = [];
        var swLibrary = SwLibraryCached;

        EnqueueChunks(queue, regs, 20);
        EnqueueChunks(queue, files, 20);

        List<Thread> threads = new();
        var regEvalDict = new ConcurrentDictionary<int, int>();
        var fileEvalDict = new ConcurrentDictionary<int, int>();

        // No more threads than chunks: 3 chunks with a MaxThreadCount of 8 start 3 threads.
        int threadCount = queue.Count < MaxThreadCount ? queue.Count : MaxThreadCount;
        for (int i = 0; i < threadCount; i++)
        {
            var thread = new Thread(() =>
            {
                while (true)
                {
                    // A thread ends when the queue is empty; TryDequeue lets several threads drain
                    // the queue without explicit locks.
                    if (!queue.TryDequeue(out var data))
                        break;

                    // Cancellation is checked once per chunk, so a chunk already being processed
                    // runs to its end and the chunk just dequeued is dropped. After cancellation
                    // the method still saves whatever rows were evaluated.
                    if (cancellationToken.IsCancellationRequested)
                        return;

                    foreach (var row in data)
                    {
                        int imageId = swLibrary.FindBestImageId(row);

                        // Rows go into one of two maps by runtime type; if a row id repeats,
                        // TryAdd keeps the first image id. Any other row type throws inside the
                        // worker thread.
                        if (row is SwEvalDataReg r)
                            regEvalDict.TryAdd(row.Id, imageId);
                        else if (row is SwEvalDataFile f)
                            fileEvalDict.TryAdd(row.Id, imageId);
                        else
                            throw new InvalidCastException("Unexpected cast");
                    }
                }
            })
            {
                Priority = ThreadPriority,
                IsBackground = true
            };

            threads.Add(thread);
            thread.Start();
        }

        // Join waits for every worker, so both maps are complete before they are saved.
        foreach (var thread in threads)
            thread.Join();

        detectionRepository.UpdateSwScanEvalRegs(detectId, regEvalDict.ToDictionary());
        detectionRepository.UpdateSwScanEvalFiles(detectId, fileEvalDict.ToDictionary());

        Log.Info("SW scan {detectId} was evaluated. Took {elapsed} ms", detectId, sw.ElapsedMilliseconds);
    }
}
