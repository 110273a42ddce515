/*
 * Resolves which person a detail page shows. Get checks its sources in a fixed order: helpdesk
 * ticket, then act, then explicit id, then the current user; the first one present wins. For
 * ticket and act sources the stored person record is loaded and its contact fields are overwritten
 * in memory with the values kept on the ticket or act, so the page shows the details as recorded
 * there. Get does not set HasUnconfirmedAssets.
 */
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Infrastructure.Data;
using Mimerex.WebApp.Models.Database;
using Dapper.Contrib.Extensions;
using System.Net;

namespace Mimerex.WebApp.Models
{
    public class PersonDetailsModel
    {
        public tPerson PersonDetail { get; set; }

        public bool HasUnconfirmedAssets { get; set; }

        /// <summary>
        /// ticketId takes precedence over actId, and actId over id. A non-zero id equal to the
        /// guest person's id matches neither id branch, so PersonDetail stays null. A null id or 0
        /// means the current user.
        /// </summary>
        public static PersonDetailsModel Get(int? id, int? ticketId, int? actId)
        {
            var personDetailModel = new PersonDetailsModel();
            tPerson person = null;    

            if (ticketId.HasValue)
            {
                tHdTicket ticket = null;
                using (ConnectionScope.Get())
                {
                    ticket = tHdTicket.Get(ticketId.Value);

                    // A ticket id with no matching ticket is answered with 404 Not Found.
                    if(ticket == null)
                    {
                        throw new CustomHttpException(HttpStatusCode.NotFound);
                    }

                    person = tPerson.Get(ticket.liHdTicketUserPersonId);
                    
                    // Nothing here saves these assignments; they only change what this model
                    // shows. The ticket branch also copies Email2 and Phone2, which the act branch
                    // does not.
                    person.sPerson = ticket.sHdTicketUser; 
                    person.sPersonEmail = ticket.sHdTicketUserEmail;
                    person.sPersonPhone = ticket.sHdTicketUserPhone;
                    person.mPersonContact = ticket.mHdTicketUserContact;
                    person.sPersonMobile = ticket.sHdTicketUserMobile;
                    person.sPersonOffice = ticket.sHdTicketUserOffice;
                    person.sPersonDepartment =  ticket.sHdTicketUserDepartment;
                    person.sPersonWorkPosition = ticket.sHdTicketUserWorkPosition;
                    person.sPersonCompany = ticket.sHdTicketUserCompany;
                    person.Email2 = ticket.UserEmail2;
                    person.Phone2 = ticket.UserPhone2;
                }
            }
            else if (actId.HasValue)
            {
                tAct act;
                using (var scope = ConnectionScope.Get())
                {
                    // Loads the act through Dapper.Contrib on the scope's connection, inside its
                    // transaction.
                    act = scope.Connection.Get<tAct>(actId.Value, scope.Transaction);

                    // When the act has no sender person, the system person is shown instead,
                    // without the act's sender fields.
                    if(act.liActFromPersonId != null)
                    {
                        person = scope.Connection.Get<tPerson>(act.liActFromPersonId, scope.Transaction);

                        person.sPerson = act.sActFrom;
                        person.sPersonEmail = act.sActFromEmail;
                        person.sPersonPhone = act.sActFromPhone;
                        person.mPersonContact = act.mActFromContact;
                        person.sPersonMobile = act.sActFromMobile;
                        person.sPersonOffice = act.sActFromOffice;
                        person.sPersonDepartment = act.sActFromDepartment;
                        person.sPersonWorkPosition = act.sActFromWorkPosition;
                        person.sPersonCompany = act.sActFromCompany;
                    }
                    else
                    {
                        person = tPerson.GetSystemPerson();
                    }
                }
            }
            else if (id != null && id != 0 && id != API.Common.Person.GetGuest().iPersonId)
            {
                //user is concrete
                person = tPerson.Get((int)id);
            }
            else if(id == null || id == 0)
            {
                //current user
                person = PersonPrincipal.CurrentPerson;
            }

            personDetailModel.PersonDetail = person;


            return personDetailModel;
        }

    }
}
