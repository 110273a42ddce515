/*
 * Maps rows of the dbo.tblClass table for Dapper.Contrib, which takes the table name from the
 * Table attribute and the key from the ExplicitKey property. The nested ClassCode enum gives names
 * to fixed numeric codes.
 */
using Dapper.Contrib.Extensions;

namespace Mimerex.API.Common.Model.Database
{
    /// <summary>
    /// Struktura tabulky tblClass (definice objektovych trid)
    /// </summary>
    [Table("dbo.tblClass")]
    public class Class
    {
        /// <summary>
        /// Values are not contiguous: they run 1 to 43, skip to 51, then jump to 5000. Casting an
        /// integer such as 44 gives an unnamed enum value, not an error.
        /// </summary>
        public enum ClassCode
        {
            clcGeneralObject = 1,
            clcSpecObjTrash = 2,
            clcSpecObjTemplate = 3,
            clcSpecObjPropTabs = 4,
            clcComputer = 5,
            clcComputerSet = 6,
            clcUser = 7,
            clcHDD = 8,
            clcCDROM = 9,
            clcFDD = 10,
            clcGraphicCard = 11,
            clcProcessor = 12,
            clcNetworkCard = 13,
            clcKeyboard = 14,
            clcMainboard = 15,
            clcModem = 16,
            clcMonitor = 17,
            clcMouse = 18,
            clcRAM = 19,
            clcMediaCard = 20,
            clcPrinter = 21,
            clcUPS = 22,
            clcTape = 23,
            clcScanner = 24,
            clcJoystick = 25,
            clcFlashDisk = 26,
            clcBluetooth = 27,
            clcSCSIController = 28,
            clcFoundComputersFolder = 29,
            clcFolder = 30,
            clcScrappedFolder = 31,
            clcAutoloadFolder = 32,
            clcImportedObjects = 33,
            clcADImportedObjects = 34,
            clcDivision = 35,
            clcUnioin = 36,
            clcDepartment = 37,
            clcWorkplace = 38,
            clcConcern = 39,
            clcSection = 40,
            clcCentre = 41,
            clcStore = 42,
            clcObjectModels = 43,
            clcOrganization = 51,
            clcFirstUserClass = 5000
        }

        /// <summary>
        /// ExplicitKey tells Dapper.Contrib that inserts carry this id as given rather than
        /// expecting the database to generate it.
        /// </summary>
        [ExplicitKey]
        public virtual int intClassId { get; set; }

        public virtual bool bComputer { get; set; }
        /// <summary>
        /// Nullable, so a class can have no default template node; null maps to a database NULL.
        /// </summary>
        public virtual int? DefaultObjectTemplateNodeId { get; set; }
        public virtual string ObjectNameTemplate { get; set; }
    }
}
