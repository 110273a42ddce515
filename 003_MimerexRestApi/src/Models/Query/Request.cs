/*
 * Describes one request row returned by a query, with each column exposed as a property and
 * serialized under the column's label. Characters that are not allowed in XML names are escaped in
 * the keys as _xHHHH_ sequences holding a hexadecimal character code. For example, _x0020_ is a
 * space, _x0028_ and _x0029_ are parentheses and _x002D_ is a hyphen, while the C# names simply
 * drop these characters. No member sets EmitDefaultValue, so null values are written out rather
 * than omitted.
 */
using System;
using System.Runtime.Serialization;

namespace Mimerex.Rest.Api.Models.Query
{
    [DataContract]
    public class Request : QueryModelBase
    {
        /// <summary>
        /// The key reads "Closed (UTC)" once the escapes are applied. Timestamps in this class use
        /// DateTimeOffset, so the offset travels with each value.
        /// </summary>
        [DataMember(Name = "Closed_x0020__x0028_UTC_x0029_")]
        public virtual DateTimeOffset? ClosedUTC { get; set; }

        /// <summary>
        /// As a worked example of the mapping, this key reads "Cost - Distance traveled (km)", and
        /// its letters become CostDistanceTraveledKm. A pair such as _x0020__x002D_ is a space
        /// followed by a hyphen, not one longer code.
        /// </summary>
        [DataMember(Name = "Cost_x0020__x002D__x0020_Distance_x0020_traveled_x0020__x0028_km_x0029_")]
        public virtual double? CostDistanceTraveledKm { get; set; }

        [DataMember(Name = "Cost_x0020__x002D__x0020_Time_x0020_traveled_x0020__x0028_hours_x0029_")]
        public virtual double? CostTimeTraveledHours { get; set; }

        [DataMember(Name = "Cost_x0020__x002D__x0020_Work_x0020__x0028_hours_x0029_")]
        public virtual double? CostWorkHours { get; set; }

        /// <summary>
        /// This is a separate column from the three cost breakdowns above; nothing here derives it
        /// from them.
        /// </summary>
        [DataMember(Name = "Cost_x0020__x0028_hours_x0029_")]
        public virtual double? CostHours { get; set; }

        [DataMember(Name = "Created_x0020__x0028_UTC_x0029_")]
        public virtual DateTimeOffset? CreatedUTC { get; set; }

        /// <summary>
        /// String columns carry the value as received, so an empty value and a null one stay
        /// distinct because null is emitted as null.
        /// </summary>
        [DataMember(Name = "Device_x0020_number")]
        public virtual string DeviceNumber { get; set; }

        [DataMember(Name = "First_x0020_response")]
        public virtual string FirstResponse { get; set; }

        /// <summary>
        /// The labels of the due-date columns say UTC, but the DateTimeOffset type does not force
        /// an offset of zero.
        /// </summary>
        [DataMember(Name = "First_x0020_response_x0020__x002D__x0020_Due_x0020_date_x0020__x0028_UTC_x0029_")]
        public virtual DateTimeOffset? FirstResponseDueDateUTC { get; set; }

        /// <summary>
        /// The key must match the escaped label character for character; this one reads "First
        /// response - Exceeding of due date (hours during the operation hours)". Any change to an
        /// escape leaves the incoming value unbound when deserializing.
        /// </summary>
        [DataMember(Name = "First_x0020_response_x0020__x002D__x0020_Exceeding_x0020_of_x0020_due_x0020_date_x0020__x0028_hours_x0020_during_x0020_the_x0020_operation_x0020_hours_x0029_")]
        public virtual double? FirstResponseExceedingOfDueDateHoursDuringTheOperationHours { get; set; }

        [DataMember(Name = "First_x0020_response_x0020__x002D__x0020_Meeting_x0020_of_x0020_due_x0020_date_x0020__x0028_hours_x0020_during_x0020_the_x0020_operation_x0020_hours_x0029_")]
        public virtual double? FirstResponseMeetingOfDueDateHoursDuringTheOperationHours { get; set; }

        [DataMember(Name = "First_x0020_response_x0020__x002D__x0020_Remaining_x0020__x0028_hours_x0020_during_x0020_the_x0020_operation_x0020_hours_x0029_")]
        public virtual double? FirstResponseRemainingHoursDuringTheOperationHours { get; set; }

