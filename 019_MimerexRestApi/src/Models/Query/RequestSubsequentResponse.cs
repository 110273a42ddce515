/*
 * Holds one row of a subsequent-response query result, mapped column by column through DataMember
 * names written with XML name escapes. Alongside the request, service, SLA and people columns it
 * carries three hour measures. TimeUntilResponseHours is a plain double, while SLABreachedByHours
 * and TimeUntilSLABreachHours are nullable doubles. The class only stores these values and
 * computes none of them from another.
 */
using System;
using System.Runtime.Serialization;

namespace Mimerex.RestApi.Models.Query
{
    [DataContract()]
    public class RequestSubsequentResponse : QueryModelBase
    {
        /// <summary>
        /// The double underscore in the name is where the escaped space _x0020_ meets the escaped
        /// parenthesis _x0028_.
        /// </summary>
        [DataMember(Name="Date_x0020__x0028_UTC_x0029_")]
        public virtual System.Nullable<System.DateTimeOffset> DateUTC { get; set; }
        [DataMember(Name="Due_x0020_date_x0020__x0028_UTC_x0029_")]
        public virtual System.Nullable<System.DateTimeOffset> DueDateUTC { get; set; }
        [DataMember(Name="Highest_x0020_request")]
        public virtual System.Nullable<int> HighestRequest { get; set; }
        [DataMember(Name="Highest_x0020_service")]
        public virtual string HighestService { get; set; }
        [DataMember(Name="Hour_x0020__x0028_UTC_x0029_")]
        public virtual System.Nullable<int> HourUTC { get; set; }
        [DataMember(Name="Internal_x0020_target")]
        public virtual string InternalTarget { get; set; }
        [DataMember(Name="Internal_x0020_target_x0020__x0028_due_x0020_date_x0029__x0020__x0028_UTC_x0029_")]
        public virtual System.Nullable<System.DateTimeOffset> InternalTargetDueDateUTC { get; set; }
        [DataMember(Name="Month_x0020__x0028_UTC_x0029_")]
        public virtual System.Nullable<int> MonthUTC { get; set; }
        [DataMember(Name="Month_x0020_starting_x0020__x0028_UTC_x0029_")]
        public virtual System.Nullable<System.DateTimeOffset> MonthStartingUTC { get; set; }
        [DataMember(Name="Organization_x0020__x0028_requester_x0029_")]
        public virtual string OrganizationRequester { get; set; }
        [DataMember(Name="Process")]
        public virtual string Process { get; set; }
        [DataMember(Name="Quarter_x0020__x0028_UTC_x0029_")]
        public virtual System.Nullable<int> QuarterUTC { get; set; }
        [DataMember(Name="Related_x0020_organization")]
        public virtual string RelatedOrganization { get; set; }
        [DataMember(Name="Request_x0020_name")]
        public virtual string RequestName { get; set; }
        /// <summary>
        /// This is a plain int, as in RequestReopen, so a row lacking a number reads as 0.
        /// </summary>
        [DataMember(Name="Request_x0020_number")]
        public virtual int RequestNumber { get; set; }
        [DataMember(Name="Request_x0020_tag_x0020_and_x0020_title")]
        public virtual string RequestTagAndTitle { get; set; }
        [DataMember(Name="Requester")]
        public virtual string Requester { get; set; }
        [DataMember(Name="Requester_x0020_ID")]
        public virtual int RequesterID { get; set; }
        [DataMember(Name="Requesters_x0020_organization_x0020_ID")]
        public virtual System.Nullable<int> RequestersOrganizationID { get; set; }
        /// <summary>
        /// Responded is a string, not a date or a flag, so any parsing of it is left to the caller.
        /// </summary>
        [DataMember(Name="Responded")]
        public virtual string Responded { get; set; }
        [DataMember(Name="Service")]
        public virtual string Service { get; set; }
        [DataMember(Name="Service_x0020_ID")]
        public virtual int ServiceID { get; set; }
        [DataMember(Name="SLA")]
        public virtual string SLA { get; set; }
        /// <summary>
        /// This value is nullable, and null is the only way to tell a row without it from a row
        /// whose value is 0.
        /// </summary>
        [DataMember(Name="SLA_x0020_breached_x0020_by_x0020__x0028_hours_x0029_")]
        public virtual System.Nullable<double> SLABreachedByHours { get; set; }
        [DataMember(Name="SLA_x0020_ID")]
        public virtual int SLAID { get; set; }
        [DataMember(Name="Solver")]
        public virtual string Solver { get; set; }
        [DataMember(Name="Solver_x0020_ID")]
        public virtual System.Nullable<int> SolverID { get; set; }
        /// <summary>
        /// Time until response (hours) is a plain double, so an absent value reads as 0.0 and looks
        /// the same as a zero-hour response.
        /// </summary>
        [DataMember(Name="Time_x0020_until_x0020_response_x0020__x0028_hours_x0029_")]
        public virtual double TimeUntilResponseHours { get; set; }
        /// <summary>
        /// This value is nullable like SLABreachedByHours, and nothing here checks whether it is
        /// positive or negative.
        /// </summary>
        [DataMember(Name="Time_x0020_until_x0020_SLA_x0020_breach_x0020__x0028_hours_x0029_")]
        public virtual System.Nullable<double> TimeUntilSLABreachHours { get; set; }
        /// <summary>
        /// The week, month, quarter and year buckets are stored separately, and the class neither
        /// computes them from DateUTC nor checks them against it.
        /// </summary>
        [DataMember(Name="Week_x0020__x0028_UTC_x0029_")]
        public virtual System.Nullable<int> WeekUTC { get; set; }
        [DataMember(Name="Week_x0020_starting_x0020__x0028_UTC_x0029_")]
        public virtual System.Nullable<System.DateTimeOffset> WeekStartingUTC { get; set; }
        [DataMember(Name="Year_x0020__x0028_UTC_x0029_")]
        public virtual System.Nullable<int> YearUTC { get; set; }
    }
}
