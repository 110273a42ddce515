/*
 * Outcome of compiling a script: a metadata reference, result bytes, errors, warnings, results for
 * dependencies and a success flag.
 */
using Microsoft.CodeAnalysis;
using System.Collections.Generic;

namespace Mimerex.Apps.Model
{
    public class CompilationResult
    {
        public MetadataReference? Reference;
        public byte[]? Result;
        public IEnumerable<CompilationModel>? CompilationErrors;
        public IEnumerable<CompilationModel>? CompilationWarnings;
        public IEnumerable<CompilationResult>? Dependencies;
        public bool CompilationSucceeded;
    }
}
