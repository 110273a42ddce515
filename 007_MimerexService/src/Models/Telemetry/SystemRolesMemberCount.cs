/*
 * Target row of the pivot query in UserCounterRepository.GetMembersInSystemRolesAsync. Dapper
 * fills each property from the pivot column of the same name, and those names match the VALUES
 * list in that query. Every property is nullable because the pivot emits a column only for roles
 * that have members, so a role with nobody in it stays null rather than 0. A new role needs the
 * same name in both places.
 */
namespace Mimerex.Service.Models.Telemetry;

public class SystemRolesMemberCount
{
    public int? WorkTime { get; set; }
    public int? Administrators { get; set; }
    public int? SoftwareManagers { get; set; }
    public int? TeamManagers { get; set; }
    public int? ContactsManagers { get; set; }
    public int? AssetAdministrators { get; set; }
    public int? SoftwareLicenseManagers { get; set; }
    public int? AssetReaders { get; set; }
    public int? AssetManagers { get; set; }
    public int? HwAndSwDetectionsManagers { get; set; }
    public int? Accountants { get; set; }
    public int? AssetRelationsManagers { get; set; }
    public int? AssetRelationsReaders { get; set; }
    public int? AssetSwProfilesManagers { get; set; }
    public int? KindReaders { get; set; }
    public int? KindManagers { get; set; }
    public int? InsiderPreviewTesters { get; set; }
    public int? RegisteredUsers { get; set; }
    public int? SectionAdmin { get; set; }
    public int? SettingsManager { get; set; }
    public int? CustomApplicationsManager { get; set; }
    public int? TicketRequesterAuthority { get; set; }
    public int? SqlQueryManagers { get; set; }
    public int? KnowledgeBaseRootAdministrator { get; set; }
    public int? ContactsReader { get; set; }
}
