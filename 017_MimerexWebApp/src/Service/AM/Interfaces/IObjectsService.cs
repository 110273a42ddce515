/*
 * Works on sets of objects. It covers suggestions, lookups, moves, removal, asset check membership
 * and profile storage of the last selection. Several queries come as both a synchronous and an
 * asynchronous member, and their names and spellings differ.
 */
using Mimerex.API.Common.Model.Database;
using Mimerex.WebApp.Models.Database;
using Mimerex.WebApp.ViewModels.AM.Object.Suggest;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using static Mimerex.API.AM.Model.ObjectClass;
using Mimerex.WebApp.Models;

namespace Mimerex.WebApp.Service.AM.Interfaces
{
    public interface IObjectsService
    {
        IEnumerable<int> GetObjectIdsByClassIds(IEnumerable<int> classIds);

        Task<IEnumerable<ObjectSuggestViewModel>> GetObjectsByNameAsync(string suggest, CancellationToken cancellationToken = default);

        IEnumerable<object> SuggestOrganizations(string sample, bool modifyRights);

        IEnumerable<DetectProfile> SuggestScanProfiles(string sample);
        /// <summary>
        /// Synchronous form of GetComputersOrComputerSetsAsync, which takes a required token.
        /// </summary>
        IEnumerable<int> GetComputersOrComputerSets(IEnumerable<int> objectIds);

        Task<IEnumerable<tblNode>> GetObjectsAsync(IEnumerable<int> objectIds, CancellationToken cancellationToken = default);

        DetectProfile GetDefaultScanProfile();

        /// <summary>
        /// Asynchronous, but takes no cancellation token.
        /// </summary>
        Task<int> GetRecycleBinNodeIdAsync();

        bool ContainsAnyComputerOrUser(IEnumerable<int> objectIds);

        /// <summary>
        /// Compare IsSomeObjectInDiscardedAssetsOrRecycleBinAsync, the asynchronous check over the
        /// same id sequence.
        /// </summary>
        bool IsSomeObjectInDiscardedAssessOfRecycleBin(IEnumerable<int> objectIds);

        /// <summary>
        /// top, minimalAdditionalItemCount and mainPage are required, and only the token is
        /// optional.
        /// </summary>
        Task<IEnumerable<BaseTileModel>> SuggestMyAssetsAsync(string textToSearch, int top, int minimalAdditionalItemCount, bool mainPage, CancellationToken token = default);

        Task<bool> HaveAnyEntrustedAssets(CancellationToken token = default);

        /// <summary>
        /// Pairs with GetLastSelectedObjects, which takes no arguments and reads the ids back.
        /// </summary>
        void SaveLastSelectedObjects(IEnumerable<int> ids);

        IEnumerable<int> GetLastSelectedObjects();

        bool IsCommentForRecipientUsed(IEnumerable<int> objectIds);

        /// <summary>
        /// ticketId is nullable, and rulesConfirmed defaults to false. Every other parameter must
        /// be passed.
        /// </summary>
        void Move(IEnumerable<int> objectIds, int destId, bool forceCheck, bool saveComment, string comment, int? ticketId, bool rulesConfirmed = false);

        /// <summary>
        /// Removes the objects: those in the recycle bin for good, the others into the recycle bin.
        /// </summary>
        Task RemoveBulkAsync(IEnumerable<int> objectIds, bool forceCheck, CancellationToken cancellationToken = default);

        void AddToAssetCheck(IEnumerable<int> objectIds);

        void ConfirmAssetCheck(IEnumerable<int> objectIds);

        /// <summary>
        /// Takes a kind code enum rather than a kind id.
        /// </summary>
        IEnumerable<int> GetWithProperty(IEnumerable<int> objectIds, tblKind.KindCode kindCode);

        /// <summary>
        /// destId is required here, while ShowCommentForRecipientField takes it as nullable.
        /// </summary>
        bool AnyObjectWouldChangeResponsiblePerson(IEnumerable<int> objectIds, int destId);

        /// <summary>
        /// Returns <c>true</c> if the field for writing a comment about the dispatch recipient should be shown to the user.
        /// </summary>
        bool ShowCommentForRecipientField(IEnumerable<int> objectIds, int? destinationId);

        int GetObjectClassId(int objectId);

        /// <summary>
        /// Unlike SuggestMyAssetsAsync, this takes only the search text, top and an optional token.
        /// </summary>
        Task<IEnumerable<BaseTileModel>> SuggestSimilarAssetsAsync(string textToSearch, int top, CancellationToken token = default);

        Task<IEnumerable<int>> GetComputersOrComputerSetsAsync(IEnumerable<int> objectIds, CancellationToken cancellationToken);

        Task<bool> IsSomeObjectInDiscardedAssetsOrRecycleBinAsync(IEnumerable<int> objectIds, CancellationToken cancellationToken);
    }
}
