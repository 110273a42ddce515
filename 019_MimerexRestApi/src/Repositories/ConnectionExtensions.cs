/*
 * Extension methods on IDbConnection that wrap Dapper.Contrib calls with AutoMapper conversions.
 * Updates map the incoming object to the database type before writing. Lookups read the database
 * type by key and map it to the API type, both within the caller's transaction.
 */
using AutoMapper;
using Dapper.Contrib.Extensions;
using System.Data;
using System.Threading.Tasks;

namespace Mimerex.RestApi.Repositories
{
    public static class ConnectionExtensions
    {
        public static async Task<bool> UpdateAsAsync<TDb>(this IDbConnection conn, object entityToUpdate, IDbTransaction transaction) where TDb : class
        {
            // A new mapper is built from the shared configuration on every call, so that
            // configuration must map the runtime type of entityToUpdate to TDb.
            IMapper mapper = Config.AutoMapperConfig.Configuration.CreateMapper();
            TDb dbEntity = mapper.Map<TDb>(entityToUpdate);

            var result = await conn.UpdateAsync(dbEntity, transaction);
            return result;
        }

        public static async Task<TApi> GetByIdAsAsync<TDb, TApi>(this IDbConnection conn, int id, IDbTransaction trans)
            where TDb : class 
            where TApi : class
        {
            IMapper mapper = Config.AutoMapperConfig.Configuration.CreateMapper();
            // Dapper.Contrib finds the row through TDb's key property.
            TDb dbEntity = await conn.GetAsync<TDb>(id, trans);
            TApi apiEntity = mapper.Map<TApi>(dbEntity);
            return apiEntity;
        }
    }
}
