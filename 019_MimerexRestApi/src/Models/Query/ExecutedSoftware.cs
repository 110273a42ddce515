/*
 * Data contract for one row of an executed-software query, built on QueryModelBase, with each
 * virtual property mapped to a fixed wire name. File metadata, run statistics and the computer and
 * user the file ran under sit side by side as flat values.
 */
using System;
using System.Runtime.Serialization;


namespace Mimerex.RestApi.Models.Query
{
    [DataContract]
    public class ExecutedSoftware : QueryModelBase
    {
        [DataMember(Name = "Company")]
        public virtual string Company { get; set; }


        [DataMember(Name = "Computer")]
        public virtual string Computer { get; set; }


        /// <summary>
        /// Unlike UserObjectId, ComputerId is not nullable, so a missing value reads as 0.
        /// </summary>
        [DataMember(Name = "Computer_x0020_Id")]
        public virtual int ComputerId { get; set; }


        [DataMember(Name = "File_x0020_description")]
        public virtual string FileDescription { get; set; }


        [DataMember(Name = "File_x0020_version")]
        public virtual string FileVersion { get; set; }


        [DataMember(Name = "Filename")]
        public virtual string Filename { get; set; }


        [DataMember(Name = "Last_x0020_run")]
        public virtual DateTimeOffset? LastRun { get; set; }


        [DataMember(Name = "Path")]
        public virtual string Path { get; set; }


        [DataMember(Name = "Product")]
        public virtual string Product { get; set; }


        [DataMember(Name = "Product_x0020_version")]
        public virtual string ProductVersion { get; set; }


        [DataMember(Name = "Run_x0020_count")]
        public virtual int? RunCount { get; set; }


        /// <summary>
        /// SizeB is an int?, so its range stops at int.MaxValue bytes, about 2 GB.
        /// </summary>
        [DataMember(Name = "Size_x0020__x0028_B_x0029_")]
        public virtual int? SizeB { get; set; }


        [DataMember(Name = "User")]
        public virtual string User { get; set; }


        [DataMember(Name = "User_x0020_object_x0020_id")]
        public virtual int? UserObjectId { get; set; }
    }
}
