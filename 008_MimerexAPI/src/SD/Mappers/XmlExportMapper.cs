/*
 * Converts between the service-desk database entities and the XML models used to export and import
 * a configuration, in both directions. Every method is a partial declaration; because the class
 * carries [Mapper], the Mapperly source generator writes the bodies at build time, and the
 * attributes only steer that generation. Members with matching names are copied automatically,
 * MapProperty pairs link members whose names differ, and the ignore attributes leave chosen
 * members out of one direction. Each collection method maps its elements through the single-item
 * method of the same element type. The class holds no state, so its mappers can be called in any
 * order.
 */
using System.Collections.Generic;
using Mimerex.API.Common.Model;
using Mimerex.API.Common.Model.Database;
using Mimerex.API.SD.Model;
using Mimerex.API.SD.Model.XmlExport;
using ColumnValue = Mimerex.API.SD.Model.XmlExport.ColumnValue;
using Mimerex.API.SD.Model.XmlExport.Localizations;
using Riok.Mapperly.Abstractions;

namespace Mimerex.API.SD.Mappers
{
    using TicketState = Mimerex.API.Common.Model.Database.TicketState;
    [Mapper]
    internal static partial class XmlExportMapper
    {
        /// <summary>
        /// Renames the entity's _TicketType member to TicketType in the XML model, and copies every
        /// other member whose name matches on both sides. ToTicketType further down holds the
        /// reverse pairing, so a rename here must be repeated there.
        /// </summary>
        [MapProperty(nameof(TicketType._TicketType), nameof(TicketTypeXmlModel.TicketType))]
        public static partial TicketTypeXmlModel ToTicketTypeXmlModel(this TicketType source);
        /// <summary>
        /// The alias declared inside the namespace fixes TicketState to the Database type. Its
        /// _TicketState member is renamed to TicketState, mirroring ToTicketState further down.
        /// </summary>
        [MapProperty(nameof(TicketState._TicketState), nameof(TicketStateXmlModel.TicketState))]
        public static partial TicketStateXmlModel ToTicketStateXmlModel(this TicketState source);
        /// <summary>
        /// Has no attributes, so the document is copied purely by matching member names.
        /// ToTDocument is the reverse direction.
        /// </summary>
        public static partial DocumentXmlModel ToDocumentXmlModel(this tDocument source);
        /// <summary>
        /// Single-item mapper for ticket type localizations, copied by name. The collection
        /// overload below relies on it for each element.
        /// </summary>
        public static partial TicketTypeLocalizationXmlModel ToTicketTypeLocalizationXmlModel(this TicketTypeLoc source);
        /// <summary>
        /// Maps each TicketTypeLoc through ToTicketTypeLocalizationXmlModel, giving one output item
        /// per input item in the same order.
        /// </summary>
        public static partial IEnumerable<TicketTypeLocalizationXmlModel> ToTicketTypeLocalizationXmlModels(this IEnumerable<TicketTypeLoc> source);

        /// <summary>
        /// Ticket state localizations are copied by name. The collection overload below maps each
        /// element through this method.
        /// </summary>
        public static partial TicketStateLocalizationXmlModel ToTicketStateLocalizationXmlModel(this TicketStateLoc source);
        /// <summary>
        /// Element-by-element counterpart of ToTicketStateLocalizationXmlModel.
        /// </summary>
        public static partial IEnumerable<TicketStateLocalizationXmlModel> ToTicketStateLocalizationXmlModels(this IEnumerable<TicketStateLoc> source);
        /// <summary>
        /// Export side of related-ticket rules. Unlike ToRelatedTicketRule, it ignores no member,
        /// so SourceTicketTemplateId is carried if the XML model has a member of that name.
        /// </summary>
        public static partial RelatedTicketRuleXmlModel ToRelatedTicketRuleXmlModel(this RelatedTicketRule source);