        [DataMember(Name = "First_x0020_response_x0020__x002D__x0020_Time_x0020_to_x0020_response_x0020__x0028_hours_x0020_during_x0020_the_x0020_operation_x0020_hours_x0029_")]
        public virtual double? FirstResponseTimeToResponseHoursDuringTheOperationHours { get; set; }

        [DataMember(Name = "First_x0020_response_x0020__x0028_UTC_x0029_")]
        public virtual DateTimeOffset? FirstResponseUTC { get; set; }

        /// <summary>
        /// Keys without _x escapes, like this one, are the same text as the property name.
        /// </summary>
        [DataMember(Name = "FirstReactionRequestLogRecordId")]
        public virtual int? FirstReactionRequestLogRecordId { get; set; }

        [DataMember(Name = "FirstReactionTriggeredByRequestLogRecordId")]
        public virtual int? FirstReactionTriggeredByRequestLogRecordId { get; set; }

        [DataMember(Name = "Group")]
        public virtual string Group { get; set; }

        [DataMember(Name = "Impact")]
        public virtual string Impact { get; set; }

        [DataMember(Name = "Internal_x0020_target")]
        public virtual string InternalTarget { get; set; }

        [DataMember(Name = "Internal_x0020_target_x0020__x002D__x0020_Due_x0020_date_x0020__x0028_UTC_x0029_")]
        public virtual DateTimeOffset? InternalTargetDueDateUTC { get; set; }

        [DataMember(Name = "Note")]
        public virtual string Note { get; set; }

        [DataMember(Name = "Overall_x0020_status")]
        public virtual string OverallStatus { get; set; }

        [DataMember(Name = "Priority")]
        public virtual string Priority { get; set; }

        /// <summary>
        /// Nullable, so a request without an organization yields null, not 0.
        /// </summary>
        [DataMember(Name = "RelatedOrganizationId")]
        public virtual int? RelatedOrganizationId { get; set; }

        [DataMember(Name = "Request_x0020_name")]
        public virtual string RequestName { get; set; }

        [DataMember(Name = "Request_x0020_submission_x0020_method")]
        public virtual string RequestSubmissionMethod { get; set; }

        [DataMember(Name = "Request_x0020_tag")]
        public virtual string RequestTag { get; set; }

        [DataMember(Name = "Request_x0020_tag_x0020_and_x0020_title")]
        public virtual string RequestTagAndTitle { get; set; }

        [DataMember(Name = "Request_x0020_URL")]
        public virtual string RequestURL { get; set; }

        /// <summary>
        /// RequestedForPersonId, RequesterPersonId, RequestStateId, SectionId and SlaId are
        /// non-nullable ints. A payload that lacks one of them leaves it at 0, and 0 is always
        /// written out.
        /// </summary>
        [DataMember(Name = "RequestedForPersonId")]
        public virtual int RequestedForPersonId { get; set; }

        [DataMember(Name = "RequesterPersonId")]
        public virtual int RequesterPersonId { get; set; }

        [DataMember(Name = "RequestStateId")]
        public virtual int RequestStateId { get; set; }

        [DataMember(Name = "Resolution")]
        public virtual string Resolution { get; set; }

        [DataMember(Name = "Resolution_x0020__x002D__x0020_Due_x0020_date_x0020__x0028_UTC_x0029_")]
        public virtual DateTimeOffset? ResolutionDueDateUTC { get; set; }

        [DataMember(Name = "Resolution_x0020__x002D__x0020_Exceeding_x0020_of_x0020_due_x0020_date_x0020__x0028_hours_x0020_during_x0020_the_x0020_operation_x0020_hours_x0029_")]
        public virtual double? ResolutionExceedingOfDueDateHoursDuringTheOperationHours { get; set; }

        [DataMember(Name = "Resolution_x0020__x002D__x0020_Meeting_x0020_of_x0020_due_x0020_date_x0020__x0028_hours_x0020_during_x0020_the_x0020_operation_x0020_hours_x0029_")]
        public virtual double? ResolutionMeetingOfDueDateHoursDuringTheOperationHours { get; set; }

        [DataMember(Name = "Resolution_x0020__x002D__x0020_Remaining_x0020__x0028_hours_x0020_during_x0020_the_x0020_operation_x0020_hours_x0029_")]
        public virtual double? ResolutionRemainingHoursDuringTheOperationHours { get; set; }

