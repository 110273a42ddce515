/*
 * Registers AutoMapper maps from API database entities to the web app's admin models and view
 * models, plus one map in the other direction, from the SLA edit model to the database SLA entity.
 * Most maps match members by name; only the link-type map sets a member itself.
 */
using Mimerex.API.Common.Model.Database;
using Mimerex.WebApp.Resources;
using AutoMapper;
using AppModel = Mimerex.WebApp.Models.Admin.Applications.AppModel;
using AppEdit = Mimerex.WebApp.ViewModels.Admin.Applications.EditAppViewModel;
using LinkEdit = Mimerex.WebApp.ViewModels.Admin.EditLinkTypeViewModel;
using ScriptEdit = Mimerex.WebApp.ViewModels.Admin.EditScriptViewModel;
using SlaEdit = Mimerex.WebApp.Models.Slas.SlaEditModel;
using ApiPerson = Mimerex.API.Common.Model.Database.tPerson;
using RequestParticipants = Mimerex.WebApp.Models.SD.RequestParticipants;

namespace Mimerex.WebApp.Models
{
    public class ApiModelsAutoMapperProfile : Profile
    {
        public ApiModelsAutoMapperProfile()
        {
            CreateMap<App, AppModel>();
            CreateMap<App, AppEdit>();
            CreateMap<Script, ScriptEdit>();
            CreateMap<ApiPerson, RequestParticipants.RequestParticipantsCollectionViewModel>();
            // Multiplicity is a localized label, not a flag: when OneToMany is true it gets the
            // OneToMany text, otherwise the ManyToMany text.
            CreateMap<NodeRelationType, LinkEdit>()
                .ForMember(dest => dest.Multiplicity, m => m.MapFrom(src => src.OneToMany ? Localization.OneToMany : Localization.ManyToMany));
            CreateMap<SlaEdit, tSla>();
        }
    }
}
