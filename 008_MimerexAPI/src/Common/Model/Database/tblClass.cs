/*
 * Holds a dbo.tblClass row for Dapper.Contrib, keyed by the generated intClassId, and gives names
 * to class numbers through ClassCode and ClassInWeb.
 */
using Dapper.Contrib.Extensions;

namespace Mimerex.API.Common.Model.Database
{
    [Table("dbo.tblClass")]
    public partial class tblClass
    {
        /// <summary>
        /// Some names share a value: ComputerSet and Computers are both 6, and User and AM_USR are
        /// both 7. ToString on 6 or 7 may return either name, but comparisons are unaffected.
        /// </summary>
        public enum ClassCode
        {
            Computer = 5,
            Computers = 6,
            ComputerSet = Computers,
            User = 7,
            AM_USR = 7,
            Monitor = 17,
            AutoloadFolder = 32,
            Department = 37,
            Warehouse = 42,
            Organization = 51,
            RecycleBin = 2,
            ComputerNotebook = 10000,
            ComputerServer = 10001,
            ComputerVirtual = 10002,
            Tablet = 10003,
            Android = 10004,
            HardwareAndroid = 10005,
            HardwareGlass = 10006,
            UcpComputer = 10007,
            UcpMobilePhone = 10008,
            UcpPhablet = 10009,
            UcpTabletDevice = 10010,
            Country = 10011,
            City = 10012,
            Street = 10013,
            Jobtitle = 10014,
            OrganizationOrDepartment = 10015,
            Set = 10016,
            SetOfObjects = 10017,
            ObjectSet = 10018
        }

        /// <summary>
        /// ClassInWeb.User has the same value, 7, as ClassCode.User. The two are different enum
        /// types, so comparing them needs a cast to int.
        /// </summary>
        public enum ClassInWeb
        {
            User = 7
        }

        public virtual bool bComputer { get; set; }

        public virtual int? DefaultObjectTemplateNodeId { get; set; }

        [Key]
        public virtual int intClassId { get; set; }

        public virtual string ObjectNameTemplate { get; set; }
    }
}
