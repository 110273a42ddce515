/*
 * Static look-ups of tAccount rows, each making one IAccountRepository call through ActionInvoker
 * and returning its result.
 */
using Mimerex.API.SD.Repository.Interfaces;
using Mimerex.API.Utils;

namespace Mimerex.API.Common.Model.Database
{
    /// <summary>
    /// The suggest box's look-ups of organizations, through IAccountRepository.
    /// </summary>
    public partial class tAccount
    {
        public static IEnumerable<tAccount> Suggest(string pattern)
        {
            return ActionInvoker<IAccountRepository>.InvokeAction(repository => repository.Suggest(pattern));
        }

        /// <summary>
        /// SuggestSpecific and Get make the same GetById call, so both give the same row.
        /// </summary>
        public static tAccount SuggestSpecific(int accountId)
        {
            return ActionInvoker<IAccountRepository>.InvokeAction(repository => repository.GetById(accountId));
        }

        public static tAccount Get(int accountId)
        {
            return ActionInvoker<IAccountRepository>.InvokeAction(repository => repository.GetById(accountId));
        }

        /// <summary>
        /// Gives null when accountId is null or when Get finds no account; otherwise that account's
        /// sAccount.
        /// </summary>
        public static string GetName(int? accountId) => accountId.HasValue ? Get(accountId.Value)?.sAccount : null;

        /// <summary>
        /// Gives null when GetByName returns no account, otherwise that account's iAccountId.
        /// </summary>
        public static int? GetId(string name) => ActionInvoker<IAccountRepository>.InvokeAction(repository => repository.GetByName(name))?.iAccountId;
    }
}
