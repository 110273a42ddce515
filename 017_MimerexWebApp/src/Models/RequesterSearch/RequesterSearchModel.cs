/*
 * Builds search suggestions and result tabs for requester search. SuggestObjectsOrProperties calls
 * one of two stored procedures, searching by object name or by property value, and passes the
 * current person's asset roles. It turns the rows into a group header, up to top asset tiles with
 * icon and object links, and, when there are more results, a show-all link. The tile classes
 * differ mainly in SortType and Type. RequesterSearchIndexModel collects tiles per category,
 * flattens them into Suggests and computes per-tab counts in CreateTabs.
 */
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Infrastructure.Attributes;
using Mimerex.WebApp.Infrastructure.Data;
using Mimerex.WebApp.Models.Database;
using Mimerex.WebApp.Resources;
using Azure.Core;
using Dapper;
using Microsoft.AspNetCore.Mvc;
using NLog.LayoutRenderers.Wrappers;
using NLog.Targets;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web;

namespace Mimerex.WebApp.Models.RequesterSearch
{
    public class RequesterSearchModel
    {
        /// <summary>
        /// Upper bound for the show-all link: it is offered only while the result count stays below
        /// this value.
        /// </summary>
        const int maxValue = 1000;

        public static List<BaseTileModel> SuggestObjectsOrProperties(string query, int top, bool suggestObjects, bool showTable)
        {
            List<BaseTileModel> result = new List<BaseTileModel>();

            bool oAdmin = PersonPrincipal.CurrentPerson.HaveGlobalRoles(tPerson.GlobalRoles.AssetAdministrators, true);
            bool nodesRights = tPerson.UsingNodeRights();
            bool hasAnyAMRole = PersonPrincipal.CurrentPerson.HaveAnyAMRole();
            // When node rights are in use, isOAdmin is always true; otherwise it mirrors the
            // global asset-administrator role.
            bool isOAdmin = true;
            if (!nodesRights)
                isOAdmin = oAdmin;

            IEnumerable<AssetTileModel> res;
            using (ScopeInfo info = ConnectionScope.Get())
            {
                if (suggestObjects)
                {
                    // Dapper maps each row to a tile and an icon, splitting the columns at ImgId;
                    // top + 1 rows are requested so that an extra row shows more results exist.
                    res = info.Connection.Query<AssetTileModel, TileIconModel, AssetTileModel>("Internal.spSearchObjectByName",
                            (Tile, Icon) =>
                            {
                                // Dapper passes null for the icon when its split columns are all
                                // null; a blank icon keeps the later item.Icon.ImgUrl assignment
                                // from throwing.
                                Tile.Icon = Icon ?? new TileIconModel();
                                return Tile;
                            },
                            new
                            {
                                query,
                                count = top + 1,
                                personId = PersonPrincipal.CurrentPersonId,
                                isOAdmin,
                                oAdmin,
                                hasAnyAMRole,
                                nodesRights,
                                customerId = (string)null,
                                objId = 0
                            },
                            transaction: info.Transaction,
                            splitOn: "ImgId",
                            commandType: CommandType.StoredProcedure).AsQueryable().ToList();
                }
                else
                {
                    // Same mapping as the name search, but the property-value procedure is not
                    // given a customerId parameter.
                    res = info.Connection.Query<AssetTileModel, TileIconModel, AssetTileModel>("Internal.spSearchObjectByPropertyValue",
                            (Tile, Icon) =>
                            {
                                Tile.Icon = Icon ?? new TileIconModel();
                                return Tile;
                            },
                            new
                            {
                                query,
                                count = top + 1,
                                personId = PersonPrincipal.CurrentPersonId,
                                isOAdmin,
                                oAdmin,
                                hasAnyAMRole,
                                nodesRights,
                                objId = 0
                            },
                            transaction: info.Transaction,
                            splitOn: "ImgId",
                            commandType: CommandType.StoredProcedure).AsQueryable().ToList();
                }

                // With no rows the result list stays empty and gets no group header.
                if (res.Any())
                {
                    result.Add(new SearchGroupNameModel() { RowType = SuggestionRowType.GroupName, Name = suggestObjects ? Localization.NodeName : Localization.PropertyValue });

                    // Take(top) drops the extra probe row: for top 5 and 6 rows, five tiles are
                    // shown.
                    foreach (AssetTileModel item in res.Take(top))
                    {
                        // The stamp parameter carries the current icon cache value into each icon
                        // URL.
                        item.Icon.ImgUrl = UrlHelper.DefaultAction("Icon", "Object", new { id = item.Icon.ImgId, stamp = CacheParams.ObjectIcons.Value });
                        item.Type = suggestObjects ? TileType.Object : TileType.IP;

                        item.Url = UrlHelper.Action("Index", "Objects", new { id = item.Id });
                        item.ShowPath = true;
                        result.Add(item);
                    }

                    // For top 5, six rows give 6 > 5 and the link appears, while five rows do not;
                    // counts at or above maxValue also suppress it.
                    if (res.Count() > top
                        && res.Count() < maxValue)
                    {
                        string actionResult = string.Empty;
                        string action = showTable ? "Lists" : "SearchTree";
                        if (suggestObjects)
                        {
                            // Object search passes the text as query and property search passes it
                            // as filter; showTable chooses the Lists action over SearchTree.
                            actionResult = UrlHelper.Action(action, "Objects", new { query = query, fromSearch = true });
                        }
                        else
                        {
                            actionResult = UrlHelper.Action(action, "Objects", new { filter = query, fromSearch = true });
                        }

                        // Command is a JavaScript snippet that navigates the browser to the built
                        // URL.
                        result.Add(new SearchFindNextModel() { RowType = SuggestionRowType.FindNext, Name = Localization.ShowAllResult, Command = "window.location.href = '" + actionResult + "';" });
                    }
                }
                return result;
            }
        }
    }