        /// <summary>
        /// Column definitions are copied by name. Members of the XmlExport ColumnValue type can be
        /// converted through the private ToColumnValueXmlModel below, because Mapperly reuses
        /// declared mappers for nested types.
        /// </summary>
        public static partial ColumnXmlModel ToColumnXmlModel(this ColumnModel source);
        /// <summary>
        /// ColumnValue here is the XmlExport type chosen by the using alias at the top of the file.
        /// The method is private, so only this class's generated code can reach it, and it pairs
        /// Value with Value explicitly.
        /// </summary>
        [MapProperty(nameof(ColumnValue.Value), nameof(ColumnValueXmlModel.Value))]
        private static partial ColumnValueXmlModel ToColumnValueXmlModel(this ColumnValue source);

        /// <summary>
        /// Column localizations map by name only. The overload below applies this method to each
        /// element of a sequence.
        /// </summary>
        public static partial ColumnLocalizationXmlModel ToColumnLocalizationXmlModel(this ColumnLocalizationModel source);

        /// <summary>
        /// One ColumnLocalizationXmlModel per input element, in input order.
        /// </summary>
        public static partial IEnumerable<ColumnLocalizationXmlModel> ToColumnLocalizationXmlModels(this IEnumerable<ColumnLocalizationModel> source);

        /// <summary>
        /// Column value localizations are copied by member name, and the collection overload below
        /// reuses this method.
        /// </summary>
        public static partial ColumnValueLocalizationXmlModel ToColumnValueLocalizationXmlModel(this ColumnValueLoc source);

        /// <summary>
        /// Element-by-element counterpart of ToColumnValueLocalizationXmlModel.
        /// </summary>
        public static partial IEnumerable<ColumnValueLocalizationXmlModel> ToColumnValueLocalizationXmlModels(this IEnumerable<ColumnValueLoc> source);
        /// <summary>
        /// Ticket type columns have mappers in both directions: this export one and
        /// ToTicketTypeColumn at the end of the class, both by name only.
        /// </summary>
        public static partial TicketTypeColumnXmlModel ToTicketTypeColumnXmlModel(this TicketTypeColumn source);

        /// <summary>
        /// Maps each TicketTypeColumn through ToTicketTypeColumnXmlModel.
        /// </summary>
        public static partial IEnumerable<TicketTypeColumnXmlModel> ToTicketTypeColumnXmlModels(this IEnumerable<TicketTypeColumn> source);

        public static partial tDocument ToTDocument(this DocumentXmlModel source);

        /// <summary>
        /// New-ticket form columns, sections and text blocks are read back from XML here. Their
        /// export methods and collection overloads are declared further down.
        /// </summary>
        public static partial NewTicketFormColumn ToNewTicketFormColumn(this NewTicketFormColumnXmlModel source);
        /// <summary>
        /// Rebuilds a form section from its XML model by matching member names.
        /// </summary>
        public static partial NewTicketFormSection ToNewTicketFormSection(this NewTicketFormSectionXmlModel source);
        /// <summary>
        /// Rebuilds a form text block from its XML model by matching member names.
        /// </summary>
        public static partial NewTicketFormTextBlock ToNewTicketFormTextBlock(this NewTicketFormTextBlockXmlModel source);

        /// <summary>
        /// Email templates map both ways by member name alone. Their localizations go through
        /// ToEmailTemplateLocalizationXmlModel, which renames members.
        /// </summary>
        public static partial tEmailTemplate ToTEmailTemplate(this EmailTemplateXmlModel source);
        /// <summary>
        /// Export counterpart of ToTEmailTemplate.
        /// </summary>
        public static partial EmailTemplateXmlModel ToEmailTemplateXmlModel(this tEmailTemplate source);


