/*
 * Registers admin accounts: validating input into a ModelStateDictionary, creating an admin that
 * yields an int id, adding Slas to an admin id, and checking for an admin.
 */
using Microsoft.AspNetCore.Mvc.ModelBinding;

namespace Mimerex.WebApp.Service.Common.Interfaces
{
    public interface IAdminRegisterService
    {
        bool ValidateAdmin(ModelStateDictionary ModelState, string username, string password, string passwordAgain);
        int CreateAdmin(string userName, string password);
        void AddSlasToAdmin(int adminId);
        bool CheckForAdmin();
    }
}
