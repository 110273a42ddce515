using Mimerex.API.Common.Model.Database;

namespace Mimerex.API.AM.Model.Log
{
    /// <summary>
    /// Asset entries of the object diary (tblLog.lintLogKindId); ids as described on <see cref="LogKindCode"/>.
    /// </summary>
    public enum Kind
    {
        Info = 1,
        Warning = 2,
        PropertyChanged = 4,
        ComputerOff = (int)LogKindCode.NodeIp,
        Error = (int)LogKindCode.Error,
        /// <summary>
        /// The two asset-assignment entries the object diary (017's ObjectDiaryGrid) titles with
        /// their own texts: 13 a step done by hand (the assignment status set), 14 a notification
        /// (shown like kind 11).
        /// </summary>
        ManualProcess = 13,
        Notification = 14,
        AssetUserConfirmNotification = 105,
        DiffDetVsTree = 106,
        DetectDataProcessing = 107,
        ComputerProlongation = 108,
        LicenseLimit = 109,
        ObjectInfoScanProfileChangedText = 110
    }
}
