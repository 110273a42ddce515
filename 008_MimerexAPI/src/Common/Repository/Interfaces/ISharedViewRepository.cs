/*
 * Removes the shared-view recipients that belong to one role id.
 */
namespace Mimerex.API.Common.Repository.Interfaces
{
    internal interface ISharedViewRepository
    {
        void DeleteRecipientsByRoleId(int roleId);
    }
}
