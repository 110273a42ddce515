/*
 * Carries an optional icon id and its system, in-use and multiselect flags as a plain settable
 * parameter object.
 */
using Newtonsoft.Json;
using Mimerex.WebApp.Repository.AM.Interfaces;
using Mimerex.WebApp.Repository.AM;
using Mimerex.WebApp.Service.AM.Interfaces;

namespace Mimerex.WebApp.Models.Commands
{
    public class AMIconsHelper
    {
        public int? IconId { get; set; }
        public bool System { get; set; }
        public bool IsUsed { get; set; }
        public bool Multiselect { get; set; }
    }
}
