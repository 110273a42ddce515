/*
 * Empty base class for the REST services; it holds no state and its constructor does nothing.
 */
using System.Security.Cryptography;
using Mimerex.API.Common;
using Mimerex.API.Common.Model.Database;
using Mimerex.API.SD.Service;
using Mimerex.RestApi.Models.Common;
using Mimerex.RestApi.Repositories.SD;

namespace Mimerex.RestApi.Services.Common
{
    public class BaseService
    {
        public BaseService()
        {

        }
    }
}
