/*
 * Defines the AutoMapper rules that convert between the database entities, the REST API models and
 * the asset management detection models. The only work is done in the profile's constructor, which
 * registers every map once. Callers then use these maps through an AutoMapper mapper. Most maps
 * pair differently named members explicitly with ForMember; any destination member not listed is
 * filled by AutoMapper's name matching. Some maps also call ReverseMap so that conversion works in
 * both directions.
 */
using AutoMapper;
using Mimerex.API.Common.Model.Database;
using Mimerex.RestApi.Models.Common;
using Mimerex.RestApi.Models.SD;
using DetectionModel = Mimerex.API.AM.Model.Detection;
using AM = Mimerex.RestApi.Models.AM;


namespace Mimerex.RestApi.Config
{
    /// <summary>
    /// AutoMapper finds the maps through this Profile subclass; it holds no state of its own beyond
    /// the maps registered in its constructor.
    /// </summary>
    public class RestApiProfile : Profile
    {
        /// <summary>
        /// Each CreateMap call adds one source-to-destination rule. The order of the calls does not
        /// matter, because AutoMapper resolves nested and member-type maps when the configuration
        /// is built.
        /// </summary>
        public RestApiProfile()
        {
            // Only covers the twelve contact and organization fields of a person; the same twelve
            // pairings are repeated in the tPerson to User map below, so renaming a column means
            // editing both. ReverseMap also lets a UserBase be mapped back to a tPerson, and
            // AutoMapper inverts these simple property MapFrom pairings for that direction.
            CreateMap<tPerson, UserBase>()
                .ForMember(dest => dest.Id, opt => opt.MapFrom(src => src.iPersonId))
                .ForMember(dest => dest.Name, opt => opt.MapFrom(src => src.sPerson))
                .ForMember(dest => dest.Email, opt => opt.MapFrom(src => src.sPersonEmail))
                .ForMember(dest => dest.Email2, opt => opt.MapFrom(src => src.Email2))
                .ForMember(dest => dest.Phone, opt => opt.MapFrom(src => src.sPersonPhone))
                .ForMember(dest => dest.Phone2, opt => opt.MapFrom(src => src.Phone2))
                .ForMember(dest => dest.MobilePhone, opt => opt.MapFrom(src => src.sPersonMobile))
                .ForMember(dest => dest.Department, opt => opt.MapFrom(src => src.sPersonDepartment))
                .ForMember(dest => dest.Office, opt => opt.MapFrom(src => src.sPersonOffice))
                .ForMember(dest => dest.WorkPosition, opt => opt.MapFrom(src => src.sPersonWorkPosition))
                .ForMember(dest => dest.OtherContacts, opt => opt.MapFrom(src => src.mPersonContact))
                .ForMember(dest => dest.OrganizationId, opt => opt.MapFrom(src => src.liAccountId))
                .ReverseMap();

            // Used wherever a DateTimeOffset source member meets a DateTime destination member in
            // any map. The offset is dropped by converting to UTC, so 10:00 at +02:00 becomes
            // 08:00 with Kind set to Utc.
            CreateMap<DateTimeOffset, DateTime>().ConstructUsing(x => x.UtcDateTime);

            // Goes one way only. Value and ValueShort take the localized texts from the view
            // rather than any raw column value.
            CreateMap<vColumnValueLoc, ColumnValue>()
                .ForMember(dest => dest.Id, opt => opt.MapFrom(src => src.iColumnValueId))
                .ForMember(dest => dest.Value, opt => opt.MapFrom(src => src.LocalizedColumnValue))
                .ForMember(dest => dest.ValueShort, opt => opt.MapFrom(src => src.LocalizedColumnValueShort));


            // Renames the role columns to the group's property names, including the directory
            // identifiers and dates. ReverseMap allows a Group to be written back onto a tRole
            // using the same pairings.
            CreateMap<tRole, Group>()
                .ForMember(dest => dest.Id, opt => opt.MapFrom(src => src.iRoleId))
                .ForMember(dest => dest.AadObjectId, opt => opt.MapFrom(src => src.AzureAdObjectId))
                .ForMember(dest => dest.LastImportFromADDate, opt => opt.MapFrom(src => src.LastImport))
                .ForMember(dest => dest.CreatedInADDate, opt => opt.MapFrom(src => src.AdCreated))
                .ForMember(dest => dest.ADGuid, opt => opt.MapFrom(src => src.sRoleAdGuid))
                .ForMember(dest => dest.ADPath, opt => opt.MapFrom(src => src.AdPath))
                .ForMember(dest => dest.CreatedDate, opt => opt.MapFrom(src => src.dRoleCreated))
                .ForMember(dest => dest.Description, opt => opt.MapFrom(src => src.sDesc))
                .ForMember(dest => dest.Name, opt => opt.MapFrom(src => src.sRole))
                .ForMember(dest => dest.IsADDistributionGroup, opt => opt.MapFrom(src => src.AdDistributionGroup))
                .ReverseMap();

            // Extends the UserBase member list with login, directory, status flag, locale and
            // out-of-office fields. The flag columns map straight to the Is properties, with no
            // conversion in between. ReverseMap makes the mapping two-way, so a change here also
            // changes how an incoming User fills a tPerson.
            CreateMap<tPerson, User>()
                .ForMember(dest => dest.Id, opt => opt.MapFrom(src => src.iPersonId))
                .ForMember(dest => dest.Name, opt => opt.MapFrom(src => src.sPerson))
                .ForMember(dest => dest.Email, opt => opt.MapFrom(src => src.sPersonEmail))
                .ForMember(dest => dest.Email2, opt => opt.MapFrom(src => src.Email2))
                .ForMember(dest => dest.Phone, opt => opt.MapFrom(src => src.sPersonPhone))
                .ForMember(dest => dest.Phone2, opt => opt.MapFrom(src => src.Phone2))
                .ForMember(dest => dest.MobilePhone, opt => opt.MapFrom(src => src.sPersonMobile))
                .ForMember(dest => dest.Department, opt => opt.MapFrom(src => src.sPersonDepartment))
                .ForMember(dest => dest.Office, opt => opt.MapFrom(src => src.sPersonOffice))
                .ForMember(dest => dest.WorkPosition, opt => opt.MapFrom(src => src.sPersonWorkPosition))
                .ForMember(dest => dest.OtherContacts, opt => opt.MapFrom(src => src.mPersonContact))
                .ForMember(dest => dest.OrganizationId, opt => opt.MapFrom(src => src.liAccountId))
                .ForMember(dest => dest.SAMAccountName, opt => opt.MapFrom(src => src.SamAccountName))
                .ForMember(dest => dest.Login, opt => opt.MapFrom(src => src.sPersonLogin))
                .ForMember(dest => dest.CreatedDate, opt => opt.MapFrom(src => src.dPersonCreated))
                .ForMember(dest => dest.IsSystem, opt => opt.MapFrom(src => src.bPersonSystem))
                .ForMember(dest => dest.IsHidden, opt => opt.MapFrom(src => src.bHidden))
                .ForMember(dest => dest.IsShared, opt => opt.MapFrom(src => src.bPersonShared))
                .ForMember(dest => dest.IsDisabled, opt => opt.MapFrom(src => src.bPersonAccountDisabled))
                .ForMember(dest => dest.IsGuest, opt => opt.MapFrom(src => src.bPersonGuest))
                .ForMember(dest => dest.IsApp, opt => opt.MapFrom(src => src.App))
                .ForMember(dest => dest.RemovedDate, opt => opt.MapFrom(src => src.dPersonRemoved))
                .ForMember(dest => dest.PersonalNumber, opt => opt.MapFrom(src => src.sPersonPersonalNumber))
                .ForMember(dest => dest.LocaleId, opt => opt.MapFrom(src => src.iPersonLocaleId))
                .ForMember(dest => dest.Timezone, opt => opt.MapFrom(src => src.TimeZone))
                .ForMember(dest => dest.FirstName, opt => opt.MapFrom(src => src.sFirstName))
                .ForMember(dest => dest.LastName, opt => opt.MapFrom(src => src.sLastName))
                .ForMember(dest => dest.AdGuid, opt => opt.MapFrom(src => src.sPersonAdGuid))
                .ForMember(dest => dest.SID, opt => opt.MapFrom(src => src.sPersonSID))
                .ForMember(dest => dest.AdPath, opt => opt.MapFrom(src => src.sPersonAdPath))
                .ForMember(dest => dest.AzureAdObjectId, opt => opt.MapFrom(src => src.AzureAdObjectId))
                .ForMember(dest => dest.OutOfOfficeFrom, opt => opt.MapFrom(src => src.OutOfOfficeSince))
                .ForMember(dest => dest.OutOfOfficeTo, opt => opt.MapFrom(src => src.OutOfOfficeUntil))
                .ReverseMap();

            // Has no ForMember calls, so the member names of UserBase and TicketRequester must
            // match for values to carry across, in both directions.
            CreateMap<UserBase, TicketRequester>().ReverseMap();

            // Unlike the maps above, this one runs from the API model to the database entity and
            // has no reverse map. CompanyId and VatId become the account's identification and tax
            // numbers, and Website becomes Web.
            CreateMap<Organization, tAccount>()
                .ForMember(dest => dest.sAccount, opt => opt.MapFrom(src => src.Name))
                .ForMember(dest => dest.IdentificationNumber, opt => opt.MapFrom(src => src.CompanyId))
                .ForMember(dest => dest.TaxIdentificationNumber, opt => opt.MapFrom(src => src.VatId))
                .ForMember(dest => dest.Phone, opt => opt.MapFrom(src => src.Phone))
                .ForMember(dest => dest.Phone2, opt => opt.MapFrom(src => src.Phone2))
                .ForMember(dest => dest.Email, opt => opt.MapFrom(src => src.Email))
                .ForMember(dest => dest.Email2, opt => opt.MapFrom(src => src.Email2))
                .ForMember(dest => dest.Fax, opt => opt.MapFrom(src => src.Fax))
                .ForMember(dest => dest.Web, opt => opt.MapFrom(src => src.Website));

            // Models to AssetManagement API models mapping
            CreateMap<AM.AgentData, DetectionModel.AgentData>()
                .ForMember(dest => dest.MimerexAgentDeviceId, opt => opt.MapFrom(src => src.MimerexAgentDeviceId))
                .ForMember(dest => dest.Hostname, opt => opt.MapFrom(src => src.Hostname))
                .ForMember(dest => dest.BiosSerialNumber, opt => opt.MapFrom(src => src.BiosSerialNumber))
                .ForMember(dest => dest.MacAddresses, opt => opt.MapFrom(src => src.MacAddresses))
                .ForMember(dest => dest.Model, opt => opt.MapFrom(src => src.Model))
                .ForMember(dest => dest.ChassisTypeId, opt => opt.MapFrom(src => src.ChassisTypeId));
        }
    }
}
