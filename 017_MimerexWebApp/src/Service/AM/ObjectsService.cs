/*
 * Serves object and asset operations for the web layer by passing calls to an objects repository
 * and an API object service, and adds the work around them. That work covers splitting long id
 * lists into chunks, rejecting empty lists, caching a per-user flag and turning query results into
 * search tiles. The suggestion methods read the current person from PersonPrincipal. They combine
 * full-text matches with vector-similarity matches from the AI service when semantic search is
 * enabled. Move and the asset-check methods write object properties and relations one object at a
 * time.
 */
using Mimerex.API.AI.Model;
using Mimerex.API.AI.Service;
using Mimerex.API.AI.Service.Interfaces;
using Mimerex.API.AM;
using Mimerex.API.AM.Service;
using Mimerex.API.AM.Service.Interfaces;
using Mimerex.API.Common.Model.Database;
using Mimerex.API.SD;
using Mimerex.API.SD.Service;
using Mimerex.API.Utils;
using Mimerex.Global;
using Mimerex.WebApp.Resources;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Models;
using Mimerex.WebApp.Models.RequesterSearch;
using Mimerex.WebApp.Repository.AM;
using Mimerex.WebApp.Repository.AM.Interfaces;
using Mimerex.WebApp.Service.AM;
using Mimerex.WebApp.Service.AM.Interfaces;
using Mimerex.WebApp.Service.Common.Interfaces;
using Mimerex.WebApp.Service.SD;
using Mimerex.WebApp.Service.SD.Interfaces;
using Mimerex.WebApp.ViewModels.AM.Object;
using Mimerex.WebApp.ViewModels.AM.Object.Suggest;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Primitives;
using NLog;
using Object = Mimerex.API.AM.Object;

namespace Mimerex.WebApp.Service.AM
{
    public partial class ObjectsService : Interfaces.IObjectsService
    {
        private readonly IAssistantActivationService assistantActivationService;
        private readonly IObjectAIService objectAIService;
        private readonly IAssetSettingsRepository assetSettingsRepository;
        private readonly IKindValueRepository kindValueRepository;
        private readonly IObjectsRepository objectsRepository;
        private readonly Mimerex.WebApp.Service.Common.Interfaces.ICurrentPersonService currentPersonService;
        /// <summary>
        /// Two different IObjectService interfaces are injected. The web-layer one serves the
        /// class-id lookup in GetObjectClassId, and the API one performs Move and Remove.
        /// </summary>
        private readonly Interfaces.IObjectService objectService;
        private readonly Mimerex.API.AM.Service.Interfaces.IObjectService apiObjectService;


        public ObjectsService(
            IAssistantActivationService assistantActivationService,
            IObjectAIService objectAIService,
            IAssetSettingsRepository assetSettingsRepository,
            IKindValueRepository kindValueRepository,
            IObjectsRepository objectsRepository,
            Mimerex.WebApp.Service.Common.Interfaces.ICurrentPersonService currentPersonService,
            Mimerex.WebApp.Service.AM.Interfaces.IObjectService objectService,
            Mimerex.API.AM.Service.Interfaces.IObjectService apiObjectService
            )
        {
            this.assistantActivationService = assistantActivationService;
            this.objectAIService = objectAIService;
            this.assetSettingsRepository = assetSettingsRepository;
            this.kindValueRepository = kindValueRepository;
            this.objectsRepository = objectsRepository;
            this.currentPersonService = currentPersonService;
            this.objectService = objectService;
            this.apiObjectService = apiObjectService;
        }

        public IEnumerable<int> GetObjectIdsByClassIds(IEnumerable<int> classIds)
        {
            return this.objectsRepository.GetObjectIdsByClassIds(classIds);
        }