        /// <summary>
        /// Imports notification flags by giving each XML member its prefixed entity name. The last
        /// pair differs: it targets bNotifySolverOnHdTicketReturnedToOperators, which lacks the
        /// bHdSectionPerson prefix. A flag added to the XML model needs a pair here and a mirrored
        /// pair in ToNotificationSettingsXmlModel, because the names differ and the generator
        /// cannot match them on its own.
        /// </summary>
        [MapProperty(nameof(NotificationSettingsXmlModel.NotifySolverOnHdTicketCreated), nameof(tHdSectionPerson.bHdSectionPersonNotifySolverOnHdTicketCreated))]
        [MapProperty(nameof(NotificationSettingsXmlModel.NotifySolverOnHdTicketPassed), nameof(tHdSectionPerson.bHdSectionPersonNotifySolverOnHdTicketPassed))]
        [MapProperty(nameof(NotificationSettingsXmlModel.NotifySolverOnHdTicketHdSectionChanged), nameof(tHdSectionPerson.bHdSectionPersonNotifySolverOnHdTicketHdSectionChanged))]
        [MapProperty(nameof(NotificationSettingsXmlModel.NotifySolverOnHdTicketOpen), nameof(tHdSectionPerson.bHdSectionPersonNotifySolverOnHdTicketOpen))]
        [MapProperty(nameof(NotificationSettingsXmlModel.NotifySolverOnNewMessageReceived), nameof(tHdSectionPerson.bHdSectionPersonNotifySolverOnNewMessageReceived))]
        [MapProperty(nameof(NotificationSettingsXmlModel.NotifyUserOnHdTicketCreated), nameof(tHdSectionPerson.bHdSectionPersonNotifyUserOnHdTicketCreated))]
        [MapProperty(nameof(NotificationSettingsXmlModel.NotifyUserOnHdTicketDeadlineChanged), nameof(tHdSectionPerson.bHdSectionPersonNotifyUserOnHdTicketDeadlineChanged))]
        [MapProperty(nameof(NotificationSettingsXmlModel.NotifyUserOnHdTicketResolved), nameof(tHdSectionPerson.bHdSectionPersonNotifyUserOnHdTicketResolved))]
        [MapProperty(nameof(NotificationSettingsXmlModel.NotifyUserOnHdTicketSolverOpen), nameof(tHdSectionPerson.bHdSectionPersonNotifyUserOnHdTicketSolverOpen))]
        [MapProperty(nameof(NotificationSettingsXmlModel.NotifySolverOnHdTicketReturnedToOperators), nameof(tHdSectionPerson.bNotifySolverOnHdTicketReturnedToOperators))]
        public static partial tHdSectionPerson ToTHdSectionPerson(this NotificationSettingsXmlModel source);

        /// <summary>
        /// Exports the same ten flags, with each pair reversed from ToTHdSectionPerson. A round
        /// trip through both methods therefore gives back the same flag values.
        /// </summary>
        [MapProperty(nameof(tHdSectionPerson.bHdSectionPersonNotifySolverOnHdTicketCreated), nameof(NotificationSettingsXmlModel.NotifySolverOnHdTicketCreated))]
        [MapProperty(nameof(tHdSectionPerson.bHdSectionPersonNotifySolverOnHdTicketPassed), nameof(NotificationSettingsXmlModel.NotifySolverOnHdTicketPassed))]
        [MapProperty(nameof(tHdSectionPerson.bHdSectionPersonNotifySolverOnHdTicketHdSectionChanged), nameof(NotificationSettingsXmlModel.NotifySolverOnHdTicketHdSectionChanged))]
        [MapProperty(nameof(tHdSectionPerson.bHdSectionPersonNotifySolverOnHdTicketOpen), nameof(NotificationSettingsXmlModel.NotifySolverOnHdTicketOpen))]
        [MapProperty(nameof(tHdSectionPerson.bHdSectionPersonNotifySolverOnNewMessageReceived), nameof(NotificationSettingsXmlModel.NotifySolverOnNewMessageReceived))]
        [MapProperty(nameof(tHdSectionPerson.bHdSectionPersonNotifyUserOnHdTicketCreated), nameof(NotificationSettingsXmlModel.NotifyUserOnHdTicketCreated))]
        [MapProperty(nameof(tHdSectionPerson.bHdSectionPersonNotifyUserOnHdTicketDeadlineChanged), nameof(NotificationSettingsXmlModel.NotifyUserOnHdTicketDeadlineChanged))]
        [MapProperty(nameof(tHdSectionPerson.bHdSectionPersonNotifyUserOnHdTicketResolved), nameof(NotificationSettingsXmlModel.NotifyUserOnHdTicketResolved))]
        [MapProperty(nameof(tHdSectionPerson.bHdSectionPersonNotifyUserOnHdTicketSolverOpen), nameof(NotificationSettingsXmlModel.NotifyUserOnHdTicketSolverOpen))]
        [MapProperty(nameof(tHdSectionPerson.bNotifySolverOnHdTicketReturnedToOperators), nameof(NotificationSettingsXmlModel.NotifySolverOnHdTicketReturnedToOperators))]
        public static partial NotificationSettingsXmlModel ToNotificationSettingsXmlModel(this tHdSectionPerson source);


