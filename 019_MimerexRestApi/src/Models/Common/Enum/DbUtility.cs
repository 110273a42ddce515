namespace Mimerex.RestApi.Models.Common.Enum
{
    /// <summary>
    /// Names of the database's custom-column tables as the REST API's repositories use them; the
    /// values are those of Mimerex.API.Common.Model.CustomTables.
    /// </summary>
    public static class DbUtility
    {
        public static class CustomTables
        {
            public const string tAccountCust = API.Common.Model.CustomTables.tAccount;
        }
    }
}
