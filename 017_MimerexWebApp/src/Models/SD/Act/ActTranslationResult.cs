/*
 * Wraps the outcome of translating an act as a kind plus optional content, where only the Success
 * factory sets Content; also declares a small holder for a ticket log's total count and oldest
 * act.
 */
using Mimerex.WebApp.Models.Database;

namespace Mimerex.WebApp.Models.SD.Act;

public sealed class ActTranslationResult
{
    public ActTranslationResultKind Kind { get; init; }
    public string Content { get; init; }
    
    public static ActTranslationResult Success(string content) => new ActTranslationResult() { Kind = ActTranslationResultKind.Success, Content = content };
    public static ActTranslationResult TooLong() => new ActTranslationResult() { Kind = ActTranslationResultKind.TooLong };
    public static ActTranslationResult Failed() => new ActTranslationResult() { Kind = ActTranslationResultKind.Failed };
}

public class TicketLogTailInfo
{
    public int TotalCount { get; set; }
    public object OldestAct { get; set; }
}