        /// <summary>
        /// Imports a section. Every listed pair uses the same name on both sides, so each member is
        /// named explicitly, and members not listed still map by name.
        /// CreateNewFollowingRequestToSection is excluded as a target, so the created entity keeps
        /// that member's default rather than a value from the XML.
        /// </summary>
        [MapProperty(nameof(tHdSection.bHdSectionFolder), nameof(HdSectionXmlModel.bHdSectionFolder))]
        [MapProperty(nameof(tHdSection.DefaultLanguageId), nameof(HdSectionXmlModel.DefaultLanguageId))]
        [MapProperty(nameof(tHdSection.DefaultTicketTemplateId), nameof(HdSectionXmlModel.DefaultTicketTemplateId))]
        [MapProperty(nameof(tHdSection.DefaultTimeZone), nameof(HdSectionXmlModel.DefaultTimeZone))]
        [MapProperty(nameof(tHdSection.DescriptionFieldName), nameof(HdSectionXmlModel.DescriptionFieldName))]
        [MapProperty(nameof(tHdSection.DescriptionHtml), nameof(HdSectionXmlModel.DescriptionHtml))]
        [MapProperty(nameof(tHdSection.ForceUseSolverLicense), nameof(HdSectionXmlModel.ForceUseSolverLicense))]
        [MapProperty(nameof(tHdSection.GuestCanSeeTickets), nameof(HdSectionXmlModel.GuestCanSeeTickets))]
        [MapProperty(nameof(tHdSection.iHdSectionId), nameof(HdSectionXmlModel.iHdSectionId))]
        [MapProperty(nameof(tHdSection.Keywords), nameof(HdSectionXmlModel.Keywords))]
        [MapProperty(nameof(tHdSection.LibraryIconId), nameof(HdSectionXmlModel.LibraryIconId))]
        [MapProperty(nameof(tHdSection.mHdSectionDesc), nameof(HdSectionXmlModel.mHdSectionDesc))]
        [MapProperty(nameof(tHdSection.nHdSectionOrder), nameof(HdSectionXmlModel.nHdSectionOrder))]
        [MapProperty(nameof(tHdSection.nHdSectionUserReopenDays), nameof(HdSectionXmlModel.nHdSectionUserReopenDays))]
        [MapProperty(nameof(tHdSection.ObjectsFieldName), nameof(HdSectionXmlModel.ObjectsFieldName))]
        [MapProperty(nameof(tHdSection.sHdSection), nameof(HdSectionXmlModel.sHdSection))]
        [MapProperty(nameof(tHdSection.sHdSectionEmail), nameof(HdSectionXmlModel.sHdSectionEmail))]
        [MapProperty(nameof(tHdSection.sHdSectionHdTicketCustomWorkflowUrl), nameof(HdSectionXmlModel.sHdSectionHdTicketCustomWorkflowUrl))]
        [MapProperty(nameof(tHdSection.sHdSectionMessageTagPrefix), nameof(HdSectionXmlModel.sHdSectionMessageTagPrefix))]
        [MapProperty(nameof(tHdSection.sHdSectionMessageTagSuffix), nameof(HdSectionXmlModel.sHdSectionMessageTagSuffix))]
        [MapProperty(nameof(tHdSection.sHdSectionNewHdTicketUrl), nameof(HdSectionXmlModel.sHdSectionNewHdTicketUrl))]
        [MapProperty(nameof(tHdSection.sHdSectionPhone), nameof(HdSectionXmlModel.sHdSectionPhone))]
        [MapProperty(nameof(tHdSection.sHdSectionShort), nameof(HdSectionXmlModel.sHdSectionShort))]
        [MapProperty(nameof(tHdSection.sHdSectionUserShowFields), nameof(HdSectionXmlModel.sHdSectionUserShowFields))]
        [MapProperty(nameof(tHdSection.ShowInServiceCatalog), nameof(HdSectionXmlModel.ShowInServiceCatalog))]
        [MapProperty(nameof(tHdSection.SlaRightsSectionId), nameof(HdSectionXmlModel.SlaRightsSectionId))]
        [MapProperty(nameof(tHdSection.TicketNameTemplate), nameof(HdSectionXmlModel.TicketNameTemplate))]
        [MapProperty(nameof(tHdSection.TicketTypeId), nameof(HdSectionXmlModel.TicketTypeId))]
        [MapProperty(nameof(tHdSection.TileColor), nameof(HdSectionXmlModel.TileColor))]
        [MapProperty(nameof(tHdSection.TileType), nameof(HdSectionXmlModel.TileType))]
        [MapProperty(nameof(tHdSection.UseFeedback), nameof(HdSectionXmlModel.UseFeedback))]
        [MapProperty(nameof(tHdSection.UserManagerCanReadTickets), nameof(HdSectionXmlModel.UserManagerCanReadTickets))]
        [MapperIgnoreTarget(nameof(tHdSection.CreateNewFollowingRequestToSection))]
        public static partial tHdSection ToTHdSection(this HdSectionXmlModel source);


