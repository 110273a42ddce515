/*
 * Stores an app's scripts: deletes all scripts of one app, or inserts one.
 */
using Mimerex.API.Common.Model.Database;

namespace Mimerex.API.Common.Repository.Interfaces
{
    public interface IScriptRepository
    {
        void DeleteScriptsByAppId(int appId);

        void Insert(Script script);
    }
}