        public async Task<IEnumerable<ObjectSuggestViewModel>> GetObjectsByNameAsync(string suggest, CancellationToken cancellationToken)
        {
            var objects = await objectsRepository.GetObjectsByNameAsync(suggest, cancellationToken);
            return objects;
        }
        public IEnumerable<object> SuggestOrganizations(string sample, bool modifyRights)
        {
            var person = PersonPrincipal.CurrentPerson;
            // The admin flag, modifyRights and the current person id are handed to the repository,
            // which decides the filtering from them.
            return objectsRepository.SuggestOrganizations(sample, person.IsAMAdmin(), modifyRights, PersonPrincipal.CurrentPersonId);
        }

        public IEnumerable<DetectProfile> SuggestScanProfiles(string sample)
        {
            return objectsRepository.SuggestScanProfiles(sample);
        }

        public DetectProfile GetDefaultScanProfile()
        {
            return objectsRepository.GetDefaultScanProfile();
        }

        public IEnumerable<int> GetComputersOrComputerSets(IEnumerable<int> objectIds)
        {
            // Empty input throws before any repository call. Ids are then sent in chunks of 1000:
            // for example, 2500 ids become three calls of 1000, 1000 and 500, and their results
            // are concatenated in chunk order.
            ValidateObjectIds(objectIds);

            var computersOrSets = new List<int>();
            foreach (var ids in objectIds.Chunk(1000))
            {
                var partial = objectsRepository.GetComputersOrComputerSets(ids);
                computersOrSets.AddRange(partial);
            }

            return computersOrSets;
        }

        public async Task<IEnumerable<int>> GetComputersOrComputerSetsAsync(IEnumerable<int> objectIds, CancellationToken cancellationToken)
        {
            ValidateObjectIds(objectIds);

            var computersOrSets = new List<int>();
            // This is the same chunked flow as the synchronous version. Each chunk is awaited
            // before the next, so only one repository call is outstanding at a time, and the token
            // goes to every call.
            foreach (var ids in objectIds.Chunk(1000))
            {
                var partial = await objectsRepository.GetComputersOrComputerSetsAsync(ids, cancellationToken);
                computersOrSets.AddRange(partial);
            }

            return computersOrSets;
        }

        static void ValidateObjectIds(IEnumerable<int> objectIds)
        {
            // An empty sequence throws ArgumentOutOfRangeException. A null sequence fails earlier,
            // inside Any, with ArgumentNullException.
            if (!objectIds.Any())
            {
                throw new ArgumentOutOfRangeException("Parameter objectIds must have value.");
            }
        }

        public async Task<IEnumerable<tblNode>> GetObjectsAsync(IEnumerable<int> objectIds, CancellationToken cancellationToken = default)
        {
            // The same empty-input check is repeated inline, but the whole id list then goes to
            // the repository in a single call with no chunking.
            if (!objectIds.Any())
            {
                throw new ArgumentOutOfRangeException("Parameter objectIds must have value.");
            }

            var result = await objectsRepository.GetObjectsAsync(objectIds, cancellationToken);
            return result;
        }

        public async Task<int> GetRecycleBinNodeIdAsync()
        {
            var recycleBinId = await objectsRepository.GetRecycleBinNodeIdAsync();
            return recycleBinId;
        }


        public bool ContainsAnyComputerOrUser(IEnumerable<int> objectIds)
        {
            var computersOrSets = new List<int>();
            // Chunks of 2000 are checked for computers or computer sets first. The method returns
            // true at the first chunk that yields any, and the user pass below runs only if none
            // did.
            foreach (var ids in objectIds.Chunk(2000))
            {
                var partial = objectsRepository.GetComputersOrComputerSets(ids);
                computersOrSets.AddRange(partial);

                if (computersOrSets.Any())
                {
                    return true;
                }
            }

            var users = new List<int>();
            foreach (var ids in objectIds.Chunk(2000))
            {
                var partial = objectsRepository.GetObjectsByCode(ids, 7); // Users
                users.AddRange(partial);

                if (users.Any())
                {
                    return true;
                }
            }

            // This is reached only when no chunk returned anything, so both lists are empty and
            // the result is false. An empty objectIds also ends here with false.
            return computersOrSets.Any() || users.Any();
        }
        public bool IsSomeObjectInDiscardedAssessOfRecycleBin(IEnumerable<int> objectIds)
        {
           // Returns true at the first chunk of 1000 that the repository flags, so later chunks
           // are never queried. Empty input returns false.
           foreach (var ids in objectIds.Chunk(1000))
            {
                var isInDiscardedAssetsOrRecycleBin = this.objectsRepository.IsSomeObjectInDiscardedAssetsOrRecycleBin(ids);
                if (isInDiscardedAssetsOrRecycleBin)
                {
                    return true;
                }
            }

            return false;
        }