        /// <summary>
        /// Exports a section with the same explicit list as ToTHdSection.
        /// CreateNewFollowingRequestToSection is excluded again, so it is neither written out nor
        /// read back. Keep both lists in step when a section member is added or renamed.
        /// </summary>
        [MapProperty(nameof(tHdSection.bHdSectionFolder), nameof(HdSectionXmlModel.bHdSectionFolder))]
        [MapProperty(nameof(tHdSection.DefaultLanguageId), nameof(HdSectionXmlModel.DefaultLanguageId))]
        [MapProperty(nameof(tHdSection.DefaultTicketTemplateId), nameof(HdSectionXmlModel.DefaultTicketTemplateId))]
        [MapProperty(nameof(tHdSection.DefaultTimeZone), nameof(HdSectionXmlModel.DefaultTimeZone))]
        [MapProperty(nameof(tHdSection.DescriptionFieldName), nameof(HdSectionXmlModel.DescriptionFieldName))]
        [MapProperty(nameof(tHdSection.DescriptionHtml), nameof(HdSectionXmlModel.DescriptionHtml))]
        [MapProperty(nameof(tHdSection.ForceUseSolverLicense), nameof(HdSectionXmlModel.ForceUseSolverLicense))]
        [MapProperty(nameof(tHdSection.GuestCanSeeTickets), nameof(HdSectionXmlModel.GuestCanSeeTickets))]
        [MapProperty(nameof(tHdSection.iHdSectionId), nameof(HdSectionXmlModel.iHdSectionId))]
        [MapProperty(nameof(tHdSection.Keywords), nameof(HdSectionXmlModel.Keywords))]
        [MapProperty(nameof(tHdSection.LibraryIconId), nameof(HdSectionXmlModel.LibraryIconId))]
        [MapProperty(nameof(tHdSection.mHdSectionDesc), nameof(HdSectionXmlModel.mHdSectionDesc))]
        [MapProperty(nameof(tHdSection.nHdSectionOrder), nameof(HdSectionXmlModel.nHdSectionOrder))]
        [MapProperty(nameof(tHdSection.nHdSectionUserReopenDays), nameof(HdSectionXmlModel.nHdSectionUserReopenDays))]
        [MapProperty(nameof(tHdSection.ObjectsFieldName), nameof(HdSectionXmlModel.ObjectsFieldName))]
        [MapProperty(nameof(tHdSection.sHdSection), nameof(HdSectionXmlModel.sHdSection))]
        [MapProperty(nameof(tHdSection.sHdSectionEmail), nameof(HdSectionXmlModel.sHdSectionEmail))]
        [MapProperty(nameof(tHdSection.sHdSectionHdTicketCustomWorkflowUrl), nameof(HdSectionXmlModel.sHdSectionHdTicketCustomWorkflowUrl))]
        [MapProperty(nameof(tHdSection.sHdSectionMessageTagPrefix), nameof(HdSectionXmlModel.sHdSectionMessageTagPrefix))]
        [MapProperty(nameof(tHdSection.sHdSectionMessageTagSuffix), nameof(HdSectionXmlModel.sHdSectionMessageTagSuffix))]
        [MapProperty(nameof(tHdSection.sHdSectionNewHdTicketUrl), nameof(HdSectionXmlModel.sHdSectionNewHdTicketUrl))]
        [MapProperty(nameof(tHdSection.sHdSectionPhone), nameof(HdSectionXmlModel.sHdSectionPhone))]
        [MapProperty(nameof(tHdSection.sHdSectionShort), nameof(HdSectionXmlModel.sHdSectionShort))]
        [MapProperty(nameof(tHdSection.sHdSectionUserShowFields), nameof(HdSectionXmlModel.sHdSectionUserShowFields))]
        [MapProperty(nameof(tHdSection.ShowInServiceCatalog), nameof(HdSectionXmlModel.ShowInServiceCatalog))]
        [MapProperty(nameof(tHdSection.SlaRightsSectionId), nameof(HdSectionXmlModel.SlaRightsSectionId))]
        [MapProperty(nameof(tHdSection.TicketNameTemplate), nameof(HdSectionXmlModel.TicketNameTemplate))]
        [MapProperty(nameof(tHdSection.TicketTypeId), nameof(HdSectionXmlModel.TicketTypeId))]
        [MapProperty(nameof(tHdSection.TileColor), nameof(HdSectionXmlModel.TileColor))]
        [MapProperty(nameof(tHdSection.TileType), nameof(HdSectionXmlModel.TileType))]
        [MapProperty(nameof(tHdSection.UseFeedback), nameof(HdSectionXmlModel.UseFeedback))]
        [MapProperty(nameof(tHdSection.UserManagerCanReadTickets), nameof(HdSectionXmlModel.UserManagerCanReadTickets))]
        [MapperIgnoreTarget(nameof(HdSectionXmlModel.CreateNewFollowingRequestToSection))]
        public static partial HdSectionXmlModel ToHdSectionXmlModel(this tHdSection source);

