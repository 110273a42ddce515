/*
 * Reads and writes localisation data for news, articles and generic configuration records. Each
 * method opens its own scope from the injected database context and runs one statement on that
 * scope's connection and transaction. News and article methods read content, check for a
 * per-locale row in NewsLoc or ArticleLoc, and set a record's LocaleId. GetWorkbookModels lists
 * the record and locale pairs whose tLocalization entry is missing or flagged NeedsUpdate.
 * CreateLocalization and UpdateLocalization store translations with NeedsUpdate set to 0, which
 * takes those pairs off that list.
 */
using Mimerex.API.Common.Model;
using Mimerex.API.Common.Model.Translations;
using Mimerex.Service.Models.Common.Translations;
using Mimerex.Service.Repository.Interfaces;
using Microsoft.Extensions.Logging;
using Dapper;
using Mimerex.Service.Models.Common;
using Mimerex.Context.DB;

namespace Mimerex.Service.Repository;

public class TranslationsRepository : RepositoryBase, ITranslationRepository
{
    private readonly IDbContext dbContext;
    
    public TranslationsRepository(ILogger<TranslationsRepository> logger, IDbContext dbContext) : base(logger)
    {
        logger.LogTrace("");
        this.dbContext = dbContext;
    }

    public IEnumerable<int> GetAllNewsId()
    {
        logger.LogTrace("");
        using var scope = dbContext.GetScope();
        return scope.Connection.Query<int>("SELECT id FROM News", transaction: scope.Transaction);
    }

    /// <summary>
    /// This returns the LocaleId column only when a NewsLoc row matches both keys, so the result is
    /// either localeId itself or null. That makes it an existence check.
    /// </summary>
    public int? GetNewsLocLocaleId(int newsId, int localeId)
    {
        logger.LogTrace("{NewsId} {LocaleId}", newsId, localeId);
        using var scope = dbContext.GetScope();
        return scope.Connection.QueryFirstOrDefault<int?>("SELECT LocaleId FROM NewsLoc WHERE NewsId = @newsId AND LocaleId = @localeId", new { newsId, localeId }, transaction: scope.Transaction);
    }

    public IEnumerable<NewsModel> GetNewsLocalizationColumns()
    {
        logger.LogTrace("");
        using var scope = dbContext.GetScope();
        // Aliasing id as NewsId lets Dapper fill a property of that name.
        return scope.Connection.Query<NewsModel>("SELECT id as NewsId, Subject, Text, HtmlText, LocaleId FROM News", transaction: scope.Transaction);
    }

    public void UpdateNewsLocaleId(int newsId, int localeId)
    {
        logger.LogTrace("{NewsId} {LocaleId}", newsId, localeId);
        using var scope = dbContext.GetScope();
        scope.Connection.Execute("UPDATE News SET [LocaleId] = @localeId WHERE [id] = @newsId", new { newsId, localeId }, transaction: scope.Transaction);
    }

    public IEnumerable<ArticleModel> GetArticles()
    {
        logger.LogTrace("");
        using var scope = dbContext.GetScope();
        return scope.Connection.Query<ArticleModel>("SELECT iArticleId, sArticle, mArticle, mArticleAnnotation, HtmlArticle, LocaleId FROM tArticle", transaction: scope.Transaction);
    }

    /// <summary>
    /// As with news, this returns localeId when an ArticleLoc row exists for the pair, and null
    /// otherwise.
    /// </summary>
    public int? GetArticleLocLocaleId(int articleId, int localeId)
    {
        logger.LogTrace("{ArticleId} {LocaleId}", articleId, localeId);
        using var scope = dbContext.GetScope();
        return scope.Connection.QueryFirstOrDefault<int?>("SELECT LocaleId FROM ArticleLoc WHERE ArticleId = @articleId AND LocaleId = @localeId", new { articleId, localeId }, transaction: scope.Transaction);
    }

    public void UpdateArticleLocaleId(int articleId, int localeId)
    {
        logger.LogTrace("{ArticleId} {LocaleId}", articleId, localeId);
        using var scope = dbContext.GetScope();
        scope.Connection.Execute("UPDATE tArticle SET [LocaleId] = @localeId WHERE [iArticleId] = @articleId", new { articleId, localeId }, transaction: scope.Transaction);
    }

