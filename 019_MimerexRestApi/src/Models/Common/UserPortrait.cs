namespace Mimerex.RestApi.Models.Common
{
    /// <summary>
    /// A person's portrait (base64, null when there is none) with initials and a background
    /// color for a placeholder.
    /// </summary>
    [DataContract]
    public class UserPortrait
    {
        [DataMember(Name = "portraitBytes")]
        public string PortraitBytes { get; set; }

        [DataMember(Name = "initials")]
        public string Initials { get; set; }

        [DataMember(Name = "backgroundColor")]
        public string BackgroundColor { get; set; }
    }
}
