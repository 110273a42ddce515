/*
 * Returns a single tSmtp record; Get takes no key or filter.
 */
using Mimerex.API.Common.Model.Database;

namespace Mimerex.API.Common.Repository.Interfaces
{
    internal interface ISmtpRepository
    {
        tSmtp Get();
    }
}
