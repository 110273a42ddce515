/*
 * Regenerates reporting SQL views inside the caller's connection and transaction. For each view it
 * reads the current definition with OBJECT_DEFINITION, turns its leading CREATE into ALTER,
 * splices in freshly generated column text and executes the result. UpdateAllVies drives the work:
 * each localized request view gets six custom-column passes, each license view gets one, and each
 * object view gets a property pivot built from the most common property kinds. The generated
 * property select and join blocks are wrapped in marker comments so that a later run can find and
 * replace them. Calls on the same view run in sequence, and each call re-reads the definition the
 * previous ALTER left behind.
 */
using System;
using System.Collections.Generic;
using Microsoft.Data.SqlClient;
using System.Globalization;
using System.Linq;
using System.Text;

namespace Mimerex.Hd
{
    public class UpdateBIRequestViews
    {
        /// <summary>
        /// Every name ends in Csy, Enu or Deu because GetViewCultureInfo picks the resource culture
        /// from that suffix and throws for any other ending.
        /// </summary>
        private readonly List<string> SdViews = new List<string>() { "RequestOperationCsy", "RequestOperationEnu", "RequestOperationDeu",
            "RequestFirstReactionCsy", "RequestFirstReactionEnu", "RequestFirstReactionDeu",
            "RequestSubsequentResponseCsy", "RequestSubsequentResponseEnu", "RequestSubsequentResponseDeu",
            "RequestContinualResponseCsy", "RequestContinualResponseEnu", "RequestContinualResponseDeu",
            "RequestResolutionCsy", "RequestResolutionEnu", "RequestResolutionDeu",
            "RequestReopenCsy", "RequestReopenEnu", "RequestReopenDeu",
            "RequestLogCsy", "RequestLogEnu", "RequestLogDeu",
            "RequestCsy", "RequestEnu", "RequestDeu" };
        /// <summary>
        /// These views get the property pivot from updateObjectPropertiesInView, not custom
        /// columns.
        /// </summary>
        private readonly List<string> AmViews_Properties = new List<string>() { "ObjectCsy", "ObjectEnu", "ObjectDeu" };
        /// <summary>
        /// These views get custom columns from the license custom table under the default alias CC
        /// with no display-name suffix.
        /// </summary>
        private readonly List<string> AmViews_Cc = new List<string>() { "SwLicenseCsy", "SwLicenseEnu", "SwLicenseDeu" };
        private readonly string ticketCustomTableName = "tHdTicketCust";
        private readonly string personCustomTableName = "tPersonCust";
        private readonly string sectionCustomTableName = "tHdSectionCust";
        private readonly string slaCustomTableName = "tSlaCust";
        private readonly string accountCustomTableName = "tAccountCust";
        private readonly string licenseCustomTableName = "LicHistCust";
        /// <summary>
        /// The marker texts are written into the view body and searched for on later runs. If they
        /// change, views generated with the old markers are no longer recognised.
        /// </summary>
        private readonly string objectPropertiesSelectStart = "/* Select object properties - start */";
        private readonly string objectPropertiesSelectEnd = "/* Select object properties - end */";
        private readonly string objectPropertiesJoinStart = "/* Join object properties - start */";
        private readonly string objectPropertiesJoinEnd = "/* Join object properties - end */";
        /// <summary>
        /// These are the locale identifiers passed to CultureInfo.GetCultureInfo for views ending
        /// in Csy, Enu and Deu respectively.
        /// </summary>
        private readonly int CsyLCID = 1029;
        private readonly int EnuLCID = 1033;
        private readonly int DeuLCID = 1031;

