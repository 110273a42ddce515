namespace Mimerex.API.Common.Model.Database
{
    /// <summary>
    /// Version, edition and @@VERSION text of the SQL Server, as DbRepository.GetSqlServerInfoAsync
    /// selects them.
    /// </summary>
    public partial class SqlServerInfo
    {
        public virtual string Details { get; set; }

        public virtual string Edition { get; set; }

        public virtual string Version { get; set; }
    }
}