        /// <summary>
        /// Imports an icon with its four members paired explicitly by identical names.
        /// ToSdIconXmlModel is the inverse.
        /// </summary>
        [MapProperty(nameof(IconXmlModel.Content), nameof(LibraryIcon.Content))]
        [MapProperty(nameof(IconXmlModel.SystemIcon), nameof(LibraryIcon.SystemIcon))]
        [MapProperty(nameof(IconXmlModel.Id), nameof(LibraryIcon.Id))]
        [MapProperty(nameof(IconXmlModel.Name), nameof(LibraryIcon.Name))]
        public static partial LibraryIcon ToLibraryIcon(this IconXmlModel source);

        /// <summary>
        /// Export side of icons, pairing the same four members as ToLibraryIcon in reverse.
        /// </summary>
        [MapProperty(nameof(LibraryIcon.Id), nameof(IconXmlModel.Id))]
        [MapProperty(nameof(LibraryIcon.Name), nameof(IconXmlModel.Name))]
        [MapProperty(nameof(LibraryIcon.Content), nameof(IconXmlModel.Content))]
        [MapProperty(nameof(LibraryIcon.SystemIcon), nameof(IconXmlModel.SystemIcon))]
        public static partial IconXmlModel ToSdIconXmlModel(this LibraryIcon source);
        /// <summary>
        /// Reverse of ToTicketTypeXmlModel: the XML TicketType member goes back to _TicketType.
        /// </summary>
        [MapProperty(nameof(TicketTypeXmlModel.TicketType), nameof(TicketType._TicketType))]
        public static partial TicketType ToTicketType(this TicketTypeXmlModel source);
        /// <summary>
        /// Reverse of ToTicketStateXmlModel, producing the Database TicketState chosen by the
        /// alias.
        /// </summary>
        [MapProperty(nameof(TicketStateXmlModel.TicketState), nameof(TicketState._TicketState))]
        public static partial TicketState ToTicketState(this TicketStateXmlModel source);
        /// <summary>
        /// Pairs the XML Id with the entity's lowercase id. The reverse pairing is in
        /// ToTicketTemplateXmlModel.
        /// </summary>
        [MapProperty(nameof(TicketTemplateXmlModel.Id), nameof(TicketTemplate.id))]
        public static partial TicketTemplate ToTicketTemplate(this TicketTemplateXmlModel source);
        /// <summary>
        /// Export side of ticket templates: id becomes Id, and other members map by name.
        /// </summary>
        [MapProperty(nameof(TicketTemplate.id), nameof(TicketTemplateXmlModel.Id))]
        public static partial TicketTemplateXmlModel ToTicketTemplateXmlModel(this TicketTemplate source);