        /// <summary>
        /// Method checks/extends specific view with derived data of custom columns from custom table
        /// </summary>
        /// <param name="viewName">View name</param>
        /// <param name="customTableName">Custom table name (tHdTicketCust, tPersonCust)</param>
        /// <param name="customTableAlias">Alias of custom table in view (CC, REQCC, SOLVERCC)</param>
        /// <param name="displayNameSuffix">Suffix for custom columns display names (e.g. "requestor", "solver")</param>
        private void updateCustomColumnsInView(SqlConnection con, SqlTransaction trans, string viewName, string customTableName, string customTableAlias = "CC", string displayNameSuffix = "")
        {
            var viewScript = new StringBuilder();
            // The view is looked up in the Query schema, and the returned text becomes the base
            // script that is edited in place.
            using (var commandViewScript = new SqlCommand(string.Format("SELECT OBJECT_DEFINITION \r\n(OBJECT_ID(N'Query.{0}'))\r\nas [View Definition]", viewName), con, trans))
            {
                var resultViewScript = commandViewScript.ExecuteScalar();
                if (resultViewScript is string)
                    viewScript.AppendLine(resultViewScript as string);

                // The replacement is limited to the first 10 characters, so only the leading
                // CREATE keyword becomes ALTER and any later CREATE text in the body stays
                // untouched.
                viewScript.Replace("CREATE", "ALTER", 0, 10);

                // The query concatenates one fragment per non-removed tColumn row of the table
                // whose column really exists, using FOR XML PATH(''), and ISNULL gives '' when
                // there are none. For example, alias CC, column Prio, title Priority and an empty
                // suffix give ", CC.[Prio] [Priority]". Int columns flagged bUseColumnValue become
                // a tColumnValue subselect instead. Doubling ] keeps names valid inside brackets.
                commandViewScript.CommandText = String.Format(@"select isnull(
	(select case when bUseColumnValue = 1 and DATA_TYPE = 'int' then ', (SELECT mColumnValue FROM tColumnValue WHERE iColumnValueId = {0}.['+Replace(sColumn,']',']]')+']) ['+Replace(sTitle,']',']]')+'{1}]'
		else ', {0}.['+Replace(sColumn,']',']]')+'] ['+Replace(sTitle,']',']]')+'{1}]' end
		from tColumn
		INNER JOIN INFORMATION_SCHEMA.COLUMNS ON INFORMATION_SCHEMA.COLUMNS.TABLE_NAME = sTable AND INFORMATION_SCHEMA.COLUMNS.COLUMN_NAME = sColumn
		where sTable=@table and Removed is null for xml path(''))
	,'') cc", customTableAlias, displayNameSuffix);

                // Only the table name is a parameter; the alias and suffix are formatted into the
                // SQL text.
                commandViewScript.Parameters.Add("@table", System.Data.SqlDbType.NVarChar, 256).Value = customTableName;

                var l = commandViewScript.ExecuteScalar();

                // When the table yields no columns, the splice is skipped and the definition is
                // re-applied unchanged by the ALTER below.
                if (!string.IsNullOrEmpty(l as string))
                {

                    /*Try find CC in view */
                    int indexOfTableAlias = viewScript.ToString().IndexOf(String.Format(",{0}.", customTableAlias));
                    if(indexOfTableAlias < 0)
                    {
                        indexOfTableAlias = viewScript.ToString().IndexOf(String.Format(", {0}.", customTableAlias));
                    }
                    /*Try find FA in view*/
                    int indexOfFA = viewScript.ToString().IndexOf(String.Format(", (SELECT mColumnValue FROM tColumnValue WHERE iColumnValueId = {0}.", customTableAlias));
                    if(indexOfFA > -1)
                    {
                        if(indexOfFA < indexOfTableAlias || indexOfTableAlias < 0)
                        {
                            indexOfTableAlias = indexOfFA;
                        }
                    }
                    /*Try find CC or FA end */
                    int indexOfCustomEnd = viewScript.ToString().IndexOf("\n", indexOfTableAlias);
                    viewScript.Remove(indexOfTableAlias, indexOfCustomEnd - indexOfTableAlias);
                    viewScript.Insert(indexOfTableAlias, l);
                }

                // The @table parameter is dropped because the ALTER text that runs next uses no
                // parameters.
                commandViewScript.Parameters.Clear();

                commandViewScript.CommandText = viewScript.ToString();

                // The ALTER runs in the same transaction, so the next pass on this view reads this
                // result.
                commandViewScript.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// The top value caps how many property kinds become pivot columns, and null removes the
        /// cap.
        /// </summary>
        private void updateObjectPropertiesInView(SqlConnection con, SqlTransaction trans, string viewName, int? top = 100)
        {
            var viewScript = new StringBuilder();
            using (var commandViewScript = new SqlCommand(String.Format("SELECT OBJECT_DEFINITION \r\n(OBJECT_ID(N'Query.{0}'))\r\nas [View Definition]", viewName), con, trans))
            {
                var resultViewScript = commandViewScript.ExecuteScalar();
                if (resultViewScript is string)
                    viewScript.AppendLine(resultViewScript as string);

                viewScript.Replace("CREATE", "ALTER", 0, 10);

                //Get Properties Kinds
                var propertyMap = getPropertyKindMap(con, trans, top);

                // When no property kinds exist, nothing is executed and the view is left as it is.
                if (propertyMap.Any())
                {
                    //Find start and end of Properties Select part
                    int selectIndexStart = 0;
                    int selectIndexEnd = 0;
                    // On the first run no marker exists, so the select block goes directly before
                    // the second "FROM" (the search starts one past the first), with an empty
                    // removal range. Later runs replace the block between the markers.
                    if (viewScript.ToString().IndexOf(objectPropertiesSelectStart) > -1)
                    {
                        selectIndexStart = viewScript.ToString().IndexOf(objectPropertiesSelectStart);
                        selectIndexEnd = viewScript.ToString().IndexOf(objectPropertiesSelectEnd) + objectPropertiesSelectEnd.Length;
                    }
                    else
                    {
                        selectIndexStart = viewScript.ToString().IndexOf("FROM",viewScript.ToString().IndexOf("FROM") +1);
                        selectIndexEnd = selectIndexStart;
                    }
                    //Remove generated Properties Select part
                    viewScript.Remove(selectIndexStart, selectIndexEnd - selectIndexStart);

                    //Generate Properties Select part
                    var selectPart = getPropertiesSqlSelectPart(propertyMap);
                    // The generated block begins with the start marker and puts a comma before
                    // each column, so it follows the view's last existing select column.
                    viewScript.Insert(selectIndexStart, selectPart);

                    //Find start and end of Properties Join part
                    int joinIndexStart = 0;
                    int joinIndexEnd = 0;
                    //Generate Properties Join part
                    var joinPart = getPropertiesSqlJoinPart(propertyMap);

                    // Without join markers the block is appended after the whole definition. That
                    // only forms valid SQL if the view's query ends where another join can follow.
                    if (viewScript.ToString().IndexOf(objectPropertiesJoinStart) > -1)
                    {
                        joinIndexStart = viewScript.ToString().IndexOf(objectPropertiesJoinStart);
                        joinIndexEnd = viewScript.ToString().IndexOf(objectPropertiesJoinEnd) + objectPropertiesJoinEnd.Length;
                        //Remove generated Properties Join part
                        viewScript.Remove(joinIndexStart, joinIndexEnd - joinIndexStart);
                        //Insert Properties Join part
                        viewScript.Insert(joinIndexStart, joinPart);
                    }
                    else
                    {
                        viewScript.Append(joinPart);
                    }

                    commandViewScript.CommandText = viewScript.ToString();
                    commandViewScript.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Kinds are grouped and ordered by usage count, descending. Because the dictionary is
        /// keyed by txtKind, a name that appears with several ids or data types keeps only its
        /// first, most-used row.
        /// </summary>
        private Dictionary<string, KindStruct> getPropertyKindMap(SqlConnection con, SqlTransaction trans, int? top)
        {
            var propertyMap = new Dictionary<string, KindStruct>();

            // A TOP clause is emitted only when top has a value.
            using (var commandPropertyKind = new SqlCommand("SELECT " + (top.HasValue ? string.Format("TOP {0} ", top.Value) : "") + @"
                    COUNT(*) AS propertyKindCount, PK.txtKind, PK.lintKindId, KindDataTypeId
                    FROM vPropertyKind PK
                    JOIN tblKind K ON PK.lintKindId = K.intKindId
                    GROUP BY txtKind, lintKindId, KindDataTypeId
                    ORDER BY propertyKindCount DESC", con, trans))
            using (var reader = commandPropertyKind.ExecuteReader())
                while (reader.Read())
                    if (!propertyMap.ContainsKey(reader["txtKind"].ToString()))
                    {
                        KindStruct kSt;
                        kSt.KindDataTypeId = int.Parse(reader["KindDataTypeId"].ToString());
                        kSt.lintKindId = int.Parse(reader["lintKindId"].ToString());
                        propertyMap.Add(reader["txtKind"].ToString(), kSt);
                    }

            return propertyMap;
        }

        private StringBuilder getPropertiesSqlSelectPart(Dictionary<string, KindStruct> propertyMap)
        {
            var selectPart = new StringBuilder();
            selectPart.AppendLine(objectPropertiesSelectStart);
            foreach (var propName in propertyMap.Keys)
                selectPart.AppendLine(",").Append(propertyMap[propName].ToStringName()).Append("AS [").Append(propName.Replace("]", "]]")).Append("]");
            selectPart.Append(objectPropertiesSelectEnd);
            return selectPart;
        }

        private StringBuilder getPropertiesSqlJoinPart(Dictionary<string, KindStruct> propertyMap)
        {
            var joinPart = new StringBuilder();
            joinPart.AppendLine(objectPropertiesJoinStart);
            // The subquery keeps property values the person of the first UserLogin row may read,
            // matched by kind and by class (or any class). Values are also kept when that person
            // holds a role with RoleBehaviorId 8. PIVOT then turns them into one column per kind.
            joinPart.Append(@"LEFT JOIN vPropertyKindInherited AS vPKI ON vPKI.lintNodeId = n.intNodeId AND vPKI.intKindCode = 5
                        LEFT JOIN (
	                        SELECT 
	                        pki.lintNodeId , 
	                        pki.lintKindId, 
	                        pki.txtValue 
	                        from vProperty pki
	                        JOIN tblNode n ON n.intNodeId=pki.lintNodeId
	                        LEFT JOIN (
		                        SELECT
		                        kr.KindId,
		                        kr.ClassId
		                        from KindRight kr 
		                        JOIN tRolePerson rp ON rp.liRolePersonRoleId=kr.RoleId AND rp.liRolePersonPersonId = (SELECT TOP 1 id FROM UserLogin)
		                        group by kr.KindId,kr.ClassId, kr.CanRead
		                        having max(kr.CanRead)=1
	                        ) kr ON kr.KindId=pki.lintKindId AND (kr.ClassId is NULL OR kr.ClassId=n.lintClassId)
							LEFT JOIN tRolePerson rp on rp.liRolePersonPersonId = (SELECT top 1 id FROM UserLogin)
							LEFT JOIN tRole UserAmAdmin on UserAmAdmin.iRoleId = rp.liRolePersonRoleId and UserAmAdmin.RoleBehaviorId = 8
							where kr.KindId is not null or UserAmAdmin.iRoleId is not null
                        ) PROP
						PIVOT (max(PROP.txtValue) FOR PROP.lintKindId IN (");
            // The flag prevents a leading comma, so two kinds yield "[x],[y]" from each
            // KindStruct.ToString(). The select and join parts enumerate the same unchanged
            // dictionary.
            var first = true;
            foreach (var propName in propertyMap.Keys)
            {
                if (!first)
                    joinPart.Append(",");
                joinPart.Append("[").Append(propertyMap[propName].ToString()).Append("]");
                first = false;
            }
            // This closes the IN list and the PIVOT and joins on n.intNodeId, so the view must
            // expose a node table aliased n.
            joinPart.Append(@")) as PROP
					ON  PROP.lintNodeId = n.intNodeId  
					LEFT JOIN vPropertyKind ON vPropertyKind.intPropertyId = vPKI.intPropertyId");
            joinPart.Append(objectPropertiesJoinEnd);
            return joinPart;
        }

        /// <summary>
        /// Everything runs in the caller's transaction without committing. An exception from any
        /// view propagates, and the caller decides whether to roll back.
        /// </summary>
        public void UpdateAllVies(SqlConnection con, SqlTransaction trans)
        {
            // Custom columns
            foreach (var requestView in SdViews)
            {
                // The culture is derived once per view and used for every suffix lookup on it.
                var cultureInfo = GetViewCultureInfo(requestView);
                // Ticket custom columns use alias CC and no suffix, so their display names are the
                // plain column titles.
                updateCustomColumnsInView(con, trans, requestView, ticketCustomTableName);
                // The person custom table is applied twice, as REQCC and SOLVERCC. The localized
                // suffixes keep the requester and solver copies of the same columns from sharing
                // display names.
                updateCustomColumnsInView(con, trans, requestView, personCustomTableName, "REQCC", Resources.Localization.ResourceManager.GetString("RequesterSuffix", cultureInfo));
                updateCustomColumnsInView(con, trans, requestView, personCustomTableName, "SOLVERCC", Resources.Localization.ResourceManager.GetString("SolverSuffix", cultureInfo));
                updateCustomColumnsInView(con, trans, requestView, sectionCustomTableName, "SCC", Resources.Localization.ResourceManager.GetString("ServiceSuffix", cultureInfo));
                updateCustomColumnsInView(con, trans, requestView, slaCustomTableName, "SLACC", Resources.Localization.ResourceManager.GetString("SlaSuffix", cultureInfo));
                updateCustomColumnsInView(con, trans, requestView, accountCustomTableName, "ACC", Resources.Localization.ResourceManager.GetString("RequestersOrganizationSuffix", cultureInfo));
            }

            foreach (var amView in AmViews_Cc)
            {
                updateCustomColumnsInView(con, trans, amView, licenseCustomTableName);
            }

            //Properties
            foreach (var amView in AmViews_Properties)
                updateObjectPropertiesInView(con, trans, amView, 100);
        }

        /// <summary>
        /// The culture comes from the view name's ending, for example "RequestLogDeu" gives
        /// DeuLCID. Any other ending throws ArgumentException.
        /// </summary>
        private CultureInfo GetViewCultureInfo(string viewName)
        {
            if (viewName.EndsWith("Csy"))
                return CultureInfo.GetCultureInfo(CsyLCID);
            if (viewName.EndsWith("Enu"))
                return CultureInfo.GetCultureInfo(EnuLCID);
            if (viewName.EndsWith("Deu"))
                return CultureInfo.GetCultureInfo(DeuLCID);

            throw new ArgumentException("Invalid view model");
        }
    }
}
