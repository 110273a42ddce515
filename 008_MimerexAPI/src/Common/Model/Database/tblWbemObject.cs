/*
 * Maps a dbo.tblWbemObject row for Dapper.Contrib, one property per column matched by exact name.
 * Most names follow WBEM property naming, with __CLASS for the class name.
 */
using Dapper.Contrib.Extensions;

namespace Mimerex.API.Common.Model.Database
{
    [Table("dbo.tblWbemObject")]
    public partial class tblWbemObject
    {
        public virtual string __CLASS { get; set; }

        /// <summary>
        /// Non-nullable, like IPEnabled, so both read as plain true or false.
        /// </summary>
        public virtual bool bolVirtualObject { get; set; }

        public virtual string Caption { get; set; }

        public virtual int lintDetectId { get; set; }

        public virtual string MonitorManufacturer { get; set; }

        public virtual string SerialNumber { get; set; }

        public virtual string UniqueId { get; set; }

        /// <summary>
        /// With [Key], Insert leaves this id out and Get, Update and Delete find the row by it.
        /// </summary>
        [Key]
        public virtual int intWbemObjectId { get; set; }

        public virtual string PNPDeviceID { get; set; }

        public virtual string Manufacturer { get; set; }

        public virtual string MACAddress { get; set; }

        public virtual string ServiceName { get; set; }

        public virtual string DeviceID { get; set; }

        public virtual string MaxHorizontalImageSize { get; set; }

        public virtual string MaxVerticalImageSize { get; set; }

        public virtual bool IPEnabled { get; set; }

        public virtual string Description { get; set; }

        public virtual string TypeDetail { get; set; }

        /// <summary>
        /// PartOfDomain, NumberOfLogicalProcessors and the image sizes are strings, so numeric or
        /// boolean checks must parse them first.
        /// </summary>
        public virtual string PartOfDomain { get; set; }

        public virtual string txtWakeUpTypeDesc { get; set; }

        public virtual string Model { get; set; }

        /// <summary>
        /// Prop_Domain and Prop_Name keep their Prop_ prefix; Dapper matches columns by these exact
        /// names.
        /// </summary>
        public virtual string Prop_Domain { get; set; }

        public virtual string UserName { get; set; }

        public virtual string NumberOfLogicalProcessors { get; set; }

        public virtual string IPAddress { get; set; }

        public virtual string MimerexVirtualMachineHostname { get; set; }

        /// <summary>
        /// DriveType is the only nullable int column of the class.
        /// </summary>
        public virtual int? DriveType { get; set; }

        public virtual string DnsDomain { get; set; }

        public virtual string Hostname { get; set; }

        public virtual string txtChassisTypesDesc { get; set; }

        public virtual string Prop_Name { get; set; }
    }
}
