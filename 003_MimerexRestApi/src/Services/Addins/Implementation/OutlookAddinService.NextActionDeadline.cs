using System;
using System.Data.SqlClient;
using Mimerex.API.Common.Parameters.Database;
using Mimerex.API.Common.Model.Database;
using Mimerex.Rest.Api.Services.Common.Implementation;
using Mimerex.Rest.Api.Resources;
using Dapper;
using Newtonsoft.Json.Linq;
using AutoMapper;
using Mimerex.API;
using DynamicODataToSQL;
using System.Security.Cryptography;
using AK;
using Mimerex.API.Common.Model.AKModel;
using Mimerex.Rest.Api.Services.Infrastructure;
using Mimerex.API.Common.Model.OutlookAddin;
using Microsoft.ApplicationInsights.DataContracts;
using OK = Mimerex.Rest.Api.Services.Tickets.Implementation;
using Mimerex.API.Common.Model.Hd;
using Mimerex.API.Common;
using Mimerex.Rest.Api.Services.Tickets;
namespace Mimerex.Rest.Api.Services.Addins.Implementation
{
    internal partial class OutlookAddinService : BaseService, IOutlookAddinService
    {
        #region "Private Methods"
        /// <summary>
        /// Gets the next action deadline of the ticket as text. Depending on the value of "onlyRequesterOrRequestParticipant", it is either
        /// the next action deadline for the requester only or the overall next action deadline.
        /// </summary>
        /// <param name="model"></param>
        /// <param name="person">The person (can also be null)</param>
        /// <param name="onlyRequesterOrRequestParticipant">If set to true, the deadline for the requester only is used, otherwise the overall deadline is used.</param>
        /// <returns>string with the value of next action deadline</returns>
        private string GetNextActionDeadline(dynamic model, tPerson person, bool onlyRequesterOrRequestParticipant)
        {
            string nextActionDeadline = "-";

            // Internal target deadline (overall deadline only)
            if (model.IsNextActionInternalTarget && !onlyRequesterOrRequestParticipant)
            {
                // Overall mode only: an internal target is shown as a plain local time, bypassing
                // the pause and varies checks. In requester-only mode this branch is skipped and
                // the requester deadline is evaluated below.
                nextActionDeadline = Person.ConvertUtcToPersonLocal(person, model.NextActionDeadline).ToString("g", personService.GetPersonCultureInfoOrDefault(person));
            }
            else
            {
                // SLA Pause
                if (model.IsSlaPaused && (!model.IsDeadlineSetManually || model.FirstReactionActId != null))
                {
                    // A paused SLA replaces the date with text. A manually set deadline counts as
                    // paused only once a first reaction exists. A pending waiting act names the
                    // requester; otherwise the ticket state is put into the message.
                    nextActionDeadline = model.WaitingActId != null ? Localization.UnknownWaitingForRequester.ToLower() : string.Format(Localization.UnknownDashStateName, model.TicketState);
                }
                // Deadline can vary
                else if (model.SlaPause && model.FirstReactionActId != null && ((!onlyRequesterOrRequestParticipant && model.NextActionDeadline != null) || (onlyRequesterOrRequestParticipant && model.NextActionDeadlineForRequesterOnly != null)))
                {
                    // The else-if condition above already ensures the chosen deadline is non-null,
                    // so exactly one of these two branches runs.
                    if (!onlyRequesterOrRequestParticipant && model.NextActionDeadline != null)
                    {
                        // "g" is the short date plus short time pattern of the person's culture.
                        // The can-vary reason is looked up per ticket and appended after a space.
                        nextActionDeadline = Person.ConvertUtcToPersonLocal(person, model.NextActionDeadline).ToString("g", personService.GetPersonCultureInfoOrDefault(person)) + " " + GetDeadlineCanVaryReason(model.iHdTicketId, person);
                    }
                    else if (onlyRequesterOrRequestParticipant && model.NextActionDeadlineForRequesterOnly != null)
                    {
                        nextActionDeadline = Person.ConvertUtcToPersonLocal(person, model.NextActionDeadlineForRequesterOnly).ToString("g", personService.GetPersonCultureInfoOrDefault(person)) + " " + GetDeadlineCanVaryReason(model.iHdTicketId, person);
                    }
                }
                // Normal, open ticket with next action deadline
                else
                {
                    // If the deadline for the current mode is null, neither branch runs and the
                    // "-" placeholder is returned.
                    if (!onlyRequesterOrRequestParticipant && model.NextActionDeadline != null)
                    {
                        nextActionDeadline = Person.ConvertUtcToPersonLocal(person, model.NextActionDeadline).ToString("g", personService.GetPersonCultureInfoOrDefault(person));
                    }
                    else if (onlyRequesterOrRequestParticipant && model.NextActionDeadlineForRequesterOnly != null)
                    {
                        nextActionDeadline = Person.ConvertUtcToPersonLocal(person, model.NextActionDeadlineForRequesterOnly).ToString("g", personService.GetPersonCultureInfoOrDefault(person));
                    }
                }
            }
            // The result is never null: at minimum "-" is returned.
            return nextActionDeadline;
        }
        #endregion
    }
}
