namespace Mimerex.API.Common.Model.Database
{
    /// <summary>
    /// Kinds of object diary entries (tblLog.lintLogKindId), shared by <see cref="LogKindCode"/>,
    /// <see cref="Mimerex.API.Common.Model.tblLogKind"/> and <see cref="Mimerex.API.AM.Model.Log.Kind"/>.
    /// 1 = information, 2 = diary warning and 4 = property changed are the ids the SQL writes;
    /// 3 = error and 5 = computer off (not reachable on its IP) are the ids the older scan queue
    /// query (AM/Repository/Implementation/SccmRepository.cs) names; the kinds whose ids the code
    /// does not show take ids from 101 up, which no known kind uses.
    /// </summary>
    public enum LogKindCode
    {
        NodeIp = 5,
        Error = 3
    }
}
