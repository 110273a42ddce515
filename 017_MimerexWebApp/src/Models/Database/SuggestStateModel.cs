/*
 * Holds a state's id, localized name and instructions, fixed at construction; SolverGroupRoleId
 * stays null until a caller sets it.
 */
namespace Mimerex.WebApp.Models.Database
{
    public class SuggestStateModel
    {
        public int id { get; private set; }

        public string LocalizedState { get; private set; }

        public string LocalizedInstructions { get; private set; }

        public int? SolverGroupRoleId { get; set; }

        public SuggestStateModel(int id, string name, string instr)
        {
            this.id = id;
            LocalizedState = name;
            LocalizedInstructions = instr;
        }
    }
}