        /// <summary>
        /// Ignoring id and TicketTemplateId as targets leaves both at their defaults, so neither
        /// key is taken from the XML when a template column value is imported.
        /// </summary>
        [MapperIgnoreTarget(nameof(TicketTemplateColumnValue.id))]
        [MapperIgnoreTarget(nameof(TicketTemplateColumnValue.TicketTemplateId))]
        public static partial TicketTemplateColumnValue
            ToTicketTemplateColumnValue(this TemplateColumnValueXmlModel source);

        /// <summary>
        /// The export direction drops the same two keys as sources. They are not copied into the
        /// XML model, and the generator does not report them as unmapped.
        /// </summary>
        [MapperIgnoreSource(nameof(TicketTemplateColumnValue.id))]
        [MapperIgnoreSource(nameof(TicketTemplateColumnValue.TicketTemplateId))]
        public static partial TemplateColumnValueXmlModel
            ToTemplateColumnValueXmlModel(this TicketTemplateColumnValue source);

        /// <summary>
        /// Maps each TicketTemplateColumnValue through ToTemplateColumnValueXmlModel, so both keys
        /// are left out for every element.
        /// </summary>
        public static partial IEnumerable<TemplateColumnValueXmlModel> ToTemplateColumnValueXmlModels(
            this IEnumerable<TicketTemplateColumnValue> source);

        /// <summary>
        /// SourceTicketTemplateId is left at its default on import, so this mapper does not link
        /// the rule to a template.
        /// </summary>
        [MapperIgnoreTarget(nameof(RelatedTicketRule.SourceTicketTemplateId))]
        public static partial RelatedTicketRule ToRelatedTicketRule(this RelatedTicketRuleXmlModel source);

        /// <summary>
        /// Rule columns are copied by name, and only this import direction is declared in this
        /// class.
        /// </summary>
        public static partial RelatedTicketRuleColumn ToRelatedTicketRuleColumn(
            this RelatedTicketRuleColumnXmlModel source);

        /// <summary>
        /// Only the export direction is declared here for form script extensions, copied by member
        /// name.
        /// </summary>
        public static partial FormScriptExtensionXmlModel ToFormScriptExtensionXmlModel(
            this FormScriptExtension source);



        /// <summary>
        /// Section localizations are copied by name, and the collection overload below reuses this
        /// method.
        /// </summary>
        public static partial HdSectionLocalizationXmlModel ToHdSectionLocalizationXmlModel(this HdSectionLoc source);
        /// <summary>
        /// One HdSectionLocalizationXmlModel per HdSectionLoc, in input order.
        /// </summary>
        public static partial IEnumerable<HdSectionLocalizationXmlModel> ToHdSectionLocalizationXmlModels(this IEnumerable<HdSectionLoc> source);

        /// <summary>
        /// Export side of form text blocks, the reverse of ToNewTicketFormTextBlock.
        /// </summary>
        public static partial NewTicketFormTextBlockXmlModel ToNewTicketFormTextBlockXmlModel(
            this NewTicketFormTextBlock source);

