/*
 * Answers whether licensed modules are active, using an activation key read from the database and
 * held in a cache under a fixed key for ten minutes. Both public methods read the ActivationKey
 * property. They therefore work from the cached instance and load from the database only on a
 * cache miss.
 */
using System;
using System.Security.Cryptography;
using Mimerex.API.Common;
using Mimerex.API.Common.Model.Database;
using Mimerex.API.Common.PersonRights;
using Mimerex.API.SD;
using Microsoft.Data.SqlClient;
using Mimerex.API.SD.Journal.Model;
using Mimerex.Apps.Model.SD;
using Mimerex.Context.DB;
using Mimerex.RestApi.Mappers.SD;
using Mimerex.RestApi.Repositories.Common;
using Dapper;
using Mimerex.ActivationKey;
using Mimerex.API.Utils;
using static Mimerex.API.Utils.CacheUtil;

namespace Mimerex.RestApi.Services.Common.Implementation
{
    public class ActivationKeyService : BaseService, IActivationKeyService
    {
        readonly IDbContext dbContext;

        public ActivationKeyService(IDbContext dbContext)
        {
            this.dbContext = dbContext;
        }

        public bool IsModuleActivated(int moduleNumber)
        {
            return ActivationKey.CheckModuleValidity(moduleNumber);
        }

        public Mimerex.ActivationKey.ActivationKey GetActivationKey()
        {
            return ActivationKey;
        }

        /// <summary>
        /// On a miss, the factory opens a scope from this service's dbContext and loads the key
        /// over its legacy connection. The scope is disposed when the lambda ends; only the loaded
        /// key instance is handed to the cache.
        /// </summary>
        private Mimerex.ActivationKey.ActivationKey ActivationKey =>
                                    GetOrCreateCachedItem(
                                "ActivationKey",
                                () =>
                                {
                                    using var scope = dbContext.GetScope();
                                    var activationKey = new Mimerex.ActivationKey.ActivationKey();
                                    activationKey.LoadKey(scope.LegacyConnection);
                                    return activationKey;

                                }, TimeSpan.FromMinutes(10), SpecialCacheFlags.Global
                            );

    }
}
