using System.Collections.Generic;
using Mimerex.API.AM.Service.Interfaces;
using Mimerex.API.Common.Model;
using Mimerex.API.Utils;
using Mimerex.API.AM.Model;

namespace Mimerex.API.AM
{
    /// <summary>
    /// Static facade over IAMDocumentService (asset documents). Every member forwards its
    /// arguments unchanged through ActionInvoker.
    /// </summary>
    public static partial class AMDocument
    {
        public static void LinkLicenses(int id, IEnumerable<int> licenseIds)
        {
            ActionInvoker<IAMDocumentService>.InvokeAction(service => service.LinkLicenses(id, licenseIds));
        }

        public static void LinkObjects(int id, IEnumerable<int> objectIds)
        {
            ActionInvoker<IAMDocumentService>.InvokeAction(service => service.LinkObjects(id, objectIds));
        }

        public static void AddFilesToDocument(int id, IEnumerable<IAttachment> files)
        {
            ActionInvoker<IAMDocumentService>.InvokeAction(service => service.AddFilesToDocument(id, files));
        }

        /// <summary>Saves the document (a new one when its Ids are empty, only the folder of several); returns its id.</summary>
        public static int CreateOrUpdate(AMDocumentsModel model)
        {
            return ActionInvoker<IAMDocumentService>.InvokeAction(service => service.CreateOrUpdate(model));
        }

    }
}
