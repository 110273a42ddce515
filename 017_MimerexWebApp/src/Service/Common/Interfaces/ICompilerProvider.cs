/*
 * Returns an ICompiler from Mimerex.Apps through a single method.
 */
using Mimerex.Apps;

namespace Mimerex.WebApp.Service.Common.Interfaces
{
    public interface ICompilerProvider
    {
        ICompiler GetCompiler();
    }
}
