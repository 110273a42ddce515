/*
 * Response item describing one code-check finding: id, keyword, message, an OffsetFrom and
 * OffsetTo pair, and severity given both as CodeCheckSeverity and as an int.
 */
namespace Mimerex.WebApp.Infrastructure.CompletionProvider.Api;

/// <summary>
/// Code check result item.
/// </summary>
public class CodeCheckResult : IResponse
{
    public string Id { get; set; }
    public string Keyword { get; set; }
    public string Message { get; set; }
    public int OffsetFrom { get; set; }
    public int OffsetTo { get; set; }
    public CodeCheckSeverity Severity { get; set; }
    public int SeverityNumeric { get; set; }
}
