/*
 * Builds the electronic handover message to send for a given document id.
 */
using Mimerex.WebApp.Models.AM.ElectronicHandover;

namespace Mimerex.WebApp.Repository.AM.Interfaces
{
    public interface IElectronicHandoverRepository
    {
        ElectronicHandoverMessageToSendModel MessageToSend(int docId);
    }
}
