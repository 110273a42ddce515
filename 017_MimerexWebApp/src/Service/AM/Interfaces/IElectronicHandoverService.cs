/*
 * Sends a message built from a PDF generation model and reports the outcome as a bool.
 */
using Mimerex.API.AM.Model.Print;

namespace Mimerex.WebApp.Service.AM.Interfaces
{
    public interface IElectronicHandoverService
    {
        bool SendMessage(GeneratePdfModel model);
    }
}