        public async Task<bool> IsSomeObjectInDiscardedAssetsOrRecycleBinAsync(IEnumerable<int> objectIds, CancellationToken cancellationToken)
        {
            // Async form of the check above, with the same early exit and chunk size. The token is
            // passed to each awaited call.
            foreach (var ids in objectIds.Chunk(1000))
            {
                var isInDiscardedAssetsOrRecycleBin = await this.objectsRepository.IsSomeObjectInDiscardedAssetsOrRecycleBinAsync(ids, cancellationToken);
                if (isInDiscardedAssetsOrRecycleBin)
                {
                    return true;
                }
            }

            return false;
        }

        public async Task<bool> HaveAnyEntrustedAssets(CancellationToken token = default)
        {
            var localeId = PersonPrincipal.CurrentPerson.LocaleId();
            // The null-forgiving operator assumes the current principal has a local identity;
            // without one this line throws.
            var userId = PersonPrincipal.Current.LocalIdentity!.UserNodeId;
            // The key holds only the method name and the user node id (user 42 gives
            // HaveAnyEntrustedAssets_42), so the cached flag does not vary by locale.
            var cacheKey = $"{nameof(HaveAnyEntrustedAssets)}_{userId}";

            // A cache hit returns before the repository query runs. On a miss, the computed flag
            // is stored with 10 passed to UpdateOrCreateItem.
            if (CacheUtil.TryGetFromCache<bool>(cacheKey, out var cachedResult))
            {
                return cachedResult;
            }

            var entrustedAssetsQuery = await objectsRepository.SuggestMyAssetsAsync(userId, localeId, token);
            var hasAssets = entrustedAssetsQuery.Any();
            CacheUtil.UpdateOrCreateItem(cacheKey, hasAssets, 10);
            return hasAssets;
        }

