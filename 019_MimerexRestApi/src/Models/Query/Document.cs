/*
 * Data contract for one document row of a query result, built on QueryModelBase. Every property is
 * virtual and bound through DataMember to a fixed escaped column name. Renaming a C# property
 * therefore leaves the wire format unchanged, while editing a Name string breaks matching with the
 * source data. Ids and dates are nullable, so absent values stay null rather than becoming 0 or a
 * default date.
 */
using System;
using System.Runtime.Serialization;


namespace Mimerex.RestApi.Models.Query
{
    [DataContract]
    public class Document : QueryModelBase
    {
        /// <summary>
        /// The escape sequences in these names must match the producer's column names character for
        /// character.
        /// </summary>
        [DataMember(Name = "Created_x0020_by")]
        public virtual string CreatedBy { get; set; }


        [DataMember(Name = "Created_x0020_by_x0020_ID")]
        public virtual int? CreatedByID { get; set; }


        [DataMember(Name = "Document_x0020_type")]
        public virtual string DocumentType { get; set; }


        [DataMember(Name = "Identification_x0020_number")]
        public virtual string IdentificationNumber { get; set; }


        [DataMember(Name = "Identification_x0020_number_x0020_2")]
        public virtual string IdentificationNumber2 { get; set; }


        [DataMember(Name = "Issue_x0020_date")]
        public virtual DateTimeOffset? IssueDate { get; set; }


        [DataMember(Name = "Issue_x0020_date_x0020__x002D__x0020_Month_x0020_starting")]
        public virtual DateTimeOffset? IssueDateMonthStarting { get; set; }


        [DataMember(Name = "Note")]
        public virtual string Note { get; set; }


        [DataMember(Name = "Person_x0020_accepting")]
        public virtual string PersonAccepting { get; set; }


        /// <summary>
        /// Each person appears twice, as a display string and as a nullable object id, and nothing
        /// here keeps the pair consistent.
        /// </summary>
        [DataMember(Name = "Person_x0020_accepting_x0020_object_x0020_id")]
        public virtual int? PersonAcceptingObjectId { get; set; }


        [DataMember(Name = "Person_x0020_handing_x0020_over")]
        public virtual string PersonHandingOver { get; set; }


        [DataMember(Name = "Person_x0020_handing_x0020_over_x0020_object_x0020_id")]
        public virtual int? PersonHandingOverObjectId { get; set; }


        [DataMember(Name = "Vendor")]
        public virtual string Vendor { get; set; }


        /// <summary>
        /// The three voiding members are independent, and nothing here requires them to be set
        /// together.
        /// </summary>
        [DataMember(Name = "Voided_x0020__x0028_UTC_x0029_")]
        public virtual DateTimeOffset? VoidedUTC { get; set; }


        [DataMember(Name = "Voided_x0020_by")]
        public virtual string VoidedBy { get; set; }


        [DataMember(Name = "Voided_x0020_by_x0020_ID")]
        public virtual int? VoidedByID { get; set; }


        [DataMember(Name = "Url")]
        public virtual string Url { get; set; }
    }
}
