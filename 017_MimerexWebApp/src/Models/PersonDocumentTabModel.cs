/*
 * Builds the documents tab of the person detail page. All of its data comes from the current
 * signed-in user rather than the person shown, and the header offers this tab only when the two
 * are the same. The constructor picks the grid variant by role, counts protocols for the user's
 * node, loads the heading in the user's locale, and decides whether re-authentication is required.
 */
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Models.Database;
using Mimerex.WebApp.Models.Detail;
using Mimerex.WebApp.Models.Grid;
using Mimerex.WebApp.Models.MyDocuments;
using Mimerex.WebApp.Service.AM.Interfaces;

namespace Mimerex.WebApp.Models
{
    public class PersonDocumentTabModel : DetailBaseTabDetailModel
    {
        public const string TabName = "documents";

        public MyDocumentsGrid Grid { get; set; }

        public string WorkflowText { get; set; }

        public  int DocumentsCount { get; protected set; }

        public bool RequireUserAuthentication { get; set; }


        public PersonDocumentTabModel()
        {
            Path = "~/Views/Person/Detail/_Documents.cshtml";
            // AM admins and asset managers get the advanced grid; everyone else gets the basic
            // one.
            if(PersonPrincipal.CurrentPerson.IsAMAdmin() || PersonPrincipal.CurrentPerson.IsAssetManager())
            {
                Grid = new MyDocumentsAdvancedGrid();
            }
            else
            {
                Grid = new MyDocumentsGrid();
            }
            
            IMyDocumentsService s = new Service.AM.MyDocumentsService();
            DocumentsCount = s.GetUserProtocolsCount(PersonPrincipal.Current.UserNodeId);
            WorkflowText = s.GetLocalizedHeading(PersonPrincipal.CurrentPerson.LocaleId());

            Service.Common.Interfaces.ICurrentPersonService cps = DIContainerAccessor.Get<Service.Common.Interfaces.ICurrentPersonService>();
            // Authentication is required only when the current person signs in with Forms
            // authentication and the transfer-confirmation config also asks for it. Any other
            // authentication type leaves it false.
            RequireUserAuthentication = cps.GetCurrentPersonAuthenticationType() == Service.Common.Interfaces.IAuthenticationService.AuthenticationType.Forms && TransferConfirmAlertConfig.Get().RequireUserAuthentication;
        }
    }
}
