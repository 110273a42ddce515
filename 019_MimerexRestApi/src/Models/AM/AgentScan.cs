/*
 * Adds a scan id and base64 content to AgentScanBase; GetStream decodes that content into a
 * MemoryStream.
 */
using System;
using System.IO;
using System.Runtime.Serialization;

namespace Mimerex.RestApi.Models.AM
{
    [DataContract]
    public class AgentScan : AgentScanBase
    {
        [DataMember(Name = "scanId")]
        public int ScanId { get; set; }
        [DataMember(Name = "contentBytes")]
        public string ContentBytes { get; set; }

        public Stream GetStream()
        {
            // Null content yields an empty stream; invalid base64 throws FormatException.
            var bytes = Convert.FromBase64String(ContentBytes ?? string.Empty);
            return new MemoryStream(bytes);
        }
    }
}
