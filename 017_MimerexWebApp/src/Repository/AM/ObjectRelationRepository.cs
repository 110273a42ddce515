/*
 * Builds the data for an object link diagram and manages relation types. Objects come from
 * tblNode, parent/child links from tblNode.lintParentId, and typed links from NodeRelation. Each
 * diagram query runs as one T-SQL batch that fills temp tables of vertexes and edges. The batch
 * then returns two result sets, read in order as nodes and then edges. GetRelations and
 * GetDiagramLinkById load TypeFields first, because MapCustomFields reads it while Dapper splits
 * each edge row at the Separator column; GetCustomFieldsSelector supplies the custom columns after
 * that split point. DeleteType begins a transaction and then removes dependent rows before the
 * type row itself.
 */
using Mimerex.API.Common;
using Mimerex.API.Common.Model.Database;
using Mimerex.Global;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Infrastructure.Data;
using Mimerex.WebApp.Models;
using Mimerex.WebApp.Models.AM.Object;
using Mimerex.WebApp.Repository.AM.Interfaces;
using Mimerex.WebApp.Resources;
using Mimerex.WebApp.ViewModels.Admin;
using Dapper;
using Dapper.Contrib.Extensions;
using System.Collections.Generic;
using System.Linq;

namespace Mimerex.WebApp.Repository.AM
{
	/// <summary>
	/// Holds TypeFields as instance state between its load and the Dapper mapping callback, so the
	/// two methods that map custom fields must assign it before reading rows.
	/// </summary>
	public class ObjectRelationRepository : IObjectRelationRepository
	{
        /// <summary>
        /// Returns the diagram around rootObjectId. showRelationTypeIds is a comma list of the
        /// relation types to show, and diagramObjectIds lists the objects the diagram already
        /// holds. expandedObjectId adds that object's neighbours, and collapsedObjectId removes the
        /// objects beyond it. Passing both expandedObjectId and collapsedObjectId makes the batch
        /// return before any select, so no result sets are produced. Relation types flagged as tree
        /// take their edges from tblNode parent links rather than from NodeRelation, and they are
        /// walked in both directions.
        /// </summary>
        public (IEnumerable<LinkDiagramObjectModel> objectModels, IEnumerable<LinkDiagramLinkModel> linkModels) GetRelations(int rootObjectId, string showRelationTypeIds, string diagramObjectIds = null, int? expandedObjectId = null, int? collapsedObjectId = null)
        {
            // Levels: the root is level 0, and every neighbour of the root over the chosen types
            // is level 1. The loop then adds, one level at a time, only those objects from
            // #diagramObjects that connect to the previous level. It stops when all of them are
            // present or after 100 rounds. Example: diagram {1,2,3} with root 1, 1–2 and 2–3 gives
            // 2 at level 1 and 3 at level 2, and @actLvl ends at 3, which becomes the level of the
            // expanded object's new neighbours. Collapsing takes the vertexes one level below the
            // collapsed object that share an edge with it, follows connected vertexes downward
            // level by level, then deletes them and any edge left without both ends.
            string query = $@"
				set nocount on

				if @rootObjectId is null
					return

				if(@expandedObjectId is not null and @collapsedObjectId is not null)
					return

				--typy vazeb
				if object_id('tempdb..#relTypes') is not null
					drop table #relTypes
				create table #relTypes (id int primary key, tree bit not null)
				insert #relTypes 
					select 
						ids.id,
						case when nrt.NodeRelationTypeBehaviorId=4 then 1 else 0 end tree --4=nadrazeny/podrazeny
					from ftCommaListToTableIds(@showRelationTypeIds) ids
					join NodeRelationType nrt on nrt.id=ids.id

				--diagram nodes
				if object_id('tempdb..#diagramObjects') is not null
					drop table #diagramObjects
				create table #diagramObjects (id int primary key)
				insert #diagramObjects select id from ftCommaListToTableIds(@diagramObjectIds)

				if object_id('tempdb..#vertexes') is not null
					drop table #vertexes
				create table #vertexes (id int primary key, lvl int, expandable bit)

				--root vzdy
				insert #vertexes (id,lvl,expandable)
				select intNodeId,0,null from tblNode where intNodeId=@rootObjectId

				--1. level se rozbali vzdy (ale podle typu vazeb)
				--strom
				insert #vertexes (id,lvl)
				select
					t.intNodeId,
					1
				from (
							select intNodeId from tblNode where lintParentId=@rootObjectId
							union
							select lintParentId from tblNode where intNodeId=@rootObjectId and lintParentId is not null
						) t
						join #relTypes rt on rt.tree=1

				--vazby
				insert #vertexes (id,lvl)
				select
					nr.BeginNodeId,
					1
				from (
							select BeginNodeId, NodeRelationTypeId from NodeRelation where EndNodeId=@rootObjectId and RemovedDate is null
							union
							select EndNodeId, NodeRelationTypeId from NodeRelation where BeginNodeId=@rootObjectId and RemovedDate is null
						) nr
						join #relTypes rt on rt.id=nr.NodeRelationTypeId
						left join #vertexes v on v.id=nr.BeginNodeId
				where v.id is null
				except
				select id,lvl from #vertexes

				--dalsi levely dokud nejsou vlozeny vsechny vrcholy z #diagramObjects
				declare @actLvl int=2
				DECLARE @iter int = 0;        
                DECLARE @maxIter int = 100;   --pocet maximalnich cyklu
                while exists(select top 1 1 from #diagramObjects dn left join #vertexes v on v.id=dn.id where v.id is null) AND @iter < @maxIter
	                begin
		                set @iter += 1;
                        --strom
						insert #vertexes (id,lvl)
						select
							r.EndId,
							@actLvl
						from #vertexes v
							join (
								select intNodeId BegId,lintParentId EndId from tblNode
								union
								select lintParentId,intNodeId from tblNode
							) r on r.BegId=v.id
							join #relTypes rt on rt.tree=1
							join #diagramObjects dn on dn.id=r.EndId
							left join #vertexes vprev on vprev.id=r.EndId
						where v.lvl=@actLvl-1
							and vprev.id is null				
						group by r.EndId

						--vazby
						insert #vertexes (id,lvl)
						select
							r.EndNodeId,
							@actLvl
						from #vertexes v
							join (
								select BeginNodeId,EndNodeId,NodeRelationTypeId from NodeRelation where RemovedDate is null
								union
								select EndNodeId,BeginNodeId,NodeRelationTypeId from NodeRelation where RemovedDate is null
							) r on r.BeginNodeId=v.id
							join #relTypes rt on rt.id=r.NodeRelationTypeId
							join #diagramObjects dn on dn.id=r.EndNodeId
							left join #vertexes vprev on vprev.id=r.EndNodeId
						where v.lvl=@actLvl-1
							and vprev.id is null
						group by r.EndNodeId

						set @actLvl+=1
					end

				--expanze rozbalovaneho objektu
				--tree
				insert #vertexes (id,lvl)
				select
					r.EndNodeId,
					@actLvl
				from (
						select intNodeId EndNodeId from tblNode where lintParentId=@expandedObjectId
						union
						select lintParentId from tblNode where intNodeId=@expandedObjectId and lintParentId is not null
					) r
					join #relTypes rt on rt.tree=1
					left join #vertexes v on v.id=r.EndNodeId
				where v.id is null

				--vazby
				insert #vertexes (id,lvl)
				select
					r.EndNodeId,
					@actLvl
				from (
						select BeginNodeId EndNodeId, NodeRelationTypeId from NodeRelation where EndNodeId=@expandedObjectId and RemovedDate is null
						union
						select EndNodeId,NodeRelationTypeId from NodeRelation where BeginNodeId=@expandedObjectId and RemovedDate is null
					) r
					join #relTypes rt on rt.id=r.NodeRelationTypeId
					left join #vertexes v on v.id=r.EndNodeId
				where v.id is null
				except
				select id,lvl from #vertexes
		

				--hrany
				if object_id('tempdb..#edges') is not null
					drop table #edges
				create table #edges (relationId varchar(64), begId int, endId int, typeId int)

				--strom
				insert #edges
				select
					't'+cast(n.lintParentId as varchar)+cast(n.intNodeId as varchar) id,
					n.lintParentId,
					n.intNodeId,
					rt.id
				from #vertexes v
					join #relTypes rt on rt.tree=1
					join tblNode n on n.intNodeId=v.id and n.lintParentId in (select id from #vertexes)

				--vazby
				insert #edges
				select
					nr.id,
					nr.BeginNodeId,
					nr.EndNodeId,
					nr.NodeRelationTypeId
				from #vertexes v
					join NodeRelation nr on nr.BeginNodeId=v.id and nr.EndNodeId in (select id from #vertexes) and nr.RemovedDate is null
					join #relTypes rt on rt.id=nr.NodeRelationTypeId
                        
				--sbaleni nektereho node
				if @collapsedObjectId is not null
				begin
					if object_id('tempdb..#nodes') is not null
						drop table #nodes
					create table #nodes (id int primary key, lvl int)

					select @actLvl=lvl from #vertexes where id=@collapsedObjectId

					--najdi vsechny objekty v grafu, ktere maji vyssi level a primou vazbu se sbalovanym
					insert #nodes
					select v.id,v.lvl
					from #vertexes v
						join #vertexes vc on vc.id=@collapsedObjectId
						left join #edges eb on eb.endId=v.id and eb.begId=vc.id
						left join #edges ee on ee.begId=v.id and ee.endId=vc.id
					where v.lvl=@actLvl+1
						and coalesce(eb.endId,ee.begId) is not null
					group by v.id,v.lvl

					set @actLvl+=1
					while exists(select top 1 1 from #nodes where lvl=@actLvl)
					begin
						insert #nodes
						select v.id,v.lvl
						from #vertexes v
							join #nodes n on n.lvl=@actLvl
							left join #edges eb on eb.endId=v.id and eb.begId=n.id
							left join #edges ee on ee.begId=v.id and ee.endId=n.id
						where v.lvl=@actLvl+1
							and coalesce(eb.endId,ee.begId) is not null
						group by v.id,v.lvl
		
						set @actLvl+=1
					end

					--smaz nodes
					delete v
					from #vertexes v
						join #nodes n on n.id=v.id

					--odebrat vsechny hrany, ktere nemaji nektery vrchol ve #vertexes
					delete e
					from #edges e
						left join #vertexes vb on vb.id=e.begId
						left join #vertexes ve on ve.id=e.endId
					where vb.id is null or ve.id is null
				end

				--vypocet tlacitek [+] a [-]
				update v 
				set v.expandable=
					case 
						when v.id=@rootObjectId then null
						when coalesce(nn.intNodeId,np.lintParentId,nrb.BeginNodeId,nre.EndNodeId) is null then --nema uz zadne nerozbalene vazby
							--pokud ma vazby na vyssi level nez je sam tak 0=[-] jinak NULL
							case when exists(
								select 1 
								from #edges e 
									join #vertexes vb on vb.id=e.begId
									join #vertexes ve on ve.id=e.endId
								where (e.begId=v.id and ve.lvl>v.lvl) 
									or (e.endId=v.id and vb.lvl>v.lvl)
							) then 0 else null end
					else 1	-- [+]
				end
				from #vertexes v
					left join tblNode nn on nn.intNodeId=v.id and nn.lintParentId is not null and nn.lintParentId not in (select id from #vertexes)	and exists(select 1 from #relTypes where tree=1)
					left join tblNode np on np.lintParentId=v.id and np.intNodeId not in (select id from #vertexes) and exists(select 1 from #relTypes where tree=1)
					left join NodeRelation nrb on nrb.BeginNodeId=v.id and nrb.RemovedDate is null and nrb.EndNodeId not in (select id from #vertexes) and nrb.NodeRelationTypeId in (select id from #relTypes)
					left join NodeRelation nre on nre.EndNodeId=v.id and nre.RemovedDate is null and nre.BeginNodeId not in (select id from #vertexes) and nre.NodeRelationTypeId in (select id from #relTypes)

				--------------------------------------------------------------------------
				--vypis uzlu
				--------------------------------------------------------------------------
				select
					id ObjectId,
					n.txtName ObjectName,
					n.lintIconId IconId,
                        n.lintClassId ClassId,
					expandable [Expandable]
						{(Mimerex.WebApp.Infrastructure.ActivationHelper.IsSdActivated
						? @",
						vnh.NodeHealthStatusId HealthId,
						nhsl.Description HealthTooltip"
						: "")}
				from #vertexes v
					join tblNode n on n.intNodeId=v.id
						{(Mimerex.WebApp.Infrastructure.ActivationHelper.IsSdActivated
						? @"
						left join vNodeHealth vnh on vnh.NodeId = v.id
						left join NodeHealthStatusLoc nhsl on nhsl.NodeHealthStatusId = vnh.NodeHealthStatusId and nhsl.LocaleId = @localeId"
						: "")}						
				--------------------------------------------------------------------------
				--vypis hran
				--------------------------------------------------------------------------
				select 
					e.relationId EdgeId,
					e.begId BeginObjectId,
					case when nrt.Directional = 1 then nrt.BeginName + ' &rarr; ' + nrt.EndName else nrt.BeginName end RelationName,
					e.endId EndObjectId,
					nrt.LineStyle,
					nrt.LineColor,
					nrt.Directional,
                        e.typeId as TypeId,
                        nr.RequiredRelationFieldAlert,
                        0 as Separator
                        {GetCustomFieldsSelector()}
				from #edges e
					join tblNode nb on nb.intNodeId=e.begId
					join tblNode ne on ne.intNodeId=e.endId
					join NodeRelationType nrt on nrt.id=e.typeId 
                        left join NodeRelationCust nrct on nrt.NodeRelationTypeBehaviorId != 4 and nrct.NodeRelationId = TRY_CAST(e.relationId as INT)
                        left join NodeRelation nr on nr.id = TRY_CAST(e.relationId as INT)
";
            using (var scope = ConnectionScope.Get())
            {
                // Called without an argument, so the rows come from every relation type;
                // MapCustomFields filters them per edge type.
                TypeFields = GetTypeCustomFields();
                // localeId feeds the health tooltip and the locale-aware format functions, and tz
                // feeds fnLocalTimeString in datetime custom columns. Both must be present
                // whenever GetCustomFieldsSelector emits those columns.
                using var multi = scope.Connection.QueryMultiple(query, new
                {
				    rootObjectId,
				    showRelationTypeIds,
				    diagramObjectIds,
				    expandedObjectId,
				    collapsedObjectId,
				    localeId = PersonPrincipal.CurrentPerson.LocaleId(),
				    tz = PersonPrincipal.CurrentPerson.TimeZoneWithFallback
			    },
                    scope.Transaction);

                // Expandable is null for the root. It is 1 ([+]) when a chosen-type neighbour is
                // still missing from the graph. It is 0 ([-]) when nothing is missing and an edge
                // leads to a vertex at a deeper level, and null otherwise. HealthId and
                // HealthTooltip are selected only when IsSdActivated is set.
                var nodes = multi.Read<LinkDiagramObjectModel>().ToList();
                // Columns before Separator map to LinkDiagramLinkModel, and Separator plus the
                // custom columns form the dynamic row. Tree edges have ids of the form 't' +
                // parent + child, so TRY_CAST returns null for them and they get no NodeRelation
                // or NodeRelationCust row: their alert and custom values are null.
                var edges = multi.Read<LinkDiagramLinkModel, dynamic, LinkDiagramLinkModel>(
                    MapCustomFields, splitOn: "Separator"
                ).ToList();

                // Both result sets were materialised with ToList, so the returned lists stay
                // usable after the grid reader and the scope are disposed.
                return (nodes, edges);
            }
		}


        /// <summary>
        /// Static and reread on every call, so newly defined NodeRelationCust columns appear
        /// without a restart. The result is either empty or starts with a comma, because it is
        /// appended directly after the Separator column in the edge select. Each expression reads
        /// from the alias nrct, which every query that uses this method must join.
        /// </summary>
        private static string GetCustomFieldsSelector()
        {
            var customFields = CustomColumn.GetAllColumns("NodeRelationCust");
            if (!customFields.Any())
            {
                // With no custom columns, the dynamic part of each edge row holds only Separator,
                // which MapCustomFields skips.
                return string.Empty;
            }

            var columns = new List<string>();
            foreach (var column in customFields)
            {
                // The escaped title becomes the column alias. That alias is the key
                // MapCustomFields compares with TypeFields.ColumnName, which GetTypeCustomFields
                // reads from tColumn.sTitle. sColumn names the physical column.
                var columnName = StringLib.EscapeSqlColumnName(column.sTitle);
                if (column.Type == "int" && column.bUseColumnValue)
                {
                    // For this kind of int column the stored value is an id into tColumnValue, so
                    // a subquery returns its mColumnValue in place of the number.
                    columns.Add($"(select mColumnValue from tColumnValue where iColumnValueId=nrct.[{column.sColumn}]) as [{columnName}]");
                }
                else if (column.Type == "user")
                {
                    // A user column stores a person id, which is resolved to sPerson.
                    columns.Add($"(select sPerson from tPerson where iPersonId=nrct.[{column.sColumn}]) as [{columnName}]");
                }
                else if (column.Type == "float")
                {
                    // Formatting happens in SQL with @localeId, so the value reaches the model
                    // already as display text.
                    columns.Add($"Internal.fnFormatFloat(nrct.[{column.sColumn}], @localeId) as [{columnName}]");
                }
                else if (column.Type == "date")
                {
                    columns.Add($"Internal.fnFormatDate(nrct.[{column.sColumn}], @localeId) as [{columnName}]");
                }
                else if (column.Type == "datetime")
                {
                    // Needs both @tz and @localeId to be bound by the caller.
                    columns.Add($"dbo.fnLocalTimeString(nrct.[{column.sColumn}], @tz, @localeId) as [{columnName}]");
                }
                else if (column.Type == "bit")
                {
                    // 0 and 1 become the localized No/Yes text embedded as N'' literals; NULL or
                    // any other value falls through the CASE and stays NULL.
                    columns.Add($"CASE WHEN nrct.[{column.sColumn}] = 0 then N'{Localization.No}' WHEN nrct.[{column.sColumn}] = 1 THEN N'{Localization.Yes}' END as [{columnName}]");
                }
                else
                {
                    // Any other type is returned raw and is later turned into a string by
                    // MapCustomFields.
                    columns.Add($"nrct.[{column.sColumn}] as [{columnName}]");
                }
            }

            // Example: two columns A and B give ",exprA as [A],exprB as [B]".
            return $",{string.Join(",", columns)}";
        }

        /// <summary>
        /// Starts empty, so MapCustomFields adds no custom fields until GetRelations or
        /// GetDiagramLinkById reloads it.
        /// </summary>
        private IEnumerable<ObjectRelationTypeCustomField> TypeFields { get; set; } = [];

        /// <summary>
        /// Dapper's dynamic rows implement IDictionary&lt;string, object&gt;, which is what makes
        /// the cast work. A field is copied only when TypeFields lists that column name for the
        /// edge's own TypeId. Example: if only type 5 has "Owner", an edge of type 5 gets Owner and
        /// an edge of type 6 gets nothing.
        /// </summary>
        private LinkDiagramLinkModel MapCustomFields(LinkDiagramLinkModel model, dynamic customFieldsDynamic)
        {
            var customFields = (IEnumerable<KeyValuePair<string, object>>)customFieldsDynamic;
            foreach (var field in customFields)
            {
                if (field.Key == "Separator")
                {
                    continue; //skip Separator property
                }

                // Scans TypeFields once per column per row, so the work grows with edges × columns
                // × configured fields.
                if (TypeFields.Any(f => f.ColumnName == field.Key && f.TypeId == model.TypeId))
                {
                    // A database NULL arrives as null and is stored as a null string rather than
                    // dropped.
                    model.CustomFields.Add(field.Key, field.Value?.ToString());
                }
            }

            return model;
        }

        /// <summary>
        /// Walks forward from rootObjectId, from BeginNodeId to EndNodeId, over relation types with
        /// AffectsNodeHealth=1, with no depth limit. Each level adds only vertexes not yet present,
        /// and the loop ends at the first level that adds none. Example: with 1→2, 2→3 and 3→1,
        /// level 1 is {2}, level 2 is {3}, and level 3 adds nothing because 1 is present. The edge
        /// 3→1 is still returned because both its ends are vertexes.
        /// </summary>
        public (IEnumerable<LinkDiagramObjectModel> objectModels, IEnumerable<LinkDiagramLinkModel> linkModels) GetAffectsRelations(int rootObjectId)
        {
            // The root is inserted without checking tblNode, and the node select inner-joins
            // tblNode, so an unknown id yields no node rows. group by EndNodeId keeps an object
            // reached by several relations in one level from being inserted twice into the
            // #vertexes primary key. Nodes always carry health columns and a null Expandable, and
            // edges carry no custom fields.
            string query = @"
				set nocount on

				if @rootObjectId is null
					return

				--typy vazeb
				if object_id('tempdb..#relTypes') is not null
					drop table #relTypes
				create table #relTypes (id int primary key)
				insert #relTypes 
					select 
						nrt.id
					from NodeRelationType nrt
                        where nrt.AffectsNodeHealth=1

				if object_id('tempdb..#vertexes') is not null
					drop table #vertexes
				create table #vertexes (id int primary key, lvl int)

				--root vzdy
				insert #vertexes (id,lvl)
				select @rootObjectId,0

				--pridani navazujicich vazeb
				declare @actLvl int=1
				while exists(select top 1 1 from #vertexes v where v.lvl = @actLvl-1)
				begin

					insert #vertexes (id,lvl)
					select
						nr.EndNodeId,
						@actLvl
					from #vertexes v
						join NodeRelation nr on nr.BeginNodeId=v.id and nr.RemovedDate is null
						join #relTypes rt on rt.id=nr.NodeRelationTypeId
						left join #vertexes vprev on vprev.id=nr.EndNodeId
					where v.lvl=@actLvl-1 and vprev.id is null
					group by nr.EndNodeId

					set @actLvl+=1
				end		

				--hrany
				if object_id('tempdb..#edges') is not null
					drop table #edges
				create table #edges (relationId varchar(64), begId int, endId int, typeId int)

				insert #edges
				select
					nr.id,
					nr.BeginNodeId,
					nr.EndNodeId,
					nr.NodeRelationTypeId
				from #vertexes v
					join NodeRelation nr on nr.BeginNodeId=v.id and nr.EndNodeId in (select id from #vertexes) and nr.RemovedDate is null
					join #relTypes rt on rt.id=nr.NodeRelationTypeId					

				--------------------------------------------------------------------------
				--vypis uzlu
				--------------------------------------------------------------------------
				select
					id ObjectId,
					n.txtName ObjectName,
					n.lintIconId IconId,
                        n.lintClassId ClassId,
					null [Expandable],
					vnh.NodeHealthStatusId HealthId,
					nhsl.Description HealthTooltip
				from #vertexes v
					join tblNode n on n.intNodeId=v.id
					left join vNodeHealth vnh on vnh.NodeId = v.id
					left join NodeHealthStatusLoc nhsl on nhsl.NodeHealthStatusId = vnh.NodeHealthStatusId and nhsl.LocaleId = @localeId					
				--------------------------------------------------------------------------
				--vypis hran
				--------------------------------------------------------------------------
				select 
					e.relationId EdgeId,
					e.begId BeginObjectId,
					case when nrt.Directional = 1 then nrt.BeginName + ' &rarr; ' + nrt.EndName else nrt.BeginName end RelationName,
					e.endId EndObjectId,
					nrt.LineStyle,
					nrt.LineColor,
					nrt.Directional
				from #edges e
					join tblNode nb on nb.intNodeId=e.begId
					join tblNode ne on ne.intNodeId=e.endId
					join NodeRelationType nrt on nrt.id=e.typeId ";
            using (var scope = ConnectionScope.Get())
            {
                // Only rootObjectId and localeId are bound, which is enough because this batch
                // uses no custom columns and no time zone.
                using var multi = scope.Connection.QueryMultiple(query, new
                {
                    rootObjectId,
                    localeId = PersonPrincipal.CurrentPerson.LocaleId()
                },
                    scope.Transaction);

                var nodes = multi.Read<LinkDiagramObjectModel>().ToList();
                // The edge set has no Separator column, so it maps directly without a split.
                var edges = multi.Read<LinkDiagramLinkModel>().ToList();

                return (nodes, edges);
            }
        }


        /// <summary>
        /// Walks backward from rootObjectId, from EndNodeId to BeginNodeId, over AffectsNodeHealth
        /// relation types. A begin node is added only when its vNodeHealth status is in (4,5). A
        /// predecessor that fails this test is left out, and the walk does not continue through it
        /// to its own predecessors. Edges are then collected forward between the gathered vertexes,
        /// so they keep their stored direction.
        /// </summary>
        public (IEnumerable<LinkDiagramObjectModel> objectModels, IEnumerable<LinkDiagramLinkModel> linkModels) GetAffectedByRelations(int rootObjectId)
        {
            // Same shape as the batch in GetAffectsRelations, except that the loop follows
            // relations backward and adds the inner join on vNodeHealth.
            string query = @"
				set nocount on

				if @rootObjectId is null
					return

				--typy vazeb
				if object_id('tempdb..#relTypes') is not null
					drop table #relTypes
				create table #relTypes (id int primary key)
				insert #relTypes 
					select 
						nrt.id
					from NodeRelationType nrt
                        where nrt.AffectsNodeHealth=1

				if object_id('tempdb..#vertexes') is not null
					drop table #vertexes
				create table #vertexes (id int primary key, lvl int)

				--root vzdy
				insert #vertexes (id,lvl)
				select @rootObjectId,0

				--pridani navazujicich vazeb
				declare @actLvl int=1
				while exists(select top 1 1 from #vertexes v where v.lvl = @actLvl-1)
				begin

					insert #vertexes (id,lvl)
					select
						nr.BeginNodeId,
						@actLvl
					from #vertexes v
						join NodeRelation nr on nr.EndNodeId=v.id and nr.RemovedDate is null
						join #relTypes rt on rt.id=nr.NodeRelationTypeId
                            join vNodeHealth vnh on vnh.NodeId = nr.BeginNodeId and vnh.NodeHealthStatusId in (4,5)
						left join #vertexes vprev on vprev.id=nr.BeginNodeId
					where v.lvl=@actLvl-1 and vprev.id is null
					group by nr.BeginNodeId

					set @actLvl+=1
				end		

				--hrany
				if object_id('tempdb..#edges') is not null
					drop table #edges
				create table #edges (relationId varchar(64), begId int, endId int, typeId int)

				insert #edges
				select
					nr.id,
					nr.BeginNodeId,
					nr.EndNodeId,
					nr.NodeRelationTypeId
				from #vertexes v
					join NodeRelation nr on nr.BeginNodeId=v.id and nr.EndNodeId in (select id from #vertexes) and nr.RemovedDate is null
					join #relTypes rt on rt.id=nr.NodeRelationTypeId					

				--------------------------------------------------------------------------
				--vypis uzlu
				--------------------------------------------------------------------------
				select
					id ObjectId,
					n.txtName ObjectName,
					n.lintIconId IconId,
                        n.lintClassId ClassId,
					null [Expandable],
					vnh.NodeHealthStatusId HealthId,
					nhsl.Description HealthTooltip
				from #vertexes v
					join tblNode n on n.intNodeId=v.id
					left join vNodeHealth vnh on vnh.NodeId = v.id
					left join NodeHealthStatusLoc nhsl on nhsl.NodeHealthStatusId = vnh.NodeHealthStatusId and nhsl.LocaleId = @localeId					
				--------------------------------------------------------------------------
				--vypis hran
				--------------------------------------------------------------------------
				select 
					e.relationId EdgeId,
					e.begId BeginObjectId,
					case when nrt.Directional = 1 then nrt.BeginName + ' &rarr; ' + nrt.EndName else nrt.BeginName end RelationName,
					e.endId EndObjectId,
					nrt.LineStyle,
					nrt.LineColor,
					nrt.Directional
				from #edges e
					join tblNode nb on nb.intNodeId=e.begId
					join tblNode ne on ne.intNodeId=e.endId
					join NodeRelationType nrt on nrt.id=e.typeId ";
            using (var scope = ConnectionScope.Get())
            {
                using var multi = scope.Connection.QueryMultiple(query, new
                {
                    rootObjectId,
                    localeId = PersonPrincipal.CurrentPerson.LocaleId()
                },
                    scope.Transaction);

                var nodes = multi.Read<LinkDiagramObjectModel>().ToList();
                var edges = multi.Read<LinkDiagramLinkModel>().ToList();

                return (nodes, edges);
            }
        }

		/// <summary>
		/// Returns every relation type, including tree ones, with NodeRelationTypeBehaviorId so the
		/// caller can tell them apart. Directional names are shown as "Begin/End".
		/// </summary>
		public IEnumerable<RelationTypesModel> GetRelationTypes()
		{
			string query = @"
				select 
					nrt.id RelationId,
					case when nrt.Directional = 1 then nrt.BeginName + '/' + nrt.EndName else nrt.BeginName end RelationName,
					nrt.LineStyle,
					nrt.LineColor,
					nrt.NodeRelationTypeBehaviorId
				from NodeRelationType nrt";

            using (var scope = ConnectionScope.Get())
            {
                // Dapper buffers by default, so the rows are read before the scope is disposed.
                return scope.Connection.Query<RelationTypesModel>(query, transaction: scope.Transaction);
            }
        }

		/// <summary>
		/// Each type with behavior 4 or 7 is left out. Every remaining type appears once with its
		/// BeginName and positive id. A directional type also appears with its EndName and negated
		/// id, so the sign tells which direction was picked. Example: directional type 3 with names
		/// A and B gives (A, 3) and (B, -3). A null or empty filter drops the id condition, so all
		/// remaining types are returned.
		/// </summary>
		public IEnumerable<RelationTypesDropdownModel> GetSeparateRelationTypes(string relationTypesToGet)
		{
			string query = $@"select 
                            BeginName RelationName, 
                            id RelationTypeId 
                        from NodeRelationType 
                        where NodeRelationTypeBehaviorId not in (4,7) {(string.IsNullOrEmpty(relationTypesToGet) ? "" : "and id in (select id from ftCommaListToTableIds(@relationTypesToGet))")}
								
                        union all

						select 
                            EndName RelationName, 
                            -id RelationTypeId 
                        from NodeRelationType 
                        where NodeRelationTypeBehaviorId not in (4,7) {(string.IsNullOrEmpty(relationTypesToGet) ? "" : "and id in (select id from ftCommaListToTableIds(@relationTypesToGet))")} and Directional = 1";

            using (var scope = ConnectionScope.Get())
            {
                return scope.Connection.Query<RelationTypesDropdownModel>(query, new { relationTypesToGet }, scope.Transaction);
            }
        }

		public NodeRelationType GetTypeById(int id)
		{
			string query = @"
				select * from NodeRelationType where id=@id";

			using (var scope = ConnectionScope.Get())
			{
				// Returns null when no type has that id.
				return scope.Connection.QueryFirstOrDefault<NodeRelationType>(query, new { id }, transaction: scope.Transaction);
			}
		}

	    /// <summary>
	    /// A relation without a NodeRelationCust row (none of its custom fields set) is a link too,
	    /// as in GetRelations. The custom columns follow Separator just as in GetRelations.
	    /// </summary>
	    public LinkDiagramLinkModel GetDiagramLinkById(int id)
	    {
		    // Unlike GetRelations, this query reads nr.id directly without TRY_CAST and has no
		    // RemovedDate filter, so a removed relation is still returned. It is built by
		    // concatenation, so custom columns are resolved on each call.
		    string query = @"
					select 
						nr.id EdgeId,
						nr.BeginNodeId BeginObjectId,
						case when nrt.Directional = 1 then nrt.BeginName + ' &rarr; ' + nrt.EndName else nrt.BeginName end RelationName,
						nr.EndNodeId EndObjectId,
						nrt.LineStyle,
						nrt.LineColor,
						nrt.Directional,
                        nrt.id TypeId,
                        0 as Separator
                        " + GetCustomFieldsSelector() + @"
					from NodeRelation nr
						join NodeRelationType nrt on nrt.id=nr.NodeRelationTypeId 
                        left join NodeRelationCust nrct on nrct.NodeRelationId = nr.id
					where nr.id = @id";

		    using (var scope = ConnectionScope.Get())
		    {
                // Reloaded here for the same reason as in GetRelations, because MapCustomFields
                // runs for the row read below.
                TypeFields = GetTypeCustomFields();
                // Buffered, split at Separator; FirstOrDefault gives null when the relation or its
                // type does not exist.
                return scope.Connection.Query<LinkDiagramLinkModel, dynamic, LinkDiagramLinkModel>(
				    query, MapCustomFields, new
				    {
					    id = id,
					    localeId = PersonPrincipal.CurrentPerson.LocaleId(),
					    tz = PersonPrincipal.CurrentPerson.TimeZoneWithFallback
				    },
				    scope.Transaction,
				    true,
                    "Separator").FirstOrDefault();
		    }
	    }

	    public long CreateType(NodeRelationType model)
	    {
		    using var scope = ConnectionScope.Get();
		    // Dapper.Contrib inserts the entity and returns the generated key value.
		    return scope.Connection.Insert(model, scope.Transaction);
	    }

	    public void UpdateType(NodeRelationType model)
	    {
		    using var scope = ConnectionScope.Get();
		    // Dapper.Contrib updates by key; its bool result is ignored, so a missing row goes
		    // unnoticed.
		    scope.Connection.Update(model, scope.Transaction);
	    }

		public bool IsTypeUsed(int id)
		{
			// Only relations without RemovedDate count as uses. The query returns 1 or no row, and
			// no row reads as 0, which gives false.
			string query = @"select top 1 1 from NodeRelation WHERE NodeRelationTypeId = @id AND RemovedDate IS NULL";

			using var scope = ConnectionScope.Get();
			return scope.Connection.QuerySingleOrDefault<int>(query, new { id }, scope.Transaction) > 0;
		}

        /// <summary>
        /// Deletes custom values for every relation of the type, removed or not. It finds them
        /// through NodeRelation, so it must run before DeleteRelations.
        /// </summary>
        private void DeleteRelationCust(int relationTypeId)
        {
            const string query = @"DELETE nc
          FROM NodeRelationCust nc JOIN NodeRelation n ON nc.NodeRelationId = n.id
          WHERE n.NodeRelationTypeId = @relationTypeId";

            using var scope = ConnectionScope.Get();
            scope.Connection.Execute(query, new { relationTypeId }, scope.Transaction);
        }

        /// <summary>
        /// Same join rule as DeleteRelationCust: the change rows are found through NodeRelation and
        /// are gone from reach once the relations are deleted.
        /// </summary>
        private void DeleteRelationCustChange(int relationTypeId)
        {
            const string query = @"DELETE ncc
          FROM NodeRelationCustChange ncc
          JOIN NodeRelation n ON ncc.NodeRelationId = n.id
          WHERE n.NodeRelationTypeId = @relationTypeId";

            using var scope = ConnectionScope.Get();
            scope.Connection.Execute(query, new { relationTypeId }, scope.Transaction);
        }

        private void DeleteRelations(int relationTypeId)
        {
            // Removes relations of the type whether or not they are marked removed.
            const string query = @"DELETE FROM NodeRelation WHERE NodeRelationTypeId = @id";

            using var scope = ConnectionScope.Get();
            scope.Connection.Execute(query, new { id = relationTypeId }, scope.Transaction);
        }

        /// <summary>
        /// The order matters: custom values and their change rows are found through NodeRelation,
        /// so they go first, then the relations, then the type's column assignments, and the type
        /// row last. An exception in any step skips CommitTransaction.
        /// </summary>
        public void DeleteType(int typeId)
		{
			const string query = @"DELETE FROM NodeRelationType WHERE id = @typeId";

			using var scope = ConnectionScope.Get();
			scope.BeginTransaction();

			DeleteRelationCust(typeId);
            DeleteRelationCustChange(typeId);
            DeleteRelations(typeId);
            DeleteTypeCustomFields(typeId);
			scope.Connection.Execute(query, new { typeId }, scope.Transaction);

			scope.CommitTransaction();
		}

		public NodeRelation GetById(int id)
		{
			string query = @"select * from NodeRelation where id=@id";

			using (var scope = ConnectionScope.Get())
			{
				return scope.Connection.QueryFirstOrDefault<NodeRelation>(query, new { id }, transaction: scope.Transaction);
			}
		}

		public IEnumerable<LinkDiagramObjectModel> GetObjectsData(int[] objectIds)
		{
			// Expandable is fixed at 0 for these objects. Health columns and joins are added only
			// when IsSdActivated is set, although localeId is always bound.
			string query = $@"
                select 
	                intNodeId ObjectId,
	                txtName ObjectName,
	                lintIconId IconId,
                    lintClassId ClassId,
	                0 Expandable
	                {(Mimerex.WebApp.Infrastructure.ActivationHelper.IsSdActivated ? @",
	                vnh.NodeHealthStatusId HealthId,
	                nhsl.Description HealthTooltip" : "")}
                from tblNode 
                {(Mimerex.WebApp.Infrastructure.ActivationHelper.IsSdActivated ? @"
                left join vNodeHealth vnh on vnh.NodeId = intNodeId
                left join NodeHealthStatusLoc nhsl on nhsl.NodeHealthStatusId = vnh.NodeHealthStatusId and nhsl.LocaleId = @localeId" : "")}
                where intNodeId in @objectIds
            ";
			using (var scope = ConnectionScope.Get())
			{
				// Dapper expands the array in "in @objectIds" into one parameter per element.
				return scope.Connection.Query<LinkDiagramObjectModel>(query, new { objectIds, localeId = PersonPrincipal.CurrentPerson.LocaleId() }, scope.Transaction);
			}
		}

		/// <summary>
		/// Removes only the type's column assignments; values already in NodeRelationCust stay.
		/// </summary>
		public void DeleteTypeCustomFields(int relationTypeId)
		{
			const string query = @"delete from NodeRelationTypeColumn where NodeRelationTypeId = @relationTypeId";
			using var scope = ConnectionScope.Get();
			scope.Connection.Execute(query, new { relationTypeId }, scope.Transaction);
		}

		public void InsertTypeCustomFields(IEnumerable<NodeRelationTypeColumn> customFields)
		{
			using var scope = ConnectionScope.Get();
			// Dapper.Contrib inserts each element of the collection.
			scope.Connection.Insert(customFields, scope.Transaction);
		}

		/// <summary>
		/// With a null relationTypeId the or-branch matches every row, so all types' fields are
		/// returned. ColumnName is tColumn.sTitle, the key MapCustomFields matches against the
		/// custom column aliases.
		/// </summary>
		public IEnumerable<ObjectRelationTypeCustomField> GetTypeCustomFields(int? relationTypeId = null)
		{
			const string query = @"select ColumnId, c.sTitle ColumnName, IsMandatory, NodeRelationTypeId TypeId
            from NodeRelationTypeColumn nrc  
            inner join tColumn c on c.iColumnId = nrc.ColumnId
            where NodeRelationTypeId = @relationTypeId or @relationTypeId is null order by sColumn";
			using var scope = ConnectionScope.Get();
			return scope.Connection.Query<ObjectRelationTypeCustomField>(query, new { relationTypeId }, scope.Transaction);
		}

        public void RecalcRequiredRelationFields(int? nodeRelationType, int? nodeRelationId)
        {
            using var scope = ConnectionScope.Get();
            var sqlCommand = @"exec spRequiredRelationFieldsCheck @nodeRelationType, @nodeRelationId";
            // Both arguments may be null and are passed to the procedure unchanged.
            scope.Connection.Execute(sqlCommand, new { nodeRelationType, nodeRelationId }, scope.Transaction);
        }

        /// <summary>
        /// Returns non-removed relations where the object is at either end, leaving out types with
        /// behavior 4.
        /// </summary>
        public IEnumerable<NodeRelation> GetRelationsByNodeId(int nodeId)
		{
			const string query = @"select nr.id, nr.BeginNodeId, nr.EndNodeId, nr.NodeRelationTypeId
            from NodeRelation nr
            join NodeRelationType nrt on nr.NodeRelationTypeId = nrt.id
            where (nr.BeginNodeId = @nodeId or nr.EndNodeId = @nodeId) and nr.RemovedDate is null and nrt.NodeRelationTypeBehaviorId != 4";
			using var scope = ConnectionScope.Get();
			return scope.Connection.Query<NodeRelation>(query, new { nodeId }, scope.Transaction);
		}
	}
}