    public class RequesterSearchProviderItemsModel : BaseTileModel
    {
        public int ProviderId { get; set; }

        /// <summary>
        /// Provider items share the news sort key with news tiles.
        /// </summary>
        public override string SortType => "news";

        public int Order { get; set; }
    }

    public class SearchGroupNameModel : BaseTileModel
    {
        public string Count { get; set; }

        public string Command { get; set; }

        public string IconName { get; set; }
    }

    public class SearchFindNextModel : BaseTileModel
    {
        public string Command { get; set; }
    }

    public class SectionSearchTileModel : BaseTileModel
    {
        public override string SortType => "sections";
    }

    public class AIBotTileModel : BaseTileModel
    {
        public override string SortType => "aibot";
        /// <summary>
        /// Both AI tile classes use the same aibot sort key and type.
        /// </summary>
        public override TileType Type => TileType.AIBot;
    }

    public class AIPreviewTileModel : BaseTileModel
    {
        public override string SortType => "aibot";

        public override TileType Type => TileType.AIBot;
    }

    public class KnowledgeSearchTileModel : BaseTileModel
    {
        public override string SortType => "knowledges";

        public override TileType Type => TileType.Knowledge;
    }

    public class AssetTileModel : BaseTileModel
    {
        public override string SortType => "assets";

        public string Path { get; set; }

        public bool MyAsset { get; set; }

        public bool ShowPath { get; set; }

        public string Manufacturer { get; set; }
        public string Class { get; set; }
        public string Model { get; set; }
        public string Value { get; set; }
        public string PropertyName { get; set; }

        /// <summary>
        /// The parts are joined without separators, and a null part adds nothing because C# string
        /// concatenation treats null as empty.
        /// </summary>
        public string FullTextSearch
        {
            get { return this.Name + this.Class + this.Manufacturer + this.Model; }
        }

        public bool IsOnMainPage { get; set; }

        public string AssetCheckStatus { get; set; }
    }

    /// <summary>
    /// The constructor marks this row as the ResultTabs row type.
    /// </summary>
    public class ResultTabsModel : BaseTileModel
    {
        public ResultTabsModel()
        {
            RowType = SuggestionRowType.ResultTabs;
        }

        /// <summary>
        /// Keyed by tab name; AddTab uses Dictionary.Add, so adding the same tab twice throws.
        /// </summary>
        public Dictionary<string, string> TabCount { get; } = new Dictionary<string, string>();

        public bool HasUserAnyAssets { get; set; }

        public void AddTab(string tab, string count)
        {
            TabCount.Add(tab, count);
        }
    }

    public class RequesterSearchIndexModel
    {
        public ResultTabsModel Tabs { get; set; } = new ResultTabsModel();

        public RequesterSearchIndexModel()
        {
            Tickets = new List<BaseTileModel>();
            News = new List<BaseTileModel>();
            Knowledge = new List<BaseTileModel>();
            Sections = new List<BaseTileModel>();
            Assets = new List<BaseTileModel>();
            AIBot = new List<BaseTileModel>();
        }

        public List<BaseTileModel> Tickets { get; set; }

        public List<BaseTileModel> News { get; set; }

        public List<BaseTileModel> Knowledge { get; set; }

        public List<BaseTileModel> Sections { get; set; }

        public List<BaseTileModel> Assets { get; set; }

        public List<BaseTileModel> AIBot { get; set; }

        /// <summary>
        /// Rebuilt on each read in a fixed order (AI bot, news, knowledge, tickets, assets,
        /// sections) and always ends with a NoResults row, even when the lists hold items.
        /// </summary>
        public List<BaseTileModel> Suggests
        {
            get
            {
                List<BaseTileModel> SuggestResults = new List<BaseTileModel>();

                SuggestResults.AddRange(AIBot);
                SuggestResults.AddRange(News);
                SuggestResults.AddRange(Knowledge);
                SuggestResults.AddRange(Tickets);

                SuggestResults.AddRange(Assets);
                SuggestResults.AddRange(Sections);
                SuggestResults.Add(new BaseTileModel() { RowType = SuggestionRowType.NoResults });

                return SuggestResults;
            }
        }

        /// <summary>
        /// Must run after the lists are filled because it reads their counts; a second call adds
        /// each non-empty tab again and Dictionary.Add then throws.
        /// </summary>
        public void CreateTabs(int top)
        {
            AddTab("ticket", Tickets.Count, top);
            AddTab("news", News.Count, top);
            AddTab("knowledges", Knowledge.Count, top);
            AddTab("sections", Sections.Count, top);
            AddTab("assets", Assets.Count, top);
            AddTab("aibot", AIBot.Count, top);

            Tickets = Tickets.ToList();
            News = News.ToList();
            Knowledge = Knowledge.ToList();
            Sections = Sections.ToList();
            Assets = Assets.ToList();
            AIBot = AIBot.ToList();
        }
        
        /// <summary>
        /// Empty categories get no tab. The count is reduced by 2 above four items and by 1
        /// otherwise, then capped at top with a plus sign: for top 5, a count of 7 gives "5", 8
        /// gives "5+", and 3 gives "2".
        /// </summary>
        private void AddTab(string tabName, int count, int top)
        {
            if (count > 0)
            {
                int value = count > 4 ? count - 2 : count - 1;
                Tabs.AddTab(tabName, value > top ? $"{top}+" : value.ToString());
            }
        }
    }
}
