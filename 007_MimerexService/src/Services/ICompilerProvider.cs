/*
 * Hands out an ICompiler instance, so consumers can get a compiler without building one
 * themselves.
 */
using Mimerex.Apps;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;

namespace Mimerex.Service.Services
{
    public interface ICompilerProvider
    {
        ICompiler GetCompiler();
    }
}
