/*
 * Picks the localized alert text shown to a user mentioned in a ticket, based on where the mention
 * happened and who wrote it.
 */
using Mimerex.API.SD.Model;
using Mimerex.API.Resources;

namespace Mimerex.API.Utils
{
    static class MentionAlertHelper
    {
        public static string GetMentionAlertText(MentionContext context, string authorName = null)
        {
            // Each known context formats its own template with the author's name. Without a name,
            // or for any other context, the short generic alert is returned unformatted.
            if(!string.IsNullOrEmpty(authorName))
            {
                return context switch
                {
                    MentionContext.NewTicketDescription => string.Format(Localization.MentionedInNewTicketAlertText, authorName),
                    MentionContext.Resolve => string.Format(Localization.MentionedInResolveAlertText, authorName),
                    MentionContext.Note => string.Format(Localization.MentionedInNoteAlertText, authorName),
                    MentionContext.SetDueDate => string.Format(Localization.MentionedInSetDueDateAlertText, authorName),
                    MentionContext.MoveToService => string.Format(Localization.MentionedInMoveToServiceAlertText, authorName),
                    MentionContext.AssignToSolver => string.Format(Localization.MentionedInAssignToSolverAlertText, authorName),
                    MentionContext.Reopen => string.Format(Localization.MentionedInReopenAlertText, authorName),
                    _ => Localization.MentionedInTicketShortAlert,
                };
            }
            return Localization.MentionedInTicketShortAlert;
        }
    }
}
