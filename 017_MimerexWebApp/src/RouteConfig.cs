using Microsoft.AspNetCore.Builder;

namespace Mimerex.WebApp
{
    /// <summary>
    /// Class defining routes in application
    /// </summary>
    public class RouteConfig
    {
        /// <summary>
        /// Routes root configuration
        /// </summary>
        /// <param name="app"></param>
        public static void RegisterRoutes(WebApplication app)
        {
            //Act
            app.MapControllerRoute(name: "Act",
                                   pattern: "Act/{id}",
                                   defaults: new { controller = "Act", action = "Index" },
                                   constraints: new { id = @"^[0-9]+$" });

            //ApprovalScheme
            app.MapControllerRoute(name: "ApprovalScheme",
                                   pattern: "ApprovalScheme/{id}",
                                   defaults: new { controller = "ApprovalScheme", action = "Index" },
                                   constraints: new { id = @"^[0-9]+$" });

            //Custom forms generator
            app.MapControllerRoute(name: "CustomForms",
                                   pattern: "Custom/{directory}/{controller}/{action}",
                                   defaults: new { action = "Index" },
                                   constraints: new { directory = "^[A-Za-z0-9\\-_]+$", controller = "^[A-Za-z0-9\\-_]+$", action = "^[A-Za-z0-9\\-_]+$" });

            //CustomItem
            app.MapControllerRoute(  name: "CustomItem",
                                   pattern: "CustomItem/{id}",
                                   defaults: new { controller = "CustomItem", action = "Index" },
                                   constraints: new { id = @"^[0-9]+$" });

            //DataQuery
            app.MapControllerRoute(name: "DataQuery",
                                   pattern: "DataQuery/{id}",
                                   defaults: new { controller = "DataQuery", action = "Result" },
                                   constraints: new { id = @"^[0-9]+$" });

            //Document with name
            app.MapControllerRoute(name: "DocumentWithName",
                                   pattern: "Document/Get/{id}/{docName}",
                                   defaults: new { controller = "Document", action = "Get" },
                                   constraints: new { id = @"^[0-9]+$" });

            //Knowledge
            app.MapControllerRoute(  name: "Knowledge",
                                   pattern: "Knowledge/{id}",
                                   defaults: new { controller = "Knowledge", action = "Index" },
                                   constraints: new { id = @"^[0-9]+$" });

            //News
            app.MapControllerRoute(name: "News",
                                   pattern: "News/{id}",
                                   defaults: new { controller = "News", action = "ShowNews" },
                                   constraints: new { id = @"^[0-9]+$" });

            //Object
            app.MapControllerRoute( name: "Object",
                                   pattern: "Object/{id}",
                                   defaults: new { controller = "Object", action = "Index" },
                                   constraints: new { id = @"^[0-9]+$" });

            //OpeningHour
            app.MapControllerRoute(name: "OpeningHour",
                                   pattern: "OpeningHour/{id}",
                                   defaults: new { controller = "OpeningHour", action = "Index" },
                                   constraints: new { id = @"^[0-9]+$" });

            //Process
            app.MapControllerRoute(   name: "Process",
                                   pattern: "Process/{id}",
                                   defaults: new { controller = "Process", action = "Index" },
                                   constraints: new { id = @"^[0-9]+$" });
            
            //ProcessState
            app.MapControllerRoute(   name: "ProcessState",
                                   pattern: "Process/EditState/{stateId}",
                                   defaults: new { controller = "Process", action = "EditState", forDefaultState = 0 },
                                   constraints: new { stateId = @"^[0-9]+$" });
            
            //Product
            app.MapControllerRoute(   name: "Product",
                                   pattern: "Product/{id}",
                                   defaults: new { controller = "Product", action = "Index" },
                                   constraints: new { id = @"^[0-9]+$" });

            //ProviderNews
            app.MapControllerRoute(   name: "ProviderNews",
                                   pattern: "ProviderNews/{id}",
                                   defaults: new { controller = "ProviderNews", action = "Index" },
                                   constraints: new { id = @"^[0-9]+$" });

            //SLA
            app.MapControllerRoute(name: "Sla",
                                   pattern: "Sla/{slaId}",
                                   defaults: new { controller = "Sla", action = "Index" },
                                   constraints: new { slaId = @"^[0-9]+$" });

            //SoftwareLicense
            app.MapControllerRoute(   name: "SoftwareLicense",
                                   pattern: "SoftwareLicense/{id}",
                                   defaults: new { controller = "SoftwareLicense", action = "Index" },
                                   constraints: new { id = @"^[0-9]+$" });

            //Ticket
            app.MapControllerRoute(   name: "Ticket",
                                   pattern: "Ticket/{id}",
                                   defaults: new { controller = "Ticket", action = "Index" },
                                   constraints: new { id = @"^[0-9]+$" });

            //Ticket approve
            app.MapControllerRoute(   name: "TicketApprove",
                                   pattern: "Ticket/Approve/{approvalItemId}",
                                   defaults: new { controller = "Ticket", action = "Approve" },
                                   constraints: new { approvalItemId = @"^[0-9]+$" });
            
            //Error/*
            app.MapControllerRoute(name: "Error",
                                   pattern: "Home/Error/{errorCode}",
                                   defaults: new { controller = "Home", action = "Error" });

            //Default
            app.MapControllerRoute(   name: "Default",
                                   pattern: "{controller=Home}/{action=Index}/{id?}");
        }
    }
}
