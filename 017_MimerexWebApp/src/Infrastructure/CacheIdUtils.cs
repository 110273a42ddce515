/*
 * Builds string cache keys by joining a fixed name with identifiers. Most of the keys end with
 * PersonPrincipal.CurrentPersonId, so each signed-in person gets a separate entry. For example,
 * NewSolverId(42) with current person 7 gives "NewSolverId_42_7". Keys built from a guid are
 * scoped to that guid instead. DataQueryColumns is scoped only by query id, so everyone shares it.
 */
using Mimerex.API.Common.Model.CustomApps;

namespace Mimerex.WebApp.Infrastructure
{
    public static class CacheIdUtils
    {
        public static string CheckDbVersion()
        {
            // The person id is read when the key is built, so a key built for one person will not
            // match reads made while another person is current.
            return $"CheckDbVersion_{PersonPrincipal.CurrentPersonId}";
        }

        public static string HasUserAnySettings()
        {
            return $"HasUserAnySettings_{PersonPrincipal.CurrentPersonId}";
        }

        /// <summary>
        /// The guid is appended as given. A null guid gives just "GridView_", because string
        /// concatenation treats null as empty.
        /// </summary>
        public static string GridView(string guid)
        {
            return "GridView_" + guid;
        }

        public static string SectionImportModel(string guid)
        {
            return "SectionImportModel_" + guid;
        }

        public static string SendMessageBody(string guid)
        {
            return "SendMessageBody_" + guid;
        }

        public static string UserContactDetails()
        {
            return $"UserContactDetails_{PersonPrincipal.CurrentPersonId}";
        }

        public static string NewSolverId(int ticketId)
        {
            return $"NewSolverId_{ticketId}_{PersonPrincipal.CurrentPersonId}";
        }

        public static string NewSolverGroupId(int ticketId)
        {
            return $"NewSolverGroupId_{ticketId}_{PersonPrincipal.CurrentPersonId}";
        }
        public static string ReturnToMainSolver(int ticketId)
        {
            return $"ReturnToMainSolver_{ticketId}_{PersonPrincipal.CurrentPersonId}";
        }

        public static string TicketMessage(int ticketId)
        {
            return $"TicketMessage_{ticketId}_{PersonPrincipal.CurrentPersonId}";
        }

        public static string TicketCost(int ticketId)
        {
            return $"TicketCost_{ticketId}_{PersonPrincipal.CurrentPersonId}";
        }

        public static string AttachmentsForSolver(int ticketId)
        {
            return $"AttachmentsForSolver_{ticketId}_{PersonPrincipal.CurrentPersonId}";
        }

        public static string UniqueUploadIdForSolver(int ticketId)
        {
            return $"UniqueUploadIdForSolver_{ticketId}_{PersonPrincipal.CurrentPersonId}";
        }

        public static string TicketErrors()
        {
            return $"TicketErrors_{PersonPrincipal.CurrentPersonId}";
        }

        public static string AnalyzeInExcel()
        {
            return $"AnalyzeInExcel_{PersonPrincipal.CurrentPersonId}";
        }

        /// <summary>
        /// This key has no person id, so every user reads and fills the same entry for a query.
        /// </summary>
        public static string DataQueryColumns(int queryId)
        {
            return $"DataQueryColumns_{queryId}";
        }

        internal static string ObjectTemplateImportModel(string guid)
        {
            return "ObjectTemplateImportModel_" + guid;
        }

        /// <summary>
        /// Unlike the other per-person keys, this one takes personId as an argument, so it can be
        /// built for someone other than the current person. The entity part is whatever its string
        /// form is.
        /// </summary>
        internal static string EntityCustomTabs(Entity entity, int entityId, int personId)
        {
            return $"EntityCustomTabs_{entity}_{entityId}_{personId}";
        }
    }
}
