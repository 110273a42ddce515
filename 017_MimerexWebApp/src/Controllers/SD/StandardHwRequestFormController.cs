/*
 * Turns a hardware request form into a service-desk ticket. LoadPage checks that the form is
 * activated and picks the requester. It then passes the catalog categories and items that person
 * may see, plus the currency, to the view. Process rebuilds the ticket text from the submitted
 * form, creates the ticket and tries to store the parsed total price in a custom column. Both
 * paths call LoadData, so Process can only map its flat item counter to the ItemsCountName fields
 * if LoadData returns the same items in the same order as when the page was rendered.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Web;
using Mimerex.API.Common.Model;
using Mimerex.API.SD.Exceptions;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Infrastructure.Custom;
using Mimerex.WebApp.Models;
using Mimerex.WebApp.Models.Database;
using Dapper;
using Microsoft.AspNetCore.Http;
using ColumnValue = Mimerex.API.Common.Model.ColumnValue;
using Data = Mimerex.WebApp.Infrastructure.Data;

namespace Mimerex.WebApp.Controllers.SD
{
    /// <summary>
    /// Works on the ticket section held in Model["HdSection1"], which LoadData and Process both
    /// read.
    /// </summary>
    public class StandardHwRequestFormController : CustomPageController
    {
        public StandardHwRequestFormController(IHttpContextAccessor httpContextAccessor)
            : base(httpContextAccessor)
        {
        }

        /// <summary>
        /// The incoming body is used only to cut out the total-price block. The rest of the ticket
        /// text is rebuilt from the form model.
        /// </summary>
        protected override void Process(string ticketBody)
        {
            // Both markers become line breaks before the total-price label is searched for below.
            ticketBody = ticketBody.Replace("--break--: ", "\n");
            ticketBody = ticketBody.Replace("--newline--", "\n");
            string nodesString = "";
            string priceString = "";

            // Scans NodeCheckBoxList0 to NodeCheckBoxList99. A missing key or a value without
            // Count or an indexer throws, and the empty catch skips that list. The collected
            // values are node ids, e.g. lists ["12","15"] and ["40"] give "12, 15, 40, ".
            for (int i = 0; i < 100; i++)
            {
                try
                {
                    var index = Model["NodeCheckBoxList" + i];
                    for (int j = 0; j < index.Count; j++)
                    {
                        priceString += index[j].ToString() + ", ";
                    }
                }
                catch { }
            }
            // If no list had any checked value, the request is rejected before any database work.
            if (priceString.Length == 0)
            {
                throw new ValidationException(Resources.Localization.SelectAtLeastOnePieceOfEquipment);
            }
            // Drops the trailing ", " so the split gives clean ids, e.g. "12, 15, 40" becomes
            // ["12","15","40"]. Dapper expands the list into the IN clause.
            priceString = priceString.Substring(0, priceString.Length - 2);
            var nodeIds = priceString.Split(',').Select(s => s.Trim()).ToList();

            // The names of the checked nodes become the ticket title, joined with ", " in the
            // order the database returns them.
            using (var scopeDB = Data.ConnectionScope.Get())
            {
                var nodes1 = scopeDB.Connection.Query(@"
                SELECT txtName 
                FROM tblNode
                WHERE intNodeId IN @nodeIds", new { nodeIds }, scopeDB.Transaction);
                nodesString = string.Join(", ", nodes1.Select(s => s.txtName.ToString()).ToList());
            }

            var requesterId = PersonPrincipal.CurrentPersonId;

            // A request made on behalf of someone else uses that person's id. Their role groups
            // then decide which items LoadData returns, and so how the item counter below lines
            // up.
            if (Model["requestedForPersonId"] != null)
            {
                requesterId = int.Parse(HttpContext.GetParam("requestedForPersonId"));
            }

            var data = LoadData(requesterId);
            var hwForm = data.Item1;
            var currency = data.Item2;

            // The body must contain the lowercase total-price label followed later by the currency
            // text. If either is missing, IndexOf returns -1 and the IndexOf or Substring call
            // below throws.
            var priceTotalString = Resources.Localization.TotalPrice.ToLower() + ":";
            var priceTotalPosition = 0;
            priceTotalPosition = ticketBody.IndexOf(priceTotalString);
            // Example with label "total price" and currency "EUR": body "...total price: 1 234,50
            // EUR" gives priceBlock "total price: 1 234,50 ", without the currency.
            var lastIndex = ticketBody.IndexOf(currency, priceTotalPosition);
            var priceBlock = ticketBody.Substring(priceTotalPosition, lastIndex - priceTotalPosition);
            // From here the body is built from scratch, starting with the ordered-equipment
            // heading.
            ticketBody = "\n" + Resources.Localization.OrderedEquipment + ":\n\n";

            // index1 counts every item of every folder, whether ordered or not. So the third item
            // overall always reads ItemsCountName2.
            int index1 = 0;
            foreach (var folder in hwForm)
            {
                foreach (var subNode in folder.subNodesSelectList)
                {
                    // Only counts that parse as integers and are above zero add an item. Blank,
                    // non-numeric, zero or negative counts are skipped silently.
                    if (Int32.TryParse((string)Model["ItemsCountName" + index1], out int intCount))
                    {
                        if (intCount > 0)
                        {
                            ticketBody += subNode.Name;
                            // The price is the value of the property flagged IsPrice. If there is
                            // no such property, strPrice is null and TryParse fails.
                            string strPrice = subNode.Properties
                                .Find(p => p.IsPrice)?.Value;
                            string cenaStr = strPrice;
                            var cultureInfo = System.Globalization.CultureInfo.CurrentCulture;
                            // Parses with the current culture and reformats to two decimals in the
                            // current person's locale. Any unparsable or missing price is written
                            // as "0".
                            if (double.TryParse(strPrice, System.Globalization.NumberStyles.Any, cultureInfo, out double dblCena))
                            {
                                cenaStr = dblCena.ToLocalizedString(2, PersonPrincipal.CurrentPerson.iPersonLocaleId);
                            }
                            else
                            {
                                cenaStr = "0";
                            }

                            ticketBody += "\n" + Resources.Localization.Price + ": " + cenaStr;


                            ticketBody += $"\n{Resources.Localization.Count2}: " + intCount;
                            ticketBody += "\n\n";
                        }
                    }
                    // Incremented outside the count check, so skipped items still use up an index.
                    index1++;
                }
            }

            // An empty justification field is written as "-".
            ticketBody = ticketBody + Resources.Localization.JustificationOfTheRequest + ": " + (Model["Duvod"].ToString() == "" ? "-" : Model["Duvod"].ToString());
            // Restores the capitalised label and adds back the currency that was cut off, e.g.
            // "Total price: 1 234,50 EUR".
            ticketBody = ticketBody + "\n\n" + priceBlock.Replace(Resources.Localization.TotalPrice.ToLower(), Resources.Localization.TotalPrice) + currency;

            // The ticket is created first, because its id is needed to store the total price.
            var ticketId = CreateTicket(
                //katalog, v jehož kořeni je umístěna položka
                ((HdSection)Model["HdSection1"]).SectionName,
                //název žádosti
                Resources.Localization.RequestForEquipment + ": " + nodesString,
                ticketBody);

            // The total price is saved from the raw priceBlock, not from the rebuilt body.
            SaveTotalPrizeToCustomColumn(priceBlock, ticketId);
        }

        /// <summary>
        /// Does nothing when tHdTicketCust has no TotalPrice column. Any exception is swallowed, so
        /// failing to store the price never undoes the ticket creation.
        /// </summary>
        private void SaveTotalPrizeToCustomColumn(string totalPriceString, int ticketId)
        {
            // ak existuje stlpec TotalPrice, tak uloz hodnotu priceBlock
            try
            {
                var customColumnName = "TotalPrice";
                var columnTotalPrice = tColumn.GetByTableName(customColumnName, "tHdTicketCust");
                if (columnTotalPrice != null)
                {
                    // iba cisla a ciarky
                    var cisloString = System.Text.RegularExpressions.Regex.Replace(totalPriceString, @"[^\d.,]", "");
                    // The culture is chosen by the position of '.'. "1,234.50" has '.' at index 5,
                    // so en gives 1234.5. "1234,50" has no '.', so cs gives 1234.5. If parsing
                    // fails, the stored value is 0.
                    double.TryParse(cisloString, System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.GetCultureInfo(cisloString.IndexOf('.') > 0 ? "en" : "cs"), out double cislo);

                    var customColumnValue = new ColumnValue()
                    {
                        ColumnName = customColumnName,
                        Value = cislo
                    };

                    var customColumnEntiy = new CustomColumnsModel()
                    {
                        EntityId = ticketId,
                        CustomTableName = "tHdTicketCust",
                        ColumnValues = new[] { customColumnValue }
                    };

                    // Writes the single column value for the ticket's row in tHdTicketCust.
                    API.Common.CustomColumn.UpdateValues(customColumnEntiy, true);
                }
            }
            catch { }
        }

        protected override void ConfigControls()
        {
        }

        /// <summary>
        /// Runs before the form is shown. A deactivated form gives 403 Forbidden.
        /// </summary>
        protected override void LoadPage()
        {
            if (!ActivationHelper.IsStandardHWSWRequestFormActivated)
            {
                throw new CustomHttpException(HttpStatusCode.Forbidden, Resources.Localization.IsStandardHWSWRequestFormActivated);
            }

            // The requester is the current person, overridden by a PersonId parameter and then by
            // requestedForPersonId, which has the last word.
            var requesterId = PersonPrincipal.CurrentPersonId;

            if (HttpContext.GetParam("PersonId") != null)
            {
                requesterId = int.Parse(HttpContext.GetParam("PersonId"));
            }


            // Only requestedForPersonId is exposed to the view. Process later checks the model for
            // this same key.
            if (HttpContext.GetParam("requestedForPersonId") != null)
            {
                requesterId = Int32.Parse(HttpContext.GetParam("requestedForPersonId"));
                ViewData["requestedForPersonId"] = requesterId;
            }
            else
            {
                ViewData["requestedForPersonId"] = null;
            }

            // The folder list and currency go to the view, which renders the checkbox and count
            // fields that Process reads back.
            var data = LoadData(requesterId);
            ViewData["Folders"] = data.Item1;
            ViewData["Currency"] = data.Item2;
        }

        /// <summary>
        /// Returns the visible category folders, each with its visible items, and the currency.
        /// Categories that end up with no visible items are left out.
        /// </summary>
        protected (List<NodeFolderBaseHW>, string) LoadData(int requesterPersonId)
        {
            var hwForm = new List<NodeFolderBaseHW>();

            // Connect to DB and get tiket section by id
            HwFormConfig config = default;
            // Everything runs on one connection scope and its transaction. The per-category
            // queries below hit the database once for items, once for properties and once for
            // images per category.
            using (var scopeDB = Data.ConnectionScope.Get())
            {
                var sectionId = ((HdSection)Model["HdSection1"]).SectionId;

                try
                {
                    // Load config from DB
                    config = scopeDB.Connection.QueryFirstOrDefault<HwFormConfig>(@"
                    select
                        RequestForHwCatalogPath,
                        RequestForHwCategories,
                        RequestForHwCurrency
                    from tHdSectionCust
                    where liHdSectionId = @sectionId", new { sectionId }, scopeDB.Transaction);
                }
                catch
                {
                }

                // Set default values
                if (string.IsNullOrEmpty(config.RequestForHwCatalogPath))
                {
                    config.RequestForHwCatalogPath = "Standard HW - catalog";
                }
                if (string.IsNullOrEmpty(config.RequestForHwCurrency))
                {
                    config.RequestForHwCurrency = "EUR";
                }

                // Define kind codes
                int kindCodeOrder = 157;
                // These kind codes mark properties that control the form itself and are never
                // shown as item details.
                int kindCodeUsersGroups = 158;
                int kindCodeHiddenProperties = 159;

                // Get hidden properties
                var hiddenProps = scopeDB.Connection.Query(@"
                SELECT intNodeId, pki.HiddenProperties as hiddenProperties 
                FROM tblNode n
                JOIN NodeCust pki ON pki.NodeId = n.intNodeId
                WHERE ((isnull(txtPath,'') = '' AND txtName = @folderName)) OR ( txtPath+'/'+txtName = @folderName)", new { folderName = config.RequestForHwCatalogPath }, scopeDB.Transaction);
                // Hidden property names come from the first NodeCust row of the catalog root node.
                // With none, the split gives a single empty string, so no real kind name is
                // hidden.
                string hiddenProperties = string.Empty;
                if (hiddenProps.Any())
                {
                    hiddenProperties = hiddenProps.First().hiddenProperties;
                    hiddenProperties = string.IsNullOrEmpty(hiddenProperties) ? "" : hiddenProperties;
                }
                var hiddenPropertiesList = hiddenProperties
                    .Split(',')
                    .Select(s => s.Trim())
                    .ToList();

                // get person groups of the requester
                var groupsOfPerson = scopeDB.Connection.Query(@"
                SELECT DISTINCT sRole 
                FROM tRolePerson RP
                LEFT JOIN tRole R ON RP.liRolePersonRoleId = R.iRoleId
                WHERE liRolePersonPersonId = @personId", new { personId = requesterPersonId }, scopeDB.Transaction);

                // Role names are compared exactly, including case, against the comma lists on
                // categories and items.
                var groupsOfPersonL = groupsOfPerson.Select(s => s.sRole.ToString()).ToList();

                // level 0 - folders
                var kategory = new List<string>();
                int showCategoryKindValue = 0;

                // With no category list configured, the SQL flag shows every child of the catalog
                // root. Otherwise only children whose names are in the list are shown.
                if (string.IsNullOrEmpty(config.RequestForHwCategories))
                {
                    showCategoryKindValue = 1;
                }
                else
                {
                    kategory = config.RequestForHwCategories.Split(',')
                    .Select(s => s.Trim()).ToList();
                }

                // Select nodes that are in reqested folder and are in categories kategories
                var folders = scopeDB.Connection.Query(@"
                SELECT intNodeId 
                FROM tblNode n
                JOIN NodeCust nc ON nc.NodeId = n.intNodeId
                WHERE lintParentId = (SELECT TOP 1 intNodeId FROM tblNode WHERE (isnull(txtPath,'') = '' AND txtName = @folderName) OR ( txtPath+'/'+txtName = @folderName)) AND
                    (@showAllCategories = 1 OR n.txtName in @showCategories)  
                ORDER BY
                    CASE
                        WHEN TRY_CAST(nc.[Order] AS INT) IS NOT NULL THEN 0
                        WHEN nc.[Order] IS NOT NULL THEN 1
                        ELSE 2
                    END,
                    TRY_CAST(nc.[Order] AS INT) ASC,
                    nc.[Order] ASC,
                    n.txtName ASC", new { folderName = config.RequestForHwCatalogPath, kindCodeOrder, showAllCategories = showCategoryKindValue, showCategories = kategory }, scopeDB.Transaction);
                // The categories are ordered first by numeric Order, then by text Order, then
                // those without Order, then by name. Orders "10","2","A",null come out as 2, 10,
                // A, null.
                var kategoryIds = folders.Select(s => s.intNodeId);

                // get user group RolePersonName and store it with node id
                var rows = scopeDB.Connection.Query(@"
                select n.intNodeId as CategoryId, n.txtName as CategoryName, pki.UserGroups as UserGroup
                from tblNode n
                join NodeCust pki on pki.NodeId = n.intNodeId
                where n.intNodeId in @categoryIds", new { kindCodeUsersGroups, categoryIds = kategoryIds }, scopeDB.Transaction);

                // A category with a non-empty UserGroups list is skipped unless it shares at least
                // one role with the requester. "IT, Sales" with roles ["Sales"] is shown.
                foreach (var categoryId in kategoryIds)
                {
                    // ElementAt(0) expects a row for every category. The folder query joined
                    // NodeCust too, so each category id has one.
                    string sGroups = rows
                        .Where(s => s.CategoryId == categoryId)
                        .Select(s => s.UserGroup)
                        .ElementAt(0);

                    if (!string.IsNullOrEmpty(sGroups))
                    {
                        if (!sGroups.Split(',')
                            .Select(s => s.Trim())
                            .Intersect(groupsOfPersonL)
                            .Any()
                       )
                        {
                            continue;
                        }
                    }

                    //level 1 - items
                    var itemIds = scopeDB.Connection.Query(@"
                        select n.intNodeId as ItemId
                        from tblNode n
                        join NodeCust pki on pki.NodeId = n.intNodeId
                        where n.lintParentId = @categoryId
                        ORDER BY CASE WHEN pki.[Order] IS NULL THEN 1 ELSE 0 END, pki.[Order] ASC, n.txtName ASC", new { categoryId, kindCodeOrder }, scopeDB.Transaction)
                        .Select(s => s.ItemId);

                    // whole subcategory belongs to one unified query, thanks to that fact only 1 request to DB is made per subcategory
                    var properties = scopeDB.Connection.Query(@"
                        declare @nodes Node
                        insert into @nodes select lintNodeId from tblNodeParent where lintParentNodeId = @categoryId

                        declare @props NodeProperty
                        insert into @props
                        exec [dbo].[spNodeProperty] @nodes, @localeId = @localeId

                        select n.intNodeId as ItemId, n.txtName as ItemName, k.LocalizedName as ItemKindName, p.TextValue as ItemKindValue, k.intKindCode, k.intOrder as [Order]
                        from tblNode n
						left join @props p on p.NodeId = n.intNodeId
                        left join vKindLoc k on k.intKindId = p.KindId and k.KindLocaleId = @localeId and k.txtName not in @hiddenProperties
                        where n.lintParentId = @categoryId
						ORDER BY CASE WHEN k.intOrder IS NULL THEN 1 ELSE 0 END, k.intOrder ASC, k.txtName ASC",
                        new { categoryId, hiddenProperties = hiddenPropertiesList, localeId = PersonPrincipal.CurrentPerson.LocaleId() }, scopeDB.Transaction);

                    // Fresh lists for each category, so items never leak between folders.
                    var list = new List<HwNodeProperty>();
                    var subNodesSelectList = new List<HwNode>();
                    var imageNodeIds = new List<object>();

                    // Items come in the order of the item query. Each one is looked up in the
                    // single properties result instead of another query.
                    foreach (var itemId in itemIds)
                    {
                        // An item's own user-groups property restricts it with the same
                        // shared-role rule as categories. An empty value leaves it visible.
                        var isGroupSet = properties
                            .Where(w => (w.ItemId == itemId) && (w.intKindCode == kindCodeUsersGroups))
                            .Select(s => s.ItemKindValue);

                        if (isGroupSet.Any())
                        {
                            string groupsItem = isGroupSet.ElementAt(0);
                            if (!string.IsNullOrEmpty(groupsItem))
                            {
                                if (!groupsItem.Split(',').Select(s => s.Trim())
                                    .Intersect(groupsOfPersonL)
                                   .Any())
                                {
                                    continue;
                                }
                            }
                        }

                        // Only items that passed the group check are searched for images.
                        imageNodeIds.Add(itemId);

                        // Drops the form-control kinds and rows without a name or value (hidden
                        // kinds have a null name). Values are HTML-encoded, and kind code 49 sets
                        // IsPrice, which Process reads for the price.
                        list = properties
                            .Where(w => (w.ItemId == itemId) && (w.intKindCode != kindCodeOrder) && (w.intKindCode != kindCodeHiddenProperties) && (w.intKindCode != kindCodeUsersGroups) && (w.ItemKindName != null) && (w.ItemKindValue != null))
                            .Select(s => new HwNodeProperty(s.ItemKindName, HttpUtility.HtmlEncode(s.ItemKindValue.ToString()), s.intKindCode == 49))
                            .ToList<HwNodeProperty>();

                        // The name uses First(). The left join in the properties query yields at
                        // least one row for every child node, even with no properties.
                        subNodesSelectList.Add(new HwNode()
                        {
                            Name = properties
                                .Where(w => (w.ItemId == itemId))
                                .Select(s => s.ItemName)
                                .First().ToString(),
                            Properties = list,
                            Id = itemId
                        });
                    }

                    // Categories without any visible item are neither searched for images nor
                    // added.
                    if (subNodesSelectList.Count != 0)
                    {
                        // Try load images from notices
                        var images = scopeDB.Connection.Query(@"
                            select tbl.intNodeId, d.oDocument
                            from 
                            (
	                            select n.intNodeId, max(d.iDocumentId) as docId
	                            from tblNode n
	                            left join tblNotice tn on tn.lintNodeId = n.intNodeId
	                            left join tDocument d on d.AMNoticeId = tn.intNoticeId
	                            where n.intNodeId in @imageNodeIds
		                            and oDocument is not null
	                            group by n.intNodeId
                            ) as tbl
                            left join tDocument d on d.iDocumentId = tbl.docId", new { imageNodeIds }, scopeDB.Transaction);

                        // Each item gets the document with the highest id among those attached to
                        // its notices. Items without one keep no image.
                        foreach (var image in images)
                        {
                            HwNode node = subNodesSelectList
                                .Where(n => n.Id == image.intNodeId)
                                .FirstOrDefault();
                            if (node != null)
                            {
                                node.Image = image.oDocument;
                            }
                        }

                        // The category name comes from the user-groups rows, which hold one row
                        // per category.
                        hwForm.Add(new NodeFolderBaseHW()
                        {
                            nodeId = (int)categoryId,
                            nodeName = rows
                                .Where(s => s.CategoryId == categoryId)
                                .Select(s => s.CategoryName)
                                .First(),
                            subNodesSelectList = subNodesSelectList
                        });
                    }
                }
            }

            // The currency falls back to the default set above when the section has none.
            return (hwForm, config.RequestForHwCurrency);
        }
    }
}
