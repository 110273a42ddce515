/*
 * Carries the absence settings form: a grid of people whose delegate is the current user, the
 * chosen delegate's id, auto-reply and out-of-office flags, and an optional out-of-office date
 * range. OutOfOfficeModel is a simple row of a person's name and delegate absence dates.
 */
using Mimerex.WebApp.Models.Grid;
using System;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Models.Common;
using Mimerex.WebApp.Models.Grid.Callbacks;
using Mimerex.WebApp.Resources;
using Microsoft.AspNetCore.Html;

namespace Mimerex.WebApp.Models
{
    public class AbsenceModel
    {
        public PersonDelegateGrid DelegateGrid { get; set; }

        /// <summary>
        /// Nullable, so the form can carry no delegate at all.
        /// </summary>
        public int? Delegate { get; set; }
        public bool AutoRepliesEnabled { get; set; }
        public bool IsOutOfOfficeAutoReplies { get; set; }
        public bool IsOutOfOffice { get; set; }
        public DateTime? OutOfOfficeSince { get; set; }
        public DateTime? OutOfOfficeUntil { get; set; }
    }

    public class OutOfOfficeModel
    {
        public int PersonId { get; set; }
        public string Name { get; set; }
        public DateTime? OutOfOfficeSince_Delegate { get; set; }
        public DateTime? OutOfOfficeUntil_Delegate { get; set; }
    }

}
