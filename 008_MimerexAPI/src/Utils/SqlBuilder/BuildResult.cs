/*
 * Holds the result of building SQL: either the generated text with an empty error list, or a null
 * value with the collected parse errors.
 */
using System;
using System.Collections.Generic;

namespace Mimerex.API.Utils.SqlBuilder;

public readonly record struct BuildResult(bool IsSuccess,
                                          string? Value,
                                          IReadOnlyList<ParseError> Errors)
{
    public static BuildResult Success(string sql) =>
        new(true, sql, Array.Empty<ParseError>());

    public static BuildResult Failure(IEnumerable<ParseError> errors) =>
        new(false, null, [.. errors]);

    public override string ToString()
    {
        if (IsSuccess) return Value!;
        // Failure text puts each error on its own line, using each error's ToString.
        return string.Join("\n", Errors);
    }
}
