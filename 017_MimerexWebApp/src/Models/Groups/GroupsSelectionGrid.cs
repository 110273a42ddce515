/*
 * Defines a multi-select grid for picking groups. In one mode the query leaves out every role
 * reachable from roles of a given behaviour. Otherwise it shows tRole minus some fixed exclusions.
 * The CheckRightsForGroups flag is set before LoadState in the public constructors, is written
 * back by OnInitialSelect and is read in three places on the response. These are FormatQuery,
 * which builds the inner query, and WrapQuery and WrapQueryForPossibleValues, which wrap it. With
 * the flag on, the inner query refers to a RoleMembers CTE that only the overridden wrappers
 * define, so both wrappers must run after FormatQuery to produce valid SQL.
 */
using Mimerex.WebApp.Infrastructure.Attributes;
using Mimerex.WebApp.Models.Common;
using Mimerex.WebApp.Models.Grid;
using Mimerex.WebApp.Models.Grid.Callbacks;
using static Mimerex.WebApp.Models.Grid.ColumnDefinition;
using Mimerex.WebApp.Resources;
using System.Data;

namespace Mimerex.WebApp.Models.Groups
{
    [AccessAuthorize(Roles = "Administrator, SettingsManager, SectionAdmin, ContactManager")]
    public class GroupsSelectionGrid : WebGrid
    {
        public const string PROFILE_NAME = "Hd\\GroupsSelectionCtrl";

        #region Ctor

        public GroupsSelectionGrid(Dictionary<string, string> additionalData)
            : base(PROFILE_NAME)
        {
            DeclareColumns();
            // The key is optional and a missing key leaves the flag false. bool.Parse accepts
            // "True" or "False" in any case, which matches what OnInitialSelect writes, and throws
            // FormatException on anything else.
            if (additionalData.ContainsKey("checkRightsForGroups"))
                CheckRightsForGroups = bool.Parse(additionalData["checkRightsForGroups"]);
            Mode = SelectMode.Multi;
            QueryAll = true;
            LoadState();
        }
        public GroupsSelectionGrid()
            : base(PROFILE_NAME)
        {
            DeclareColumns();
            LoadState();
            Mode = SelectMode.Multi;
            QueryAll = true;
        }

        /// <summary>
        /// A call with no arguments binds to the parameterless constructor, because C# overload
        /// resolution prefers the candidate that needs no default argument. This overload runs only
        /// when a bool is passed.
        /// </summary>
        public GroupsSelectionGrid(bool checkRightsForGroups = false)
            : base(PROFILE_NAME)
        {
            CheckRightsForGroups = checkRightsForGroups;
            DeclareColumns();
            LoadState();
            Mode = SelectMode.Multi;
            QueryAll = true;
        }

        /// <summary>
        /// For derived grids with their own profile name. It sets only the selection mode and
        /// leaves column declaration, state loading and QueryAll to the caller.
        /// </summary>
        protected GroupsSelectionGrid(string name)
            : base(name)
        {
            Mode = SelectMode.Multi;
        }

        #endregion

        public override bool EmptyInitialSelect()
        {
            return true;
        }

        public override string GetInitialProfileValue()
        {
            return Localization.Admin_GroupsSelection_StateString;
        }

        public override void OnInitialSelect(SelectCallbackResponse response)
        {
            // bool.ToString yields "True" or "False", which the dictionary constructor parses back
            // under the same key.
            response.AdditionalParameters["checkRightsForGroups"] = CheckRightsForGroups.ToString();
        }

        public override SelectCallbackResponse GetSelectCallbackResponse(CallbackModel model)
        {
            if (model == null)
                return new GroupsSeletionsSelectResponse(this);

            return new GroupsSeletionsSelectResponse(model, this);
        }