        public async Task<IEnumerable<BaseTileModel>> SuggestMyAssetsAsync(string textToSearch, int top, int minimalAdditionalItemCount, bool mainPage, CancellationToken token = default)
        {
            List<AssetTileModel> sortedResult = new();

            var localeId = PersonPrincipal.CurrentPerson.LocaleId();
            var userId = PersonPrincipal.Current.LocalIdentity!.UserNodeId;

            var assetQuery = await objectsRepository.SuggestMyAssetsAsync(userId, localeId, token);
            // The whole entrusted-asset list is loaded once. Text matching is a case-insensitive
            // substring test on FullTextSearch under the current culture.
            var allTextResult = assetQuery.Where(item => item.FullTextSearch.Contains(textToSearch, StringComparison.CurrentCultureIgnoreCase)).ToList();
            // Paths are shown on every tile as soon as one asset in the unfiltered list has
            // MyAsset false.
            var showPath = assetQuery.Any(x => !x.MyAsset);
            // Keeps up to top + 1 text matches (up to 6 for top 5) before merging. Each kept tile
            // gets a MyAsset detail link and the shared display flags.
            foreach (var item in allTextResult.Take(top + 1))
            {
                item.Url = UrlHelper.Action("Detail", "MyAsset", new { id = item.Id });
                item.Type = TileType.Assets;
                item.IsOnMainPage = mainPage;
                item.ShowPath = showPath;
                sortedResult.Add(item);
            }
            List<AssetTileModel> similarItems = new();

            // Semantic matches are sought only for text that passes IsBadForSemanticSearch and
            // when vector computation is enabled. Otherwise similarItems stays empty and only text
            // matches reach MergeItems.
            if (!StringLib.IsBadForSemanticSearch(textToSearch) && assistantActivationService.IsComputionOfSearchingVectorEnabled())
            {
                var similarEntities = await objectAIService.GetSimilarPersonAssetsAsync(textToSearch, PersonPrincipal.CurrentPersonId, top, cancellationToken: token);
                if (similarEntities != null && similarEntities.Any())
                {
                    // ToDictionary throws if the AI service returns the same EntityId twice.
                    var similarityDict = similarEntities.ToDictionary(a => a.EntityId);
                    // Walks all entrusted assets, not just the text matches, so only assets
                    // already in the person's list can become similar items.
                    foreach (var result in assetQuery)
                    {
                        if (similarityDict.TryGetValue(result.Id, out SimilarEntityResult? similarEntity))
                        {
                            result.Url = UrlHelper.Action("Detail", "MyAsset", new { id = result.Id });
                            result.Type = TileType.Assets;
                            result.IsOnMainPage = mainPage;
                            result.ShowPath = showPath;
                            result.Similarity = similarEntity.Similarity;
                            // The score is appended to the name with one decimal: similarity
                            // 0.8734 turns Laptop into Laptop (0.9), with the decimal separator of
                            // the current culture.
                            result.Name += $" ({similarEntity.Similarity:0.0})";
                            similarItems.Add(result);
                        }
                    }
                    // Highest similarity comes first, so the strongest semantic matches are
                    // offered to MergeItems first.
                    similarItems = similarItems.OrderByDescending(i => i.Similarity).ToList();
                }
            }
            // sortedResult is passed to MergeItems with the similar items, and the boolean it
            // returns serves below as the flag for more results.
            bool moreResults = EnumerableExtensions.MergeItems(sortedResult, top, minimalAdditionalItemCount, similarItems);

            List<BaseTileModel> tiles;
            // Off the main page, a group header precedes the tiles. It shows e.g. 5+ for top 5
            // when more results exist, otherwise the exact tile count. On the main page, or with
            // no tiles, the tiles are copied without a header.
            if (mainPage == false && sortedResult.Count > 0)
            {
                BaseTileModel groupNameModel = new SearchGroupNameModel() { RowType = SuggestionRowType.GroupName, Name = Localization.MyEntrustedAsset, Count = moreResults ? $"{top}+" : sortedResult.Count.ToString(), Command = "selectTab('assets')" };
                var allResult = new List<BaseTileModel>(1 + sortedResult.Count);
                allResult.Add(groupNameModel);
                foreach (var assetModel in sortedResult)
                {
                    allResult.Add(assetModel);
                }
                tiles = allResult;
            }
            else
            {
                tiles = new(sortedResult);
            }

            // The more-results row is appended last, only off the main page and only when
            // MergeItems reported more.
            if (mainPage == false & moreResults)
            {
                tiles.Add(new SearchFindNextModel() { RowType = SuggestionRowType.FindNext, Name = Localization.MoreResults, Command = "selectTab('assets')" });
            }

            return tiles;
        }
        public async Task<IEnumerable<BaseTileModel>> SuggestSimilarAssetsAsync(string textToSearch, int top, CancellationToken token = default)
        {
            // For text unsuitable for semantic search, or when vector computation is disabled,
            // this returns an empty array without calling the AI service.
            if (StringLib.IsBadForSemanticSearch(textToSearch) || assistantActivationService.IsComputionOfSearchingVectorEnabled() == false)
            {
                return Array.Empty<BaseTileModel>();
            }

            var similarEntities = await objectAIService.GetSimilarObjectsAsync(textToSearch, PersonPrincipal.CurrentPersonId, top, cancellationToken: token);
            if (similarEntities == null || !similarEntities.Any())
            {
                return Array.Empty<BaseTileModel>();
            }

            int localeId = PersonPrincipal.CurrentPerson.LocaleId()!;
            // Assets are loaded by the similar entity ids in the person's locale.
            // GetSortedSimilarityList then orders them against the similarity results.
            var assetQuery = await objectsRepository.GetAssetsByIdsAsync(similarEntities.Select(e => e.EntityId), localeId, token);

            var similarList = assetQuery.GetSortedSimilarityList(similarEntities);
                

            var similarItems = new List<BaseTileModel>();
            // The group header is added only when at least one asset came back, so no results give
            // an empty list rather than a lone header.
            if (similarList.Count > 0)
            {
                similarItems.Add(new SearchGroupNameModel()
                {
                    RowType = SuggestionRowType.GroupName,
                    Name = Localization.SimilarObjects
                });

                foreach (var item in similarList.Take(top))
                {
                    // Each tile gets an icon URL built from its icon id and the object-icon cache
                    // kind. It also gets a link to the Objects index and always shows its path.
                    item.Icon.ImgUrl = UrlHelper.DefaultAction("Icon", "Object", new
                    {
                        id = item.Icon.ImgId,
                        kind = CacheParams.ObjectIcons.Value
                    });
                    item.Type = TileType.ObjectSearch;
                    item.Url = UrlHelper.Action("Index", "Objects", new { id = item.Id });
                    item.ShowPath = true;
                    similarItems.Add(item);
                }
            }

            return similarItems;
        }

