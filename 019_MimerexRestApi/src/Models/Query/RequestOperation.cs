/*
 * Maps one row of a request-operation query result onto a typed object, as a data contract whose
 * members carry the result's column names as serialized names. The serializer reads and writes
 * only the properties marked DataMember, and it matches each one by its Name string, not by the C#
 * property name. A property can therefore be renamed freely, but its Name must stay spelled
 * exactly as the column is. The class holds values only and runs no logic.
 */
using System;
using System.Runtime.Serialization;

namespace Mimerex.RestApi.Models.Query
{
    /// <summary>
    /// The contract is opt-in, so a property added without a DataMember attribute is left out of
    /// serialization entirely.
    /// </summary>
    [DataContract()]
    public class RequestOperation : QueryModelBase
    {
        /// <summary>
        /// Member names use the XML name escape _xHHHH_ for characters that an XML name cannot
        /// hold, so _x0020_ is a space and _x0028_ and _x0029_ are parentheses. This property is
        /// the only plain value type in the class, so a missing value and a zero both read as 0.
        /// </summary>
        [DataMember(Name="Change_x0020_of_x0020_the_x0020_number_x0020_of_x0020_open_x0020_requests")]
        public virtual int ChangeOfTheNumberOfOpenRequests { get; set; }
        /// <summary>
        /// On the wire this is Date (UTC). It is nullable, so a row without a date gives null
        /// rather than a default DateTimeOffset.
        /// </summary>
        [DataMember(Name="Date_x0020__x0028_UTC_x0029_")]
        public virtual System.Nullable<System.DateTimeOffset> DateUTC { get; set; }
        [DataMember(Name="Department_x0020__x0028_requester_x0029_")]
        public virtual string DepartmentRequester { get; set; }
        [DataMember(Name="Department_x0020__x0028_solver_x0029_")]
        public virtual string DepartmentSolver { get; set; }
        [DataMember(Name="Due_x0020_date_x0020__x0028_UTC_x0029_")]
        public virtual System.Nullable<System.DateTimeOffset> DueDateUTC { get; set; }
        [DataMember(Name="Group")]
        public virtual string Group { get; set; }
        [DataMember(Name="Highest_x0020_request")]
        public virtual System.Nullable<int> HighestRequest { get; set; }
        [DataMember(Name="Highest_x0020_service")]
        public virtual string HighestService { get; set; }
        /// <summary>
        /// Hour, week, month, quarter and year are kept as separate nullable fields next to
        /// DateUTC. Nothing in the class derives them from DateUTC or checks that they agree, so
        /// code that fills one must fill the others itself.
        /// </summary>
        [DataMember(Name="Hour_x0020__x0028_UTC_x0029_")]
        public virtual System.Nullable<int> HourUTC { get; set; }
        [DataMember(Name="Internal_x0020_target")]
        public virtual string InternalTarget { get; set; }
        [DataMember(Name="Internal_x0020_target_x0020__x0028_due_x0020_date_x0029__x0020__x0028_UTC_x0029_")]
        public virtual System.Nullable<System.DateTimeOffset> InternalTargetDueDateUTC { get; set; }
        [DataMember(Name="Job_x0020_title_x0020__x0028_requester_x0029_")]
        public virtual string JobTitleRequester { get; set; }
        [DataMember(Name="Job_x0020_title_x0020__x0028_solver_x0029_")]
        public virtual string JobTitleSolver { get; set; }
        [DataMember(Name="Month_x0020__x0028_UTC_x0029_")]
        public virtual System.Nullable<int> MonthUTC { get; set; }
        [DataMember(Name="Month_x0020_starting_x0020__x0028_UTC_x0029_")]
        public virtual System.Nullable<System.DateTimeOffset> MonthStartingUTC { get; set; }
        [DataMember(Name="Operation")]
        public virtual string Operation { get; set; }
        [DataMember(Name="Organization_x0020__x0028_requester_x0029_")]
        public virtual string OrganizationRequester { get; set; }
        [DataMember(Name="Priority")]
        public virtual string Priority { get; set; }
        [DataMember(Name="Process")]
        public virtual string Process { get; set; }
        [DataMember(Name="Quarter_x0020__x0028_UTC_x0029_")]
        public virtual System.Nullable<int> QuarterUTC { get; set; }
        [DataMember(Name="Related_x0020_organization")]
        public virtual string RelatedOrganization { get; set; }
        [DataMember(Name="Request_x0020_name")]
        public virtual string RequestName { get; set; }
        /// <summary>
        /// The request number and the requester, service, SLA and solver identifiers are all
        /// nullable here, so callers must handle null before using any of them as a key.
        /// </summary>
        [DataMember(Name="Request_x0020_number")]
        public virtual System.Nullable<int> RequestNumber { get; set; }
        [DataMember(Name="Request_x0020_tag_x0020_and_x0020_title")]
        public virtual string RequestTagAndTitle { get; set; }
        [DataMember(Name="Requester")]
        public virtual string Requester { get; set; }
        [DataMember(Name="Requester_x0020_ID")]
        public virtual System.Nullable<int> RequesterID { get; set; }
        [DataMember(Name="Requesters_x0020_organization_x0020_ID")]
        public virtual System.Nullable<int> RequestersOrganizationID { get; set; }
        [DataMember(Name="Service")]
        public virtual string Service { get; set; }
        [DataMember(Name="Service_x0020_ID")]
        public virtual System.Nullable<int> ServiceID { get; set; }
        [DataMember(Name="SLA")]
        public virtual string SLA { get; set; }
        [DataMember(Name="SLA_x0020_ID")]
        public virtual System.Nullable<int> SLAID { get; set; }
        [DataMember(Name="Solver")]
        public virtual string Solver { get; set; }
        [DataMember(Name="Solver_x0020_ID")]
        public virtual System.Nullable<int> SolverID { get; set; }
        [DataMember(Name="Week_x0020__x0028_UTC_x0029_")]
        public virtual System.Nullable<int> WeekUTC { get; set; }
        [DataMember(Name="Week_x0020_starting_x0020__x0028_UTC_x0029_")]
        public virtual System.Nullable<System.DateTimeOffset> WeekStartingUTC { get; set; }
        [DataMember(Name="Year_x0020__x0028_UTC_x0029_")]
        public virtual System.Nullable<int> YearUTC { get; set; }
        /// <summary>
        /// This is Ticket closed (UTC) on the wire, and it is null when the row carries no value.
        /// </summary>
        [DataMember(Name="Ticket_x0020_closed_x0020__x0028_UTC_x0029_")]
        public virtual System.Nullable<System.DateTimeOffset> TicketClosedUTC { get; set; }
    }
}
