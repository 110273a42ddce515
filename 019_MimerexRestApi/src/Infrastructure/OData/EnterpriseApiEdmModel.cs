/*
 * Builds the OData entity data model behind the REST routes. It declares entity sets and their
 * keys, plus functions and actions bound to one entity, to a whole collection, or to the service
 * root. Everything is registered on one convention builder and becomes a model only in the final
 * GetEdmModel call. Several operations name their result set by a string; the builder returns an
 * existing set of that name or creates one, so "Tickets" is a single set even though operations
 * refer to it before it is registered.
 */
using System.Linq.Expressions;
using Mimerex.RestApi.Models.AM;
using Mimerex.RestApi.Models.Common;
using Mimerex.RestApi.Models.SD;
using Microsoft.OData.Edm;
using Microsoft.OData.ModelBuilder;
using Object = Mimerex.RestApi.Models.AM.Object;

namespace Mimerex.RestApi.Infrastructure.OData;

public static class EnterpriseApiEdmModel
{
    public static IEdmModel Get()
    {
        ODataConventionModelBuilder builder = new ODataConventionModelBuilder();
        // Property names are exposed in lower camel case in URLs and payloads.
        builder.EnableLowerCamelCase();

        var objectsEntitySet = builder.EntitySet<Object>("Objects");
        // PropertyMap becomes an optional (zero-or-one) navigation property.
        objectsEntitySet.EntityType.HasOptional(o => o.PropertyMap);

        builder.EntitySet<ObjectType>("ObjectTypes");

        // Bound to the Objects collection, so it is called on the set URL without a key and
        // returns a complex value rather than entities.
        objectsEntitySet.EntityType.Collection
            .Function("importCsv")
            .Returns<ImportCsvResponse>();
        // nameof yields "InstalledSoftware", the same set name registered below.
        objectsEntitySet.EntityType.Function("software")
            .ReturnsCollectionFromEntitySet<InstalledSoftware>(nameof(InstalledSoftware));
        objectsEntitySet.EntityType.Function("tickets")
            .ReturnsCollectionFromEntitySet<Ticket>("Tickets");

        builder.EntitySet<InstalledSoftware>("InstalledSoftware");
        builder.EntitySet<Group>("Groups");
        builder.EntitySet<Module>("Modules");


        var meEntitySet = builder.EntitySet<User>("Me");
        meEntitySet.EntityType.Collection.Function("LastSeenTickets")
            .ReturnsCollectionFromEntitySet<Ticket>("Tickets");
        meEntitySet.EntityType.Collection.Function("TicketsToApprove")
            .ReturnsCollectionFromEntitySet<Ticket>("Tickets");
        meEntitySet.EntityType.Collection.Function("TicketsToSolve")
            .ReturnsCollectionFromEntitySet<Ticket>("Tickets");
        meEntitySet.EntityType.Collection.Function("SubscribedTickets")
            .ReturnsCollectionFromEntitySet<Ticket>("Tickets");
        // These three are actions, so clients invoke them with POST, while the functions above are
        // called with GET.
        meEntitySet.EntityType.Collection.Action("CurrentNews")
            .ReturnsCollectionFromEntitySet<CurrentNews>(nameof(CurrentNews));
        meEntitySet.EntityType.Collection.Action("KnowledgeBase")
            .ReturnsCollectionFromEntitySet<KnowledgeBaseArticle>("KnowledgeBase");
        // Returns a single Service rather than a collection.
        meEntitySet.EntityType.Collection.Action("LastUsedService")
            .ReturnsFromEntitySet<Service>(nameof(Services));
        // Parameter comes last in the chain because it returns the parameter configuration, not
        // the function.
        meEntitySet.EntityType.Collection.Function("RecentCommunication")
            .ReturnsCollectionFromEntitySet<Ticket>("Tickets")
            .Parameter<string>("senderEmail");
        
        var newRequestColumnsEntitySet = builder.EntitySet<NewRequestColumn>("Columns");
        // Declared on the Column entity type rather than on a set, so it binds to a single Column
        // instance and returns ColumnValue items that are not tied to any entity set.
        var suggestColumnValues = builder.EntityType<Column>().Function("SuggestValues");
        suggestColumnValues.Parameter<string>("query");
        suggestColumnValues.Parameter<int>("serviceId");
        suggestColumnValues.ReturnsCollection<ColumnValue>();

        builder.EntitySet<UserBase>("UserBase");
        var usersEntitySet = builder.EntitySet<User>("Users");
        // nameof(Services) yields the text "Services", the set name the Me and Users operations
        // also return into.
        var servicesEntitySet = builder.EntitySet<Service>(nameof(Services));
        servicesEntitySet.EntityType.Function("form").Returns<NewRequestColumn>();
        builder.EntitySet<Organization>("Organizations");


        usersEntitySet.EntityType.Collection
            .Function("SuggestRequesters")
            .ReturnsCollection<UserBase>()
            .Parameter<string>("query");
        usersEntitySet.EntityType
            .Action("ServiceCatalogue")
            .ReturnsCollectionFromEntitySet<Service>(nameof(Services));
        usersEntitySet.EntityType
            .Action("ServicePermissions")
            .ReturnsCollectionFromEntitySet<ServicePermission>("ServicePermissions");
        // Creates a set named "SlaForService" that exists only through this reference.
        usersEntitySet.EntityType
            .Action("Slas")
            .ReturnsCollectionFromEntitySet<SlaForService>(nameof(SlaForService));
        // Creates a "GroupMembership" set of Group that is separate from "Groups".
        usersEntitySet.EntityType
            .Action("GroupMembership")
            .ReturnsCollectionFromEntitySet<Group>("GroupMembership");
        usersEntitySet.EntityType
            .Action("Portrait")
            .Returns<UserPortrait>();
        var suggestRequestedFor = usersEntitySet.EntityType.Collection
            .Function("SuggestRequestedFor");
        suggestRequestedFor.ReturnsCollection<UserBase>();
        suggestRequestedFor.Parameter<string>("query");
        suggestRequestedFor.Parameter<int>("serviceId");

        var actsEntitySet = builder.EntitySet<Act>("Acts");
        // The key is declared explicitly, exposed under the name "id" and marked nullable.
        actsEntitySet.EntityType.HasKey(e => e.Id);
        actsEntitySet.EntityType.Property(e => e.Id).Name = "id";
        actsEntitySet.EntityType.Property(a => a.Id).NullableProperty = true;

        var knowledgeBaseEntitySet = builder.EntitySet<KnowledgeBaseArticle>("KnowledgeBase");
        // With no return type the action declares no result.
        knowledgeBaseEntitySet.EntityType.Action("feedback");

        var ticketsEntitySet = builder.EntitySet<Ticket>("Tickets");
        ticketsEntitySet.EntityType.Collection.Function("GetIdFromText").Returns<int>().Parameter<string>("text");
        ticketsEntitySet.EntityType.Action("Log").ReturnsCollectionFromEntitySet<Act>("Acts");
        ticketsEntitySet.EntityType.Action("links").ReturnsCollection<TicketLink>();
        // These actions declare no result, and each one is posted against a single ticket by its
        // key.
        ticketsEntitySet.EntityType.Action("solver");
        ticketsEntitySet.EntityType.Action("markAsRead");
        ticketsEntitySet.EntityType.Action("approve");
        ticketsEntitySet.EntityType.Action("reject");
        // Both parameters are strings, so the creation date is passed as text.
        var getIdFromInternetMessageId = ticketsEntitySet.EntityType.Collection.Function("GetIdFromInternetMessageId");
        getIdFromInternetMessageId.Returns<int>();
        getIdFromInternetMessageId.Parameter<string>("internetMessageId");
        getIdFromInternetMessageId.Parameter<string>("dateTimeCreated");
        var messageExists = ticketsEntitySet.EntityType.Function("MessageExists");
        messageExists.Returns<bool>();
        messageExists.Parameter<string>("messageId");
        messageExists.Parameter<string>("internetMessageId");

        
        builder.EntitySet<SystemProperties>("SystemSettings");

        var mailsEntitySet = builder.EntitySet<GraphMail>("Mails");
        mailsEntitySet.EntityType.Function("recipients")
            .ReturnsCollection<GraphMailRecipients>();

        var attachmentsEntitySet = builder.EntitySet<Attachment>("Attachments");
        attachmentsEntitySet.EntityType.HasKey(e => e.Id);
        attachmentsEntitySet.EntityType.Collection.Function("receivedMessage")
            .Returns<ReceivedMessageResponse>();

        // Registering these types explicitly puts them in the model even when no set or operation
        // declared here refers to them.
        builder.AddComplexType(typeof(Translation));
        // An unbound action on the builder itself, so it is invoked at the service root.
        var translateAction = builder.Action("translate");
        translateAction.Returns<TranslationResponse>();

        builder.AddComplexType(typeof(UpdateTicket));
        builder.AddComplexType(typeof(Mimerex.RestApi.Models.SD.CustomItem));
        builder.AddComplexType(typeof(CreateTicket));
        builder.AddComplexType(typeof(AttachmentLink));

        // AssetManagement
        builder.EntitySet<SnmpObjectType>("SnmpObjectTypes");
        builder.EntitySet<AssetSettings>("AssetSettings");
        builder.EntitySet<Ocr>("Ocr");

        var agentEntitySet = builder.EntitySet<Agent>("Agent");
        // Collection-bound and parameterless, so they are called on the Agent set without a key;
        // scan is an action with no result.
        agentEntitySet.EntityType.Collection.Function("installer")
            .Returns<AgentInstaller>();
        agentEntitySet.EntityType.Collection.Function("nextScheduledScan")
            .Returns<AgentNextScheduledScan>();
        agentEntitySet.EntityType.Collection.Action("scan");

        var objectLog = builder.EntitySet<ObjectLogRecord>("ObjectLog");
        var objectLogType = objectLog.EntityType;
        // Composite key, so a log record is addressed by its object id and date together.
        objectLogType.HasKey(o => new { o.ObjectId, o.Date });

        var objectPropertyDefinition = builder.EntitySet<ObjectPropertyDefinition>("ObjectPropertyDefinitions");
        objectPropertyDefinition.EntityType.HasKey(p => p.Id);
        var suggestValues = objectPropertyDefinition.EntityType.Function("SuggestValues");
        suggestValues.Parameter<string>("query");
        // classId is nullable, so callers may pass null for it.
        suggestValues.Parameter<int?>("classId");
        suggestValues.ReturnsCollection<ObjectPropertySuggestion>();

        builder.EntitySet<License>("Licenses");
        // Settings made after this call would not appear in the returned model.
        return builder.GetEdmModel();
    }
}
