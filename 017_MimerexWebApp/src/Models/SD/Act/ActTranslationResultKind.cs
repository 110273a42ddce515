/*
 * Outcome of translating an act: success, too long, or failure.
 */
namespace Mimerex.WebApp.Models.SD.Act;

public enum ActTranslationResultKind
{
    Success,
    TooLong,
    Failed
}
