/*
 * Declares a lookup of the login protection delay for a given login attempt number.
 */
namespace Mimerex.WebApp.Repository.Common.Authentication.Interfaces;

public interface ILoginRepository
{
    int GetLoginProtectionDelay(int loginTry);
}
