/*
 * Sets up the Web API configuration at startup: API versioning, two versioned OData routes that
 * each get their own EDM model, and a conventional SCIM route with extra JSON media types.
 * Register is the entry point. ConfigureODataModel declares the versioning options and
 * per-controller versions before either OData route is mapped, because each
 * VersionedODataModelBuilder builds its models for the API versions registered on the same
 * HttpConfiguration. Both OData routes use the default routing conventions with one custom
 * convention placed first. Attribute routes and the SCIM route are added after the OData routes.
 */
using System;
using Mimerex.Rest.Api.Controllers.Base;
using Mimerex.Rest.Api.Models.Query;
using Microsoft.AspNet.OData.Builder;
using Microsoft.AspNet.OData.Extensions;
using Microsoft.AspNet.OData.Routing;
using Microsoft.AspNet.OData.Routing.Conventions;
using Microsoft.Web.Http.Versioning;
using System.Web.Http;
using Mimerex.Rest.Api.Controllers;
using Mimerex.Rest.Api.Helpers;
using Mimerex.Rest.Api.Infrastructure.Routing;
using Mimerex.Rest.Api.Models.AM;
using Mimerex.Rest.Api.Models.Common;
using Mimerex.Rest.Api.Models.SD;
using Microsoft.Web.Http.Versioning.Conventions;
using System.Collections.Generic;
using System.Net.Http.Headers;

namespace Mimerex.Rest.Api
{
	public static class RestApiConfig
	{
		/// <summary>
		/// Together with MinorVersion this gives the default version 1.1, but only the major part
		/// appears in the route prefixes, so version 1.1 is served under "v1" and "v1/query".
		/// </summary>
		public const int MajorVersion = 1;
		public const int MinorVersion = 1;

		public static void Register(HttpConfiguration config)
		{
			// Runs first so versioning and the OData routes are registered before the attribute
			// routes and the SCIM route are added.
			ConfigureODataModel(config);

			// scim
			config.MapHttpAttributeRoutes();
			// For example "scim/Users/5" selects controller Users with id 5. Because id is
			// optional, "scim/Users" also matches, with no id value.
			config.Routes.MapHttpRoute(name: "ScimApi", routeTemplate: "scim/{controller}/{id}", defaults: new { id = RouteParameter.Optional });
			// Adding the media type to the JSON formatter lets request and response bodies typed
			// application/scim+json be read and written as ordinary JSON.
			config.Formatters.JsonFormatter.SupportedMediaTypes.Add(new MediaTypeHeaderValue("application/scim+json"));
			// Lets merge-patch bodies go through the same JSON formatter as plain JSON.
			config.Formatters.JsonFormatter.SupportedMediaTypes.Add(new MediaTypeHeaderValue("application/merge-patch+json"));
		}

		private static void ConfigureODataModel(HttpConfiguration config)
		{
			config.AddApiVersioning(options =>
			{
				// Responses advertise the supported API versions in headers, so clients can
				// discover 1.1.
				options.ReportApiVersions = true;
				// A request that names no version is treated as the default version 1.1 instead of
				// being rejected.
				options.AssumeDefaultVersionWhenUnspecified = true;
				options.DefaultApiVersion = new Microsoft.Web.Http.ApiVersion(MajorVersion, MinorVersion);

				// Each listed controller is assigned version 1.1 by convention, which ties it to
				// the models built for that version.
				options.Conventions.Controller<ObjectsController>().HasApiVersion(MajorVersion, MinorVersion);
				options.Conventions.Controller<TicketsController>().HasApiVersion(MajorVersion, MinorVersion);
				options.Conventions.Controller<RootController>().HasApiVersion(MajorVersion, MinorVersion);
				options.Conventions.Controller<ActsController>().HasApiVersion(MajorVersion, MinorVersion);
				options.Conventions.Controller<AssetChecksController>().HasApiVersion(MajorVersion, MinorVersion);
				options.Conventions.Controller<AssetCheckReaderFilesController>().HasApiVersion(MajorVersion, MinorVersion);
				options.Conventions.Controller<MeController>().HasApiVersion(MajorVersion, MinorVersion);
				options.Conventions.Controller<ServicesController>().HasApiVersion(MajorVersion, MinorVersion);
				options.Conventions.Controller<UserController>().HasApiVersion(MajorVersion, MinorVersion);
				options.Conventions.Controller<SystemSettingsController>().HasApiVersion(MajorVersion, MinorVersion);
				options.Conventions.Controller<ColumnsController>().HasApiVersion(MajorVersion, MinorVersion);
				options.Conventions.Controller<QueryController>().HasApiVersion(MajorVersion, MinorVersion);
				options.Conventions.Controller<GroupController>().HasApiVersion(MajorVersion, MinorVersion);
				options.Conventions.Controller<MailsController>().HasApiVersion(MajorVersion, MinorVersion);
				options.Conventions.Controller<OrganizationsController>().HasApiVersion(MajorVersion, MinorVersion);
			});
			// The enterprise route "v{major}" is mapped before the query route "v{major}/query".
			DefineEnterpriseApiPart(config);

			DefineQueryPart(config);
		}