    public IEnumerable<ConfigurationDataModel> GetWorkbookModels(ExportItem toTranslate, int localeId)
    {
        logger.LogTrace("{ToTranslate}", toTranslate);
        using var scope = dbContext.GetScope();

        // TableColumn must have the form Table.Column, for example "News.Subject", which gives tbl
        // News and col Subject. Without a dot, reading index 1 throws.
        var tableCoulmn = toTranslate.TableColumn.Split(".");
        var tbl = tableCoulmn[0];
        var col = tableCoulmn[1];

        // The alias pair is the table and attribute name stored in tLocalization, and it is
        // matched as string literals in the query below.
        var aliasTableCoulmn = toTranslate.AliasTableColumn.Split(".");
        var aliasTbl = aliasTableCoulmn[0];
        var aliasCol = aliasTableCoulmn[1];

        // A supplied Condition has to be a full WHERE clause, because the query appends "and
        // (...)" right after it. The default WHERE 1=1 lets that appended clause stand on its own.
        var cndn = string.IsNullOrEmpty(toTranslate.Condition) ? "WHERE 1=1" : toTranslate.Condition;
        var pk = toTranslate.KeyColumn;
        // The cross join produces one row per record for each enabled locale other than localeId.
        // The left join attaches any existing translation, and the filter keeps pairs that are
        // untranslated or flagged for update. For example, 3 records and 2 target locales give 6
        // candidate rows, minus any whose translation is current. LocalizationId is null where no
        // tLocalization row exists yet.
        return scope.Connection.Query<ConfigurationDataModel>($@"SELECT 
                        {toTranslate.KeyColumn} [RecordId],
                        '{aliasTbl}' [Table],
                        '{aliasCol}'Attribute,
                        {col} [Value],
                        L.iLocaleId LocaleId,
                        LOC.NeedsUpdate,
                        LOC.mLocalization Translation,
                        LOC.iLocalizationId LocalizationId
                    FROM {tbl} TRANSL 
                    cross join (select * from tLocale where bLocaleEnabled = 1 and iLocaleId != @dbLocaleId) L
                    left join tLocalization LOC on LOC.iRecordId = TRANSL.{toTranslate.KeyColumn} and LOC.sTable ='{aliasTbl}' and LOC.sAttribute = '{aliasCol}' and L.iLocaleId = LOC.iLocaleId
                    {cndn} and (LOC.NeedsUpdate = 1 or LOC.mLocalization is null)
                    order by RecordId", new { dbLocaleId = localeId }, transaction: scope.Transaction);
    }

    /// <summary>
    /// New rows are stored with NeedsUpdate 0, so the pair no longer appears in GetWorkbookModels
    /// until it is flagged again.
    /// </summary>
    public void CreateLocalization(string tableParam, string attributeParam, int iRecordId, int iLocaleId, string localizationParam)
    {
        logger.LogTrace("{TableParam} {AttributeParam} {IRecordId} {ILocaleId} {LocalizationParam}", tableParam, attributeParam, iRecordId, iLocaleId, localizationParam);
        using var scope = dbContext.GetScope();
        scope.Connection.Execute("INSERT INTO tLocalization (sTable, sAttribute, iRecordId, iLocaleId, mLocalization, NeedsUpdate) VALUES (@tableParam, @attributeParam, @iRecordId, @iLocaleId, @localizationParam, 0);"
            , new { tableParam, attributeParam, iRecordId, iLocaleId, localizationParam }, transaction: scope.Transaction);
    }

    /// <summary>
    /// This overwrites the text of an existing row by its id and clears NeedsUpdate, which removes
    /// the pair from the GetWorkbookModels results.
    /// </summary>
    public void UpdateLocalization(string localizationParam, int localizationId)
    {
        logger.LogTrace("{LocalizationParam} {LocalizationId}", localizationParam, localizationId);
        using var scope = dbContext.GetScope();
        scope.Connection.Execute("UPDATE tLocalization SET mLocalization = @localizationParam, NeedsUpdate = 0 WHERE iLocalizationId = @localizationId;"
            , new { localizationParam, localizationId }, transaction: scope.Transaction);
    }
}
