using Mimerex.API.Common.Enums;
using Mimerex.API.Common.Model;
using Mimerex.API.Common.Model.Database;
using Mimerex.API.Common.Model.TMS;
using Mimerex.API.Resources.Helpers;
using System.Web;
using Database = Mimerex.API.Common.Model.Database;
using Internal = Mimerex.API.Common.Model.Internal;

namespace Mimerex.API.SD.Model
{
    /// <summary>
    /// The template variable names themselves are the constants in TemplatesVariablesConsts.
    /// </summary>
    internal class TemplateVariablesModel
    {
    }
}