		private static void DefineQueryPart(HttpConfiguration config)
		{
			// DefaultModelConfiguration runs once per API version, so each version gets its own
			// model built from this same setup.
			var modelBuilder = new VersionedODataModelBuilder(config)
			{
				DefaultModelConfiguration = (builder, apiVersion, version) =>
				{
					((ODataConventionModelBuilder)builder).OnModelCreating = null;

					// Fills the query model from QueryController, using QueryModelBase as the type
					// argument.
					builder.RegisterGetFunctionsFromController<QueryModelBase>(typeof(QueryController));
				},
			};

			var queryRoutingConventions = ODataRoutingConventions.CreateDefault();
			// Inserting at index 0 makes the custom convention handle a request before any default
			// convention can.
			queryRoutingConventions.Insert(0, new QueryNavigationActionRoutingConvention());

			// The apiVersion.MajorVersion placeholder is filled from each model's version, so
			// version 1.1 is exposed at "v1/query".
			config.MapVersionedODataRoute(
				"ODataRouteQuery",
				"v{apiVersion.MajorVersion}/query",
				modelBuilder.GetEdmModels(),
				new DefaultODataPathHandler(),
				queryRoutingConventions);
		}

		private static void DefineEnterpriseApiPart(HttpConfiguration config)
		{
			var modelBuilder = new VersionedODataModelBuilder(config)
			{
				DefaultModelConfiguration = (builder, apiVersion, version) =>
				{
					((ODataConventionModelBuilder)builder).OnModelCreating = null;

					// Each entity set name becomes a URL segment under the route prefix, for
					// example "v1/AssetChecks".
					builder.EntitySet<AssetCheck>("AssetChecks");

					builder.EntitySet<AssetCheckAsset>("AssetCheckAssets");

					var assetCheckReaderFile = builder.EntitySet<AssetCheckReaderFile>("AssetCheckReaderFiles");

					// The action is bound to a single reader file, not to the collection, and is
					// invoked with POST, as OData requires for actions.
					assetCheckReaderFile.EntityType.Action("Assets")
						.ReturnsCollectionFromEntitySet<AssetCheckAsset>("Assets");

					var objects = builder.EntitySet<Models.AM.Object>("Objects");

					var tickets = builder.EntitySet<Ticket>("Tickets");

					// "Me" and "Users" share the User entity type, so type-level functions and
					// actions added through either variable are bound to the same type.
					var me = builder.EntitySet<User>("Me");

					builder.EntitySet<UserBase>("UserBase");

					var users = builder.EntitySet<User>("Users");

					var services = builder.EntitySet<Service>("Services");

					var columns = builder.EntitySet<NewRequestColumn>("Columns");

					// Bound to a single Column instance. It takes the query text and a service id
					// and returns ColumnValue items that do not belong to any entity set.
					var suggestFunctionConfiguration = builder.EntityType<Column>().Function("SuggestValues");
					suggestFunctionConfiguration.Parameter<string>("query");
					suggestFunctionConfiguration.Parameter<int>("serviceId");
					suggestFunctionConfiguration.ReturnsCollection<ColumnValue>();

					var systemSettings = builder.EntitySet<SystemProperties>("SystemSettings");

					// Functions are side-effect-free and called with GET. The collection-bound
					// ones here take no key, unlike the actions further down, which are called
					// with POST.
					me.EntityType.Collection.Function("LastSeenTickets")
						.ReturnsCollectionFromEntitySet<Ticket>("Tickets");

					me.EntityType.Collection.Function("TicketsToApprove")
						.ReturnsCollectionFromEntitySet<Ticket>("Tickets");

					me.EntityType.Collection.Function("TicketsToSolve")
						.ReturnsCollectionFromEntitySet<Ticket>("Tickets");

					me.EntityType.Collection.Function("SubscribedTickets")
						.ReturnsCollectionFromEntitySet<Ticket>("Tickets");

					me.EntityType.Collection.Action("CurrentNews")
						.ReturnsCollectionFromEntitySet<CurrentNews>("CurrentNews");

					me.EntityType.Collection.Action("KnowledgeBase")
						.ReturnsCollectionFromEntitySet<KnowledgeBaseArticle>("KnowledgeBase");

					me.EntityType.Collection.Action("LastUsedService")
						.ReturnsFromEntitySet<Service>("Services");

					// Unlike the other "Me" functions, this one needs a senderEmail argument.
					var senderEmailParameter = me.EntityType.Collection.Function("RecentCommunication");
					senderEmailParameter.ReturnsCollectionFromEntitySet<Ticket>("Tickets");
					senderEmailParameter.Parameter<string>("senderEmail");

					// Collection-bound, so no ticket key is needed. It maps the supplied text to
					// an integer id.
					tickets.EntityType.Collection.Function("GetIdFromText")
						.Returns<int>()
						.Parameter<string>("text");

					// Both arguments are strings, including the creation time, which therefore has
					// to be sent as text.
					var getIdFromInternetMessageId = tickets.EntityType.Collection.Function("GetIdFromInternetMessageId");
					getIdFromInternetMessageId.Returns<int>();
					getIdFromInternetMessageId.Parameter<string>("internetMessageId");
					getIdFromInternetMessageId.Parameter<string>("dateTimeCreated");

					// Bound to a single ticket, not to the collection. It returns a bool built
					// from both message identifiers.
					var messageExistsFinction = tickets.EntityType.Function("MessageExists");
					messageExistsFinction.Returns<bool>();
					messageExistsFinction.Parameter<string>("messageId");
					messageExistsFinction.Parameter<string>("internetMessageId");

					tickets.EntityType.Action("Log")
						.ReturnsCollectionFromEntitySet<Act>("Acts");

					// Returns UserBase values as a plain collection, not tied to the "UserBase"
					// entity set declared above.
					users.EntityType.Collection.Function("SuggestRequesters")
						.ReturnsCollection<UserBase>()
						.Parameter<string>("query");

					users.EntityType.Action("ServiceCatalogue")
						.ReturnsCollectionFromEntitySet<Service>("Services");

					users.EntityType.Action("ServicePermissions")
						.ReturnsCollectionFromEntitySet<ServicePermission>("ServicePermissions");

					users.EntityType.Action("Slas")
						.ReturnsCollectionFromEntitySet<SlaForService>("SlaForService");

					users.EntityType.Action("GroupMembership")
						.ReturnsCollectionFromEntitySet<Group>("GroupMembership");

					// Returns a single UserPortrait value, not a collection.
					users.EntityType.Action("Portrait")
						.Returns<UserPortrait>();

					var suggestRequestedFor = users.EntityType.Collection.Function("SuggestRequestedFor");
					suggestRequestedFor.ReturnsCollection<UserBase>();
					suggestRequestedFor.Parameter<string>("query");
					suggestRequestedFor.Parameter<int>("serviceId");

					var attachments = builder.EntitySet<Attachment>("Attachments");
					// Declares Id as the key explicitly, not relying on convention-based key
					// discovery.
					attachments.EntityType.HasKey(e => e.Id);
					// The function name is registered in lower camel case, and clients must use it
					// exactly as written.
					attachments.EntityType.Collection.Function("receivedMessage").Returns<ReceivedMessageResponse>();

					var mails = builder.EntitySet<GraphMail>("Mails");

					var acts = builder.EntitySet<Act>("Acts");
					// Renames the key property to "id" in the model, so payloads and key segments
					// use the lowercase name.
					acts.EntityType.HasKey(e => e.Id).Property(e => e.Id).Name = "id";
					// Marks the key property as not required in the model.
					acts.EntityType.Property(a => a.Id).IsOptional();

					var modules = builder.EntitySet<Module>("Modules");

					builder.EntitySet<Group>("Groups");

					builder.EntitySet<Organization>("Organizations");

					//Complex types
					builder.AddComplexType(typeof(UpdateProperty));
					// Complex types are added explicitly so the model contains them even where no
					// entity set refers to them, for example as action payloads.
					builder.AddComplexType(typeof(UpdateProperties));
					// Registers the list type itself as a complex type, alongside its element type
					// on the line above.
					builder.AddComplexType(typeof(List<UpdateProperty>));
					builder.AddComplexType(typeof(CreateObject));
					
					builder.AddComplexType(typeof(CustomItem));
					builder.AddComplexType(typeof(CustomItemWrapper));
					builder.AddComplexType(typeof(CreateTicket));
					builder.AddComplexType(typeof(UpdateTicket));
					builder.AddComplexType(typeof(ChangeSolver));
					builder.AddComplexType(typeof(ChangeState));
					builder.AddComplexType(typeof(ChangeService));
					builder.AddComplexType(typeof(AttachmentLink));
					builder.AddComplexType(typeof(CreateAct));
					builder.AddComplexType(typeof(TicketLink));
					builder.AddComplexType(typeof(Models.TicketOutlookDetailModel));
					builder.AddComplexType(typeof(TicketTabs));
					builder.AddComplexType(typeof(TicketRequester));
					builder.AddComplexType(typeof(ChangeDueDate));
				}
			};

			// A separate convention list from the query route's, so each route's custom convention
			// runs only for that route.
			var apiRoutingConventions = ODataRoutingConventions.CreateDefault();
			// The custom convention goes first so it is consulted before the defaults.
			apiRoutingConventions.Insert(0, new NavigationActionRoutingConvention());

			// Mapped at "v{major}", so version 1.1 serves the entity sets above at paths such as
			// "v1/Objects".
			config.MapVersionedODataRoute(
				"ODataRoute",
				"v{apiVersion.MajorVersion}",
				modelBuilder.GetEdmModels(),
				new DefaultODataPathHandler(),
				apiRoutingConventions);
		}
	}
}