        public class GroupsSeletionsSelectResponse : SelectCallbackResponse
        {
            protected override void WrapQuery()
            {
                // The CTE has to head the whole statement, because T-SQL allows WITH only at
                // statement start, and the inner _query from FormatQuery refers to RoleMembers.
                // The leading semicolon ends any earlier statement so the WITH is parsed
                // correctly.
                if (((GroupsSelectionGrid)_grid).CheckRightsForGroups)
                {
                    // RoleMembers pairs each role with itself at lvl 0 and then follows tRoleRole
                    // from a role to its member roles. For example, if A contains B and B contains
                    // C, it yields (A,A,0), (A,B,1) and (A,C,2). The lvl < 99 guard stops the walk
                    // at level 99, inside the maxrecursion 100 limit, so a cycle ends instead of
                    // raising an error. The where keyword is emitted only when _whereExpression is
                    // non-empty.
                    string wrappedQuery =
                    $@"
                        ;with RoleMembers as
                        (
                            select iRoleId as RoleId, iRoleId as MemberRoleId, 0 as lvl from tRole
                            union all
                            select RM.RoleId, RR.liRoleRoleMemberRoleId, RM.lvl + 1
                            from RoleMembers RM
                            inner join tRoleRole RR ON RM.MemberRoleId = RR.liRoleRoleRoleId
                            where RM.lvl < 99
                        )

                        select
                            {ColumnList}
                        from 
                            ({_query}) OriginalQuery
                        {(string.IsNullOrEmpty(_whereExpression) ? "" : "where")} {_whereExpression}
                        ORDER BY {RequestedView.SortExpression}
                        option (maxrecursion 100)";
                    _query = wrappedQuery;
                    return;
                }

                base.WrapQuery();
            }

            protected override void WrapQueryForPossibleValues()
            {
                // Builds the distinct-value list used for column filtering. It must also carry the
                // RoleMembers CTE because the inner query needs it.
                if (((GroupsSelectionGrid)_grid).CheckRightsForGroups)
                {
                    var filterColumn = GetFilterColumn();

                    string displayMember = filterColumn.DisplayDbColumn;
                    // Text columns get special handling so that values differing only in case,
                    // accents or trailing spaces stay distinct.
                    bool isTextMember = filterColumn.DbType == System.Data.DbType.String;

                    // For text, nulls become '' and a '|' is appended under a binary collation
                    // before distinct, so comparison is exact and trailing spaces count. The outer
                    // SUBSTRING then drops one character past LEN, which stops at the '|'. For
                    // example, 'Sales ' becomes 'Sales |' with LEN 7 and comes back as 'Sales '.
                    // The result is limited to 2001 rows.
                    string wrappedQuery =
                    $@"
                        ;with RoleMembers as
                        (
                            select iRoleId as RoleId, iRoleId as MemberRoleId, 0 as lvl from tRole
                            union all
                            select RM.RoleId, RR.liRoleRoleMemberRoleId, RM.lvl + 1
                            from RoleMembers RM
                            inner join tRoleRole RR ON RM.MemberRoleId = RR.liRoleRoleRoleId
                            where RM.lvl < 99
                        )

                        select TOP 2001
                            {(isTextMember ? $"SUBSTRING(NumberedQuery.[Value], 1, LEN(NumberedQuery.[Value]) - 1) COLLATE Latin1_General_CI_AI" : "NumberedQuery.[Value]")} AS [Value]
                        from (
                            select distinct
                                {(isTextMember ? $"ISNULL(OriginalQuery.[{displayMember}], '') + '|' COLLATE Latin1_General_BIN2" : $"[{displayMember}]")} AS [Value]
                            from 
                                ({_query}) OriginalQuery
                            {(string.IsNullOrEmpty(_whereExpression) ? "" : "where " + _whereExpression)}
                        ) NumberedQuery ORDER BY [Value] ASC
                        option (maxrecursion 100)";
                    _query = wrappedQuery;
                    return;
                }

                base.WrapQueryForPossibleValues();
            }

            public GroupsSeletionsSelectResponse(GroupsSelectionGrid grid) : base(grid) { }
            public GroupsSeletionsSelectResponse(CallbackModel model, GroupsSelectionGrid grid) : base(model, grid) { }

            protected override void FormatQuery()
            {
                // The inner query stays incomplete without the CTE that the overridden WrapQuery
                // adds.
                if (((GroupsSelectionGrid)_grid).CheckRightsForGroups)
                {
                    // Role ids in the anchor rows pair each role with itself, so the roles with
                    // the given behaviour are excluded along with every role reachable from them
                    // through tRoleRole.
                    _query =
                    @"
                        select r.*, t.[Name] as Tenant 
                        FROM tRole r
                        left join AzureAdTenant t on r.AzureAdTenantId=t.id
                        WHERE r.iRoleId not in (select MemberRoleId from RoleMembers where 
                                RoleMembers.RoleId IN (SELECT iRoleId FROM tRole WHERE RoleBehaviorId = @roleBehaviorId))";
                    // 3 is bound as the @roleBehaviorId parameter used in the subquery above.
                    _whereParameters.Add("roleBehaviorId", 3, DbType.Int32);
                    return;
                }

                // With the flag off, no CTE is needed and the base wrappers handle the query. Rows
                // with RoleBehaviorId 20 or bRoleEveryone set to 1 are filtered out.
                _query =
                @"select r.*, t.[Name] as Tenant from tRole r
                        left join AzureAdTenant t on r.AzureAdTenantId=t.id
                        where RoleBehaviorId != 20 AND bRoleEveryone != 1";
            }
        }

