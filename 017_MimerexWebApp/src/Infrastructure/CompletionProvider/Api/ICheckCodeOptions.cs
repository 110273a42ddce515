/*
 * Declares the shape of a code-check request and a bit-flag severity enum.
 */
using System;

namespace Mimerex.WebApp.Infrastructure.CompletionProvider.Api
{
    public interface IRequest
    {
        int AppId { get; set; }
        int ScriptId { get; set; }
        string Code { get; set; }
        bool IsLibCode { get; set; }
    }

    /// <summary>
    /// Each severity is its own bit, so Warning | Error is 0x0C; Unkown is 0 and sets no bit.
    /// </summary>
    [Flags]
    public enum CodeCheckSeverity
    {
        Unkown = 0x00,
        Hint = 0x01,
        Info = 0x02,
        Warning = 0x04,
        Error = 0x08
    }
}
