using System;
using Dapper.Contrib.Extensions;

namespace Mimerex.API.Common.Model.Database
{
    /// <summary>
    /// A named setting (sProperty) with its value in the column of its type; PropertyRepository
    /// reads the column by name.
    /// </summary>
    [Table("dbo.tProperty")]
    public class tProperty
    {
        [Key]
        public virtual int id { get; set; }

        public virtual string sProperty { get; set; }

        public virtual string sPropertyValue { get; set; }

        public virtual bool? bPropertyValue { get; set; }

        public virtual int? iPropertyValue { get; set; }

        public virtual DateTime? dPropertyValue { get; set; }

        public virtual double? nPropertyValue { get; set; }
    }
}
