using System;
using System.Data;
using System.Globalization;
using System.Linq;
using Dapper;
using Microsoft.Data;
using Microsoft.Data.SqlClient;
using Microsoft.Data.SqlTypes;

namespace Mimerex.API.AI.Infrastructure;

/// <summary>
/// Lets Dapper pass embeddings (float[]) to SQL Server vector(1536) columns and parameters, and
/// read them back, whether the column comes as a vector or as its JSON text.
/// </summary>
public class Vector1536Handler : SqlMapper.TypeHandler<float[]>
{
    public override void SetValue(IDbDataParameter parameter, float[] value)
    {
        if (value == null)
        {
            parameter.Value = DBNull.Value;
            return;
        }

        if (parameter is SqlParameter sqlParameter)
            sqlParameter.SqlDbType = SqlDbTypeExtensions.Vector;
        parameter.Value = new SqlVector<float>(value);
    }

    public override float[] Parse(object value)
    {
        return value switch
        {
            null or DBNull => null,
            SqlVector<float> vector => vector.IsNull ? null : vector.Memory.ToArray(),
            float[] array => array,
            string json => json.Trim().TrimStart('[').TrimEnd(']')
                .Split(',', StringSplitOptions.RemoveEmptyEntries)
                .Select(item => float.Parse(item, NumberStyles.Float, CultureInfo.InvariantCulture))
                .ToArray(),
            _ => throw new InvalidCastException("Can't read a vector from " + value.GetType().Name),
        };
    }
}