        public void SaveLastSelectedObjects(IEnumerable<int> ids)
        {
            // Ids are stored as one comma-separated string in the user's settings, e.g. [3, 17]
            // becomes 3,17. GetLastSelectedObjects reads this back.
            CurrentUserSettings.ObjectsLastSelected.Value = string.Join(",", ids);
        }

        public IEnumerable<int> GetLastSelectedObjects()
        {
            var value = CurrentUserSettings.ObjectsLastSelected.Value;
            if (string.IsNullOrEmpty(value))
            {
                return [];
            }

            // Unparsable and non-positive entries are dropped and duplicates removed, so
            // 3,x,0,3,17 yields 3 and 17. The sequence is evaluated lazily each time it is
            // enumerated.
            return value.Split(',').Select(x => int.TryParse(x, out int idValue) ? idValue : 0).Where(x => x > 0).Distinct();
        }

        public void Move(IEnumerable<int> objectIds, int destId, bool forceCheck, bool saveComment, string comment, int? ticketId, bool rulesConfirmed = false)
        {
            // The API move runs first, with its fourth argument fixed to true. If it throws, no
            // comment or ticket relation is written.
            apiObjectService.Move(objectIds, destId, forceCheck, true, rulesConfirmed);

            if (saveComment)
            {
                // The comment overwrites the recipient property only on objects that already carry
                // it, as reported by GetWithProperty.
                foreach (int objectId in objectsRepository.GetWithProperty(objectIds, tblKind.KindCode.AM_Recipient))
                {
                    ObjectProperty.Update(objectId, tblKind.KindCode.AM_Recipient, comment, true, true);
                }
            }

            if (ticketId.HasValue)
            {
                // With a ticket id, each object is related to that ticket on behalf of the current
                // person, one call per object.
                foreach (int objectId in objectIds)
                {
                    Relation.CreateWithObject(ticketId.Value, objectId, PersonPrincipal.CurrentPersonId, true);
                }
            }
        }

        public Task RemoveBulkAsync(IEnumerable<int> objectIds, bool forceCheck, CancellationToken cancellationToken = default)
        {
            // Cancellation is checked only once, before removal starts. The removal itself runs
            // synchronously and a completed task is returned.
            cancellationToken.ThrowIfCancellationRequested();
            apiObjectService.Remove(objectIds, forceCheck);
            return Task.CompletedTask;
        }

        /// <summary>
        /// Whether any of the objects carries the recipient comment property.
        /// </summary>
        public bool IsCommentForRecipientUsed(IEnumerable<int> objectIds)
        {
            return objectsRepository.GetWithProperty(objectIds, tblKind.KindCode.AM_Recipient).Any();
        }

        public bool ShowCommentForRecipientField(IEnumerable<int> objectIds, int? destinationId)
        {
            // True only if some object has a recipient comment and either no destination is given,
            // or the destination is outside the warehouse and at least one object would change
            // responsible person. The later checks are skipped once an earlier part decides the
            // result.
            return IsCommentForRecipientUsed(objectIds) &&
                   (destinationId == null || (!API.AM.Object.IsInWarehouse(destinationId.Value) && AnyObjectWouldChangeResponsiblePerson(objectIds, destinationId.Value)));
        }

