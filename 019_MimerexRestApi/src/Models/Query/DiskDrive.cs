/*
 * Data contract for one disk-drive row of a query result, built on QueryModelBase. Each virtual
 * property is bound to a fixed wire name, and the nullable doubles stay null when the source row
 * has no value.
 */
using System.Runtime.Serialization;


namespace Mimerex.RestApi.Models.Query
{
    [DataContract]
    public class DiskDrive : QueryModelBase
    {
        [DataMember(Name = "BitLocker")]
        public virtual string BitLocker { get; set; }


        [DataMember(Name = "Capacity_x0020__x0028_GB_x0029_")]
        public virtual double? CapacityGB { get; set; }


        [DataMember(Name = "Free_x0020_space_x0020__x0028__x0025__x0029_")]
        public virtual double? FreeSpace { get; set; }


        [DataMember(Name = "Logical_x0020_drive")]
        public virtual string LogicalDrive { get; set; }


        /// <summary>
        /// ObjectId is a non-nullable int, so a row without it yields 0 rather than null.
        /// </summary>
        [DataMember(Name = "Object_x0020_id")]
        public virtual int ObjectId { get; set; }


        [DataMember(Name = "Total_x0020_free_x0020_space_x0020__x0028_GB_x0029_")]
        public virtual double? TotalFreeSpaceGB { get; set; }


        [DataMember(Name = "Utilized_x0020__x0028_GB_x0029_")]
        public virtual double? UtilizedGB { get; set; }
    }
}
