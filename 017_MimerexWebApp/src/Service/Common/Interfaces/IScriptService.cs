/*
 * Handles scripts within an app: library code, delete, name checks, create or update, fetch, and
 * compiling to a set of CompilationModel results.
 */
using Mimerex.API.Common.Model.Database;
using Mimerex.Apps.Model;

namespace Mimerex.WebApp.Service.Common.Interfaces
{
    public interface IScriptService
    {
        string GetLibCode(int appId);
        void Delete(int scriptId);
        bool IsNameAlreadyUsed(int appId, int? scriptId, string name);
        bool IsNameValid(string name);
        Script UpdateOrCreate(Script scriptModel);
        Script GetById(int scriptId);
        IEnumerable<CompilationModel> Compile(Script model);
    }
}
