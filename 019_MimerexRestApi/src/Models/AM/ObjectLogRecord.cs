namespace Mimerex.RestApi.Models.AM
{
    /// <summary>
    /// One record of an object's history (ObjectLogRepository's columns); the object and the date
    /// are its key.
    /// </summary>
    [DataContract]
    public class ObjectLogRecord
    {
        [DataMember(Name = "date")]
        public DateTimeOffset Date { get; set; }

        [DataMember(Name = "objectId")]
        public int ObjectId { get; set; }

        [DataMember(Name = "recordKind")]
        public string RecordKind { get; set; }

        [DataMember(Name = "title")]
        public string Title { get; set; }

        [DataMember(Name = "message")]
        public string Message { get; set; }

        [DataMember(Name = "userId")]
        public int? UserId { get; set; }

        [DataMember(Name = "oldValue")]
        public string OldValue { get; set; }

        [DataMember(Name = "newValue")]
        public string NewValue { get; set; }
    }
}
