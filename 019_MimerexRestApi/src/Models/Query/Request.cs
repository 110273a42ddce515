/*
 * Describes one request record from a query result as a flat set of typed properties. Each
 * property is bound to a column label that is stored in XML-encoded form: _x0020_ stands for a
 * space, _x0028_ and _x0029_ for parentheses, and _x002D_ for a hyphen. The serializer matches
 * members only by these Name strings. A C# property can therefore be renamed freely, but editing a
 * Name detaches the property from its column. Nullable types hold columns that may arrive without
 * a value, while the plain int members cannot hold null.
 */
using System;
using System.Runtime.Serialization;

namespace Mimerex.RestApi.Models.Query;

/// <summary>
/// With DataContract applied, only members marked with DataMember are read or written. A property
/// added without that attribute is ignored in both directions.
/// </summary>
[DataContract]
public class Request : QueryModelBase
{
    /// <summary>
    /// This decodes to "Closed (UTC)". DateTimeOffset keeps whatever offset the payload carries, so
    /// the type itself does not enforce the UTC named in the label.
    /// </summary>
    [DataMember(Name = "Closed_x0020__x0028_UTC_x0029_")] public virtual DateTimeOffset? ClosedUTC { get; set; }
    /// <summary>
    /// As a worked example, this Name decodes to "Cost - Distance traveled (km)". Each double
    /// underscore comes from two escapes sitting side by side, not from a separate separator.
    /// </summary>
    [DataMember(Name = "Cost_x0020__x002D__x0020_Distance_x0020_traveled_x0020__x0028_km_x0029_")] public virtual double? CostDistanceTraveledKm { get; set; }
    [DataMember(Name = "Cost_x0020__x002D__x0020_Time_x0020_traveled_x0020__x0028_hours_x0029_")] public virtual double? CostTimeTraveledHours { get; set; }
    [DataMember(Name = "Cost_x0020__x002D__x0020_Work_x0020__x0028_hours_x0029_")] public virtual double? CostWorkHours { get; set; }
    [DataMember(Name = "Cost_x0020__x0028_hours_x0029_")] public virtual double? CostHours { get; set; }
    [DataMember(Name = "Created_x0020__x0028_UTC_x0029_")] public virtual DateTimeOffset? CreatedUTC { get; set; }
    /// <summary>
    /// The device number is kept as a string, so any leading zeros or letters in the source value
    /// survive unchanged.
    /// </summary>
    [DataMember(Name = "Device_x0020_number")] public virtual string DeviceNumber { get; set; }
    [DataMember(Name = "First_x0020_response")] public virtual string FirstResponse { get; set; }
    /// <summary>
    /// The due dates and the hour counts that follow are independent members. The type does no
    /// arithmetic between them, so any consistency among them comes only from the source data.
    /// </summary>
    [DataMember(Name = "First_x0020_response_x0020__x002D__x0020_Due_x0020_date_x0020__x0028_UTC_x0029_")] public virtual DateTimeOffset? FirstResponseDueDateUTC { get; set; }
    /// <summary>
    /// These long operation-hours labels must match character for character. A single missing
    /// underscore inside an escape leaves the member unmatched, and the property then stays null
    /// after reading.
    /// </summary>
    [DataMember(Name = "First_x0020_response_x0020__x002D__x0020_Exceeding_x0020_of_x0020_due_x0020_date_x0020__x0028_hours_x0020_during_x0020_the_x0020_operation_x0020_hours_x0029_")] public virtual double? FirstResponseExceedingOfDueDateHoursDuringTheOperationHours { get; set; }
    [DataMember(Name = "First_x0020_response_x0020__x002D__x0020_Meeting_x0020_of_x0020_due_x0020_date_x0020__x0028_hours_x0020_during_x0020_the_x0020_operation_x0020_hours_x0029_")] public virtual double? FirstResponseMeetingOfDueDateHoursDuringTheOperationHours { get; set; }
    [DataMember(Name = "First_x0020_response_x0020__x002D__x0020_Remaining_x0020__x0028_hours_x0020_during_x0020_the_x0020_operation_x0020_hours_x0029_")] public virtual double? FirstResponseRemainingHoursDuringTheOperationHours { get; set; }
    [DataMember(Name = "First_x0020_response_x0020__x002D__x0020_Time_x0020_to_x0020_response_x0020__x0028_hours_x0020_during_x0020_the_x0020_operation_x0020_hours_x0029_")] public virtual double? FirstResponseTimeToResponseHoursDuringTheOperationHours { get; set; }
    [DataMember(Name = "First_x0020_response_x0020__x0028_UTC_x0029_")] public virtual DateTimeOffset? FirstResponseUTC { get; set; }
    /// <summary>
    /// These log-record ids are int?, so a null in the data reads as null rather than 0.
    /// </summary>
    [DataMember(Name = "FirstReactionRequestLogRecordId")] public virtual int? FirstReactionRequestLogRecordId { get; set; }
    [DataMember(Name = "FirstReactionTriggeredByRequestLogRecordId")] public virtual int? FirstReactionTriggeredByRequestLogRecordId { get; set; }
    /// <summary>
    /// Group, Impact, Priority and Urgency are plain strings rather than enums, so any label the
    /// source sends is accepted without validation.
    /// </summary>
    [DataMember(Name = "Group")] public virtual string Group { get; set; }
    [DataMember(Name = "Impact")] public virtual string Impact { get; set; }
    [DataMember(Name = "Internal_x0020_target")] public virtual string InternalTarget { get; set; }
    [DataMember(Name = "Internal_x0020_target_x0020__x002D__x0020_Due_x0020_date_x0020__x0028_UTC_x0029_")] public virtual DateTimeOffset? InternalTargetDueDateUTC { get; set; }
    [DataMember(Name = "Note")] public virtual string Note { get; set; }
    [DataMember(Name = "Overall_x0020_status")] public virtual string OverallStatus { get; set; }
    [DataMember(Name = "Priority")] public virtual string Priority { get; set; }
    [DataMember(Name = "RelatedOrganizationId")] public virtual int? RelatedOrganizationId { get; set; }
    [DataMember(Name = "Request_x0020_name")] public virtual string RequestName { get; set; }
    [DataMember(Name = "Request_x0020_submission_x0020_method")] public virtual string RequestSubmissionMethod { get; set; }
    [DataMember(Name = "Request_x0020_tag")] public virtual string RequestTag { get; set; }
    [DataMember(Name = "Request_x0020_tag_x0020_and_x0020_title")] public virtual string RequestTagAndTitle { get; set; }
    /// <summary>
    /// The URL is kept as a string, not a Uri, so its format is never checked during
    /// deserialization.
    /// </summary>
    [DataMember(Name = "Request_x0020_URL")] public virtual string RequestURL { get; set; }
    /// <summary>
    /// RequestedForPersonId, RequesterPersonId and RequestStateId are plain ints. An absent member
    /// leaves each at 0, which cannot be told apart from a real id of 0, and a null value cannot be
    /// stored in them.
    /// </summary>
    [DataMember(Name = "RequestedForPersonId")] public virtual int RequestedForPersonId { get; set; }
    [DataMember(Name = "RequesterPersonId")] public virtual int RequesterPersonId { get; set; }
    [DataMember(Name = "RequestStateId")] public virtual int RequestStateId { get; set; }
    [DataMember(Name = "Resolution")] public virtual string Resolution { get; set; }
    [DataMember(Name = "Resolution_x0020__x002D__x0020_Due_x0020_date_x0020__x0028_UTC_x0029_")] public virtual DateTimeOffset? ResolutionDueDateUTC { get; set; }
    [DataMember(Name = "Resolution_x0020__x002D__x0020_Exceeding_x0020_of_x0020_due_x0020_date_x0020__x0028_hours_x0020_during_x0020_the_x0020_operation_x0020_hours_x0029_")] public virtual double? ResolutionExceedingOfDueDateHoursDuringTheOperationHours { get; set; }
    [DataMember(Name = "Resolution_x0020__x002D__x0020_Meeting_x0020_of_x0020_due_x0020_date_x0020__x0028_hours_x0020_during_x0020_the_x0020_operation_x0020_hours_x0029_")] public virtual double? ResolutionMeetingOfDueDateHoursDuringTheOperationHours { get; set; }
    [DataMember(Name = "Resolution_x0020__x002D__x0020_Remaining_x0020__x0028_hours_x0020_during_x0020_the_x0020_operation_x0020_hours_x0029_")] public virtual double? ResolutionRemainingHoursDuringTheOperationHours { get; set; }
    [DataMember(Name = "Resolution_x0020__x002D__x0020_SLA_x0020_breached_x0020_by_x0020__x0028_hours_x0020_during_x0020_the_x0020_operation_x0020_hours_x0029_")] public virtual double? ResolutionSLABreachedByHoursDuringTheOperationHours { get; set; }
    [DataMember(Name = "Resolution_x0020__x002D__x0020_SLA_x0020_met_x0020_by_x0020__x0028_hours_x0020_during_x0020_the_x0020_operation_x0020_hours_x0029_")] public virtual double? ResolutionSLAMetByHoursDuringTheOperationHours { get; set; }
    [DataMember(Name = "Resolution_x0020__x002D__x0020_Time_x0020_to_x0020_resolve_x0020__x0028_hours_x0020_during_x0020_the_x0020_operation_x0020_hours_x0029_")] public virtual double? ResolutionTimeToResolveHoursDuringTheOperationHours { get; set; }
    [DataMember(Name = "ResolutionRequestLogRecordId")] public virtual int? ResolutionRequestLogRecordId { get; set; }
    [DataMember(Name = "Resolved_x0020__x0028_UTC_x0029_")] public virtual DateTimeOffset? ResolvedUTC { get; set; }
    /// <summary>
    /// Unlike the person and state ids above, RootRequestId is int?, so null stays distinct from 0.
    /// </summary>
    [DataMember(Name = "RootRequestId")] public virtual int? RootRequestId { get; set; }
    [DataMember(Name = "Satisfaction_x0020_survey_x0020__x002D__x0020_Comments_x0020_and_x0020_remarks")] public virtual string SatisfactionSurveyCommentsAndRemarks { get; set; }
    [DataMember(Name = "Satisfaction_x0020_survey_x0020__x002D__x0020_Expertise")] public virtual string SatisfactionSurveyExpertise { get; set; }
    [DataMember(Name = "Satisfaction_x0020_survey_x0020__x002D__x0020_General_x0020_satisfaction")] public virtual string SatisfactionSurveyGeneralSatisfaction { get; set; }
    [DataMember(Name = "Satisfaction_x0020_survey_x0020__x002D__x0020_Professionalism")] public virtual string SatisfactionSurveyProfessionalism { get; set; }
    [DataMember(Name = "Satisfaction_x0020_survey_x0020__x002D__x0020_Resolution_x0020_speed")] public virtual string SatisfactionSurveyResolutionSpeed { get; set; }
    /// <summary>
    /// SectionId and SlaId below are non-nullable ints, so a missing value reads as 0.
    /// SolverPersonId is int? and keeps null.
    /// </summary>
    [DataMember(Name = "SectionId")] public virtual int SectionId { get; set; }
    /// <summary>
    /// "SLA pause (...)" and "SLA paused (...)" are two distinct columns whose encoded names differ
    /// by a single letter. Both Name strings must stay exact, since swapping them would silently
    /// cross the two values.
    /// </summary>
    [DataMember(Name = "SLA_x0020_pause_x0020__x0028_hours_x0020_during_x0020_the_x0020_operation_x0020_hours_x0029_")] public virtual double? SLAPauseHoursDuringTheOperationHours { get; set; }
    [DataMember(Name = "SLA_x0020_paused_x0020__x0028_hours_x0020_during_x0020_the_x0020_operation_x0020_hours_x0029_")] public virtual double? SLAPausedHoursDuringTheOperationHours { get; set; }
    [DataMember(Name = "SlaId")] public virtual int SlaId { get; set; }
    [DataMember(Name = "Solver_x0020_group")] public virtual string SolverGroup { get; set; }
    [DataMember(Name = "SolverPersonId")] public virtual int? SolverPersonId { get; set; }
    [DataMember(Name = "StartRequestLogRecordId")] public virtual int? StartRequestLogRecordId { get; set; }
    [DataMember(Name = "Urgency")] public virtual string Urgency { get; set; }
    /// <summary>
    /// "Waited for requester" and "Waiting for requester" are likewise separate columns with
    /// near-identical labels, each bound only by its exact encoded Name.
    /// </summary>
    [DataMember(Name = "Waited_x0020_for_x0020_requester_x0020__x0028_hours_x0020_during_x0020_the_x0020_operation_x0020_hours_x0029_")] public virtual double? WaitedForRequesterHoursDuringTheOperationHours { get; set; }
    [DataMember(Name = "Waiting_x0020_for_x0020_requester_x0020__x0028_hours_x0020_during_x0020_the_x0020_operation_x0020_hours_x0029_")] public virtual double? WaitingForRequesterHoursDuringTheOperationHours { get; set; }
}
