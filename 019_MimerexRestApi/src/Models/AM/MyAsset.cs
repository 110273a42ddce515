namespace Mimerex.RestApi.Models.AM
{
    /// <summary>
    /// An asset the current user holds: entrusted to them (under their node) or one they are
    /// responsible for (ObjectRepository's columns).
    /// </summary>
    [DataContract]
    public class MyAsset
    {
        [DataMember(Name = "id")]
        public int Id { get; set; }

        [DataMember(Name = "name")]
        public string Name { get; set; }

        [DataMember(Name = "kindName")]
        public string KindName { get; set; }

        [DataMember(Name = "inventoryNumber")]
        public string InventoryNumber { get; set; }

        [DataMember(Name = "evidentiaryNumber")]
        public string EvidentiaryNumber { get; set; }

        [DataMember(Name = "serialNumber")]
        public string SerialNumber { get; set; }

        [DataMember(Name = "path")]
        public string Path { get; set; }

        [DataMember(Name = "isEntrusted")]
        public bool IsEntrusted { get; set; }
    }
}
