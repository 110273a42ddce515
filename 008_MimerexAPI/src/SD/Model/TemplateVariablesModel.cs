/*
 * Declares an empty internal class with no members and no data.
 */
using Mimerex.API.Common.Model;
using Mimerex.API.Common.Model.Database;
using System.Web;
using Database = Mimerex.API.Common.Model.Database;

namespace Mimerex.API.SD.Model
{
    internal class TemplateVariablesModel
    {
    }
}