        /// <summary>
        /// The Exceeding/Meeting pair above and the SLA breached by/SLA met by pair here are four
        /// distinct keys, each read on its own.
        /// </summary>
        [DataMember(Name = "Resolution_x0020__x002D__x0020_SLA_x0020_breached_x0020_by_x0020__x0028_hours_x0020_during_x0020_the_x0020_operation_x0020_hours_x0029_")]
        public virtual double? ResolutionSLABreachedByHoursDuringTheOperationHours { get; set; }

        [DataMember(Name = "Resolution_x0020__x002D__x0020_SLA_x0020_met_x0020_by_x0020__x0028_hours_x0020_during_x0020_the_x0020_operation_x0020_hours_x0029_")]
        public virtual double? ResolutionSLAMetByHoursDuringTheOperationHours { get; set; }

        [DataMember(Name = "Resolution_x0020__x002D__x0020_Time_x0020_to_x0020_resolve_x0020__x0028_hours_x0020_during_x0020_the_x0020_operation_x0020_hours_x0029_")]
        public virtual double? ResolutionTimeToResolveHoursDuringTheOperationHours { get; set; }

        [DataMember(Name = "ResolutionRequestLogRecordId")]
        public virtual int? ResolutionRequestLogRecordId { get; set; }

        [DataMember(Name = "Resolved_x0020__x0028_UTC_x0029_")]
        public virtual DateTimeOffset? ResolvedUTC { get; set; }

        /// <summary>
        /// Nullable, unlike the person and state ids, so a missing root id serializes as null
        /// rather than 0.
        /// </summary>
        [DataMember(Name = "RootRequestId")]
        public virtual int? RootRequestId { get; set; }

        [DataMember(Name = "Satisfaction_x0020_survey_x0020__x002D__x0020_Comments_x0020_and_x0020_remarks")]
        public virtual string SatisfactionSurveyCommentsAndRemarks { get; set; }

        [DataMember(Name = "Satisfaction_x0020_survey_x0020__x002D__x0020_Expertise")]
        public virtual string SatisfactionSurveyExpertise { get; set; }

        [DataMember(Name = "Satisfaction_x0020_survey_x0020__x002D__x0020_General_x0020_satisfaction")]
        public virtual string SatisfactionSurveyGeneralSatisfaction { get; set; }

        [DataMember(Name = "Satisfaction_x0020_survey_x0020__x002D__x0020_Professionalism")]
        public virtual string SatisfactionSurveyProfessionalism { get; set; }

        [DataMember(Name = "Satisfaction_x0020_survey_x0020__x002D__x0020_Resolution_x0020_speed")]
        public virtual string SatisfactionSurveyResolutionSpeed { get; set; }

        [DataMember(Name = "SectionId")]
        public virtual int SectionId { get; set; }

        /// <summary>
        /// SLA_x0020_pause and SLA_x0020_paused differ by one letter yet bind to separate
        /// properties, and Waited and Waiting below do the same. Renaming either key of a pair must
        /// leave the other intact.
        /// </summary>
        [DataMember(Name = "SLA_x0020_pause_x0020__x0028_hours_x0020_during_x0020_the_x0020_operation_x0020_hours_x0029_")]
        public virtual double? SLAPauseHoursDuringTheOperationHours { get; set; }

        [DataMember(Name = "SLA_x0020_paused_x0020__x0028_hours_x0020_during_x0020_the_x0020_operation_x0020_hours_x0029_")]
        public virtual double? SLAPausedHoursDuringTheOperationHours { get; set; }

        [DataMember(Name = "SlaId")]
        public virtual int SlaId { get; set; }

        [DataMember(Name = "Solver_x0020_group")]
        public virtual string SolverGroup { get; set; }

        [DataMember(Name = "SolverPersonId")]
        public virtual int? SolverPersonId { get; set; }

        [DataMember(Name = "StartRequestLogRecordId")]
        public virtual int? StartRequestLogRecordId { get; set; }

        [DataMember(Name = "Urgency")]
        public virtual string Urgency { get; set; }

        [DataMember(Name = "Waited_x0020_for_x0020_requester_x0020__x0028_hours_x0020_during_x0020_the_x0020_operation_x0020_hours_x0029_")]
        public virtual double? WaitedForRequesterHoursDuringTheOperationHours { get; set; }

        /// <summary>
        /// Any new column needs both a property and a DataMember name written in the same escaped
        /// form.
        /// </summary>
        [DataMember(Name = "Waiting_x0020_for_x0020_requester_x0020__x0028_hours_x0020_during_x0020_the_x0020_operation_x0020_hours_x0029_")]
        public virtual double? WaitingForRequesterHoursDuringTheOperationHours { get; set; }
    }
}
