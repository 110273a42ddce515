/*
 * Computer lookup, comparison and template maintenance, with AddMissingPropsToAmTemplateAndUnify
 * offered in both async and synchronous forms.
 */
using Mimerex.API.AM.Model.Detection;

namespace Mimerex.API.AM.Service.Interfaces
{
    public interface IComputerService
    {
        Task<int> GetIdAsync(AgentData agentData, CancellationToken cancellationToken);
        Task AddMissingPropsToAmTemplateAndUnifyAsync(CancellationToken cancellationToken);
        void AddMissingPropsToAmTemplateAndUnify();
        int GetIdOfAutomaticObjectTypeChangeApp();
        /// <summary>
        /// Takes an int app id, the same type that GetIdOfAutomaticObjectTypeChangeApp returns.
        /// </summary>
        void DisableAutomaticObjectTypeChangeApp(int appId);
        string GetAutomaticObjectTypeChangePropertySettings(string propertyName);
        ComputerInfo GetComputerInfoByScanInfo(ScanInfo scanInfo);
        /// <summary>
        /// Database data comes first and scan data second; both are ComputerInfo, so swapping them
        /// still compiles.
        /// </summary>
        bool CompareComputers(ComputerInfo databaseData, ComputerInfo scanData);
        bool ComputerExceededMimerexAmLicense(int computerNodeId);
    }
}
