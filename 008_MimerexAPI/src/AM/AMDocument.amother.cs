using Mimerex.API.AM.Model;
using Mimerex.API.AM.Service.Interfaces;
using Mimerex.API.Utils;

namespace Mimerex.API.AM
{
    public static partial class AMDocument
    {
        /// <summary>Saves the document (a new one when its Ids are empty, only the folder of several); returns its id.</summary>
        public static int CreateOrUpdate(AMDocumentsModel model)
        {
            return ActionInvoker<IAMDocumentService>.InvokeAction(service => service.CreateOrUpdate(model));
        }
    }
}
