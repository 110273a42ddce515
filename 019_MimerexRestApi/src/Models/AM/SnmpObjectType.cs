namespace Mimerex.RestApi.Models.AM
{
    /// <summary>
    /// Which asset class an SNMP device becomes: a regular expression over its sysDescr and the
    /// class (SnmpObjectTypeRepository's columns).
    /// </summary>
    [DataContract]
    public class SnmpObjectType
    {
        [DataMember(Name = "id")]
        public int Id { get; set; }

        [DataMember(Name = "regex")]
        public string Regex { get; set; }

        [DataMember(Name = "objectTypeId")]
        public int ObjectTypeId { get; set; }
    }
}
