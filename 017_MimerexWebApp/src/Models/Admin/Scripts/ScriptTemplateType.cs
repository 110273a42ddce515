/*
 * Lists script template kinds, from empty and library code to command, action and view templates;
 * numbers are implicit from 0, so inserting a member shifts every later value.
 */
using Mimerex.Global;
using System.Security.Cryptography.Xml;
using System.Web;

namespace Mimerex.WebApp.Models.Admin.Scripts
{
    public enum ScriptTemplateType
    {
        Empty,
        LibCode,
        ICommand,
        IGeneralCommand,
        ITicketAutoAction,
        IActAutoAction,
        ITicketApprovalAutoAction,
        IMailMessageAutoAction,
        IPeriodicAction,
        IView,
        IObjectPropertyAutoAction,
        IObjectMoveAutoAction
    }
}
