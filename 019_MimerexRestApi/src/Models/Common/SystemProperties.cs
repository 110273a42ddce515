namespace Mimerex.RestApi.Models.Common
{
    /// <summary>
    /// System settings (the SystemSettings entity set; ISystemSettingsRepository reads the
    /// database version, Entra tenant and database locale).
    /// </summary>
    [DataContract]
    public class SystemProperties
    {
        [DataMember(Name = "id")]
        public int Id { get; set; }

        [DataMember(Name = "dbVersion")]
        public string DbVersion { get; set; }

        [DataMember(Name = "azureTenantId")]
        public string AzureTenantId { get; set; }

        [DataMember(Name = "dbLocaleId")]
        public int DbLocaleId { get; set; }
    }
}
