using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Graph;
using Microsoft.Kiota.Abstractions.Serialization;

namespace Mimerex.API.Utils;

public static class GraphApiHelper
{
    /// <summary>
    /// Результат обхода страницы Graph API.
    /// </summary>
    public class PageResult<TEntity>
    {
        public List<TEntity> Items { get; set; } = [];
        /// <summary>
        /// Null when no response was given or the final page had no delta link. Keep it for the
        /// next incremental query.
        /// </summary>
        public string DeltaLink { get; set; }
    }

    /// <summary>
    /// Асинхронно извлекает элементы из Graph API response с поддержкой пагинации.
    /// Автоматически итерирует все страницы и возвращает delta link для последующих запросов.
    /// </summary>
    /// <typeparam name="TEntity">Тип элементов ответа (должен реализовывать IParsable)</typeparam>
    /// <typeparam name="TResponse">Тип ответа API (должен реализовывать IParsable и IAdditionalDataHolder)</typeparam>
    /// <param name="response">Ответ Graph API с первой страницей данных</param>
    /// <param name="graphClient">Клиент Graph API для выполнения итерации</param>
    /// <param name="cancellationToken">Токен отмены операции</param>
    /// <returns>Список всех элементов и delta link (если доступен)</returns>
    public static async Task<PageResult<TEntity>> ExtractItemsWithDeltaAsync<TEntity, TResponse>(
        TResponse response,
        GraphServiceClient graphClient,
        CancellationToken cancellationToken)
        where TEntity : IParsable
        where TResponse : IParsable, IAdditionalDataHolder, new()
    {
        var items = new List<TEntity>();
        string deltaLink = null;

        // A null response yields an empty list and a null delta link without sending any request.
        if (response != null)
        {
            // The callback returns true so iteration continues through every page. Returning false
            // would stop after that item and leave later pages and the delta link unread.
            var pageIterator = PageIterator<TEntity, TResponse>
                .CreatePageIterator(graphClient, response, item => { items.Add(item); return true; });

            // Follows each next link through graphClient and collects all items in page order in
            // memory. Cancellation throws and discards what was gathered.
            await pageIterator.IterateAsync(cancellationToken);
            deltaLink = pageIterator.Deltalink;
        }

        return new PageResult<TEntity>
        {
            Items = items,
            DeltaLink = deltaLink
        };
    }

    /// <summary>
    /// Асинхронно извлекает элементы из Graph API response с поддержкой пагинации.
    /// Автоматически итерирует все страницы и возвращает полный список элементов.
    /// </summary>
    /// <typeparam name="TEntity">Тип элементов ответа (должен реализовывать IParsable)</typeparam>
    /// <typeparam name="TResponse">Тип ответа API (должен реализовывать IParsable и IAdditionalDataHolder)</typeparam>
    /// <param name="response">Ответ Graph API с первой страницей данных</param>
    /// <param name="graphClient">Клиент Graph API для выполнения итерации</param>
    /// <param name="cancellationToken">Токен отмены операции</param>
    /// <returns>Список всех элементов из всех страниц</returns>
    public static async Task<List<TEntity>> ExtractItemsAsync<TEntity, TResponse>(
        TResponse response,
        GraphServiceClient graphClient,
        CancellationToken cancellationToken)
        where TEntity : IParsable
        where TResponse : IParsable, IAdditionalDataHolder, new()
    {
        var result = await ExtractItemsWithDeltaAsync<TEntity, TResponse>(
            response, graphClient, cancellationToken);
        // The delta link is dropped here. Use ExtractItemsWithDeltaAsync when a later incremental
        // query is needed.
        return result.Items;
    }
}