        /// <summary>
        /// Maps each text block through ToNewTicketFormTextBlockXmlModel.
        /// </summary>
        public static partial IEnumerable<NewTicketFormTextBlockXmlModel> ToNewTicketFormTextBlockXmlModels(
            this IEnumerable<NewTicketFormTextBlock> source);


        /// <summary>
        /// Export side of form columns, the reverse of ToNewTicketFormColumn.
        /// </summary>
        public static partial NewTicketFormColumnXmlModel ToNewTicketFormColumnXmlModel(
            this NewTicketFormColumn source);

        /// <summary>
        /// Maps each form column through ToNewTicketFormColumnXmlModel.
        /// </summary>
        public static partial IEnumerable<NewTicketFormColumnXmlModel> ToNewTicketFormColumnXmlModels(
            this IEnumerable<NewTicketFormColumn> source);

        /// <summary>
        /// Export side of form sections, the reverse of ToNewTicketFormSection.
        /// </summary>
        public static partial NewTicketFormSectionXmlModel ToNewTicketFormSectionXmlModel(
            this NewTicketFormSection source);

        /// <summary>
        /// Maps each form section through ToNewTicketFormSectionXmlModel.
        /// </summary>
        public static partial IEnumerable<NewTicketFormSectionXmlModel> ToNewTicketFormSectionXmlModels(
            this IEnumerable<NewTicketFormSection> source);

        /// <summary>
        /// Form section localizations are read from vNewTicketFormSectionLoc and copied by member
        /// name.
        /// </summary>
        public static partial TicketFormSectionLocalizationXmlModel
            ToTicketFormSectionLocalizationXmlModel(this vNewTicketFormSectionLoc source);

        /// <summary>
        /// Element-by-element counterpart of ToTicketFormSectionLocalizationXmlModel.
        /// </summary>
        public static partial IEnumerable<TicketFormSectionLocalizationXmlModel> ToTicketFormSectionLocalizationXmlModels(
            this IEnumerable<vNewTicketFormSectionLoc> source);

        /// <summary>
        /// Renames the m-prefixed subject and body to Subject and TextBody, and copies other
        /// members by name. No reverse localization mapper is declared in this class.
        /// </summary>
        [MapProperty(nameof(EmailTemplateLocalizationModel.mSubject), nameof(EmailTemplateLocalizationXmlModel.Subject))]
        [MapProperty(nameof(EmailTemplateLocalizationModel.mTextBody), nameof(EmailTemplateLocalizationXmlModel.TextBody))]
        public static partial EmailTemplateLocalizationXmlModel
            ToEmailTemplateLocalizationXmlModel(this EmailTemplateLocalizationModel source);

        /// <summary>
        /// Maps each email template localization through ToEmailTemplateLocalizationXmlModel, so
        /// every element gets the same renaming.
        /// </summary>
        public static partial
            IEnumerable<EmailTemplateLocalizationXmlModel> ToEmailTemplateLocalizationXmlModels(
                this IEnumerable<EmailTemplateLocalizationModel> source);

        /// <summary>
        /// Form text block localizations are read from vNewTicketFormTextBlockLoc and copied by
        /// member name.
        /// </summary>
        public static partial TicketFormTextBlockLocalizationXmlModel
            ToNewTicketFormTextBlockLocalizationXmlModel(this vNewTicketFormTextBlockLoc source);

        /// <summary>
        /// Element-by-element counterpart of ToNewTicketFormTextBlockLocalizationXmlModel.
        /// </summary>
        public static partial IEnumerable<TicketFormTextBlockLocalizationXmlModel>
            ToNewTicketFormTextBlockLocalizationXmlModels(this IEnumerable<vNewTicketFormTextBlockLoc> source);
        /// <summary>
        /// Import side of ticket type columns, the reverse of ToTicketTypeColumnXmlModel, by name
        /// only.
        /// </summary>
        public static partial TicketTypeColumn ToTicketTypeColumn(this TicketTypeColumnXmlModel source);
    }
}
