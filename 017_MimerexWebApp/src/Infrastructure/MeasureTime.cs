/*
 * Collects timing measurements in memory and appends them in batches to a CSV file, but only when
 * the MeasureTime setting is on. Callers get a stopwatch from Start and pass it to Stop with a
 * name and optional parameters, which queues one record. A one-minute timer, or an explicit
 * FlushToCsv or Dispose call, drains the queue. Each drained record becomes a CSV row that also
 * records the optimize settings read at write time, not at measurement time.
 */
using Mimerex.WebApp.Models.Grid.Callbacks;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;

namespace Mimerex.WebApp.Infrastructure
{
    public class MeasureTime
    {
        /// <summary>
        /// One queued measurement. ViewName and RowCount are separate columns, and every other
        /// parameter goes into Parameters.
        /// </summary>
        private class MeasurementResult
        {
            public required string Name { get; init; }
            public string ViewName { get; set; } = string.Empty;
            public int RowCount { get; set; }
            public required double ElapsedMilliseconds { get; init; }
            public required DateTime Timestamp { get; init; }
            public required Dictionary<string, string> Parameters { get; init; }
        }

        /// <summary>
        /// Shared by request threads that enqueue and by the timer thread that drains, so it needs
        /// a concurrent queue.
        /// </summary>
        private static readonly ConcurrentQueue<MeasurementResult> _results = new();
        private static readonly Timer? _csvTimer;
        private static readonly string _csvFilePath;
        private static readonly object _fileLock = new object();

        /// <summary>
        /// Runs once, at first use of the type. If MeasureTime is off at that moment, no path or
        /// timer is created, and WriteToCsv returns early from then on.
        /// </summary>
        static MeasureTime()
        {
            if (!OptimizeSettings.MeasureTime)
                return;
            string logDirectory = @"C:\tmp";
            _csvFilePath = Path.Combine(logDirectory, "measurements.csv");
            _csvTimer = new Timer(WriteToCsv, null, TimeSpan.FromMinutes(1), TimeSpan.FromMinutes(1));
        }

        public static Stopwatch Start()
        {
            return Stopwatch.StartNew();
        }

        /// <summary>
        /// Returns 0 without stopping the stopwatch when the stopwatch is null, the name is blank,
        /// or measuring is off. Otherwise it returns the elapsed milliseconds and queues a record
        /// stamped with UTC time.
        /// </summary>
        public static double Stop(Stopwatch stopwatch, string measurementName, params (string, object)[] parameters)
        {
            if (stopwatch == null || string.IsNullOrWhiteSpace(measurementName) || !OptimizeSettings.MeasureTime)
                return 0;
            stopwatch.Stop();
            double elapsedMs = stopwatch.Elapsed.TotalMilliseconds;

            var result = new MeasurementResult
            {
                Name = measurementName,
                ElapsedMilliseconds = elapsedMs,
                Timestamp = DateTime.UtcNow,
                Parameters = new Dictionary<string, string>()
            };

            foreach (var param in parameters)
            {
                var key = param.Item1;
                var value = param.Item2;

                // Keys are matched case-insensitively. RowCount is taken only when the value is a
                // boxed int, so ("RowCount", 25L) ends up in Parameters as "25". A repeated key
                // overwrites the earlier value.
                if (key.Equals("ViewName", StringComparison.OrdinalIgnoreCase))
                {
                    result.ViewName = value?.ToString() ?? "";
                }
                else if (key.Equals("RowCount", StringComparison.OrdinalIgnoreCase) && value is int intValue)
                {
                    result.RowCount = intValue;
                }
                else
                {
                    result.Parameters[key] = value?.ToString() ?? "";
                }
            }

            _results.Enqueue(result);
            return elapsedMs;
        }

        /// <summary>
        /// Gets the count of measurements waiting to be written to CSV
        /// </summary>
        public static int PendingResultsCount => _results.Count;

        /// <summary>
        /// Manually triggers writing of all pending measurements to CSV file
        /// </summary>
        public static void FlushToCsv()
        {
            WriteToCsv(null);
        }

        private static void InitializeCsvFile()
        {
            if (!File.Exists(_csvFilePath))
            {
                using (var writer = new StreamWriter(_csvFilePath, false, Encoding.UTF8))
                {
                    writer.WriteLine("Timestamp,MeasurementName,ViewName,RowCount,ElapsedMs,OptimizeSettingsEnabled,MatchValuesWithoutCollation,SkipRightsIfPossible,AddInnerConditions,SkipTotalCount,SkipUnreadCount,Parameters");
                }
            }
        }

        /// <summary>
        /// Also serves as the timer callback, where state is unused. The queue is emptied into a
        /// local list before the lock is taken, so enqueuing never waits on file I/O.
        /// </summary>
        private static void WriteToCsv(object? state)
        {
            if (_results.IsEmpty || string.IsNullOrEmpty(_csvFilePath))
                return;

            var resultsToProcess = new List<MeasurementResult>();
            while (_results.TryDequeue(out var result))
            {
                resultsToProcess.Add(result);
            }

            if (resultsToProcess.Count == 0)
                return;

            try
            {
                // The lock serializes timer-driven and manual flushes so that their rows are not
                // interleaved in the file.
                lock (_fileLock)
                {
                    // Writes the header only when the file does not exist yet. Later writes open
                    // the file in append mode.
                    InitializeCsvFile();

                    using (var writer = new StreamWriter(_csvFilePath, true, Encoding.UTF8))
                    {
                        foreach (var result in resultsToProcess)
                        {
                            string paramsString = string.Join("; ", result.Parameters.Select(p => $"{p.Key}={p.Value}"));

                            string csvLine = $"{result.Timestamp:yyyy-MM-dd HH:mm:ss.fff}," +
                                           $"{EscapeCsvValue(result.Name)}," +
                                           $"{EscapeCsvValue(result.ViewName)}," +
                                           $"{result.RowCount}," +
                                           $"{result.ElapsedMilliseconds:F0}," +
                                           $"{OptimizeSettings.Enabled}," +
                                           $"{OptimizeSettings.MatchValuesWithoutCollation}," +
                                           $"{OptimizeSettings.SkipRightsIfPossible}," +
                                           $"{OptimizeSettings.AddInnerConditions}," +
                                           $"{OptimizeSettings.SkipTotalCount}," +
                                           $"{OptimizeSettings.SkipUnreadCount}," +
                                           $"{EscapeCsvValue(paramsString)}";

                            writer.WriteLine(csvLine);
                        }
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Quotes a value that contains a comma, quote, CR or LF, and doubles any embedded quotes:
        /// a"b,c becomes "a""b,c".
        /// </summary>
        private static string EscapeCsvValue(string value)
        {
            if (string.IsNullOrEmpty(value))
                return "";

            if (value.Contains(",") || value.Contains("\"") || value.Contains("\n") || value.Contains("\r"))
            {
                return "\"" + value.Replace("\"", "\"\"") + "\"";
            }
            return value;
        }

        /// <summary>
        /// Disposes the timer first so that no timer callback starts after it, then flushes
        /// whatever is still queued.
        /// </summary>
        public static void Dispose()
        {
            _csvTimer?.Dispose();
            FlushToCsv();
        }
    }
}
