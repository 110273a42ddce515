/*
 * Plain data holder for one document: its id, a duplicity id, content hash, name, content type,
 * URL and act id, plus two flags.
 */
namespace Mimerex.WebApp.Models.Common
{
    public class DocumentsDuplicity
    {
        public int id { get; set; }
        public int duplicityId { get; set; }
        public byte[] hash { get; set; }
        public string name { get; set; }
        public string contentType { get; set; }
        public string url { get; set; }
        public int actId { get; set; }
        public bool insertToMessage { get; set; }
        public bool inserted { get; set; }

        public DocumentsDuplicity() { }

        /// <summary>
        /// Fills every field from the arguments and starts insertToMessage as true and inserted as
        /// false; the parameterless constructor leaves both flags false.
        /// </summary>
        public DocumentsDuplicity(int documentId, int documentDuplicityId, byte[] documentHash, string documentName, string documentContentType, string documentUrl, int documentActId)
        {
            id = documentId;
            duplicityId = documentDuplicityId;
            hash = documentHash;
            name = documentName;
            contentType = documentContentType;
            url = documentUrl;
            actId = documentActId;
            insertToMessage = true;
            inserted = false;
        }
    }
   
}
