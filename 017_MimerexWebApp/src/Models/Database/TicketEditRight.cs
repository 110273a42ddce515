namespace Mimerex.WebApp.Models.Database
{
    /// <summary>
    /// Role bits of dbo.ftHdSectionAccess (1 manager, 2 operator, 4 solver, ...) that a person
    /// needs in a section for an edit.
    /// </summary>
    [Flags]
    public enum TicketEditRight
    {
        /// <summary>Manager, operator or solver (as TicketTemplateModel.RequiredRolesForSections).</summary>
        SectionTicketTemplates = 7,
    }
}