        /// <summary>
        /// Only the sRole cell is customised, passing the role name to the portrait cell view.
        /// Other columns use the base behaviour.
        /// </summary>
        public override Dictionary<string, object> CustomViewParameters(string dbColumn, IDictionary<string, object> rowData)
        {
            if (dbColumn == "sRole")
                return PortraitModel.GetPortraitCellData(null, rowData["sRole"]);

            return base.CustomViewParameters(dbColumn, rowData);
        }

        public enum ColumnIds
        {
            sIcon,
            sRole,
            sDesc,
            AdPath,
            AdDistributionGroup,
            sRoleAdGuid,
            DistributionEmail,
            LastImport,
            AdCreated,
            iRoleId,
            Tenant
        }

        public override void DeclareColumns()
        {
            AddDbColumn(Localization.Group, ColumnIds.sRole, SqlDbType.NVarChar, "~/Views/Shared/Grid/Cells/PortraitCell.cshtml",
                EGridListHeaderDataFlag.gccfSortable
                | EGridListHeaderDataFlag.gccfAlignLeft
            );

            AddDbColumn(Localization.Description, ColumnIds.sDesc,
                SqlDbType.NVarChar, null,
                    EGridListHeaderDataFlag.gccfSortable
                    | EGridListHeaderDataFlag.gccfAlignLeft
            );

            AddDbColumn(Localization.ADPath, ColumnIds.AdPath,
                SqlDbType.NVarChar, null,
                    EGridListHeaderDataFlag.gccfSortable
                    | EGridListHeaderDataFlag.gccfAlignLeft
            );

            AddDbColumn(Localization.AdDistributionGroup, ColumnIds.AdDistributionGroup,
                SqlDbType.Bit, null,
                    EGridListHeaderDataFlag.gccfSortable
                    | EGridListHeaderDataFlag.gccfAlignLeft
            );

            AddDbColumn(Localization.AdGuid, ColumnIds.sRoleAdGuid,
                SqlDbType.NVarChar, null,
                    EGridListHeaderDataFlag.gccfSortable
                    | EGridListHeaderDataFlag.gccfAlignLeft
            );

            AddDbColumn(Localization.EmailOfDistributionGroup, ColumnIds.DistributionEmail,
                SqlDbType.NVarChar, null,
                    EGridListHeaderDataFlag.gccfSortable
                    | EGridListHeaderDataFlag.gccfAlignLeft
            );

            AddDbColumn(Localization.LastImportedFromAD, ColumnIds.LastImport,
                SqlDbType.DateTime, null,
                    EGridListHeaderDataFlag.gccfSortable
                    | EGridListHeaderDataFlag.gccfAlignRight
            );

            AddDbColumn(Localization.ADCreated, ColumnIds.AdCreated,
                SqlDbType.DateTime, null,
                    EGridListHeaderDataFlag.gccfSortable
                    | EGridListHeaderDataFlag.gccfAlignRight
            );

            AddDbColumn(Localization.Tenant, ColumnIds.Tenant,
                SqlDbType.NVarChar, null,
                    EGridListHeaderDataFlag.gccfSortable
                    | EGridListHeaderDataFlag.gccfAlignLeft
            );

            // These columns are carried in each row from r.* without being displayed.
            AddDataColumn("bRoleEveryone");
            AddDataColumn("RoleBehaviorId");
            AddDataColumn("iRoleId", true);
            AddDataColumn("sRole");
        }

        public override string DefaultSortExpression()
        {
            return @"sRole ASC";
        }

        /// <summary>
        /// When set, the response switches between the two query shapes described above. Changing
        /// it after the response is built has no effect on that response, because FormatQuery and
        /// the wrappers read it when they run.
        /// </summary>
        public bool CheckRightsForGroups { get; set; }
    }
}
