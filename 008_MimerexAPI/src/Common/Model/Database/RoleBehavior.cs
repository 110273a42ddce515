using Dapper.Contrib.Extensions;

namespace Mimerex.API.Common.Model.Database
{
    [Table("dbo.RoleBehavior")]
    public partial class RoleBehavior
    {
        /// <summary>
        /// The role behaviours (tRole.RoleBehaviorId). 1 to 27 are the numbers the user counter
        /// query lists by name.
        /// </summary>
        public enum BehaviorId
        {
            Custom = 1,
            Default = Custom,
            WorkTime = 2,
            Administrators = 3,
            SoftwareManagers = 5,
            TeamManagers = 6,
            ContactsManagers = 7,
            AssetAdministrators = 8,
            SoftwareLicenseManagers = 9,
            AssetReaders = 10,
            AssetManagers = 11,
            HwAndSwDetectionsManagers = 12,
            Accountants = 13,
            AssetRelationsManagers = 14,
            AssetRelationsReaders = 15,
            AssetSwProfilesManagers = 16,
            KindReaders = 17,
            KindManagers = 18,
            InsiderPreviewTesters = 19,
            RegisteredUsers = 20,
            SectionAdmin = 21,
            SettingsManager = 22,
            CustomApplicationsManager = 23,
            TicketRequesterAuthority = 24,
            SqlQueryManagers = 25,
            KnowledgeBaseRootAdministrator = 26,
            ContactsReader = 27,
            ReportReaders = 28,
            // The other names the callers use for the same behaviours.
            AssetAdministrator = AssetAdministrators,
            WithRight_AssetManagementAdministrator = AssetAdministrators,
            SystemAdministrator = Administrators,
            System_Admin = Administrators,
            ObjectPropertyReader = KindReaders,
            Admin = Administrators,
            Administrator = Administrators,
            RoleAdminSys = Administrators,
            CanHave_System_Admin = Administrators,
            api_administrator = Administrators,
            AMAdmin = AssetAdministrators,
            AdministrateAssetManagement = AssetAdministrators,
            CanHave_Administrator_L2 = AssetAdministrators,
            ConfigAMAdministration = AssetAdministrators,
            AmAssetCheck = AssetAdministrators,
            AmAdvancedAssetCheck = AssetAdministrators,
            EditCompaniesAndLocations = AssetAdministrators,
            ITAdmin = AssetAdministrators,
            AssetManager = AssetManagers,
            ManageAssetCapacity = AssetManagers,
            rbIdentityAssetManager = AssetManagers,
            ObjectInventoryManagement = AssetManagers,
            AmAssetAssignment = AssetManagers,
            ReadAssetManagement = AssetReaders,
            Accountant = Accountants,
            ScanEngine = HwAndSwDetectionsManagers,
            AdministrateHwSwScanner = HwAndSwDetectionsManagers,
            ApproverSourceEmployee = HwAndSwDetectionsManagers,
            AdministrateSoftwareLicenses = SoftwareLicenseManagers,
            EditSWProfiles = AssetSwProfilesManagers,
            AssetTypeManager = KindManagers,
            ApplicationSettings = KindManagers,
            ManageAssetRelations = AssetRelationsManagers,
            ReadAssetRelations = AssetRelationsReaders,
            RelationManagementView = AssetRelationsReaders,
            EditContacts = ContactsManagers,
            ManageSectionTeam = TeamManagers,
            AttendanceEntryClient = WorkTime,
            AMAdministrator = AssetAdministrators,
            AMSuperAdministrator = AssetSwProfilesManagers,
            CMAdministrator = AssetRelationsManagers,
            ManagementConfiguration = AssetManagers,
            ManagementLink = AssetAdministrators,
            Attendance = WorkTime,
            AdministrateAM = SectionAdmin,
            SectionRoles = SectionAdmin,
            WebAppConfiguration = SettingsManager,
            MIMEREX_InsiderPreview = InsiderPreviewTesters,
            TicketInsider = InsiderPreviewTesters,
            ITSupport = SqlQueryManagers,
            TenReportm = ReportReaders,
            RoleElectronicServices = RegisteredUsers,
            Standard = Custom,
            MemberGroup = Custom,
            /// <summary>
            /// The everyone group's behaviour: not among the numbers the user counter lists, so its
            /// number is a guess that collides with none.
            /// </summary>
            Everyone = 1001,
            /// <summary>The connectors group (019's Outlook add-in); no numbered behaviour names it.</summary>
            SecConnector = 1003
        }

        /// <summary>
        /// The same behaviours under the name 017's role and person models read them by.
        /// </summary>
        public enum RoleBehaviorId
        {
            Common = BehaviorId.Custom,
            Administrators = BehaviorId.Administrators,
            AssetManagementAdministrators = BehaviorId.AssetAdministrators,
            RegisteredUsers = BehaviorId.RegisteredUsers,
            Everyone = BehaviorId.Everyone
        }

        /// <summary>The behaviour of who may file requests for others (019's support agents).</summary>
        public const int AgentBase = (int)BehaviorId.TicketRequesterAuthority;

        /// <summary>The behaviour that reads the objects linked to requests.</summary>
        public const int RequestsAndObjectLinking = (int)BehaviorId.AssetReaders;

        public virtual int id { get; set; }

        public virtual string Name { get; set; }

        /// <summary>
        /// Readers and managers of property kinds (KindReaders, KindManagers).
        /// </summary>
        public enum EnumId
        {
            VisualBasic_Readers = 17,
            VisualBasic_Managers = 18
        }
    }
}
