/*
 * Sets Dapper's process-wide mapping options. Every subclass of QueryModelBase in that type's
 * assembly gets a column map that honors DataMember names. DateTime results are marked as UTC.
 * Config must run before the first query, because SqlMapper applies these settings to all later
 * calls.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using Mimerex.RestApi.Models.Query;
using Dapper;
using static Mimerex.RestApi.Infrastructure.Helpers.ODataHelper;

namespace Mimerex.RestApi.Infrastructure.Helpers
{
    public static class DapperConfig
    {
        public static void Config()
        {
            ConfigureQueryModelColumnMapping();

            //fixes Dapper handler for DateTime objects. DateTimeKind will always be set to UTC instead of Unspecified.
            SqlMapper.AddTypeHandler(new DateTimeHandler());
            SqlMapper.AddTypeHandler(new DateTimeOffsetHandler());
        }

        private static void ConfigureQueryModelColumnMapping()
        {
            var baseType = typeof(QueryModelBase);
            // IsSubclassOf also matches indirect subclasses, so models deriving from other query
            // models are mapped too.
            var queryModelTypes = baseType.Assembly.GetTypes().Where((t) => t.IsClass && t.IsSubclassOf(baseType) && t != baseType);

            foreach (var modelType in queryModelTypes)
            {
                SqlMapper.SetTypeMap(modelType, new AttributeBasedColumnMaping(modelType));
            }
        }

        /// <summary>
        /// Columns named by a DataMember attribute go through the custom map. All other columns and
        /// all constructor matching use Dapper's default rules.
        /// </summary>
        private class AttributeBasedColumnMaping : SqlMapper.ITypeMap
        {
            private readonly Dapper.DefaultTypeMap defaultMapper;
            private readonly Dapper.CustomPropertyTypeMap customPropertyTypeMap;
            private readonly Type modelType;
            private readonly Dictionary<string, PropertyInfo> columnMap = new Dictionary<string, PropertyInfo>();

            public AttributeBasedColumnMaping(Type modelType)
            {
                this.modelType = modelType;
                this.defaultMapper = new DefaultTypeMap(modelType);
                // The lambda reads columnMap only when it is called, after
                // PrepareColumnNameMapping has filled it. GetMember calls it only for keys known
                // to exist.
                this.customPropertyTypeMap = new CustomPropertyTypeMap(modelType, (_, col) => columnMap[col]);

                this.PrepareColumnNameMapping();
            }

            public ConstructorInfo FindConstructor(string[] names, Type[] types)
            {
                return this.defaultMapper.FindConstructor(names, types);
            }

            public ConstructorInfo FindExplicitConstructor()
            {
                return this.defaultMapper.FindExplicitConstructor();
            }

            public SqlMapper.IMemberMap GetConstructorParameter(ConstructorInfo constructor, string columnName)
            {
                return this.defaultMapper.GetConstructorParameter(constructor, columnName);
            }

            public SqlMapper.IMemberMap GetMember(string columnName)
            {
                // The dictionary uses default, case-sensitive comparison. A column whose case
                // differs from the decoded DataMember name falls through to the default mapper.
                if (columnMap.ContainsKey(columnName))
                {
                    return this.customPropertyTypeMap.GetMember(columnName);
                }

                return defaultMapper.GetMember(columnName);
            }

            private void PrepareColumnNameMapping()
            {
                var properties = modelType.GetProperties();
                foreach (var prop in properties)
                {
                    var attr = prop.GetCustomAttributes(true).FirstOrDefault(attr => attr is DataMemberAttribute) as DataMemberAttribute;
                    if (attr is not null && attr.Name is not null)
                    {
                        // Names are stored after ODataHelper.DecodeODataSpecialChars. Two
                        // properties that decode to the same name make Add throw during Config.
                        this.columnMap.Add(ODataHelper.DecodeODataSpecialChars(attr.Name), prop);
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
                // Only the Kind changes. The clock value is kept, so the database value is assumed
                // to already be UTC.
                return DateTime.SpecifyKind((DateTime)value, DateTimeKind.Utc);
            }
        }

        public class DateTimeOffsetHandler : SqlMapper.TypeHandler<DateTimeOffset>
        {
            public override void SetValue(IDbDataParameter parameter, DateTimeOffset value)
            {
                parameter.Value = value;
            }

            public override DateTimeOffset Parse(object value)
            {
                // The provider may return either type. A DateTime gets UTC kind and converts to an
                // offset of zero.
                if (value is DateTimeOffset dtValue)
                {
                    return dtValue;
                }

                return DateTime.SpecifyKind((DateTime)value, DateTimeKind.Utc);
            }
        }
    }
}
