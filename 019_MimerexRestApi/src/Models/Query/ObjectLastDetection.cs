/*
 * Carries, for one object, the age, exact date, month-start date and method of the last HW
 * detection and of the last SW detection. The two groups are built alike, and each detection field
 * is nullable.
 */
using System.ComponentModel.DataAnnotations;

namespace Mimerex.RestApi.Models.Query;

[DataContract]
public class ObjectLastDetection : QueryModelBase
{
    /// <summary>
    /// As in Object, Id has no storage of its own and passes through to ObjectId, so "id" and
    /// "Object_x0020_id" always serialize the same value.
    /// </summary>
    [DataMember(Name = "id")]
    [Key]
    public override int Id { get => ObjectId; set => ObjectId = value; }

    [DataMember(Name = "Last_x0020_HW_x0020_detection_x0020_age")]
    public virtual string? LastHWDetectionAge { get; set; }

    /// <summary>
    /// The month-starting date is a separate member from the exact date; nothing here derives one
    /// from the other, so whoever builds the row must fill both.
    /// </summary>
    [DataMember(Name = "Last_x0020_HW_x0020_detection_x0020_date_x0020__x002D__x0020_Month_x0020_starting_x0020__x0028_UTC_x0029_")]
    public virtual DateTimeOffset? LastHWDetectionDateMonthStartingUTC { get; set; }

    [DataMember(Name = "Last_x0020_HW_x0020_detection_x0020_date_x0020__x0028_UTC_x0029_")]
    public virtual DateTimeOffset? LastHWDetectionDateUTC { get; set; }

    [DataMember(Name = "Last_x0020_HW_x0020_detection_x0020_method")]
    public virtual string? LastHWDetectionMethod { get; set; }

    [DataMember(Name = "Last_x0020_SW_x0020_detection_x0020_age")]
    public virtual string? LastSWDetectionAge { get; set; }

    [DataMember(Name = "Last_x0020_SW_x0020_detection_x0020_date_x0020__x002D__x0020_Month_x0020_starting_x0020__x0028_UTC_x0029_")]
    public virtual DateTimeOffset? LastSWDetectionDateMonthStartingUTC { get; set; }

    [DataMember(Name = "Last_x0020_SW_x0020_detection_x0020_date_x0020__x0028_UTC_x0029_")]
    public virtual DateTimeOffset? LastSWDetectionDateUTC { get; set; }

    [DataMember(Name = "Last_x0020_SW_x0020_detection_x0020_method")]
    public virtual string? LastSWDetectionMethod { get; set; }

    /// <summary>
    /// ObjectId is a plain int, so a row that was never filled carries 0 for both ObjectId and Id.
    /// </summary>
    [DataMember(Name = "Object_x0020_id")]
    public virtual int ObjectId { get; set; }

}
