using Mimerex.API.Common.Model.Database;
using Mimerex.Apps.Model;
using Dapper;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using System.Collections.Generic;

namespace Mimerex.Apps
{
    /// <summary>
    /// Outcomes come back as CompilationResult, with a success flag and diagnostics. CompileApp
    /// gives one result per script id.
    /// </summary>
    public interface ICompiler
    {
        // compile script - returns compiled script
        public CompilationResult Compile(Script script);

        // compile app - returns compiled scripts by id
        public IDictionary<int, CompilationResult> CompileApp(int appId);

        // compile library script - returns compiled library script
        public CompilationResult CompileLibrary(Script library);
    }
}
