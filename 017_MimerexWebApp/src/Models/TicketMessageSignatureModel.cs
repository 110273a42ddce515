/*
 * Adds a Message body that, when built with a ticket id, starts with the current user's default
 * e-mail signature for that ticket. With no signature the message is empty; otherwise a line break
 * is placed before the signature.
 */
using System.ComponentModel.DataAnnotations;
using Mimerex.WebApp.Infrastructure;

namespace Mimerex.WebApp.Models
{
    public abstract class TicketMessageSignatureModel : TicketActionModel
    {
        public abstract string Message { get; set; }

        public TicketMessageSignatureModel()
        {
        }

        public TicketMessageSignatureModel(int id) : base(id)
        {
            InsertSignature();
        }

        public void clearMessage()
        {
            Message = "";
        }

        private void InsertSignature()
        {
            string defaultSignature = PersonPrincipal.CurrentPerson.DefaultEmailSignature(TicketId);
            Message = string.IsNullOrEmpty(defaultSignature) ? "" : ("<br />" + defaultSignature);
        }
    }
}
