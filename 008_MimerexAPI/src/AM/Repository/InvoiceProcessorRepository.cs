/*
 * Builds invoice templates from the default template nodes of classes, each with its property
 * list. Properties are read through the spNodeProperty procedure and can be filtered by required
 * column names.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Dapper;
using Mimerex.API.AM.Model;
using Mimerex.API.AM.Repository.Interfaces;
using Mimerex.API.Common.Repository;
using Mimerex.Context.DB;

namespace Mimerex.API.AM.Repository;

internal class InvoiceProcessorRepository : RepositoryBase, IInvoiceProcessorRepository
{
	public InvoiceProcessorRepository(IDbContext dbContext)
		: base(dbContext)
	{
	}

	/// <summary>
	/// The SQL fills a Node table variable with the template nodes, feeds it to spNodeProperty with
	/// inherited properties off, and joins the result with kind, data type and id-sequence data.
	/// IsSequence is 1 when an active id sequence of the template's class uses that property's
	/// kind.
	/// </summary>
	public async Task<IEnumerable<InvoiceTemplate>> GetInvoiceTemplatesAsync(List<string> withTheseProperties, CancellationToken cancellationToken = default)
	{
		Log.Trace("");
		using var scope = dbContext.GetScope();

		// The query returns one row per property, so this dictionary folds those rows into a
		// single InvoiceTemplate per TemplateId.
		var lookup = new Dictionary<int, InvoiceTemplate>();

		const string sql = @"
        DECLARE @nodes Node;
        INSERT INTO @nodes
        SELECT N.intNodeId
        FROM tblNode N
		JOIN tblClass C on C.DefaultObjectTemplateNodeId = N.intNodeId
        LEFT JOIN NodeCust NC ON N.intNodeId = NC.NodeId
        WHERE N.IsTemplate = 1

        DECLARE @props NodeProperty;
        INSERT INTO @props
        EXEC [dbo].[spNodeProperty] @nodes, @inherited = 0;

        SELECT
            N.intNodeId AS TemplateId,
            D.txtText   AS ItemType,
            P.PropName  AS PropertyName,
			P.KindId    AS Id,
			P.TextValue AS TextValue,
			K.ColumnName AS ColumnName,
            KDT.KindDataTypeId AS DataType,
			CASE 
				WHEN TS.sName is null THEN 0
			ELSE 1 
			END as IsSequence
        FROM @props P
        LEFT JOIN tblNode N ON P.NodeId = N.intNodeId
        LEFT JOIN tblDict D ON D.lintClassId = N.lintClassId
        LEFT JOIN tblKind K ON K.intKindId = P.KindId
		LEFT JOIN tIdSeqClass SC on SC.liClassId = N.lintClassId
        LEFT JOIN tblIdSeq TS on TS.intIdSeqId = SC.liIdSeqId and TS.liKindId = K.intKindId and TS.bUse = 1
        LEFT JOIN KindDataType KDT ON KDT.KindDataTypeId = K.KindDataTypeId;";

		// With splitOn "PropertyName", columns before PropertyName map to InvoiceTemplate and the
		// rest map to InvoiceProperty. The return value of QueryAsync is ignored because the
		// lookup collects the results.
		await scope.Connection.QueryAsync<InvoiceTemplate, InvoiceProperty, InvoiceTemplate>(
			new CommandDefinition(sql, null, scope.Transaction, cancellationToken: cancellationToken),
			(tmpl, prop) =>
			{
				if (!lookup.TryGetValue(tmpl.TemplateId, out var template))
				{
					template = tmpl;
					template.Properties = [];
					lookup.Add(template.TemplateId, template);
				}

				// Dapper passes null for the split object when all of its columns are null, so
				// templates without properties end up with an empty list.
				if (prop != null)
					template.Properties.Add(prop);

				return template;
			},
			"PropertyName"
		);

		// With a null or empty filter, every template is returned; otherwise a template must have
		// every requested ColumnName, compared ordinally and case-sensitively. For example, with a
		// filter of A and B, a template with columns A, B and C is kept and one with only A is
		// dropped.
		if (withTheseProperties == null || withTheseProperties.Count == 0)
			return lookup.Values;

		return lookup.Values
			.Where(t => t.Properties != null &&
						withTheseProperties.All(r => t.Properties.Any(p =>
							string.Equals(p.ColumnName, r, System.StringComparison.Ordinal))))
			.ToList();
	}
}
