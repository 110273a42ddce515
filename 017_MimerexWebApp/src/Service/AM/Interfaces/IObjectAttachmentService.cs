/*
 * Attaches files or a URL to an object by id and removes attachments from it by id list.
 */
using Mimerex.API.Common.Model;
using System.Collections.Generic;

namespace Mimerex.WebApp.Service.AM.Interfaces
{
    public interface IObjectAttachmentService
    {
        void AddFiles(int id, IEnumerable<IAttachment> files);
        void AddLink(int id, string url);
        void RemoveAttachment(int objectId, IEnumerable<int> attachmentIds);
    }
}
