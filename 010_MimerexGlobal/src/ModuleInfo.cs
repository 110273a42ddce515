/*
 * Gives modules numeric identifiers and maps them to display names. The first block of the enum
 * holds numbered modules in no numeric order, and GetOfficialName names all of them except
 * JiraConnector. The block that starts at 5001 rises by one per member up to 5123 and has no
 * names, so those values reach the default. No two members share a value, so casting an int finds
 * at most one member, and GetOfficialName gives the same text for a member and for its number cast
 * to ModuleId.
 */
namespace Mimerex.Global
{
    public static partial class ModuleInfo
    {
        /// <summary>
        /// Below 5001 the values carry no order or ranges, so only equality between values is
        /// meaningful. An int cast to ModuleId that matches no member is still accepted, and
        /// GetOfficialName reports it as unknown.
        /// </summary>
        public enum ModuleId
        {
            /// <summary>
            /// AM here and Am (5013) are different members, because C# names are case-sensitive.
            /// The same holds for SD and Sd, and for SwLib and Swlib.
            /// </summary>
            AM = 1253,
            SD = 1443,
            /// <summary>
            /// SDCombined has the same official name as SD, so the returned text alone cannot tell
            /// the two apart.
            /// </summary>
            SDCombined = 428,
            OA = 3850,
            MON = 2877,
            Feedback = 2290,
            /// <summary>
            /// A check written with Swlib tests 5117, not 165, and gets no official name.
            /// </summary>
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
            /// <summary>
            /// DevOpsConnector (2194) and DevOpsConnectors (2025) are separate members, each with
            /// its own official name.
            /// </summary>
            DevOpsConnector = 2194,
            SDAdvancedWorkflow = 2890,
            InventoryAudits = 3105,
            /// <summary>
            /// AMAutopilot (777) is not Autopilot (5028), and only AMAutopilot has an official
            /// name.
            /// </summary>
            AMAutopilot = 777,
            TeamsAddin = 3980,
            EndpointManagementConnectors = 2675,
            SNMPNetworkDiscovery = 3500,
            ServiceDeskAIAssistant = 1498,
            /// <summary>
            /// GetOfficialName has no case for JiraConnector, so it returns "Unknown module". Jira
            /// (5062) is a separate value.
            /// </summary>
            JiraConnector = 2646,
            AutomaticContentTranslation = 2494,
            MicrosoftMultidomainAuthentication = 417,
            KnowledgeBaseAIAssistant = 962,
            /// <summary>
            /// KnowledgeBaseSharepoint (5066) and KbSharepoint (5063) are separate values from this
            /// one, and neither has an official name.
            /// </summary>
            KnowledgeBaseSharepointConnector = 1239,
            /// <summary>
            /// AMSoftwareAssetManagement (5019) and Sam (5093) are separate values from this one
            /// and fall to the default name.
            /// </summary>
            SoftwareAssetManagement = 1522,
            DiscoveryAgent = 1698,
            DevOpsConnectors = 2025,
            TicketingConnectors = 2263,
            MonitoringConnectors = 2497,
            IntelligenceAI = 696,
            AIAgent = 1971,
            AMMcpServer = 1965,
            SDMcpServer = 3059,
            CopilotConnector = 3986,
            RemoteAccessAndSupportConnectors = 3167,

