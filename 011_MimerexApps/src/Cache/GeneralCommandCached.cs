/*
 * Wraps an IGeneralCommand and passes CommandDesc and Run straight to it. Show results are cached
 * per command type and person through CacheUtil.
 */
using Mimerex.API.Utils;
using Mimerex.Apps.API;
using Microsoft.Data.SqlClient;
using System;
using System.Reflection;

namespace Mimerex.Apps.Cache
{
    internal class GeneralCommandCached : IGeneralCommand
    {
        private readonly IGeneralCommand OriginalInstance;
        public GeneralCommandCached(IGeneralCommand instance)
        {
            OriginalInstance = instance;
        }
        public CommandDesc CommandDesc { get => OriginalInstance.CommandDesc; set => OriginalInstance.CommandDesc = value; }

        public Tuple<bool, string, string> Run(SqlConnection con, int personId)
        {
            return OriginalInstance.Run(con, personId);
        }

        public bool Show(SqlConnection con, int personId)
        {
            // The key joins the module version id, the full type name and the person id, so a
            // different module version of the same class uses its own entries. The connection is
            // used only when the cache has no entry.
            return CacheUtil.GetOrCreateCachedItem($"{OriginalInstance.GetType().Module.ModuleVersionId}_{OriginalInstance.GetType().FullName}_{personId}", () => OriginalInstance.Show(con, personId), 10);
        }

        /// <summary>
        /// Reports the wrapped type's name, since GetType on this wrapper would give
        /// GeneralCommandCached.
        /// </summary>
        public string GetOriginalCommandClassName => OriginalInstance.GetType().Name;

    }
}