        public void AddToAssetCheck(IEnumerable<int> objectIds)
        {
            var definition = ObjectProperty.GetDefinition(tblKind.KindCode.AM_AssetCheck_Status);
            // If the status definition is missing, values are looked up for kind id 0. The guard
            // below then throws anyway, because the definition is null.
            var values = this.kindValueRepository.GetValueListValues(definition?.intKindId ?? 0);
            var definition_checkDate = ObjectProperty.GetDefinition(tblKind.KindCode.AM_AssetCheck_CheckDate);
            var definition_checkedByPersonId = ObjectProperty.GetDefinition(tblKind.KindCode.AM_AssetCheck_CheckedByPersonId);
            // Requires the status value list to hold a value with behavior id 1 and all three
            // definitions to exist. Otherwise it throws before any object is changed.
            if (!values.Any(kv => kv.KindValueBehaviorId.GetValueOrDefault() == 1) || definition == null || definition_checkDate == null || definition_checkedByPersonId == null)
            {
                throw new InvalidOperationException("Required properties for asset check are not defined.");
            }

            // Each object gets the behavior-1 status value, and its check date and checked-by
            // person are cleared to null, all in one update.
            var properties = new Dictionary<string, object>
            {
                { definition.txtName , values.First(kv => kv.KindValueBehaviorId.GetValueOrDefault() == 1).txtValue },
                { definition_checkDate.txtName, null },
                { definition_checkedByPersonId.txtName, null },
            };
            foreach (var objectId in objectIds)
            {
                // One property update per object, recorded under the current person's id. If an
                // update fails partway, the objects before it stay updated.
                ObjectProperty.Update(PersonPrincipal.CurrentPersonId, objectId, properties);
            }
        }

        public void ConfirmAssetCheck(IEnumerable<int> objectIds)
        {
            var definition = ObjectProperty.GetDefinition(tblKind.KindCode.AM_AssetCheck_Status);
            var values = this.kindValueRepository.GetValueListValues(definition?.intKindId ?? 0);
            var definition_checkDate = ObjectProperty.GetDefinition(tblKind.KindCode.AM_LastInventoryDate);
            // Mirrors AddToAssetCheck but requires the status value with behavior id 2 and the
            // last inventory date definition instead of the two check fields.
            if (!values.Any(kv => kv.KindValueBehaviorId.GetValueOrDefault() == 2) || definition == null || definition_checkDate == null)
            {
                throw new InvalidOperationException("Required properties for asset check are not defined.");
            }

            // DateTime.UtcNow is read once while the dictionary is built, so every object gets the
            // same inventory timestamp.
            var properties = new Dictionary<string, object>
            {
                { definition.txtName , values.First(kv => kv.KindValueBehaviorId.GetValueOrDefault() == 2).txtValue },
                { definition_checkDate.txtName, DateTime.UtcNow }
            };
            foreach (var objectId in objectIds)
            {
                ObjectProperty.Update(PersonPrincipal.CurrentPersonId, objectId, properties);
            }
        }

        public IEnumerable<int> GetWithProperty(IEnumerable<int> objectIds, tblKind.KindCode kindCode)
        {
            return objectsRepository.GetWithProperty(objectIds, kindCode);
        }

        public bool AnyObjectWouldChangeResponsiblePerson(IEnumerable<int> objectIds, int destId)
        {
            return objectsRepository.AnyObjectWouldChangeResponsiblePerson(objectIds, destId);
        }

        public int GetObjectClassId(int objectId)
        {
            var locId = currentPersonService.GetCurrentPerson().LocaleId();
            // The lookup uses the current person's locale and yields 0 when GetByIdOrNotExists
            // returns null.
            var retval = objectService.GetByIdOrNotExists(objectId, locId)?.lintClassId ?? 0;
            return retval;
        }

    }
}
