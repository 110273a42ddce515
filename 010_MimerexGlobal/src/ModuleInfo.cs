namespace Mimerex.Global
{
    public static class ModuleInfo
    {
        /// <summary>
        /// The numeric values are fixed identifiers, so they must not be renumbered; stored or
        /// licensed data may refer to them.
        /// </summary>
        public enum ModuleId
        {
            AM = 1253,
            SD = 1443,
            /// <summary>
            /// SDCombined and SD map to the same official name, so a name cannot be mapped back to
            /// a single id.
            /// </summary>
            SDCombined = 428,
            OA = 3850,
            MON = 2877,
            Feedback = 2290,
            SwLib = 165,
            UsageMonitoring = 2604,
            Attendance = 943,
            SAMAssistant = 2862,
            CallCentre = 1715,
            ConfigurationManagement = 1533,
            Dashboard = 2714,
            EmployeeManager = 3614,
            ISOReporting = 3116,
            MobileInventory = 3341,
            WebBasedAssignedAssetCheck = 3071,
            SCCMConnector = 586,
            RequestForms = 2670,
            AccountCreator = 3061,
            ElectronicHandoverForms = 2748,
            SDCustomApps = 3860,
            SDEnterpriseApi = 3133,
            AMCustomApps = 3348,
            AMEnterpriseApi = 1512,
            DevOpsConnector = 2194,
            SDAdvancedWorkflow = 2890,
            InventoryAudits = 3105,
            AMAutopilot = 777,
            TeamsAddin = 3980,
            EndpointManagementConnectors = 2675,
            SNMPNetworkDiscovery = 3500,
            ServiceDeskAIAssistant = 1498,
            JiraConnector = 2646,
            AutomaticContentTranslation = 2494,
            MicrosoftMultidomainAuthentication = 417,
            KnowledgeBaseAIAssistant = 962,
            KnowledgeBaseSharepointConnector = 1239,
            SoftwareAssetManagement = 1522,
            DiscoveryAgent = 1698,
            /// <summary>
            /// DevOpsConnectors is a different id from DevOpsConnector and has its own display
            /// name.
            /// </summary>
            DevOpsConnectors = 2025,
            TicketingConnectors = 2263,
            MonitoringConnectors = 2497,
            IntelligenceAI = 696,
            AIAgent = 1971,
            AMMcpServer = 1965,
            SDMcpServer = 3059,
            CopilotConnector = 3986,
            RemoteAccessAndSupportConnectors = 3167
        }

        /// <summary>
        /// Every enum member has a case; a value with no case, such as an integer cast to ModuleId,
        /// yields "Unknown module" rather than an exception.
        /// </summary>
        public static string GetOfficialName(ModuleId moduleId)
        {
            switch (moduleId)
            {
                case ModuleId.AM: return "Asset Management";
                case ModuleId.SD: return "Service Desk";
                case ModuleId.SDCombined: return "Service Desk";
                case ModuleId.Attendance: return "Attendance";
                case ModuleId.OA: return "MIMEREX for Outlook";
                case ModuleId.CallCentre: return "Call Centre Connector";
                case ModuleId.Feedback: return "Satisfaction Feedback";
                case ModuleId.EmployeeManager: return "Employee Management";
                case ModuleId.ISOReporting: return "ISO 20000 Reporting";
                case ModuleId.Dashboard: return "Dashboard";
                case ModuleId.SDCustomApps: return "Service Desk Custom Apps";
                case ModuleId.SDEnterpriseApi: return "Service Desk Enterprise API";
                case ModuleId.DevOpsConnector: return "Azure DevOps Connector";
                case ModuleId.SDAdvancedWorkflow: return "Advanced Workflows";
                case ModuleId.TeamsAddin: return "MIMEREX for Teams";
                case ModuleId.SwLib: return "Software Products Library";
                case ModuleId.MON: return "User Activity Monitoring";
                case ModuleId.UsageMonitoring: return "HW/SW Usage Monitoring";
                case ModuleId.SAMAssistant: return "SAM Assistant";
                case ModuleId.MobileInventory: return "Mobile Inventory";
                case ModuleId.SCCMConnector: return "MS SCCM Connector";
                case ModuleId.WebBasedAssignedAssetCheck: return "Web-based Assigned Asset Check";
                case ModuleId.AMCustomApps: return "Asset Management Custom Apps";
                case ModuleId.AMEnterpriseApi: return "Asset Management Enterprise API";
                case ModuleId.ConfigurationManagement: return "Configuration Management";
                case ModuleId.RequestForms: return "Standard HW/SW Request Forms";
                case ModuleId.AccountCreator: return "AD Account Creator";
                case ModuleId.ElectronicHandoverForms: return "Electronic Handover Forms";
                case ModuleId.InventoryAudits: return "Inventory Audits";
                case ModuleId.AMAutopilot: return "Asset Management Autopilot";
                case ModuleId.EndpointManagementConnectors: return "Endpoint Management Connectors";
                case ModuleId.SNMPNetworkDiscovery: return "SNMP Network Discovery";
                case ModuleId.ServiceDeskAIAssistant: return "Service Desk AI Assistant";
                case ModuleId.AutomaticContentTranslation: return "Automatic Content Translation";
                case ModuleId.MicrosoftMultidomainAuthentication: return "Microsoft Multidomain Authentication";
                case ModuleId.KnowledgeBaseAIAssistant: return "Knowledge Base AI Assistant";
                case ModuleId.KnowledgeBaseSharepointConnector: return "Knowledge Base SharePoint Connector";
                case ModuleId.SoftwareAssetManagement: return "Software Asset Management";
                case ModuleId.DiscoveryAgent: return "Discovery Agent";
                case ModuleId.DevOpsConnectors: return "DevOps Connectors";
                case ModuleId.TicketingConnectors: return "Ticketing Connectors";
                case ModuleId.MonitoringConnectors: return "Monitoring Connectors";
                case ModuleId.IntelligenceAI: return "Intelligence (AI)";
                case ModuleId.AIAgent: return "User Success AI Agent";
                case ModuleId.AMMcpServer: return "MIMEREX Asset Management MCP Server";
                case ModuleId.SDMcpServer: return "MIMEREX Service Desk MCP Server";
                case ModuleId.CopilotConnector: return "MIMEREX MS Copilot Connector";
                case ModuleId.RemoteAccessAndSupportConnectors: return "Remote Access and Support Connectors";
                // Add a case here whenever a member is added to ModuleId, or that module shows as
                // unknown.
                default: return "Unknown module";
            }
        }
    }
}
