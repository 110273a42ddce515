/*
 * Declared without an access modifier, so it is internal to this assembly. It covers synchronous
 * ticket header and detail models per locale, a named tuple of a ticket's base fields, and an
 * async list of system mail addresses.
 */
using Mimerex.API.Common.Model.Database;
using Mimerex.Rest.Api.Models;
using Mimerex.Rest.Api.Models.Common;
using System.Collections;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

namespace Mimerex.Rest.Api.Repositories.Addins
{
    interface IOutlookAddinRepository
    {
        TicketHeaderModel GetTicketHeaderData(int ticketId, int localeId);
        TicketDetailModel GetTicketGeneralData(int ticketId, int localeId);
        (string ticketName, int ticketUserPersonId, string ticketUserName, int libraryIconId, int pageHeaderColorId) GetTicketBaseData(int ticketId);
        Task<IEnumerable<string>> GetSystemMailAddresses();
    }
}
