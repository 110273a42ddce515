/*
 * Document operations where CreateOrUpdate returns an int. Each link and attachment member takes
 * an int id first, followed by a sequence of license ids, object ids or files.
 */
using Mimerex.API.AM.Model;
using Mimerex.API.Common.Model;
using Mimerex.API.Common.Model.Database;

namespace Mimerex.API.AM.Service.Interfaces
{
    public interface IAMDocumentService
    {
        int CreateOrUpdate(AMDocumentsModel model);
        void LinkLicenses(int id, IEnumerable<int> licenseIds);
        void LinkObjects(int id, IEnumerable<int> objectIds);
        void AddFilesToDocument(int id, IEnumerable<IAttachment> files);
        /// <summary>
        /// Takes no person argument, so the current person must come from the implementation's own
        /// context.
        /// </summary>
        IEnumerable<DocumentFolder> GetDocumentFoldersForCurrentPerson();

    }
}
