// A stand-in for the Dapper.Contrib package, written for this project: the IDbConnection extension
// methods the Mimerex parts call (Get, GetAll, Insert, Update, Delete, DeleteAll and their async
// forms). It writes T-SQL for SQL Server from a class's attributes and hands it on to Dapper,
// with every value as a parameter.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;

namespace Dapper.Contrib.Extensions
{
    /// <summary>
    /// Maps entity classes to T-SQL by reflection, building one TypeMap per class on first use and
    /// caching it in Maps for every later call. Each public method first unwraps an array or
    /// IEnumerable&lt;T&gt; argument to its item type through EntityType, then builds its SQL text
    /// from the map and passes the mapped property values as parameters named after the properties.
    /// A list runs one statement per item, and the affected-row counts are added up. A single
    /// insert also reads back SCOPE_IDENTITY() and writes it into the identity key.
    /// </summary>
    public static class SqlMapperExtensions
    {
        /// <summary>How one class maps to its table.</summary>
        private sealed class TypeMap
        {
            public string Table;
            public PropertyInfo IdentityKey;       // [Key] (or a property named Id): given by the database
            public List<PropertyInfo> Keys;        // [Key] and [ExplicitKey]
            public List<PropertyInfo> Insertable;  // written on insert
            public List<PropertyInfo> Updatable;   // written on update
        }

        private static readonly ConcurrentDictionary<Type, TypeMap> Maps = new();

        private static readonly HashSet<Type> SimpleTypes = new()
        {
            typeof(string), typeof(char), typeof(bool), typeof(byte), typeof(sbyte), typeof(short), typeof(ushort),
            typeof(int), typeof(uint), typeof(long), typeof(ulong), typeof(float), typeof(double), typeof(decimal),
            typeof(DateTime), typeof(DateTimeOffset), typeof(TimeSpan), typeof(Guid), typeof(byte[]),
            typeof(DateOnly), typeof(TimeOnly), typeof(object)
        };

        private static bool IsColumnType(Type type)
        {
            Type t = Nullable.GetUnderlyingType(type) ?? type;
            return t.IsEnum || SimpleTypes.Contains(t) || SqlMapper.HasTypeHandler(t);
        }

        private static TypeMap GetMap(Type type) => Maps.GetOrAdd(type, BuildMap);

        private static TypeMap BuildMap(Type type)
        {
            var table = type.GetCustomAttributes(true).OfType<TableAttribute>().FirstOrDefault();
            // Unlike Dapper.Contrib, which maps every public property not marked Write(false),
            // this stub also leaves out indexers and any property whose type is not simple, an
            // enum or handled by a registered Dapper type handler.
            var columns = type.GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(p => p.CanRead && p.GetIndexParameters().Length == 0 && IsColumnType(p.PropertyType))
                .Where(p => p.GetCustomAttributes(true).OfType<WriteAttribute>().All(w => w.Write))
                .ToList();

            var keys = columns.Where(p => p.IsDefined(typeof(KeyAttribute), true)).ToList();
            var explicitKeys = columns.Where(p => p.IsDefined(typeof(ExplicitKeyAttribute), true)).ToList();
            if (keys.Count == 0 && explicitKeys.Count == 0)
            {
                var id = columns.FirstOrDefault(p => string.Equals(p.Name, "Id", StringComparison.OrdinalIgnoreCase));
                if (id != null)
                    keys.Add(id);
            }
            var computed = columns.Where(p => p.IsDefined(typeof(ComputedAttribute), true)).ToList();

            // Without [Table], Dapper.Contrib uses the class name with an "s" added, and drops a
            // leading "I" from interface names. This stub uses the bare type name, so such classes
            // query a table named exactly like the class.
            return new TypeMap
            {
                Table = table?.Name ?? type.Name,
                IdentityKey = keys.FirstOrDefault(),
                Keys = keys.Concat(explicitKeys).ToList(),
                Insertable = columns.Except(keys).Except(computed).ToList(),
                Updatable = columns.Except(keys).Except(explicitKeys).Except(computed).ToList(),
            };
        }

        private static PropertyInfo SingleKey(TypeMap map, Type type)
        {
            if (map.Keys.Count == 0)
                throw new DataException($"{type.Name}: Get<T> only supports an entity with a [Key] or an [ExplicitKey] property");
            // Dapper.Contrib's Get throws when an entity has more than one key. This stub takes
            // the first key instead, with [Key] properties before [ExplicitKey] ones, and ignores
            // the rest.
            return map.Keys[0];
        }

        private static void RequireKeys(TypeMap map, Type type)
        {
            if (map.Keys.Count == 0)
                throw new ArgumentException($"{type.Name}: entity must have at least one [Key] or [ExplicitKey] property");
        }

        private static string Col(PropertyInfo p) => "[" + p.Name + "]";

