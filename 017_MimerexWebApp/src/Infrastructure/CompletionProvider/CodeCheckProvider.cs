using System.Threading;
using System.Threading.Tasks;
using System.Collections.Generic;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.Emit;
using Microsoft.CodeAnalysis.Text;
using Mimerex.WebApp.Infrastructure.CompletionProvider.Api;

namespace Mimerex.WebApp.Infrastructure.CompletionProvider
{
    class CodeCheckProvider
    {
        /// <summary>
        /// Each diagnostic of the emit result maps to one result, in order. Severities other than
        /// Error, Warning and Info (Roslyn's Hidden) become Hint. Offsets come from the diagnostic's source span,
        /// and the keyword is cut at that span from the text of the file the diagnostic lies in,
        /// or from the main document text when the diagnostic has no source location.
        /// </summary>
        public async Task<IEnumerable<CodeCheckResult>> Provide(EmitResult emitResult, Document document, CancellationToken cancellationToken)
        {
            List<CodeCheckResult> result = new List<CodeCheckResult>();

            // Add diagnostics
            foreach (Diagnostic codeIssue in emitResult.Diagnostics)
            {
                // Determine the severity of the issue
                CodeCheckSeverity sev = codeIssue.Severity == DiagnosticSeverity.Error ? CodeCheckSeverity.Error :
                    (codeIssue.Severity == DiagnosticSeverity.Warning ? CodeCheckSeverity.Warning :
                        (codeIssue.Severity == DiagnosticSeverity.Info ? CodeCheckSeverity.Info : CodeCheckSeverity.Hint));

                // Get the text of the problematic code
                SourceText issueSourceText = codeIssue.Location.IsInSource
                    ? await codeIssue.Location.SourceTree.GetTextAsync(cancellationToken)
                    : await document.GetTextAsync(cancellationToken);
                string codeWithIssueText = issueSourceText.GetSubText(codeIssue.Location.SourceSpan).ToString();

                // Create a ViewModel instance to hold the information about the code check result
                CodeCheckResult vm = new CodeCheckResult
                {
                    Id = codeIssue.Id,
                    Keyword = codeWithIssueText,
                    Message = codeIssue.GetMessage(null),
                    OffsetFrom = codeIssue.Location.SourceSpan.Start,
                    OffsetTo = codeIssue.Location.SourceSpan.End,
                    Severity = sev,
                    SeverityNumeric = (int)sev
                };

                result.Add(vm);
            }

            // The result is never null and is empty when the compilation reported no diagnostics.
            return result;
        }
    }
}
