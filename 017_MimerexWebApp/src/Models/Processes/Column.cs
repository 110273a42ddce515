/*
 * Builds the list of form columns shown for a process, optionally marked against the transition
 * into one state, and reports the names of the required ones. GetColumns runs one of two SQL
 * queries, maps each dynamic row into a Column and joins the titles of the mandatory columns into
 * the out parameter. With stateId 0 every column comes back optional; otherwise the required
 * columns of that state are appended and flagged as Mandatory.
 */
using System.Collections.Generic;
using Mimerex.WebApp.Infrastructure.Data;
using System.Linq;
using Dapper;

namespace Mimerex.WebApp.Models.Processes;

public class Column
{
    public int ColumnId { get; set; }

    public string Title { get; set; }

    public double Order { get; set; }

    public bool Mandatory { get; set; }

    /// <summary>
    /// Returns a list of columns with status information (whether it is mandatory for transition to the given state) 
    ///	mandatoryColumnsPreview: list of mandatory columns formatted column1, column2...
    /// </summary>
    public static List<Column> GetColumns(int processId, int stateId, out string mandatoryColumnsPreview)
    {
        using var scope = ConnectionScope.Get();
        // With no state given, every column is returned with Mandatory 0: the process's own
        // columns plus the deadline column of tHdTicket. UNION drops rows that appear in both
        // halves. The quoted names starting with @ sit inside single quotes, so SQL treats them as
        // literal text and not as Dapper parameters.
        const string queryString = @"SELECT ColumnId, sTitle, nOrder, CAST(0 AS BIT) AS Mandatory FROM (
SELECT TTC.ColumnId, C.sTitle, C.nOrder
FROM TicketTypeColumn AS TTC
JOIN tColumn AS C ON C.iColumnId = TTC.ColumnId 
WHERE TTC.TicketTypeId = @processId AND C.Removed IS NULL
 AND C.sColumn NOT IN ('@CommentForApprover', '@CommentForRequester')
UNION 
SELECT iColumnId AS ColumnId, sTitle, nOrder 
FROM tColumn 
WHERE Removed IS NULL AND sTable = 'tHdTicket' AND sColumn = ('dHdTicketDeadline')
) AS t 
ORDER BY nOrder, sTitle";

        // For a state, the optional part leaves out every column the state marks as Required, plus
        // four fixed tHdTicket columns. The deadline and InternalTarget columns are kept only when
        // the state's TicketStateBehaviorId is not 1. The required columns are then added by UNION
        // ALL with Mandatory 1, and the final ORDER BY sorts the combined set by nOrder and then
        // sTitle.
        const string queryStringWithID = @"SELECT ColumnId, sTitle, nOrder, CAST(0 AS BIT) AS Mandatory 
FROM (
SELECT TTC.ColumnId, C.sTitle, C.nOrder
FROM TicketTypeColumn AS TTC
JOIN tColumn AS C ON C.iColumnId = TTC.ColumnId 
WHERE TTC.TicketTypeId = @processId AND C.Removed IS NULL AND 
 C.sColumn != 'InternalTarget'
 AND C.sColumn NOT IN ('@CommentForApprover', '@CommentForRequester')
UNION 
SELECT iColumnId AS ColumnId, sTitle, nOrder 
FROM tColumn 
WHERE Removed IS NULL AND sTable = 'tHdTicket' AND (  
sColumn = ('dHdTicketDeadline') AND (SELECT [TicketStateBehaviorId] FROM [TicketState] WHERE id = @stateId) <> 1
) 
UNION 
SELECT TTC.ColumnId, C.sTitle, C.nOrder 
FROM TicketTypeColumn AS TTC 
JOIN tColumn AS C ON C.iColumnId = TTC.ColumnId 
WHERE TTC.TicketTypeId = @processId AND C.Removed IS NULL 
AND C.sColumn = 'InternalTarget' AND (SELECT [TicketStateBehaviorId] FROM [TicketState] WHERE id = @stateId) <> 1 
) AS t 
WHERE ColumnId NOT IN  
(SELECT ColumnId FROM TicketStatusTransitionFormColumn AS TSRC WHERE TSRC.StatusId = @stateId and TSRC.[Required] = 1
UNION SELECT iColumnId FROM tColumn WHERE sTable = 'tHdTicket' AND sColumn IN ('sHdTicketGroup', 'Impact', 'Urgency', 'iHdTicketSolverOrder'))
UNION ALL
SELECT C.iColumnId AS ColumnId, C.sTitle, C.nOrder, CAST(1 AS BIT) as Mandatory
FROM tColumn AS C
WHERE C.iColumnId IN (SELECT ColumnId FROM TicketStatusTransitionFormColumn AS TSRC WHERE TSRC.StatusId = @stateId and TSRC.[Required] = 1) AND C.Removed IS NULL
AND C.sColumn NOT IN ('@CommentForApprover', '@CommentForRequester')
ORDER BY nOrder, sTitle";

        // Rows are dynamic, so the aliases ColumnId, sTitle, nOrder and Mandatory in both queries
        // must match the property reads below. The stateId parameter is passed even when the plain
        // query ignores it.
        var lst = scope.Connection.Query(stateId == 0 ? queryString : queryStringWithID, new { processId, stateId }, scope.Transaction);
        var columns = new List<Column>();
        foreach (var item in lst)
        {
            columns.Add(new Column
            {
                ColumnId = item.ColumnId,
                Title = item.sTitle,
                Order = item.nOrder,
                Mandatory = item.Mandatory
            });
        }

        // Titles keep the query order, so required columns "A" and "B" give "A, B". With no
        // mandatory column the preview is an empty string.
        var strs = columns.Where(x => x.Mandatory).Select(x => x.Title).ToArray();
        mandatoryColumnsPreview = string.Join(", ", strs);

        return columns;
    }
}
