using Dapper.Contrib.Extensions;
using System.CodeDom.Compiler;

namespace Mimerex.API.Common.Model.Database;

[Table("dbo.MimerexModule")]
[GeneratedCode("ModelGenerator", "")]
public partial class MimerexModule
{
    [ExplicitKey]
    public virtual int Id { get; set; }

    public virtual string Name { get; set; }
}

public partial class MimerexModule
{
    public enum ModuleId
    {
        AM = 1,
        SD = 2,
        SDCombined = 3,
        OA = 4,
        MON = 5,
        Feedback = 6,
        SwLib = 7,
        UsageMonitoring = 8,
        Attendance = 9,
        SAMAssistant = 10,
        CallCentre = 11,
        ConfigurationManagement = 12,
        Dashboard = 13,
        EmployeeManager = 14,
        ISOReporting = 15,
        MobileInventory = 16,
        WebBasedAssignedAssetCheck = 17,
        SCCMConnector = 18,
        RequestForms = 19,
        AccountCreator = 20,
        ElectronicHandoverForms = 21,
        SDCustomApps = 22,
        SDEnterpriseApi = 23,
        AMCustomApps = 24,
        AMEnterpriseApi = 25,
        DevOpsConnector = 26,
        SDAdvancedWorkflow = 27,
        InventoryAudits = 28,
        AMAutopilot = 29,
        TeamsAddin = 30,
        EndpointManagementConnectors = 31,
        SNMPNetworkDiscovery = 32,
        ServiceDeskAIAssistant = 33,
        JiraConnector = 34,
        AutomaticContentTranslation = 35,
        MicrosoftMultidomainAuthentication = 36,
        KnowledgeBaseAIAssistant = 37,
        KnowledgeBaseSharepointConnector = 38,
        SoftwareAssetManagement = 39,
        DiscoveryAgent = 40,
        DevOpsConnectors = 41,
        TicketingConnectors = 42,
        MonitoringConnectors = 43,
        IntelligenceAI = 44,
        AIAgent = 45,
        AMMcpServer = 46,
        SDMcpServer = 47,
        CopilotConnector = 48
    }
}