        /// <summary>T itself, or the item type when T is a list of entities.</summary>
        private static Type EntityType(Type type, out bool isList)
        {
            isList = false;
            if (type.IsArray)
            {
                isList = true;
                return type.GetElementType();
            }
            if (type != typeof(string) && typeof(IEnumerable).IsAssignableFrom(type))
            {
                var enumerable = type.IsGenericType && type.GetGenericTypeDefinition() == typeof(IEnumerable<>)
                    ? type
                    : type.GetInterfaces().FirstOrDefault(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IEnumerable<>));
                if (enumerable != null)
                {
                    isList = true;
                    return enumerable.GetGenericArguments()[0];
                }
            }
            return type;
        }

        private static IEnumerable<object> Items(object entity, bool isList)
            => isList ? ((IEnumerable)entity).Cast<object>() : new[] { entity };

        private static DynamicParameters Parameters(object entity, IEnumerable<PropertyInfo> props)
        {
            var parameters = new DynamicParameters();
            foreach (var p in props)
                parameters.Add(p.Name, p.GetValue(entity));
            return parameters;
        }

        private static string SelectByKeySql(TypeMap map, PropertyInfo key)
            => $"SELECT * FROM {map.Table} WHERE {Col(key)} = @id";

        private static string InsertSql(TypeMap map, bool readIdentity)
        {
            string sql = $"INSERT INTO {map.Table} ({string.Join(", ", map.Insertable.Select(Col))}) " +
                         $"VALUES ({string.Join(", ", map.Insertable.Select(p => "@" + p.Name))});";
            if (map.Insertable.Count == 0)
                sql = $"INSERT INTO {map.Table} DEFAULT VALUES;";
            if (readIdentity)
                sql += " SELECT CAST(SCOPE_IDENTITY() AS bigint) AS id;";
            return sql;
        }

        private static string UpdateSql(TypeMap map)
            => $"UPDATE {map.Table} SET {string.Join(", ", map.Updatable.Select(p => Col(p) + " = @" + p.Name))} " +
               $"WHERE {string.Join(" AND ", map.Keys.Select(p => Col(p) + " = @" + p.Name))}";

        private static string DeleteSql(TypeMap map)
            => $"DELETE FROM {map.Table} WHERE {string.Join(" AND ", map.Keys.Select(p => Col(p) + " = @" + p.Name))}";

        private static void SetIdentity(TypeMap map, object entity, long? id)
        {
            var key = map.IdentityKey;
            if (key == null || !key.CanWrite || id == null)
                return;
            var target = Nullable.GetUnderlyingType(key.PropertyType) ?? key.PropertyType;
            key.SetValue(entity, Convert.ChangeType(id.Value, target));
        }

        // ---- Get / GetAll ----

        /// <summary>The row whose key is <paramref name="id"/>, or null.</summary>
        public static T Get<T>(this IDbConnection connection, dynamic id, IDbTransaction transaction = null, int? commandTimeout = null) where T : class
        {
            var map = GetMap(typeof(T));
            var key = SingleKey(map, typeof(T));
            var parameters = new DynamicParameters();
            parameters.Add("id", (object)id);
            return connection.Query<T>(SelectByKeySql(map, key), parameters, transaction, commandTimeout: commandTimeout).FirstOrDefault();
        }

        public static async Task<T> GetAsync<T>(this IDbConnection connection, dynamic id, IDbTransaction transaction = null, int? commandTimeout = null) where T : class
        {
            var map = GetMap(typeof(T));
            var key = SingleKey(map, typeof(T));
            var parameters = new DynamicParameters();
            parameters.Add("id", (object)id);
            var rows = await connection.QueryAsync<T>(SelectByKeySql(map, key), parameters, transaction, commandTimeout).ConfigureAwait(false);
            return rows.FirstOrDefault();
        }

        public static IEnumerable<T> GetAll<T>(this IDbConnection connection, IDbTransaction transaction = null, int? commandTimeout = null) where T : class
            => connection.Query<T>($"SELECT * FROM {GetMap(typeof(T)).Table}", null, transaction, commandTimeout: commandTimeout);

        public static Task<IEnumerable<T>> GetAllAsync<T>(this IDbConnection connection, IDbTransaction transaction = null, int? commandTimeout = null) where T : class
            => connection.QueryAsync<T>($"SELECT * FROM {GetMap(typeof(T)).Table}", null, transaction, commandTimeout);

        // ---- Insert ----

