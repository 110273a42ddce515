/*
 * Declares a read-write statistics string, an optional daily character cap and an enabled check.
 */
using Mimerex.Context.DB;
using Dapper;

namespace Mimerex.API.Common.Repository.Interfaces;

public interface ITranslationsRepository
{
    string GetStatistics();

    int? GetMaximumCharsPerDay();

    void UpdateStatistics(string value);

    bool IsTranslationEnabled();
}
