/*
 * Holds the person-or-group choice for the rights page together with its RightsGrid, plus an edit
 * model that copies an EditRightsModel and adds a sections list.
 */
using Mimerex.WebApp.Models.Database;
using Mimerex.WebApp.Models.Slas;
using System;
using System.Web;

namespace Mimerex.WebApp.Models.Rights
{
    public class RightsModel
    {
        public int PersonId { get; set; }
        public int RoleId { get; set; }

        public string Name
        {
            get
            {                
                // RoleId 0 means person mode. For example, new RightsModel(5, false) sets RoleId 5
                // and PersonId 0, so the name comes from tRole.SuggestOne(5).DisplayLine1. After
                // the parameterless constructor both ids are 0, and the person lookup runs for id
                // 0.
                return RoleId == 0 ? tPerson.Get(PersonId).sPerson : tRole.SuggestOne(RoleId).DisplayLine1;
            }
        }

        public RightsGrid grid;

        public RightsModel()
        {
            // The grid starts with neither id set.
            grid = new RightsGrid();
        }

        public RightsModel(int id, bool isPerson)
        {
            grid = new RightsGrid(id, isPerson);
            // For a non-zero id, exactly one of the two ids is non-zero afterwards, matching the
            // id set on the grid.
            PersonId = isPerson ? id : 0;
            RoleId = !isPerson ? id : 0;
        }
    }

    public class EditRightsUserOrRoleModel : EditRightsModel
    {
        public SlasSectionsList sectionsGrid { get; set; }

        /// <summary>
        /// Copies each edit field from the incoming model. This constructor and the parameterless
        /// one both create sectionsGrid, so it is never left null.
        /// </summary>
        public EditRightsUserOrRoleModel(EditRightsModel model)
        {
            this.SectionRightsMemberId = model.SectionRightsMemberId;
            this.SectionIds = model.SectionIds;
            this.RoleEveryone = model.RoleEveryone;
            this.IsPerson = model.IsPerson;
            this.Type = model.Type;
            this.Manager = model.Manager;
            this.MainSolver = model.MainSolver;
            this.Solver = model.Solver;
            this.ExceptionalSolver = model.ExceptionalSolver;
            this.TicketReporter = model.TicketReporter;
            this.Reader = model.Reader;
            this.iHdSectionRightsId = model.iHdSectionRightsId;
            this.liHdSectionRightsHdSectionId = model.liHdSectionRightsHdSectionId;
            this.liHdSectionRightsPersonId = model.liHdSectionRightsPersonId;
            this.liHdSectionRightsRoleId = model.liHdSectionRightsRoleId;
            this.RequesterRoleId = model.RequesterRoleId;
            this.sectionsGrid = new SlasSectionsList(true);
        }

        public EditRightsUserOrRoleModel()
        {
            this.sectionsGrid = new SlasSectionsList(true);
        }
    }

}
