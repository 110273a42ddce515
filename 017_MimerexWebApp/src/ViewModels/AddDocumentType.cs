/*
 * Two targets for adding a document; Object is 0 and so the default.
 */
namespace Mimerex.WebApp.ViewModels;

public enum AddDocumentType
{
    Object,
    License
}
