/*
 * Declares a single attachment read by id with a nullable result.
 */
using Mimerex.RestApi.Models.Common;

namespace Mimerex.RestApi.Services.Common.Interfaces;

public interface IAttachmentService
{
    Task<Attachment?> GetById(int id);
}
