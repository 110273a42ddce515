/*
 * Declares a collector of exceptions that can be cleared, checked for emptiness and rendered as
 * text.
 */
namespace Mimerex.API.Utils;

internal interface IExceptionLog
{
    void AppendException(Exception exception);
    void Clear();
    bool IsEmpty();
    string ToString();
}
