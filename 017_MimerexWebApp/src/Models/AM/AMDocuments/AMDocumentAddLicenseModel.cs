/*
 * Links licenses to an asset document: Execute converts the Licenses id string with ToIntList and
 * passes the ids with Id to AMDocument.LinkLicenses.
 */
using Mimerex.API.AM.Repository.Interfaces;
using Mimerex.API.Common.Repository.Interfaces;
using Mimerex.API.Utils;

namespace Mimerex.WebApp.Models.AM.AMDocuments
{
    public class AMDocumentAddLicenseModel
    {
        public int Id { get; set; }
        public string Licenses { get; set; }

        public AMDocumentAddLicenseModel() { }

        public AMDocumentAddLicenseModel(int id)
        {
            Id = id;
        }

        internal void Execute(IDocumentRepository documentRepository, IObjectPropertyRepository objectPropertyRepository)
        {
            // A null or empty Licenses string links nothing and makes no call.
            if (!string.IsNullOrEmpty(Licenses))
            {
                API.AM.AMDocument.LinkLicenses(Id, Licenses.ToIntList());
            }
        }
    }
}
