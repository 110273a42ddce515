using Mimerex.API.Common;
using Mimerex.API.Common.Exceptions;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Infrastructure.Attributes;
using Mimerex.WebApp.Models.Database;
using Mimerex.WebApp.Repository.Common.Interfaces;
using Mimerex.WebApp.Resources;
using Dapper.Contrib.Extensions;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Mimerex.WebApp.Models
{
    public class ActModel : tAct
    {
        public ActModel()
        {
        }

        private Guid _uniqueUploadId = Guid.Empty;

        /// <summary>
        /// Creates new ActModel for sending mail comment.
        /// LogisticF.NotificationRulesService.GetNotifyPeopleForComments is called to fill NotifyPeople property.
        /// </summary>
        public static ActModel NewNote(tHdTicket ticket, tPerson fromPerson, bool useTicketAsSubject, int createdBy = -1)
        {
            var act = new ActModel
            {
                Ticket = ticket,
                ActFromPerson = fromPerson,
                liActKindId = (int)tActKind.ActKind.TicketNote,
                CreatedByPersonId = createdBy == -1 ? PersonPrincipal.CurrentPersonId : createdBy
            };

            if (useTicketAsSubject)
            { // ticket can be null, but when created from mobile app we need Subject - can not be null (SQL constraint)
                act.SetTicketSubject();
            }

            return act;
        }

        /// <summary>
        /// Creates new ActModel for sending mail comment.
        /// LogisticF.NotificationRulesService.GetNotifyPeopleForComments is called to fill NotifyPeople property.
        /// </summary>
        public static ActModel NewNote(int ticketId, int fromPersonId, bool useTicketAsSubject, int createdBy = -1)
        {
            var act = new ActModel
            {
                liActHdTicketId = ticketId,
                liActFromPersonId = fromPersonId,
                liActKindId = (int)tActKind.ActKind.TicketNote,
                CreatedByPersonId = createdBy == -1 ? PersonPrincipal.CurrentPersonId : createdBy
            };

            if (useTicketAsSubject) // ticket can be null, but when created from mobile app we need Subject - can not be null (SQL constraint)
            {
                act.SetTicketSubject();
            }

            return act;
        }

        public static ActModel NewAct(tHdTicket ticket, tPerson fromPerson, bool useTicketAsSubject, tActKind.ActKind type, int createdBy = -1)
        {
            var act = new ActModel
            {
                Ticket = ticket,
                ActFromPerson = fromPerson,
                liActKindId = (int)type,
                CreatedByPersonId = createdBy == -1 ? PersonPrincipal.CurrentPersonId : createdBy
            };

            if (useTicketAsSubject)
            { // ticket can be null, but when created from mobile app we need Subject - can not be null (SQL constraint)
                act.SetTicketSubject();
            }

            return act;
        }

        /// <summary>
        /// Creates new ActModel for sending mail comment. LogisticF.NotificationRulesService.GetNotifyPeopleForComments is called to fill NotifyPeople property.
        /// </summary>
        public static ActModel NewAct(int ticketId, int fromPersonId, bool useTicketAsSubject, tActKind.ActKind type, int createdBy = -1)
        {
            var act = new ActModel
            {
                liActHdTicketId = ticketId,
                liActFromPersonId = fromPersonId,
                liActKindId = (int)type,
                CreatedByPersonId = createdBy == -1 ? PersonPrincipal.CurrentPersonId : createdBy
            };

            if (useTicketAsSubject) // ticket can be null, but when created from mobile app we need Subject - can not be null (SQL constraint)
            {
                act.SetTicketSubject();
            }

            return act;
        }

        public static List<string> Translate(int actId)
        {
            using var scope = Infrastructure.Data.ConnectionScope.Get();
            var act = scope.Connection.Get<tAct>(actId, scope.Transaction);

            try
            {
                string mActNotice = act?.mActNotice != null ? act.mActNotice.Substring(0, Math.Min(4000, act.mActNotice.Length)) : null;

                List<string> texts = [act.sAct, mActNotice];

                var translations = Mimerex.API.Common.Translations.Translate(
                    texts, new CultureInfo(PersonPrincipal.CurrentPerson.LocaleId()).TwoLetterISOLanguageName);
                return translations;
            }
            catch (TranslationRequestLenghtExceeded)
            {
                return [Localization.CantTranslateTextIsTooLong];
            }
            catch (TranslationsQuotaExceededException)
            {
                return [Localization.YourDailyQuotaExceeded];
            }
            catch (Exception)
            {
                return [Localization.WeApologizeCheckBack];
            }
        }

        /// <summary>
        /// Get original subject and message for translation
        /// </summary>
        public static List<string> GetOriginal(int actId)
        {
            using var scope = Infrastructure.Data.ConnectionScope.Get();
            var act = scope.Connection.Get<tAct>(actId, scope.Transaction);
            return [act.sAct, act.mActNotice];
        }
    }
}
