using Mimerex.API.Common.Model.Database;

namespace Mimerex.API.AM.Model.Log
{
    /// <summary>
    /// Asset entries of the object diary (tblLog.lintLogKindId); ids as described on <see cref="LogKindCode"/>.
    /// </summary>
    public enum Kind
    {
        AssetUserConfirmNotification = 105
    }
}
