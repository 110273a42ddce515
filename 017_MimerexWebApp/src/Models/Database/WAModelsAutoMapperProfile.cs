/*
 * Registers a one-way map from an SCCM connection to its settings model, and two-way maps between
 * document folders, folder rights and their edit view models.
 */
namespace Mimerex.WebApp.Models.Database
{
    using AutoMapper;
    using ViewModels.Admin;

    public class WAModelsAutoMapperProfile : Profile
    {
        public WAModelsAutoMapperProfile()
        {
            CreateMap<SccmConnection, Models.Admin.SettingsAM.SccmConnectionModel>();

            CreateMap<DocumentFolder, EditDocumentFolderViewModel>().ReverseMap();
            CreateMap<DocumentFolderRight, EditDocumentFolderRightViewModel>().ReverseMap();
        }
    }
}
