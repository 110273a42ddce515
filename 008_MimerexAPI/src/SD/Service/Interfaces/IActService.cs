/*
 * Declares creation of ticket acts and related reads. Three Create overloads differ in whether the
 * ticket and people are passed as ids or as loaded objects. Message retrieval is formatted with a
 * timezone string and a format provider.
 */
using System;
using Mimerex.API.Common.Model;
using Mimerex.API.Common.Model.Database;
using Mimerex.API.SD.Model;

namespace Mimerex.API.SD.Service.Interfaces
{
    public interface IActService
    {
        tAct Create(int ticketId, string subject, HtmlTextModel message, int fromPersonId, int? toPersonId, tActKind.ActKind actKind, ActCreateSettings settings);

        tAct Create(tHdTicket ticket, string subject, HtmlTextModel message, tPerson fromPerson, tPerson toPerson, tActKind.ActKind actKind, ActCreateSettings settings);

        /// <summary>
        /// This overload mixes an int ticket id with tPerson objects; toPersonId is nullable only
        /// in the first, all-id overload.
        /// </summary>
        tAct Create(int ticket, string subject, HtmlTextModel message, tPerson fromPerson, tPerson toPerson, tActKind.ActKind actKind, ActCreateSettings settings);

        bool CanRead(int personId, int actId);

        string GetOriginalMessage(tAct act, string timezone, IFormatProvider formatProvider);

        string GetLastMessageToRequester(int ticketId, string timezone, IFormatProvider formatProvider);

        void CreateActAboutNewBoundTicket(int ticketId, string ticketMark);
    }
}
