/*
 * Runs the web app's read queries on object rows: suggestion searches, single-object lookups and
 * name lookups. Each query method except GetObjectSuggestModel opens its own connection scope and
 * runs through Dapper inside the scope's transaction. Results are returned after the scope is
 * disposed, which works because Dapper buffers rows by default. Most SQL is built from flags.
 * Rights joins depend on the asset administrator and asset manager roles and on whether node
 * rights are in use. Optional health, cores, license and exclusion fragments come from parameters
 * or from small private builder methods.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Infrastructure.Data;
using Dapper;
using Mimerex.WebApp.Models.AM.Object;
using Mimerex.WebApp.Models.Database;
using Mimerex.WebApp.Service.AM;
using Mimerex.WebApp.Service.AM.Interfaces;
using Mimerex.WebApp.ViewModels;
using TreeClass = Mimerex.API.Common.Model.Database.tblClass.ClassCode;

namespace Mimerex.WebApp.Models
{
    /// <summary>
    /// The web app's queries on object rows. The row itself is 008's table class
    /// Mimerex.API.Common.Model.Database.tblNode (the name the web app's global alias gives), and
    /// these stand on it as its static members, so callers write tblNode.GetNodeSuggestionAsync(...).
    /// </summary>
    public static class tblNode
    {
        /// <summary>
        /// Suggestion row that Dapper fills by column alias. GetNodeSuggestionAsync sets Id, Name,
        /// Info, Path and IconId, and sets HealthId and HealthTooltip only when the health columns
        /// are selected; that query leaves the other members at their defaults.
        /// </summary>
        public class SuggestNodeModel
        {
            public int Id { get; set; }
            public string Name { get; set; }
            public string Info { get; set; }
            public string Path { get; set; }
            public string IconUrl { get; set; }
            public int? IconId { get; set; }
            public string NameWithPath { get; set; }
            public ObjectHealthViewModel Health { get; set; }
            public string HealthTooltip { get; set; }
            public int? HealthId { get; set; }
            public string NumberOfCores { get; set; }
            public bool IsComputer { get; set; }
            public bool IsDefaultTemplate { get; set; }
        }

        extension(Mimerex.API.Common.Model.Database.tblNode)
        {
        #region Suggest
        // Searches objects for a suggestion box through ftDeviceSearch and returns them in
        // ItemOrder. The search can be limited to objects the current person may write, and it
        // adds health columns when requested and both ActivationHelper.IsSdActivated and
        // IsConfigurationManagementActivated hold.
        public static async Task<IEnumerable<SuggestNodeModel>> GetNodeSuggestionAsync(string suggest, int requesterId, string classIds, bool showHealth, CancellationToken cancellationToken,
            List<int> excludedObjectIds, bool checkWritePermission)
        {
            string writeRightsSql = string.Empty;
            // With checkWritePermission set there are three cases. Node rights off and the person
            // neither administrator nor manager gives an empty result without any query. Node
            // rights on and not an administrator adds the write-rights join, so an asset manager
            // is still limited to writable objects. An administrator, or a manager with node
            // rights off, gets no extra join.
            if (checkWritePermission)
            {
                bool isAMAdmin = PersonPrincipal.CurrentPerson.HaveGlobalRoles(tPerson.GlobalRoles.AssetAdministrators, true);

                //Prihlaseny pouzivatel je spravca aktiv
                bool isAmm = PersonPrincipal.CurrentPerson.HaveGlobalRoles(tPerson.GlobalRoles.AssetManagers, true);

                // 1. Autori­zacia je vypnuta (normalny pouzivatel)
                // 2. Autori­zacia je zapnuta (Acl) a nie je admin nad AM
                if (tPerson.UsingNodeRights() == false && isAMAdmin == false && isAmm == false)
                {
                    return Array.Empty<SuggestNodeModel>();
                }
                //Autori­zacia je zapnuta (Acl) a je normalny pouzivatel nad AM
                if (tPerson.UsingNodeRights() && isAMAdmin == false)
                {
                    // This join narrows rows to DeviceId values that the current person has in the
                    // write-rights view. It is spliced in between FROM and the optional health
                    // joins, so it must stay a bare join clause.
                    writeRightsSql = "join vPersonNodeRight_Write wp ON wp.liNodeId = DeviceId and wp.liPersonId = @personId";
                }
            }

            bool sdActivated = ActivationHelper.IsSdActivated;
            bool confActivated = ActivationHelper.IsConfigurationManagementActivated;

            using (ScopeInfo scope = ConnectionScope.Get())
            {
                // The health columns and the health left joins are added under the same condition.
                // Keep them in step, or the SQL refers to the aliases vnh and nhsl without
                // defining them. The left joins keep objects that have no health row, leaving
                // HealthId and HealthTooltip null. The exclusion WHERE appears only for a
                // non-empty list, which Dapper expands into an IN list.
                string sql = $@"
                SELECT DeviceId Id, DeviceName Name, DeviceInfo Info, ISNULL(DevicePath, '') AS Path, DeviceIconId IconId
                {(showHealth && sdActivated && confActivated
                ? @",
                    vnh.NodeHealthStatusId HealthId,
                    nhsl.Description HealthTooltip" : "")}
                FROM ftDeviceSearch(@sug, 0, 50, @personId, @reqId, @classIds)
                {writeRightsSql}
                {(showHealth && sdActivated && confActivated
                ? @"
                    left join vNodeHealth vnh on vnh.NodeId = DeviceId
                    left join NodeHealthStatusLoc nhsl on nhsl.NodeHealthStatusId = vnh.NodeHealthStatusId and nhsl.LocaleId = @localeId" : "")}
                    {(excludedObjectIds != null && excludedObjectIds.Count > 0 ? "WHERE DeviceId NOT IN @excludedObjectIds" : "")}                 

                ORDER BY ItemOrder ASC";
                // @personId feeds both the search function and the write-rights join, and
                // @localeId selects the localized health description row. Parameters the SQL does
                // not reference are still sent.
                var items = await scope.Connection.QueryAsync<SuggestNodeModel>(new CommandDefinition(sql, 
                    new
                {
                    sug = suggest,
                    personId = PersonPrincipal.CurrentPersonId,
                    reqId = requesterId,
                    classIds = classIds,
                    localeId = PersonPrincipal.CurrentPerson.LocaleId(),
                    excludedObjectIds = excludedObjectIds

                }, scope.Transaction, cancellationToken: cancellationToken));
                return items;
            }
        }

        // Searches objects by name through Internal.spSearchObjectByName, capped at 50 rows. It
        // flags each result that is its class's default object template, and passes templates and
        // showTreeRoot on to the procedure.
        public static async Task<IEnumerable<MoveObjectSuggestModel>> GetObjectSuggestionAsync(string suggest, CancellationToken cancellationToken, 
            bool templates, bool checkWritePermission, bool showTreeRoot)
        {
            //V globalnej roli boli nastavene prava nadriadene pravam nad objektmi AM
            bool isAmAdmin = PersonPrincipal.CurrentPerson.HaveGlobalRoles(tPerson.GlobalRoles.AssetAdministrators, true);

            // je zapnute autorizovanie v ACL
            bool isNodeRightOn = tPerson.UsingNodeRights();

            // These flags go to the stored procedure whatever checkWritePermission is. The write
            // check below only decides on an early empty return and an extra join.
            bool haveAnyAmRole = PersonPrincipal.CurrentPerson.HaveAnyAMRole();
            string writeRightsSql = string.Empty;
            // This is the same three-way write check as in GetNodeSuggestionAsync, except that the
            // join keys on r.Id from the temporary result table.
            if (checkWritePermission)
            {
                //Prihlaseny pouzivatel je spravca aktiv
                bool isAmm = PersonPrincipal.CurrentPerson.HaveGlobalRoles(tPerson.GlobalRoles.AssetManagers, true);

                // 1. Autori­zacia je vypnuta (normalny pouzivatel)
                // 2. Autori­zacia je zapnuta (Acl) a nie je admin nad AM
                if (isNodeRightOn == false && isAmAdmin == false && isAmm == false)
                {
                    return Array.Empty<MoveObjectSuggestModel>();
                }
                //Autori­zacia je zapnuta (Acl) a je normalny pouzivatel nad AM
                if (isNodeRightOn && isAmAdmin == false)
                {
                    writeRightsSql = "join vPersonNodeRight_Write wp ON wp.liNodeId = r.Id and wp.liPersonId = @personId";
                }
            }

            using (ScopeInfo scope = ConnectionScope.Get())
            {
                // The procedure's output is captured in #res so that it can be joined. Dropping
                // any existing #res keeps a repeated run on the same connection from failing at
                // create table. Insert exec maps by position, so the #res columns must match the
                // procedure's result set in count and order.
                string sql = @"if object_id('tempdb..#res') is not null drop table #res
create table #res (Id int primary key, Name nvarchar(255), Path nvarchar(1024), ImgId int)

insert #res
exec Internal.spSearchObjectByName @searchedText,@top,@personId,@includeHidden,@isAmAdmin,@haveAnyAmRole,@nodeRightsOn,@treeRootName,@templates

select
	r.*,
	case when r.Id=c.DefaultObjectTemplateNodeId then 1 else 0 end IsDefaultTemplate
from #res r
    " + writeRightsSql + @"
    --Has to be LEFT JOIN because of the tree root
	left join tblNode n on n.intNodeId=r.Id
	left join tblClass c on c.intClassId=n.lintClassId";

                // A null or empty suggest is sent as an empty string. treeRootName wraps the
                // localized TreeRoot text in angle brackets, so the text Root gives <Root>; it is
                // null when showTreeRoot is false.
                var items = await scope.Connection.QueryAsync<MoveObjectSuggestModel>(new CommandDefinition(sql, new
                {
                    searchedText = string.IsNullOrEmpty(suggest) ? "" : suggest,
                    top = 50,
                    personId = PersonPrincipal.CurrentPersonId,
                    includeHidden = 1,
                    isAmAdmin = isAmAdmin,
                    haveAnyAmRole = haveAnyAmRole,
                    nodeRightsOn = isNodeRightOn,
                    treeRootName = showTreeRoot ? ("<" + Resources.Localization.TreeRoot + ">") : null,
                    templates = templates
                }, scope.Transaction, cancellationToken: cancellationToken));
                return items;
            }
            
        }

        // Suggests up to 20 active user or computer objects whose name contains the sample,
        // ignoring case and accents; a null or empty sample matches all. Optional parts keep only
        // objects used in licenses, exclude objects already in a given license history, and add
        // one extra object by id through a union.
        public static async Task<IEnumerable<MoveObjectSuggestModel>> SuggestComputersOrUsersAsync(string suggest, int? addToSuggestion, bool? onlyComputers, bool? onlyUsers, bool? usedInLicenses, bool? loadCores, int? excludeLicenseId, CancellationToken cancellationToken)
        {
            //V globalnej roli boli nastavene prava nadriadene pravam nad objektmi AM
            bool isAmAdmin = PersonPrincipal.CurrentPerson.HaveGlobalRoles(tPerson.GlobalRoles.AssetAdministrators, true);

            // je zapnute autorizovanie v ACL
            bool isNodeRightOn = tPerson.UsingNodeRights();

            bool haveAnyAmRole = PersonPrincipal.CurrentPerson.HaveAnyAMRole();
            
            // Read rights apply only when node rights are on and the person is not an asset
            // administrator. NodeCust comes in through an inner join, so objects without a
            // NodeCust row are not returned.
            using (ScopeInfo scope = ConnectionScope.Get())
            {
                string sql = $@"
select top 20
	n.intNodeId Id,
	n.txtName Name,
	n.lintIconId ImgId,
	n.txtPath Path,
    c.bComputer IsComputer
    {LoadCores(true, true)}
from tblNode n
    {UsedInLicenses(isAmAdmin, usedInLicenses.GetValueOrDefault())}
	{(isAmAdmin == false && isNodeRightOn ? "join vPersonNodeRight_Read nr on nr.liNodeId=n.intNodeId and nr.liPersonId=@personId" : " ")}
	join tblClass c on c.intClassId = n.lintClassId 
    {LoadCores(true, false)}
where ({UserComputerCondition(onlyComputers.GetValueOrDefault(), onlyUsers.GetValueOrDefault())} and n.IsActive = 1 {ExcludeLicenseCondtion(excludeLicenseId)}) and (n.txtName like N'%'+@sample+N'%' collate Latin1_General_CI_AI
        or @sample is null or @sample='')

   {AddToSuggestion(isAmAdmin, addToSuggestion)}
";
                    // licenseId carries excludeLicenseId for ExcludeLicenseCondtion. With a null
                    // excludeLicenseId that fragment is empty and the parameter goes unused.
                    var items = await scope.Connection.QueryAsync<MoveObjectSuggestModel>(new CommandDefinition(sql, new
                {
                    sample = suggest,
                    personId = PersonPrincipal.CurrentPersonId,
                    addToSuggestion = addToSuggestion,
                    licenseId = excludeLicenseId
                },
                    scope.Transaction, cancellationToken: cancellationToken));
                return items;
            }

        }

        // Returns an extra AND condition that starts with a space, or nothing when no license id
        // is given. ISNULL maps null NodeId values to 0, because a NULL inside NOT IN makes the
        // test unknown for every row and would filter out all objects.
        private static string ExcludeLicenseCondtion(int? licenseId)
        {
            if (licenseId == null)
            {
                return "";
            }
            
            return " and n.intNodeId not in (select distinct ISNULL(NodeId, 0) from tblLicHistItem where lintLicHistId = @licenseId)";
        }

        // Builds a second SELECT, joined by UNION, that adds the object @addToSuggestion without
        // the first part's rights, class, activity, license and top 20 conditions, as long as its
        // name still matches the sample. Its columns must match the first SELECT in count and
        // order. UNION drops the row if the first part already returned it.
        private static string AddToSuggestion(bool isAMAdmin, int? addToSuggestion)
        {
            if (addToSuggestion == null)
            {
                return "";
            }

            return $@"union 

select
	n.intNodeId Id,
	n.txtName Name,
	n.lintIconId ImgId,
	n.txtPath Path,
    c.bComputer IsComputer
    {LoadCores(showProcessor: true, true)}
from tblNode n
	join tblClass c on c.intClassId = n.lintClassId 
    {LoadCores(showProcessor: true, false)}
where n.intNodeId = @addToSuggestion and (n.txtName like N'%'+@sample+N'%' collate Latin1_General_CI_AI
        or @sample is null or @sample='')";
        }

        // Returns the license joins, or a single space when usedInLicenses is false. The inner
        // join on tblLicHistItem keeps only objects that appear in some license history item. For
        // a person who is not an asset administrator, a license read-rights join is added as well.
        private static string UsedInLicenses(bool isAMAdmin, bool usedInLicenses)
        {
            if (usedInLicenses == false)
            {
                return " ";
            }

            return @"join tblLicHistItem LHI on LHI.NodeId = n.intNodeId
             " + (isAMAdmin == false ? @"left join tblLicHist LH on LHI.intLicHistItemId = LH.intLicHistId
	         INNER JOIN vLicRight_Read LRR ON ISNULL(LRR.NodeId, 0) = ISNULL(LH.OrganizationNodeId, 0) AND LRR.PersonId = @personId" : " ");
        }

        // Returns the cores fragment for either the select list or the join list, so calls with
        // select true and select false must be used as a pair. For example, LoadCores(true, true)
        // gives ", nc.NumberOfPhysicalCpuCores Cores" and LoadCores(true, false) gives the
        // NodeCust join. With showProcessor false, both calls return an empty string.
        private static string LoadCores(bool showProcessor, bool select)
        {
            if(showProcessor == false)
            {
                return string.Empty;
            }

            if (select == false)
            {
                return "join NodeCust nc on nc.NodeId = n.intNodeId";
            }

            return ", nc.NumberOfPhysicalCpuCores Cores";
        }

        // Turns the two flags into a class filter. Both false allows users or computers. onlyUsers
        // true gives the user class alone, even when onlyComputers is also true. onlyComputers
        // true on its own gives computers. The user class id is inlined from TreeClass.User as a
        // number.
        private static string UserComputerCondition(bool onlyComputers, bool onlyUsers)
        {
            //filter suggestu ak nie je nastaveny ani pocitac ani pouzivatel
            if (onlyComputers == false && onlyUsers == false)
            {
                return "c.intClassId = " + (int)TreeClass.User + " or c.bComputer = 1";
            }

            //filter suggestu ak je nastaveny pouzivatel
            if (onlyUsers == true)
            {
                return "c.intClassId = " + (int)TreeClass.User;
            }

            else if (onlyComputers == true)
            {
                return "c.bComputer = 1";
            }

            return "1 != 1";
        }
        #endregion

        #region Load

        // Suggests objects using a combined text of name plus inventory, asset and serial numbers,
        // joined by semicolons and cut to 300 characters for DeviceInfo. The search runs on the
        // same combined text, so a sample can match any of those numbers. The CASE branches skip
        // null parts instead of turning the whole text null: name PC1 with inventory 42 and no
        // other numbers gives PC1; 42. Results are ordered by path, then name, and capped at @top.
        public static async Task<IEnumerable<dynamic>> GetNodeSuggestionWithTopAsync(string sample, int top, CancellationToken cancellationToken)
        {
            using (ScopeInfo scope = ConnectionScope.Get())
            {
                const string sql = @"
				    SELECT TOP (@top) N.intNodeId DeviceId, N.txtName DeviceName, 
	                    left(ISNULL(N.txtName,'')  
	                    + (CASE WHEN NC.InventoryNumber IS NULL THEN '' ELSE '; ' + NC.InventoryNumber END)  
	                    + (CASE WHEN NC.AssetNumber IS NULL THEN '' ELSE '; ' + NC.AssetNumber END)   
	                    + (CASE WHEN NC.SerialNumber IS NULL THEN '' ELSE '; ' + NC.SerialNumber END),300)  as DeviceInfo,
						N.lintIconId DeviceIconId,
						ISNULL(Left(N.txtPath, 1024), '') DevicePath
                    FROM tblNode N
					JOIN NodeCust NC on NC.NodeId = N.intNodeId 
                    WHERE
	                      (LOWER(ISNULL(N.txtName,'') 
		                    + (CASE WHEN NC.InventoryNumber IS NULL THEN '' ELSE '; ' + NC.InventoryNumber END)
		                    + (CASE WHEN NC.AssetNumber IS NULL THEN '' ELSE '; ' + NC.AssetNumber END)
		                    + (CASE WHEN NC.SerialNumber IS NULL THEN '' ELSE '; ' + NC.SerialNumber END)) LIKE N'%' + @sample + N'%' COLLATE Latin1_General_CI_AI OR @sample IS NULL OR @sample = '')
                        ORDER BY  DevicePath, DeviceName";

                return await scope.Connection.QueryAsync(new CommandDefinition(sql, new
                {
                    sample = sample,
                    top = top
                }, scope.Transaction, cancellationToken: cancellationToken));
            }
        }

        // Suggests active user-class objects with user name, location and personal number from
        // NodeCust, ordered by name and capped at @top. useRights adds the read-rights join for
        // the current person. Rows are dynamic, so callers read the aliases, such as ObjectName
        // and UserName, by name.
        public static async Task<IEnumerable<dynamic>> GetAmUsersSuggestionWithTopAsync(string sample, int top, CancellationToken cancellationToken, bool useRights)
        {
            using (ScopeInfo scope = ConnectionScope.Get())
            {
                string sql = $@"select top(@top)
	n.intNodeId Id,
	n.txtName ObjectName,
    n.txtPath Path,
	nc.[User] [UserName],
	nc.[Location] [Location],
	nc.[PersonalNumber] [PersonalNumber]
from tblNode n
    {(useRights ? "join vPersonNodeRight_Read nr on nr.liNodeId = n.intNodeId and nr.liPersonId = @personId" : "")}
    join NodeCust nc on nc.NodeId = n.intNodeId
where n.lintClassId={(int)TreeClass.User}
	and n.IsActive = 1
	and (n.txtName like N'%'+@sample+N'%' collate Latin1_General_CI_AI
        or @sample is null or @sample='')
order by n.txtName";

                return await scope.Connection.QueryAsync(new CommandDefinition(sql, new
                {
                    sample = sample,
                    top = top,
                    personId = PersonPrincipal.CurrentPersonId
                }, scope.Transaction, cancellationToken: cancellationToken));
            }
        }

        // Loads one active object by id with the same columns as GetAmUsersSuggestionWithTopAsync.
        // It returns null when the id is missing, inactive, or not readable by the current person
        // when useRights is set.
        public static async Task<dynamic> GetSpecificAmUserSuggestionAsync(int id, CancellationToken cancellationToken, bool useRights)
        {
            using (ScopeInfo scope = ConnectionScope.Get())
            {
               string sql = $@"select
	n.intNodeId Id,
	n.txtName ObjectName,
    n.txtPath Path,
	nc.[User] [UserName],
	nc.[Location] [Location],
	nc.[PersonalNumber] [PersonalNumber]
from tblNode n
    {(useRights ? "join vPersonNodeRight_Read nr on nr.liNodeId=n.intNodeId and nr.liPersonId=@personId" : "")}
    join NodeCust nc on nc.NodeId = n.intNodeId
where n.intNodeId=@nodeId
	and n.IsActive = 1";
                return await scope.Connection.QueryFirstOrDefaultAsync(new CommandDefinition(sql, new { nodeId = id, personId = PersonPrincipal.CurrentPersonId }, scope.Transaction,
                 cancellationToken: cancellationToken));
            }
        }

        // Organization counterpart of GetAmUsersSuggestionWithTopAsync, returning the NodeCust
        // address instead of the user fields.
        public static async Task<IEnumerable<dynamic>> GetAmOrganizationsSuggestionWithTopAsync(string sample, int top, CancellationToken cancellationToken, bool useRights)
        {
            string sql = $@"select top(@top)
	            n.intNodeId Id,
	            n.txtName ObjectName,
                n.txtPath Path,
	            nc.[Address] [Address]
            from tblNode n
                {(useRights ? "join vPersonNodeRight_Read nr on nr.liNodeId = n.intNodeId and nr.liPersonId = @personId" : "")}
                join NodeCust nc on nc.NodeId = n.intNodeId
            where n.lintClassId={(int)TreeClass.Organization}
	            and n.IsActive = 1
	            and (n.txtName like N'%'+@sample+N'%' collate Latin1_General_CI_AI
                    or @sample is null or @sample='')
            order by n.txtName";
            using (ScopeInfo scope = ConnectionScope.Get())
            {
                
                return await scope.Connection.QueryAsync(new CommandDefinition(sql, new
                {
                    sample = sample,
                    top = top,
                    personId = PersonPrincipal.CurrentPersonId
                }, scope.Transaction,
                        cancellationToken: cancellationToken));
            }
        }

        // Loads one active organization-class object by id. It returns null when the object is
        // missing, inactive, of another class, or not readable when useRights is set.
        public static async Task<dynamic> GetSpecificAmOrganizationSuggestionAsync(int id, CancellationToken cancellationToken, bool useRights)
        {
            
               string sql = $@"select
	n.intNodeId Id,
	n.txtName ObjectName,
    n.txtPath Path,
	nc.[Address] [Address]
from tblNode n
    {(useRights ? "join vPersonNodeRight_Read nr on nr.liNodeId = n.intNodeId and nr.liPersonId = @personId" : "")}
    join NodeCust nc on nc.NodeId = n.intNodeId
where n.lintClassId={(int)TreeClass.Organization}
	and n.IsActive = 1
	and n.intNodeId=@nodeId";
               using (ScopeInfo scope = ConnectionScope.Get())
               {
                   return await scope.Connection.QueryFirstOrDefaultAsync(new CommandDefinition(sql, new { nodeId = id, personId = PersonPrincipal.CurrentPersonId }, scope.Transaction,
                    cancellationToken: cancellationToken));
               }
        }

        // Synchronously loads id, name and path from vNodeClass for one object, with a null path
        // returned as an empty string. It returns null when there is no match.
        public static dynamic GetSpecificNodeSuggestionForMoving(int id)
        {
            using (ScopeInfo scope = ConnectionScope.Get())
            {
                const string sql = @"
                SELECT intNodeId, txtName, ISNULL(txtPath, '') AS txtPath
                FROM vNodeClass WHERE intNodeId = @nodeId";

                return scope.Connection.Query(sql, new
                {
                    nodeId = id
                }, scope.Transaction).FirstOrDefault();
            }
        }

        // Loads one object for a suggestion box, or a tree root pseudo-row when id is 0.
        public static async Task<dynamic> GetSpecificNodeSuggestionAsync(int id, bool loadCores, CancellationToken cancellationToken, bool showHealth=false)
        {
            using (ScopeInfo scope = ConnectionScope.Get())
            {
                #region Sql prikaz
                var isAmAdmin = PersonPrincipal.CurrentPerson.HaveGlobalRoles(tPerson.GlobalRoles.AssetAdministrators, true);
                // The tree root row is offered only to asset administrators or when node rights
                // are not in use.
                var useTreeRoot = isAmAdmin || !tPerson.UsingNodeRights() ? true : false;

                // Both SELECTs of the UNION must have the same columns, so each optional column of
                // the node part has a null placeholder in the root part. The root row has DeviceId
                // 0, the localized TreeRoot text in angle brackets, and an icon from tblIcon by a
                // fixed uid. It appears only when @nodeId is 0 and @useTreeRootObject is 1. A node
                // row's DeviceInfo is the tblDict text for its class, a colon and the name. The
                // cores and health left joins key on @nodeId, so missing rows give nulls.
                string sql = $@"SELECT 
    0 as DeviceId, 
    N'<' + @treeRoot + N'>' as DeviceName, 
    N'<' + @treeRoot + N'>' as DeviceInfo, 
    '' as DevicePath, 
    intIconId as DeviceIconId,
	cast(0 as bit) IsDefaultTemplate
    {(loadCores ? ", null as Cores" : "")}
    {(showHealth ? ", null as HealthId, null as HealthTooltip" : "")}
FROM tblIcon
WHERE 0=@nodeId
	and uid=195
	and @useTreeRootObject=1

UNION

SELECT 
    n.intNodeId as DeviceId,
    n.txtName as DeviceName,
    d.txtText + ': ' + ISNULL(txtName,'') as DeviceInfo,
    ISNULL(txtPath, '') as DevicePath,
    n.lintIconId as DeviceIconId,
	cast(case when n.intNodeId=c.DefaultObjectTemplateNodeId then 1 else 0 end as bit) IsDefaultTemplate
    {(loadCores ? ", PK.NumberOfPhysicalCpuCores as Cores" : "")}
    {(showHealth ? ", vnh.NodeHealthStatusId as HealthId, nhsl.Description as HealthTooltip" : "")}
FROM tblNode n
	join tblClass c on c.intClassId=n.lintClassId
	join tblDict d on d.lintClassId=c.intClassId
    {(loadCores ? "left join NodeCust PK on PK.NodeId = @nodeId" : "")}
    {(showHealth ? "left join vNodeHealth vnh on vnh.NodeId = @nodeId left join NodeHealthStatusLoc nhsl on nhsl.NodeHealthStatusId = vnh.NodeHealthStatusId and nhsl.LocaleId = @localeId" : "")}
WHERE intNodeId = @nodeId";
                #endregion
                // The result is the first row, or null when neither part yields one: for example,
                // id 0 for a person not offered the tree root, or an id with no tblNode row.
                var specificNodeSuggestion = await scope.Connection.QueryFirstOrDefaultAsync(new CommandDefinition(sql, new { nodeId = id,
                    treeRoot = Resources.Localization.TreeRoot, useTreeRootObject = useTreeRoot, localeId = PersonPrincipal.CurrentPerson.LocaleId() }, scope.Transaction,
                 cancellationToken: cancellationToken));

                return specificNodeSuggestion;
            }
        }

        #endregion

        // Returns the names for the given ids; Dapper expands @ids into an IN list. Ids with no
        // row are left out, and the order of the names is not tied to the order of the ids.
        public static IEnumerable<string> GetNodesNames(IEnumerable<int> ids)
        {
            using (ScopeInfo scope = ConnectionScope.Get())
            {
                const string sql = @"
select txtName
from tblNode
where intNodeId in @ids";

                return scope.Connection.Query<string>(sql, new
                {
                    ids = ids
                }, scope.Transaction);
            }
        }

        // Synchronously suggests active objects of class id 7 whose name contains the sample,
        // ignoring case and accents. Paths are cut to 1024 characters, and null paths come back
        // empty.
        public static IEnumerable<dynamic> GetNodeUserSuggestion(string suggest)
        {
            using (ScopeInfo scope = ConnectionScope.Get())
            {
                const string sql = @"
                        select txtName, intNodeId, isnull(Left(txtPath,1024), '') txtPath from tblNode
                        where lintClassId = 7 and IsActive = 1
                            and (txtName LIKE N'%' + @sample + N'%' COLLATE Latin1_General_CI_AI OR @sample IS NULL OR @sample = '')
                        order by txtName";
                return scope.Connection.Query(sql, new
                {
                    sample = suggest
                }, scope.Transaction);
            }
        }

        // Builds path/name for an object. Path A/B and name PC1 give A/B/PC1, and an empty or null
        // path gives just PC1. A null id returns an empty string without any query, and an unknown
        // id gives null.
        public static string GetNodeFullName(int? nodeId)
        {
            if (!nodeId.HasValue)
            {
                return "";
            }

            using (ScopeInfo scope = ConnectionScope.Get())
            {
                const string sql = @"
select top 1 (case when len(isnull(txtPath, '')) = 0 then '' else txtPath + '/' end) + txtName
from tblNode
where intNodeId = @nodeId";

                return scope.Connection.Query<string>(sql, new
                {
                    nodeId = nodeId
                }, scope.Transaction).SingleOrDefault();
            }
        }

        // Delegates to a new ObjectService on each call, so this method opens no connection scope
        // of its own.
        public static SuggestNodeModel GetObjectSuggestModel(int? objectId, bool showHealth=false)
        {
            IObjectService objectService = new ObjectService();
            return objectService.GetObjectSuggestModel(objectId, showHealth);
        }
        
        }

        /// <summary>
        /// Suggestion row for AM users. It is declared in tblNode outside the extension block, so
        /// it is an ordinary nested type rather than a member added to the API type.
        /// </summary>
        public class SuggestAmUserModel
        {
            public int Id { get; set; }
            public string Name { get; set; }
            public string Path { get; set; }
            public string NameWithPath { get; set; }
            public string UserName { get; set; }
            public string PersonalNumber { get; set; }
            public string Location { get; set; }
        }
    }
}
