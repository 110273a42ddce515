/*
 * Extends the new-ticket form with the fields used to record a ticket: requester contacts, the
 * starting activity kind, solver assignment, an optional state change and a link to another
 * ticket. Two computed properties read shared state: IsRequesterOnly checks the current person's
 * roles in the ticket's section, and KeepValuesOnSectionChange reads a database setting.
 * RequesterContactsViewModel holds the requester's contact details and is filled from a person
 * through PersonMapper.
 */
using Mimerex.API.Common;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Models.Database;
using Mimerex.WebApp.Mappers.Common;
using Mimerex.WebApp.Resources;
using Microsoft.AspNetCore.Mvc.Rendering;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace Mimerex.WebApp.ViewModels.SD.Ticket
{
    public class RecordTicketViewModel : NewTicketViewModel
    {
        [Display(Name = nameof(Localization.UnregisteredUser), ResourceType = typeof(Localization))]
        public bool UnregisteredUser { get; set; }
        /// <summary>
        /// The null! only silences the nullable warning; no instance is created here, so the
        /// property must be assigned before it is used.
        /// </summary>
        public RequesterContactsViewModel RequesterContacts { get; set; } = null!;

        [Display(Name = nameof(Localization.NewTicketActKind), ResourceType = typeof(Localization))]
        public int StartingActKind { get; set; }
        /// <summary>
        /// Declared non-null but null at runtime until a caller supplies the list.
        /// </summary>
        public IEnumerable<SelectListItem> AvailableActKinds { get; set; } = null!;

        [Display(Name = nameof(Localization.TakeThis), ResourceType = typeof(Localization))]
        public bool TakeThis { get; set; }

        [Display(Name = nameof(Localization.Assign), ResourceType = typeof(Localization))]
        public bool Assign { get; set; }

        [Display(Name = nameof(Localization.SolverGroup), ResourceType = typeof(Localization))]
        public int? SolverGroupId { get; set; }

        public int SolverAssignMode { get; set; }

        [Display(Name = nameof(Localization.Solver), ResourceType = typeof(Localization))]
        public int? SolverPersonId { get; set; }

        [Display(ResourceType = typeof(Localization), Name = nameof(Localization.MessageForSolver))]
        public string? MessageForSolver { get; set; }
        public bool CheckChangeState { get; set; }
        public int? NewStateId { get; set; }

        public Guid Solver_UniqueUploadId { get; set; }
        public int LinkedTicketId { get; set; }
        public bool CopyValues { get; set; }
        public string LinkedTicketTagName { get; set; }
        public Mimerex.WebApp.ViewModels.SD.Ticket.TicketRelation.TicketRelationViewModel Relation { get; set; }
        public bool IsTemplateUsed { get; set; }
        public string? PhoneNumberFromCallCentre { get; set; }

        public bool KeepSlaForObject { get; set; }
        public string DefaultCaption
        {
            get
            {
                // Picks the caption by LinkedTicketId: any positive id, for example 5, adds the
                // Linked resource text between New and Request, while 0 or a negative id gives the
                // plain caption.
                if (LinkedTicketId > 0)
                    return $"{Localization.New} {Localization.Linked} - {Localization.Request}";
                else
                    return $"{Localization.New} - {Localization.Request}";
            }
        }

        public bool TemplateSlaUsed { get; set; }
        public bool IsRequesterOnly
        {
            get
            {
                // True only when the ticket has a section (id above 0), the current person is a
                // requester there, and they hold none of the four combined roles and no reporter
                // rights in that section. An id of 0 short-circuits before any role lookup.
                if (this.liHdTicketHdSectionId > 0 && PersonPrincipal.CurrentPerson.IsSectionRequester(this.liHdTicketHdSectionId))
                {
                    // Combines the four section roles into a single flags value so that one
                    // HaveTicketRole call can test them together.
                    var roles = tPerson.TicketRoles.SectionSolver | tPerson.TicketRoles.SectionOperator | tPerson.TicketRoles.SectionManager | tPerson.TicketRoles.SectionExceptionalSolver;
                    return 
                        !PersonPrincipal.CurrentPerson.HaveTicketRole(null, this.liHdTicketHdSectionId, roles) &&
                        !PersonPrincipal.CurrentPerson.IsSectionRequestsReporter(this.liHdTicketHdSectionId);
                }

                return false;
            }
        }

        public bool KeepValuesOnSectionChange
        {
            // Read from DbProperty on every access. Because it has only a getter, model binding
            // cannot set it.
            get { return DbProperty.WebApp_KeepValuesOnSectionChange; }
        }

        public bool AddRequired { get; set; }
    }

    public class RequesterContactsViewModel
    {
        /// <summary>
        /// Each contact field is declared non-null but holds null at runtime until it is assigned.
        /// </summary>
        public string sPerson { get; set; } = null!;
        public string sPersonMobile { get; set; } = null!;
        public string sPersonEmail { get; set; } = null!;
        public string Email2 { get; set; } = null!;
        public string sPersonPhone { get; set; } = null!;
        public string Phone2 { get; set; } = null!;
        public string sPersonCompany { get; set; } = null!;
        public string sPersonDepartment { get; set; } = null!;
        public string sPersonWorkPosition { get; set; } = null!;
        public string sPersonOffice { get; set; } = null!;
        public string mPersonContact { get; set; } = null!;

        /// <summary>
        /// All field mapping is done by PersonMapper, and this method adds nothing to the result.
        /// </summary>
        public static RequesterContactsViewModel FromPerson(tPerson person)
        {
            var contacts = PersonMapper.ToRequesterContactsViewModel(person);
            return contacts;
        }
    }
}
