/*
 * Describes one log record on an object: message, title, kind, the user with a numeric ID, and the
 * record date in several forms (exact UTC, week and month starts, month and year numbers). Most
 * wire names are XML-encoded literals.
 */
using Mimerex.API.Data.Representations.CMDB;

namespace Mimerex.RestApi.Models.Query;

[DataContract]
public class ObjectLog : QueryModelBase
{
    [DataMember(Name = nameof(ObjectLogRepresentation.Message))]
    public virtual string? Message { get; set; }

    /// <summary>
    /// ObjectId is nullable here, unlike the key-backing ObjectId in Object, so a record may carry
    /// no object reference.
    /// </summary>
    [DataMember(Name = "Object_x0020_id")]
    public virtual int? ObjectId { get; set; }

    /// <summary>
    /// Month and year are ints while the week and month starts are DateTimeOffset values; all are
    /// independent members, so nothing keeps them consistent with RecordDateUTC.
    /// </summary>
    [DataMember(Name = "Record_x0020_date_x0020__x002D__x0020_Month")]
    public virtual int? RecordDateMonth { get; set; }

    [DataMember(Name = "Record_x0020_date_x0020__x002D__x0020_Month_x0020_starting_x0020__x0028_UTC_x0029_")]
    public virtual DateTimeOffset? RecordDateMonthStartingUTC { get; set; }

    [DataMember(Name = "Record_x0020_date_x0020__x002D__x0020_Week_x0020_starting_x0020__x0028_UTC_x0029_")]
    public virtual DateTimeOffset? RecordDateWeekStartingUTC { get; set; }

    [DataMember(Name = "Record_x0020_date_x0020__x002D__x0020_Year")]
    public virtual int? RecordDateYear { get; set; }

    [DataMember(Name = "Record_x0020_date_x0020__x0028_UTC_x0029_")]
    public virtual DateTimeOffset? RecordDateUTC { get; set; }

    [DataMember(Name = "Record_x0020_kind")]
    public virtual string? RecordKind { get; set; }

    [DataMember(Name = nameof(ObjectLogRepresentation.Title))]
    public virtual string? Title { get; set; }

    [DataMember(Name = nameof(ObjectLogRepresentation.User))]
    public virtual string? User { get; set; }

    [DataMember(Name = "User_x0020_ID")]
    public virtual int? UserID { get; set; }
}
