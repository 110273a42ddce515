namespace Mimerex.RestApi.Models.AM
{
    /// <summary>
    /// An asset CSV import: the CSV text and how to read it (separator and date format, else the
    /// system's), where new objects go, which columns identify an existing object, and whether
    /// errors are skipped and discarded objects updated.
    /// </summary>
    [DataContract]
    public class ImportCsv
    {
        [DataMember(Name = "contentCsv")]
        public string ContentCsv { get; set; }

        [DataMember(Name = "separator")]
        public string Separator { get; set; }

        [DataMember(Name = "dateTimeFormat")]
        public string DateTimeFormat { get; set; }

        [DataMember(Name = "objectTypeId")]
        public int? ObjectTypeId { get; set; }

        [DataMember(Name = "createUnderObjectId")]
        public int? CreateUnderObjectId { get; set; }

        [DataMember(Name = "keyFields")]
        public string KeyFields { get; set; }

        [DataMember(Name = "skipErrors")]
        public bool? SkipErrors { get; set; }

        [DataMember(Name = "updateDiscardedObjects")]
        public bool? UpdateDiscardedObjects { get; set; }
    }
}
