/*
 * Groups a script with its compilation result and its loaded assembly.
 */
using Mimerex.API.Common.Model.Database;
using System.Reflection;

namespace Mimerex.Apps.Model
{
    internal class ScriptAssembly
    {
        public Script? Script;
        public CompilationResult? CompilationResult;
        public Assembly? Assembly;
    }
}
