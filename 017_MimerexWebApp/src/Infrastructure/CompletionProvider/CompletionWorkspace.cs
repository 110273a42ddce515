/*
 * Keeps an in-memory Roslyn project holding the user's code as "File.cs" and optional library code
 * as "LibFile.cs", and answers hover, tab-completion, diagnostics and signature-help requests
 * against it. Create builds the MEF host, the ad-hoc workspace and the empty project; UpdateCode
 * must then add the main document before any query. Diagnostics, hover and signature help share
 * one CSharpCompilation built from both syntax trees. That compilation is cached with its emit
 * result, semantic model and trees until UpdateCode sees changed text, while tab completion works
 * on the Document itself.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Reflection;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.Host.Mef;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.Emit;
using System.Collections.Generic;
using Mimerex.Apps;
using Mimerex.WebApp.Infrastructure.CompletionProvider.Api;

namespace Mimerex.WebApp.Infrastructure.CompletionProvider
{
    class CompletionWorkspace
    {
        /// <summary>
        /// Roslyn projects are immutable snapshots: every add or remove returns a new one, so this
        /// field is reassigned to keep the latest.
        /// </summary>
        private Project project;
        /// <summary>
        /// Kept apart from the project because GetCompilationAsync builds its own compilation and
        /// must pass the same references.
        /// </summary>
        private List<MetadataReference> metadataReferences;

        /// <summary>
        /// Holds the last text applied to each document and is compared with == to skip unchanged
        /// updates; null means nothing applied yet or the document was reset.
        /// </summary>
        private string previousCode;
        private string previousLibCode;
        private Document document;
        private Document libDocument;
        /// <summary>
        /// Each cache is null when it must be rebuilt; UpdateCode clears them and the Get methods
        /// refill them lazily.
        /// </summary>
        private CSharpCompilation compilationCache;
        private EmitResult emitResultCache;
        private SemanticModel semanticModelCache;
        private SyntaxTree syntaxTreeCache;
        private SyntaxTree libSyntaxTreeCache;

        private TabCompletionProvider tabCompletionProvider;
        private CodeCheckProvider codeCheckProvider;
        private HoverInformationProvider hoverInformationProvider;
        private SignatureHelpProvider signatureHelpProvider;

        public static CompletionWorkspace Create(IEnumerable<Assembly> libAssemblies = null, IEnumerable<string> assemblyNames = null)
        {
            // These assemblies supply the workspace and C# language services that MEF composes;
            // Assembly.Load throws if one cannot be found.
            List<Assembly> assembliesToLoad = new List<Assembly>
            {
                Assembly.Load("Microsoft.CodeAnalysis.Workspaces"),
                Assembly.Load("Microsoft.CodeAnalysis.CSharp.Workspaces"),
                Assembly.Load("Microsoft.CodeAnalysis.Features"),
                Assembly.Load("Microsoft.CodeAnalysis.CSharp.Features")
            };

            if (libAssemblies != null)
            {
                foreach (var assembly in libAssemblies)
                {
                    // Caller assemblies join the MEF composition only; they do not become metadata
                    // references of the compiled code.
                    assembliesToLoad.Add(assembly);
                }
            }

            List<MetadataReference> metadataReferences = Compiler.GetBaseReferences().ToList();

            if (assemblyNames != null)
            {
                foreach (string assemblyName in assemblyNames)
                {
                    metadataReferences.Add(MetadataReference.CreateFromFile(assemblyName));
                }
            }

            MefHostServices host = MefHostServices.Create(assembliesToLoad);

            AdhocWorkspace customWorkspace = new AdhocWorkspace(host, "Custom");

            ProjectInfo projectInfo = ProjectInfo.Create(ProjectId.CreateNewId(),
                VersionStamp.Create(), "TempProject", "TempProject", "C#")
                .WithMetadataReferences(metadataReferences);

            // Create a temporary project
            Project project = customWorkspace.AddProject(projectInfo);

            CompletionWorkspace result = new CompletionWorkspace
            {
                project = project,
                metadataReferences = metadataReferences
            };

            return result;
        }

        /// <summary>
        /// Updates the code and the library code with an updated version
        /// </summary>
        /// <param name="code"></param>
        /// <param name="libCode"></param>
        public void UpdateCode(string code, string libCode)
        {
            // The library is updated first. When it changed, previousCode is reset, so the main
            // document is re-added in the same call even if its text is unchanged, which also
            // clears the main tree and semantic model caches. Example: UpdateCode("a", "b")
            // followed by UpdateCode("a", "c") rebuilds both documents.
            bool libChanged = UpdateDocument(ref libDocument, ref previousLibCode, "LibFile.cs", libCode);
            if (libChanged)
            {
                compilationCache = null;
                emitResultCache = null;
                libSyntaxTreeCache = null;
                previousCode = null;
            }

            bool mainChanged = UpdateDocument(ref document, ref previousCode, "File.cs", code);
            if (mainChanged)
            {
                compilationCache = null;
                emitResultCache = null;
                semanticModelCache = null;
                syntaxTreeCache = null;
            }
        }

        private bool UpdateDocument(ref Document doc, ref string prevCode, string fileName, string code)
        {
            // Equal text, including null after null, changes nothing and keeps every cache.
            if (prevCode == code)
            {
                return false;
            }

            prevCode = code;

            // The old document is removed before a new one is added, so the project never holds
            // two documents for the same file.
            if (doc != null && project.ContainsDocument(doc.Id))
            {
                project = project.RemoveDocument(doc.Id);
            }

            // Null code leaves the file out of the project; for the library, GetLibSyntaxTreeAsync
            // then returns null and the compilation uses the main tree alone.
            if (code == null)
            {
                doc = null;
                return true;
            }

            doc = project.AddDocument(fileName, code, null, null);
            // AddDocument returns a document inside a new project snapshot; taking that snapshot
            // here lets the next RemoveDocument act on the project that contains the document.
            project = doc.Project;
            return true;
        }

        public async Task<HoverInfoResult> GetHoverInformation(int position)
        {
            SemanticModel semanticModel = await GetSemanticModel();
            hoverInformationProvider ??= new HoverInformationProvider();
            return await hoverInformationProvider.Provide(document, position, semanticModel);
        }
        public async Task<IEnumerable<TabCompletionResult>> GetTabCompletion(int position, CancellationToken cancellationToken)
        {
            tabCompletionProvider ??= new TabCompletionProvider();
            return await tabCompletionProvider.Provide(document, position, cancellationToken);
        }
        public async Task<IEnumerable<CodeCheckResult>> GetCodeCheckResults(CancellationToken cancellationToken)
        {
            // The emit covers both files, so diagnostics located in LibFile.cs are returned too,
            // each with offsets in its own file.
            EmitResult emitResult = await GetEmitResultAsync();
            codeCheckProvider ??= new CodeCheckProvider();
            return await codeCheckProvider.Provide(emitResult, document, cancellationToken);
        }
        public async Task<SignatureHelpResult> GetSignatureHelp(int position, CancellationToken cancellationToken)
        {
            SemanticModel semanticModel = await GetSemanticModel();
            signatureHelpProvider ??= new SignatureHelpProvider();
            return await signatureHelpProvider.Provide(document, position, semanticModel, cancellationToken);
        }
        private async Task<CSharpCompilation> GetCompilationAsync()
        {
            if (compilationCache == null)
            {
                List<SyntaxTree> trees = await GetAllSyntaxTreesAsync();

                var options = new CSharpCompilationOptions(
                    OutputKind.DynamicallyLinkedLibrary);

                compilationCache = CSharpCompilation.Create(
                    "Temp",
                    trees,
                    this.metadataReferences,
                    options);
            }

            return compilationCache;
        }
        private async Task<EmitResult> GetEmitResultAsync()
        {
            if (emitResultCache == null)
            {
                CSharpCompilation compilation = await GetCompilationAsync();
                // The emitted assembly bytes are discarded with the stream; only the diagnostics
                // in the result matter here.
                using var outputStream = new MemoryStream();
                emitResultCache = compilation.Emit(outputStream);
            }

            return emitResultCache;
        }
        private async Task<SemanticModel> GetSemanticModel()
        {
            if (semanticModelCache == null)
            {
                SyntaxTree syntaxTree = await GetSyntaxTreeAsync();
                CSharpCompilation comp = await GetCompilationAsync();
                // The second argument is ignoreAccessibility, so lookups also see members that
                // would be inaccessible at that point; only the main tree gets a model.
                semanticModelCache = comp.GetSemanticModel(syntaxTree, true);
            }

            return semanticModelCache;
        }
        private async Task<SyntaxTree> GetSyntaxTreeAsync()
        {
            // GetSemanticModel needs the same tree instance that went into the compilation, and
            // both read it from this cache.
            return syntaxTreeCache ??= await document.GetSyntaxTreeAsync();
        }

        /// <summary>
        /// Pokud libDocument je null, vrátí null.
        /// Jinak vrátí SyntaxTree pro libDocument (s cache).
        /// </summary>
        private async Task<SyntaxTree> GetLibSyntaxTreeAsync()
        {
            if (libDocument == null)
            {
                return null;
            }
            return libSyntaxTreeCache ??= await libDocument.GetSyntaxTreeAsync();
        }

        /// <summary>
        /// Vrátí seznam SyntaxTree pro document a (pokud existuje) libDocument.
        /// </summary>
        private async Task<List<SyntaxTree>> GetAllSyntaxTreesAsync()
        {
            List<SyntaxTree> trees = new List<SyntaxTree>();

            // The main tree is added first; the library tree follows only when library code was
            // given.
            SyntaxTree docTree = await GetSyntaxTreeAsync();
            trees.Add(docTree);

            SyntaxTree libTree = await GetLibSyntaxTreeAsync();
            if (libTree != null)
            {
                trees.Add(libTree);
            }

            return trees;
        }
    }
}
