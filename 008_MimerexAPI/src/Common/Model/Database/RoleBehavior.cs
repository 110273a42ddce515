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
            AssetAdministrator = AssetAdministrators,
            WithRight_AssetManagementAdministrator = AssetAdministrators,
            SystemAdministrator = Administrators,
            System_Admin = Administrators,
            ObjectPropertyReader = KindReaders,
            ConfigAMAdministration = 1000,
            MemberGroup = 1001,
            ObjectInventoryManagement = 1002,
            SecConnector = 1003,
            Standard = 1004,
            TenReportm = 1005,
            api_administrator = 1006
        }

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