            // Names the callers use that have no number above. Each has a number of its own, from
            // 5001 on, that matches no number above, so no check through one of them takes another
            // module's place.
            a_Asset = 5001,
            /// <summary>
            /// The values here run on without gaps from 5001, one per line in declaration order. A
            /// name added to this block should take the next number after 5123, so it clashes
            /// neither with this block nor with the numbered modules.
            /// </summary>
            a_ModuleServiceDesk = 5002,
            a_ServiceDesk = 5003,
            AA = 5004,
            ABAM = 5005,
            AccessManagement = 5006,
            ActivationAssetLifecycleM = 5007,
            ActiveDir = 5008,
            ActManagement_Core = 5009,
            AdvancedSemanticSearch = 5010,
            Agent = 5011,
            Ai = 5012,
            Am = 5013,
            am_ConfigurationManagement = 5014,
            am_Licences = 5015,
            am_Software = 5016,
            AMBasic = 5017,
            AMBasicBundle = 5018,
            AMSoftwareAssetManagement = 5019,
            AMSoftwareLicenses = 5020,
            AmsService = 5021,
            AMverify = 5022,
            /// <summary>
            /// Asset (5023) and a_Asset (5001) are distinct values, so a check written with one
            /// does not match the other.
            /// </summary>
            Asset = 5023,
            AssetAssignment = 5024,
            AssetInventory = 5025,
            AssetManagementRelations = 5026,
            assetsLicense = 5027,
            Autopilot = 5028,
            BackgroundServices = 5029,
            BaseSD = 5030,
            CAT_PREMIUMPROGRAMS = 5031,
            CAT_USHADOWIT = 5032,
            CiscoMeraki = 5033,
            CMDatabase = 5034,
            CMDBModule = 5035,
            cmMicrosoftConnectMultipleTenants = 5036,
            CmpUserModule_ADtoADSH = 5037,
            CmpUserModule_SHtoSH = 5038,
            Common_MimerexCertifiedApps = 5039,
            ContentTranslation = 5040,
            CustomFields = 5041,
            Devices = 5042,
            DevOps = 5043,
            Document = 5044,
            DWH = 5045,
            Ehf = 5046,
            eModuleId_CustomApps = 5047,
            eModuleId_CustomApps_SD = 5048,
            EntraAdapter = 5049,
            EntraCopilotConnect = 5050,
            EntraID = 5051,
            Extranet = 5052,
            FEATURE_AM_SCCM = 5053,
            FEATURE_MSTE_SERVICEDESK = 5054,
            Helpdesk = 5055,
            Helpdesk_Kit_10 = 5056,
            IntegrityMonitoring = 5057,
            Intune = 5058,
            IntuneConnector = 5059,
            ITverify = 5060,
            Jamf = 5061,
            Jira = 5062,
            KbSharepoint = 5063,
            Knowledge = 5064,
            KnowledgeBaseGlobalSearch = 5065,
            KnowledgeBaseSharepoint = 5066,
            Licenses = 5067,
            m133_RelationManagement = 5068,
            m253_AssetLicense = 5069,
            M365 = 5070,
            MicrosoftIntune = 5071,
            MimerexAssetManager = 5072,
            MimerexCertifiedApps = 5073,
            MimerexCertifiedWS = 5074,
            MimerexMservice = 5075,
            ModuleActivationStatus = 5076,
            ModuleId_SwLicences = 5077,
            MONITORING_CONNECTORS = 5078,
            MSEntraMultitenantSupport = 5079,
            MSTE_HANDOVER_PROTOCOLS = 5080,
            NotificationsViaMicrosoft = 5081,
            Omdb = 5082,
            OnDemandNetworkScan = 5083,
            Pk = 5084,
            Presence = 5085,
            RemoteAccessTools = 5086,
            REPORT_SOFTWARE_LICENSE_OPTIMIZATION = 5087,
            REPORT_SOFTWARE_LICENSE_OPTIMIZATION_SCREEN_TIME = 5088,
            REPORT_SOFTWARE_LICENSE_OPTIMIZATION_WEB = 5089,
            REPORT_SOFTWARE_UTILIZATION = 5090,
            REPORT_SOFTWARE_UTILIZATION_SETTINGS = 5091,
            RiskManagement = 5092,
            Sam = 5093,
            SamAlerts = 5094,
            Sd = 5095,
            SDBridge = 5096,
            SecureLogin = 5097,
            SecureLoginEUR = 5098,
            SelfServiceWizardDesktop = 5099,
            ServDesk_Servdesk = 5100,
            ServerAudit = 5101,
            /// <summary>
            /// ServiceDesk (5102) is not SD (1443), so a check through ServiceDesk never matches a
            /// value stored as SD.
            /// </summary>
            ServiceDesk = 5102,
            ServiceDeskAI = 5103,
            ServiceDeskAnon = 5104,
            ServiceDeskAnonAM = 5105,
            /// <summary>
            /// ServiceDeskCombined (5106) and SDCombined (428) are distinct, and only SDCombined
            /// has an official name.
            /// </summary>
            ServiceDeskCombined = 5106,
            ServiceDeskCustomApps = 5107,
            ServiceSatisfaction = 5108,
            SgLicenseCenter = 5109,
            Software_Metering = 5110,
            SoftwareLicensing = 5111,
            SoftwareManagement_SoftwareOnlyVersion = 5112,
            SoftwareMetering = 5113,
            SoftwareRecognition = 5114,
            Sph = 5115,
            Splashtop = 5116,
            Swlib = 5117,
            SWUPackagesModule = 5118,
            TicketAutoClassification = 5119,
            TicketSimilarity = 5120,
            Workflow = 5121,
            ModuleAmSignAcceptance = 5122,
            ModuleAmSignLabelAsset = 5123
        }

        /// <summary>
        /// Switches on the value, not the name, so (ModuleId)1443 gives "Service Desk" exactly as
        /// ModuleId.SD does. The result is display text, and two members share one text.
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
                // Reached by JiraConnector, by every member from 5001 on and by any unlisted
                // number. All of them get the same text, so the result cannot tell these cases
                // apart.
                default: return "Unknown module";
            }
        }
    }
}
