/*
 * An immutable parse error record that prints as "E:id> context: message".
 */
namespace Mimerex.API.Utils.SqlBuilder;
public readonly record struct ParseError(int Id,string Context,string Message)
{
    public override string ToString()
        => $"E:{Id}> {Context}: {Message}";
};