        /// <summary>
        /// Inserts one entity (returns the new identity and sets it on the [Key] property; 0 when the
        /// table gives none) or a list of entities (returns the number of rows inserted).
        /// </summary>
        public static long Insert<T>(this IDbConnection connection, T entityToInsert, IDbTransaction transaction = null, int? commandTimeout = null) where T : class
        {
            var map = GetMap(EntityType(typeof(T), out bool isList));
            if (isList)
            {
                string sql = InsertSql(map, false);
                return Items(entityToInsert, true).Sum(e => (long)connection.Execute(sql, Parameters(e, map.Insertable), transaction, commandTimeout));
            }
            var id = connection.ExecuteScalar<long?>(InsertSql(map, true), Parameters(entityToInsert, map.Insertable), transaction, commandTimeout);
            SetIdentity(map, entityToInsert, id);
            return id ?? 0;
        }

        public static async Task<int> InsertAsync<T>(this IDbConnection connection, T entityToInsert, IDbTransaction transaction = null, int? commandTimeout = null) where T : class
        {
            var map = GetMap(EntityType(typeof(T), out bool isList));
            if (isList)
            {
                string sql = InsertSql(map, false);
                int count = 0;
                foreach (var e in Items(entityToInsert, true))
                    count += await connection.ExecuteAsync(sql, Parameters(e, map.Insertable), transaction, commandTimeout).ConfigureAwait(false);
                return count;
            }
            var id = await connection.ExecuteScalarAsync<long?>(InsertSql(map, true), Parameters(entityToInsert, map.Insertable), transaction, commandTimeout).ConfigureAwait(false);
            SetIdentity(map, entityToInsert, id);
            return (int)(id ?? 0);
        }

        // ---- Update ----

        /// <summary>Updates the row(s) matched by the key(s); true when any row changed.</summary>
        public static bool Update<T>(this IDbConnection connection, T entityToUpdate, IDbTransaction transaction = null, int? commandTimeout = null) where T : class
        {
            var type = EntityType(typeof(T), out bool isList);
            var map = GetMap(type);
            RequireKeys(map, type);
            string sql = UpdateSql(map);
            int updated = 0;
            foreach (var e in Items(entityToUpdate, isList))
                updated += connection.Execute(sql, Parameters(e, map.Updatable.Concat(map.Keys)), transaction, commandTimeout);
            return updated > 0;
        }

        public static async Task<bool> UpdateAsync<T>(this IDbConnection connection, T entityToUpdate, IDbTransaction transaction = null, int? commandTimeout = null) where T : class
        {
            var type = EntityType(typeof(T), out bool isList);
            var map = GetMap(type);
            RequireKeys(map, type);
            string sql = UpdateSql(map);
            int updated = 0;
            foreach (var e in Items(entityToUpdate, isList))
                updated += await connection.ExecuteAsync(sql, Parameters(e, map.Updatable.Concat(map.Keys)), transaction, commandTimeout).ConfigureAwait(false);
            return updated > 0;
        }

        // ---- Delete ----

        /// <summary>Deletes the row(s) matched by the key(s); true when any row was deleted.</summary>
        public static bool Delete<T>(this IDbConnection connection, T entityToDelete, IDbTransaction transaction = null, int? commandTimeout = null) where T : class
        {
            if (entityToDelete == null)
                throw new ArgumentException("Cannot Delete null Object", nameof(entityToDelete));
            var type = EntityType(typeof(T), out bool isList);
            var map = GetMap(type);
            RequireKeys(map, type);
            string sql = DeleteSql(map);
            int deleted = 0;
            foreach (var e in Items(entityToDelete, isList))
                deleted += connection.Execute(sql, Parameters(e, map.Keys), transaction, commandTimeout);
            return deleted > 0;
        }

        public static async Task<bool> DeleteAsync<T>(this IDbConnection connection, T entityToDelete, IDbTransaction transaction = null, int? commandTimeout = null) where T : class
        {
            if (entityToDelete == null)
                throw new ArgumentException("Cannot Delete null Object", nameof(entityToDelete));
            var type = EntityType(typeof(T), out bool isList);
            var map = GetMap(type);
            RequireKeys(map, type);
            string sql = DeleteSql(map);
            int deleted = 0;
            foreach (var e in Items(entityToDelete, isList))
                deleted += await connection.ExecuteAsync(sql, Parameters(e, map.Keys), transaction, commandTimeout).ConfigureAwait(false);
            return deleted > 0;
        }

        /// <summary>Deletes every row of T's table; true when any row was deleted.</summary>
        public static bool DeleteAll<T>(this IDbConnection connection, IDbTransaction transaction = null, int? commandTimeout = null) where T : class
            => connection.Execute($"DELETE FROM {GetMap(typeof(T)).Table}", null, transaction, commandTimeout) > 0;

        public static async Task<bool> DeleteAllAsync<T>(this IDbConnection connection, IDbTransaction transaction = null, int? commandTimeout = null) where T : class
            => await connection.ExecuteAsync($"DELETE FROM {GetMap(typeof(T)).Table}", null, transaction, commandTimeout).ConfigureAwait(false) > 0;
    }
}
