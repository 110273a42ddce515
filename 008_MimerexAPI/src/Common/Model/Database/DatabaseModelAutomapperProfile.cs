/*
 * Declares AutoMapper maps from database entities to the XML export models, and back again for the
 * maps marked ReverseMap. As a Profile subclass, it is picked up by an assembly scan such as
 * AddMaps rather than registered by hand.
 */
using AutoMapper;

//Automapper configuration file for all database models
namespace Mimerex.API.Common.Model.Database
{
    public class DatabaseModelAutomapperProfile : Profile
    {
        /// <summary>
        /// The HdSection map leaves CreateNewFollowingRequestToSection unset on the XML model
        /// instead of filling it from the entity.
        /// </summary>
        public DatabaseModelAutomapperProfile()
        {
            //HdSection
            CreateMap<tHdSection, SD.Model.XmlExport.HdSectionXmlModel>()
                .ForMember(d => d.CreateNewFollowingRequestToSection, opt => opt.Ignore());

            // The source _TicketType and destination TicketType names differ, so the member is
            // mapped explicitly; this map and the TicketState one have no ReverseMap, so they only
            // run from entity to XML.
            CreateMap<TicketType, SD.Model.XmlExport.TicketTypeXmlModel>()
                .ForMember(d => d.TicketType, c => c.MapFrom(s => s._TicketType));

            CreateMap<TicketState, SD.Model.XmlExport.TicketStateXmlModel>()
                .ForMember(d => d.TicketState, c => c.MapFrom(s => s._TicketState));

            CreateMap<tEmailTemplate, SD.Model.XmlExport.EmailTemplateXmlModel>()
                .ReverseMap();

            //Localization

            CreateMap<TicketTypeLoc, SD.Model.XmlExport.Localizations.TicketTypeLocalizationXmlModel>()
                .ReverseMap();

            CreateMap<TicketStateLoc, SD.Model.XmlExport.Localizations.TicketStateLocalizationXmlModel>()
                .ReverseMap();

            CreateMap<ColumnValueLoc, SD.Model.XmlExport.Localizations.ColumnValueLocalizationXmlModel>()
                .ReverseMap();

            CreateMap<FormScriptExtension, SD.Model.XmlExport.FormScriptExtensionXmlModel>()
                .ReverseMap();

            CreateMap<RelatedTicketRule, SD.Model.XmlExport.RelatedTicketRuleXmlModel>()
                .ReverseMap();

            CreateMap<RelatedTicketRuleColumn, SD.Model.XmlExport.RelatedTicketRuleColumnXmlModel>()
                .ReverseMap();
        }
    }
}
