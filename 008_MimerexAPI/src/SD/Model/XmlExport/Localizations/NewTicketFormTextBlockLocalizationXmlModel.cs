/*
 * XML export model for a new-ticket form text block's localized HTML, with a nested profile
 * mapping it both ways to vNewTicketFormTextBlockLoc.
 */
using Mimerex.API.Common.Model.Database;
using AutoMapper;

namespace Mimerex.API.SD.Model.XmlExport.Localizations
{
    public class NewTicketFormTextBlockLocalizationXmlModel : BaseLocalizationXmlModel
    {
        public string TextHtml { get; set; }

        private class AutoMapperProfile : Profile
        {
            public AutoMapperProfile()
            {
                CreateMap<NewTicketFormTextBlockLocalizationXmlModel, vNewTicketFormTextBlockLoc>()
                    .ReverseMap();
            }
        }
    }
}
