/*
 * Declares the asynchronous data access contract for SCCM work, split by signature into two
 * groups. Members without a SqlConnection parameter get their data source from the implementation.
 * The rest run against a SqlConnection supplied by the caller, so creating, opening and disposing
 * that connection stays outside this interface. Most connection-taking members are keyed by an int
 * resourceId and return IEnumerable<dynamic>, so their rows carry no compile-time shape. Every
 * member takes a CancellationToken as its last parameter.
 */
using Mimerex.API.AM.Model.Detection.Sccm;
using Mimerex.API.Common.Model.Database;
using Microsoft.Data.SqlClient;

namespace Mimerex.API.AM.Repository.Interfaces
{
    public interface ISccmRepository
    {
        /// <summary>
        /// Takes no filter, so any selection by connection kind is left to the caller;
        /// GetSccmConnectionCountAsync is the member that accepts a SccmConnectionKind.
        /// </summary>
        Task<IEnumerable<SccmConnection>> GetConnectionsAsync(CancellationToken cancellationToken);
        /// <summary>
        /// Returns one SccmScanRequest rather than a collection, chosen using the two int minute
        /// arguments.
        /// </summary>
        Task<SccmScanRequest> GetOneFreeScanRequestAsync(int detAfterPcOffMinutes, int detAfterErrorMinutes, CancellationToken cancellationToken);
        /// <summary>
        /// Returns a non-nullable DateTime, unlike the two SCCM scan date readers below, so a
        /// missing value cannot be signalled with null here. The three int keys share one type, so
        /// passing them in the wrong order still compiles.
        /// </summary>
        Task<DateTime> GetLastCreatedDateAsync(int compNodeId, int scanId, int scanKindId, CancellationToken cancellationToken);
        /// <summary>
        /// Both arguments are int, so the compiler cannot catch them being swapped.
        /// </summary>
        Task UpdateSccmDeviceIdAsync(int computerId, int sccmDeviceId, CancellationToken cancellationToken);
        /// <summary>
        /// Returns a plain Task with no result, so a caller learns of success only when the task
        /// completes and of failure only when it faults.
        /// </summary>
        Task InsertHwRelationsAsync(int scanId, CancellationToken cancellationToken);
        /// <summary>
        /// Reports the check as a bool and takes the same caller-supplied SqlConnection type as the
        /// lookups that follow.
        /// </summary>
        Task<bool> TestSccmConnectionAsync(SqlConnection sqlCon, CancellationToken cancellationToken);
        /// <summary>
        /// Maps a computer name to an int, the same type as the resourceId parameter that the
        /// reader methods below take.
        /// </summary>
        Task<int> FindComputerAsync(SqlConnection sqlCon, string computerName, CancellationToken cancellationToken);
        /// <summary>
        /// Returns DateTime?, so callers must handle null as well as a date; the software-scan
        /// reader on the next line has the same shape.
        /// </summary>
        Task<DateTime?> GetLastHWScanCreatedDateAsync(SqlConnection sqlCon, int resourceId, CancellationToken cancellationToken);
        Task<DateTime?> GetLastSWScanCreatedDateAsync(SqlConnection sqlCon, int resourceId, CancellationToken cancellationToken);
        /// <summary>
        /// From here to GetEncryptableVolumeAsync, each reader takes the caller's SqlConnection and
        /// a resourceId and returns IEnumerable&lt;dynamic&gt;. Consumers therefore read columns by
        /// member name, and a mistyped name only fails at run time.
        /// </summary>
        Task<IEnumerable<dynamic>> GetDiskAsync(SqlConnection sqlCon, int resourceId, CancellationToken cancellationToken);
        Task<IEnumerable<dynamic>> GetPartitionAsync(SqlConnection sqlCon, int resourceId, CancellationToken cancellationToken);
        Task<IEnumerable<dynamic>> GetLogicalDiskAsync(SqlConnection sqlCon, int resourceId, CancellationToken cancellationToken);
        Task<IEnumerable<dynamic>> GetPhysicalMediaAsync(SqlConnection sqlCon, int resourceId, CancellationToken cancellationToken);
        Task<IEnumerable<dynamic>> GetNetworkAdapterAsync(SqlConnection sqlCon, int resourceId, CancellationToken cancellationToken);
        Task<IEnumerable<dynamic>> GetNetworkAdapterConfigurationAsync(SqlConnection sqlCon, int resourceId, CancellationToken cancellationToken);
        Task<IEnumerable<dynamic>> GetOperatingSystemAsync(SqlConnection sqlCon, int resourceId, CancellationToken cancellationToken);
        Task<IEnumerable<dynamic>> GetVideoControllerAsync(SqlConnection sqlCon, int resourceId, CancellationToken cancellationToken);
        Task<IEnumerable<dynamic>> GetPnPDeviceDriverAsync(SqlConnection sqlCon, int resourceId, CancellationToken cancellationToken);
        Task<IEnumerable<dynamic>> GetModemDeviceAsync(SqlConnection sqlCon, int resourceId, CancellationToken cancellationToken);
        Task<IEnumerable<dynamic>> GetKeyboardDeviceAsync(SqlConnection sqlCon, int resourceId, CancellationToken cancellationToken);
        Task<IEnumerable<dynamic>> GetComputerSystemAsync(SqlConnection sqlCon, int resourceId, CancellationToken cancellationToken);
        Task<IEnumerable<dynamic>> GetSystemEnclosureAsync(SqlConnection sqlCon, int resourceId, CancellationToken cancellationToken);
        Task<IEnumerable<dynamic>> GetProcessorAsync(SqlConnection sqlCon, int resourceId, CancellationToken cancellationToken);
        Task<IEnumerable<dynamic>> GetPhysicalMemoryAsync(SqlConnection sqlCon, int resourceId, CancellationToken cancellationToken);
        Task<IEnumerable<dynamic>> GetPhysicalMemoryArrayAsync(SqlConnection sqlCon, int resourceId, CancellationToken cancellationToken);
        Task<IEnumerable<dynamic>> GetCdromAsync(SqlConnection sqlCon, int resourceId, CancellationToken cancellationToken);
        Task<IEnumerable<dynamic>> GetSoundDeviceAsync(SqlConnection sqlCon, int resourceId, CancellationToken cancellationToken);
        Task<IEnumerable<dynamic>> GetBaseBoardAsync(SqlConnection sqlCon, int resourceId, CancellationToken cancellationToken);
        Task<IEnumerable<dynamic>> GetPcBiosAsync(SqlConnection sqlCon, int resourceId, CancellationToken cancellationToken);
        Task<IEnumerable<dynamic>> GetSerialPortAsync(SqlConnection sqlCon, int resourceId, CancellationToken cancellationToken);
        Task<IEnumerable<dynamic>> GetParallelPortAsync(SqlConnection sqlCon, int resourceId, CancellationToken cancellationToken);
        Task<IEnumerable<dynamic>> GetUsbControllerAsync(SqlConnection sqlCon, int resourceId, CancellationToken cancellationToken);
        Task<IEnumerable<dynamic>> Get1394ControllerAsync(SqlConnection sqlCon, int resourceId, CancellationToken cancellationToken);
        Task<IEnumerable<dynamic>> GetPcmciaControllerAsync(SqlConnection sqlCon, int resourceId, CancellationToken cancellationToken);
        Task<IEnumerable<dynamic>> GetScsiControllerAsync(SqlConnection sqlCon, int resourceId, CancellationToken cancellationToken);
        Task<IEnumerable<dynamic>> GetIdeControllerAsync(SqlConnection sqlCon, int resourceId, CancellationToken cancellationToken);
        Task<IEnumerable<dynamic>> GetWmiMonitorIdAsync(SqlConnection sqlCon, int resourceId, CancellationToken cancellationToken);
        Task<IEnumerable<dynamic>> GetWmiMonitorBasicDisplayParamsAsync(SqlConnection sqlCon, int resourceId, CancellationToken cancellationToken);
        Task<IEnumerable<dynamic>> GetDesktopMonitorAsync(SqlConnection sqlCon, int resourceId, CancellationToken cancellationToken);
        Task<IEnumerable<dynamic>> GetPointingDeviceAsync(SqlConnection sqlCon, int resourceId, CancellationToken cancellationToken);
        Task<IEnumerable<dynamic>> GetPrinterDeviceAsync(SqlConnection sqlCon, int resourceId, CancellationToken cancellationToken);
        Task<IEnumerable<dynamic>> GetPowerSupplyAsync(SqlConnection sqlCon, int resourceId, CancellationToken cancellationToken);
        Task<IEnumerable<dynamic>> GetFloppyControllerAsync(SqlConnection sqlCon, int resourceId, CancellationToken cancellationToken);
        Task<IEnumerable<dynamic>> GetBusAsync(SqlConnection sqlCon, int resourceId, CancellationToken cancellationToken);
        Task<IEnumerable<dynamic>> GetVolumeAsync(SqlConnection sqlCon, int resourceId, CancellationToken cancellationToken);
        Task<IEnumerable<dynamic>> GetEncryptableVolumeAsync(SqlConnection sqlCon, int resourceId, CancellationToken cancellationToken);
        /// <summary>
        /// Returns a single string rather than rows, so the caller gets one value per resourceId.
        /// </summary>
        Task<string> GetLoggedOnUserAntecedentAsync(SqlConnection sqlCon, int resourceId, CancellationToken cancellationToken);
        Task<IEnumerable<dynamic>> GetInstalledSoftwareAsync(SqlConnection sqlCon, int resourceId, CancellationToken cancellationToken);
        Task<IEnumerable<dynamic>> GetAddRemoveProgramsAsync(SqlConnection sqlCon, int resourceId, CancellationToken cancellationToken);
        /// <summary>
        /// Like GetLoggedOnUserAntecedentAsync, this returns one string for the resourceId instead
        /// of dynamic rows.
        /// </summary>
        Task<string> GetOsUbrAsync(SqlConnection sqlCon, int resourceId, CancellationToken cancellationToken);
        Task<IEnumerable<dynamic>> GetSoftwareFilesAsync(SqlConnection sqlCon, int resourceId, CancellationToken cancellationToken);
        /// <summary>
        /// Needs no SqlConnection and filters the count by a SccmConnectionKind value.
        /// </summary>
        Task<int> GetSccmConnectionCountAsync(SccmConnectionKind sccmConnectionType, CancellationToken cancellationToken);
    }
}
