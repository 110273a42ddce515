using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;

namespace Mimerex.RestApi.Models.Common
{
    /// <summary>
    /// OCR model
    /// </summary>
    [DataContract]
    public class Ocr
    {
        /// <summary>
        /// base64 encoded data
        /// </summary>
        [DataMember(Name = "contentBytes")]
        [Key]
        public string ContentBytes { get; set; }
    }
}
