/*
 * Records one search: the query text, the user who ran it and when, plus month, week and year
 * buckets of the search date.
 */
using System;
using System.Runtime.Serialization;

namespace Mimerex.RestApi.Models.Query
{
    [DataContract()]
    public class SearchLog : QueryModelBase
    {
        /// <summary>
        /// The C# property is _Query, but the serialized name is Query. Renaming the property
        /// leaves the wire format as it is, while changing the Name breaks the mapping.
        /// </summary>
        [DataMember(Name="Query")]
        public virtual string _Query { get; set; }
        [DataMember(Name="Search_x0020_date_x0020__x002D__x0020_Month_x0020_from_x0020__x0028_UTC_x0029_")]
        public virtual System.Nullable<System.DateTimeOffset> SearchDateMonthFromUTC { get; set; }
        [DataMember(Name="Search_x0020_date_x0020__x002D__x0020_Week_x0020_from_x0020__x0028_UTC_x0029_")]
        public virtual System.Nullable<System.DateTimeOffset> SearchDateWeekFromUTC { get; set; }
        [DataMember(Name="Search_x0020_date_x0020__x002D__x0020_Year_x0020__x0028_UTC_x0029_")]
        public virtual System.Nullable<int> SearchDateYearUTC { get; set; }
        /// <summary>
        /// Unlike the bucket fields above, SearchDateUTC is not nullable, so an absent date reads
        /// as default(DateTimeOffset).
        /// </summary>
        [DataMember(Name="Search_x0020_date_x0020__x0028_UTC_x0029_")]
        public virtual System.DateTimeOffset SearchDateUTC { get; set; }
        [DataMember(Name="User")]
        public virtual string User { get; set; }
        [DataMember(Name="User_x0020_ID")]
        public virtual System.Nullable<int> UserID { get; set; }
    }
}
