/*
 * Sets up Dapper globally at startup: every class deriving from QueryModelBase in that class's
 * assembly gets a type map that resolves columns through DataMember names, and DateTime values
 * read back are tagged UTC. Config must run before the first query that materializes these types,
 * because SetTypeMap and AddTypeHandler change Dapper's static registry. Each map builds its
 * column dictionary once, at construction, and falls back to DefaultTypeMap for constructors and
 * for columns with no entry.
 */
using Dapper;
using System;
using System.Data;
using System.Reflection;
using System.Linq;
using Mimerex.Rest.Api.Models.Query;
using System.Collections.Generic;
using Mimerex.Rest.Api.Infrastructure.Helpers;
using System.Runtime.Serialization;

namespace Mimerex.Rest.Api.Config
{
    public static class DapperConfig
    {
        public static void Config()
        {
            ConfigureQueryModelColumnMapping();
            SqlMapper.AddTypeHandler(new DateTimeHandler());
        }

        private static void ConfigureQueryModelColumnMapping()
        {
            var baseType = typeof(QueryModelBase);
            // Only this one assembly is scanned, so a derived model declared elsewhere keeps
            // Dapper's default mapping.
            var derivedTypes = baseType.Assembly.GetTypes().Where(t => t.IsClass && t.IsSubclassOf(baseType) && t != baseType);
            foreach(var derived in derivedTypes)
            {
                SqlMapper.SetTypeMap(derived, new AttributeBasedColumnMaping(derived));
            }
        }

        private class AttributeBasedColumnMaping : SqlMapper.ITypeMap
        {
            private readonly DefaultTypeMap defaultMapper;
            private readonly CustomPropertyTypeMap customPropertyTypeMap;
            /// <summary>
            /// Keys are decoded DataMember names compared case-sensitively, so a column differing
            /// only in case falls through to the default mapper.
            /// </summary>
            private readonly Dictionary<string, PropertyInfo> columnMap = new Dictionary<string, PropertyInfo>();
            private readonly Type modelType;

            public AttributeBasedColumnMaping(Type modelType)
            {
                this.modelType = modelType;

                defaultMapper = new DefaultTypeMap(modelType);
                // The lambda reads columnMap when it is called, so it sees the entries
                // PrepareColumnNameMapping adds afterwards. Its indexer would throw on an unknown
                // column, which GetMember prevents by checking ContainsKey first.
                customPropertyTypeMap = new CustomPropertyTypeMap(modelType, (type, col) => columnMap[col]);

                PrepareColumnNameMapping();
            }

            public ConstructorInfo FindConstructor(string[] names, Type[] types)
            {
                return defaultMapper.FindConstructor(names, types);
            }

            public ConstructorInfo FindExplicitConstructor()
            {
                return defaultMapper.FindExplicitConstructor();
            }

            public SqlMapper.IMemberMap GetConstructorParameter(ConstructorInfo constructor, string columnName)
            {
                return defaultMapper.GetConstructorParameter(constructor, columnName);
            }

            public SqlMapper.IMemberMap GetMember(string columnName)
            {
                // Example: a property tagged DataMember with Name N resolves for a column named
                // exactly the decoded N. Any other column is matched by Dapper's default rules.
                if (columnMap.ContainsKey(columnName))
                {
                    return customPropertyTypeMap.GetMember(columnName);
                }

                return defaultMapper.GetMember(columnName);
            }

            private void PrepareColumnNameMapping()
            {
                // Only public properties are returned, and GetCustomAttributes(true) below also
                // finds an inherited DataMember.
                var properties = modelType.GetProperties();
                foreach(var prop in properties)
                {
                    var dataMember = prop.GetCustomAttributes(true).FirstOrDefault(attr => attr is DataMemberAttribute) as DataMemberAttribute;
                    if(dataMember != null && dataMember.Name != null)
                    {
                        // Add throws if two properties decode to the same name. A DataMember without
                        // a Name gets no entry and is mapped by property name through the default mapper.
                        columnMap.Add(dataMember.Name.DecodeODataSpecialChars(), prop);
                    }
                }
            }
        }

        public class DateTimeHandler : SqlMapper.TypeHandler<DateTime>
        {
            public override void SetValue(IDbDataParameter parameter, DateTime value)
            {
                parameter.Value = value;
            }

            public override DateTime Parse(object value)
            {
                // Only the Kind changes: 10:00 read from the database stays 10:00, now marked UTC.
                // The cast throws if the provider returns a value that is not a DateTime.
                return DateTime.SpecifyKind((DateTime)value, DateTimeKind.Utc);
            }
        }
    }
}
