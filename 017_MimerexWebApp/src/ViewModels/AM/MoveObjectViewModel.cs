/*
 * Form data for moving one or more objects to a destination. Ids and the Objects string name what
 * moves, DestId is the target, and the boolean flags, comment and ticket id are posted along with
 * them.
 */
using Mimerex.API.Internal;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Models.AM.Object;
using Mimerex.WebApp.Models.Database;
using static Mimerex.WebApp.Models.Database.tblDict;
using Mimerex.WebApp.Repository.AM.Interfaces;
using Mimerex.WebApp.Resources;
using Mimerex.WebApp.Service.Common.Interfaces;
using Mimerex.WebApp.Service.Common;
using Microsoft.AspNetCore.Mvc.Rendering;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace Mimerex.WebApp.ViewModels.AM
{
    public class MoveObjectViewModel
    {
        /// <summary>
        /// Ids and Objects can both describe the selection, and nothing in this class keeps the two
        /// in step.
        /// </summary>
        public IEnumerable<int> Ids { get; set; }

        public String Objects { get; set; }

        public String ClassName { get; set; }

        public String ObjectName { get; set; }

        public int? DestId { get; set; }

        public string AutoActionErrorMessage { get; set; }

        public bool ForceCheck { get; set; }

        public bool RulesConfirmed { get; set; }

        public bool Templates { get; set; }

        public bool IsDetail { get;  set; }

        public bool MovingComputerOrUser { get;  set; }

        public IEnumerable<int> DestIdsForUserComputerInfoText { get; set; }

        /// <summary>
        /// Validation rejects comments longer than 255 characters and takes its message from the
        /// FieldLongerThan255 localization resource.
        /// </summary>
        [StringLength(255, ErrorMessageResourceName = "FieldLongerThan255", ErrorMessageResourceType = typeof(Resources.Localization))]
        public string CommentForRecipient { get; set; }

        public bool ShowCommentForRecipientField { get;  set; }

        public int? TicketId { get; set; }
    }
}
