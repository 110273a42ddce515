/*
 * XML export model for a new-ticket form section's localized name, with a nested profile mapping
 * it both ways to vNewTicketFormSectionLoc.
 */
using Mimerex.API.Common.Model.Database;
using AutoMapper;

namespace Mimerex.API.SD.Model.XmlExport.Localizations
{
    public class NewTicketFormSectionLocalizationXmlModel : BaseLocalizationXmlModel
    {
        public string Name { get; set; }

        private class AutoMapperProfile : Profile
        {
            public AutoMapperProfile()
            {
                CreateMap<NewTicketFormSectionLocalizationXmlModel, vNewTicketFormSectionLoc>()
                    .ReverseMap();
            }
        }
    }
}
