/*
 * Carries the outcome of an asset CSV import as a JSON data contract: counts of records and
 * objects, plus the import's log text; nothing here computes them.
 */
namespace Mimerex.RestApi.Models.AM
{
    /// <summary>
    /// The counts an asset CSV import reports, with its log.
    /// </summary>
    [DataContract]
    public class ImportCsvResponse
    {
        /// <summary>
        /// These are plain ints, so a count with nothing to report is written as 0 rather than left
        /// out.
        /// </summary>
        [DataMember(Name = "recordsTotalCount")]
        public int RecordsTotalCount { get; set; }

        [DataMember(Name = "objectsCreatedCount")]
        public int ObjectsCreatedCount { get; set; }

        [DataMember(Name = "objectsUpdatedCount")]
        public int ObjectsUpdatedCount { get; set; }

        [DataMember(Name = "recordsFailedCount")]
        public int RecordsFailedCount { get; set; }

        [DataMember(Name = "recordsProcessedCount")]
        public int RecordsProcessedCount { get; set; }

        [DataMember(Name = "recordsSkippedCount")]
        public int RecordsSkippedCount { get; set; }

        /// <summary>
        /// The log travels as a single string beside the counts.
        /// </summary>
        [DataMember(Name = "log")]
        public string Log { get; set; }
    }
}
