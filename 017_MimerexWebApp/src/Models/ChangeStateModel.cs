using Mimerex.WebApp.Models.Database;

namespace Mimerex.WebApp.Models
{
    /// <summary>
    /// Model for changing ticket state
    /// </summary>
    public class ChangeStateModel
    {
        /// <summary>
        /// Flag whether to change state
        /// </summary>
        public bool ChangeState { get; set; }

        /// <summary>
        /// State identifier
        /// </summary>
        public int State { get; set; }
    }
}
