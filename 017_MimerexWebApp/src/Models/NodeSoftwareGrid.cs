/*
 * A web grid that lists the software of one node in basic or extended mode. The mode picks the
 * saved grid profile passed to the base constructor, the columns, the default sort, the localized
 * initial profile value and the SQL text. The nested select response runs that SQL with the node
 * id bound to @nodeId. CustomViewParameters then turns each row's hidden data columns into what
 * the error-message and record-kind cell templates need. OnInitialSelect writes nodeId and
 * gridMode into the response's additional parameters under the same keys that the dictionary
 * constructor reads back, so the same grid can be rebuilt later.
 */
using System.Collections.Generic;
using Mimerex.WebApp.Models.Grid;
using Mimerex.WebApp.Models.Grid.Callbacks;
using Resources = Mimerex.WebApp.Resources;
using System.Data;
using System;
using Mimerex.WebApp.Infrastructure;
using System.Data.Common;
using System.Linq;

namespace Mimerex.WebApp.Models
{
    public class NodeSoftwareGrid : WebGrid
    {
        public int NodeId;

        /// <summary>
        /// Drives the profile name, the column set, the sort order and the query. It must be set
        /// before DeclareColumns runs.
        /// </summary>
        public SoftwareGridModes GridMode;

        /// <summary>
        /// Rebuilds the grid from string parameters. The "gridMode" and "nodeId" keys must exist
        /// and parse: a missing key throws KeyNotFoundException, a bad number throws
        /// FormatException, and an unknown mode name throws ArgumentException. The mode is parsed
        /// once for the base call and again in the body, because the base constructor runs before
        /// any field is assigned. Enum.Parse accepts the name ("extended") as well as the numeric
        /// text ("2").
        /// </summary>
        public NodeSoftwareGrid(Dictionary<string, string> additionalData) : base(GetGridProfileByMode((SoftwareGridModes)Enum.Parse(typeof(SoftwareGridModes), additionalData["gridMode"])))
        {
            NodeId = int.Parse(additionalData["nodeId"]);
            GridMode = (SoftwareGridModes)Enum.Parse(typeof(SoftwareGridModes), additionalData["gridMode"]);
            ProfileType = GridProfileType.AM;
            QueryAll = true;
            // Called last because it branches on GridMode, which the lines above have just set.
            DeclareColumns();
        }

        public NodeSoftwareGrid(int nodeId, SoftwareGridModes gridMode) : base(GetGridProfileByMode(gridMode))
        {
            NodeId = nodeId;
            GridMode = gridMode;
            ProfileType = GridProfileType.AM;
            QueryAll = true;
            // Only this typed constructor sets NoNextLoad; the dictionary constructor leaves it as
            // the base class set it.
            NoNextLoad = true;
            DeclareColumns();
        }

        public override string GetInitialProfileValue()
        {
            // Yields the localized mode name, or an empty string for a mode value outside the
            // enum.
            return GetGridDefaultStateByMode(GridMode);
        }

        /// <summary>
        /// Basic mode shows four columns: record kind, product, product type and OS. Extended mode
        /// inserts error message, profile status and licence status before OS, for seven in all.
        /// The data columns are hidden values that CustomViewParameters reads. bError and sErrorMsg
        /// exist only in extended mode and feed the error cell. bolValid and lintProductCategoryId
        /// are always present because the record-kind icon needs them. The names must match the
        /// column aliases of the query for the chosen mode.
        /// </summary>
        public override void DeclareColumns()
        {
            AddColumn(Resources.Localization.RecordKind, "RecordKind", SqlDbType.NVarChar, "~/Views/Shared/Grid/Cells/NodeSoftwareProductCell.cshtml", ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft);
            AddColumn(Resources.Localization.coProduct, "txtProductName", SqlDbType.NVarChar, null, ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft);
            AddColumn(Resources.Localization.coProductType, "txtProductType", SqlDbType.NVarChar, null, ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft);
            if (GridMode == SoftwareGridModes.extended)
            {
                AddColumn(Resources.Localization.coErrMsg, "sErrorMsg", SqlDbType.NVarChar, "~/Views/Shared/Grid/Cells/FabricIconStringCell.cshtml", ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft);
                AddColumn(Resources.Localization.coSwProfileStatus, "sProfileStatus", SqlDbType.NVarChar, null, ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft);
                AddColumn(Resources.Localization.coLicStatus, "sLicenseStatus", SqlDbType.NVarChar, null, ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft);
            }
            AddColumn(Resources.Localization.coOs, "bolOS", SqlDbType.Bit, null, ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft);
            if (GridMode == SoftwareGridModes.extended)
            {
                AddDataColumn("sErrorMsg");
                AddDataColumn("bError");
            }
            AddDataColumn("bolValid");
            AddDataColumn("lintProductCategoryId");
        }
        public override string DefaultSortExpression()
        {
            // Every mode other than basic sorts errors first by sErrorMsg descending. That alias
            // is produced only by the extended query.
            if (GridMode != SoftwareGridModes.basic)
                return "sErrorMsg DESC";
            else return "RecordKind";
        }
        /// <summary>
        /// Supplies the extra values for the two cells that use custom templates. For sErrorMsg it
        /// builds a list of three-string tuples: icon name, CSS class and the error text. For
        /// RecordKind it returns the text and an icon URL. Every other column falls through to the
        /// base implementation.
        /// </summary>
        public override Dictionary<string, object> CustomViewParameters(string dbColumn, IDictionary<string, object> rowData)
        {
            if (dbColumn == "sErrorMsg")
            {
                var result = new Dictionary<string, object>();
                var icons = new List<Tuple<string, string, string>>();
                // The extended query yields bError as the integer 1 or 0, so comparing its string
                // form with "1" picks out the rows that have an error.
                if (rowData["bError"].ToString() == "1")
                {
                    icons.Add(new Tuple<string, string, string>("important_20_filled", "fabric-icon__red", rowData["sErrorMsg"].ToString()));
                }
                else
                {
                    // On rows without an error, a single all-null tuple is added instead of
                    // leaving the list empty, so the cell template always receives exactly one
                    // entry.
                    icons.Add(new Tuple<string, string, string>(null, null, null));
                }
                result.Add("showText", true);
                result.Add("icons", icons);
                return result;
            }
            else if (dbColumn == "RecordKind")
            {
                var result = new Dictionary<string, object>();
                result.Add("productString", rowData["RecordKind"].ToString());
                // The icon file name is the integer value of the chosen ProductIcons member. For
                // example, category 2 gives bfRegProduct, so the path becomes
                // "~/img/NodeSoftwareList/4.png". lintProductCategoryId must be a boxed int or
                // null for the int? cast, and bolValid must be a boxed bool.
                result.Add("productIcon", UrlHelper.Content("~/img/NodeSoftwareList/" + ((int)GetProductIcon((int?)rowData["lintProductCategoryId"], (bool)rowData["bolValid"])) + ".png"));
                return result;
            }
            return base.CustomViewParameters(dbColumn, rowData);
        }

        /// <summary>
        /// Category ids as the rows carry them in lintProductCategoryId. Only 2, 3, 4 and 6 change
        /// the icon; 1 is also the value both queries test to set bolOS.
        /// </summary>
        public enum ProductCategory
        {
            pcOS = 1,
            pcReg = 2,
            pcLicNotInst = 3,
            pcProfReq = 4,
            pcCALLic = 6,
        }

        /// <summary>
        /// Maps a category and a validity flag to an icon. Category 2 always gives bfRegProduct.
        /// Categories 3 and 6 give bfCALLic, or bfLicNotInstInvalid when invalid. Category 4 gives
        /// bfProfRequired, or bfProfReqInvalid when invalid. A null category, 1, or any unlisted
        /// value falls out of the switch to bfInst, or bfInstInvalid when invalid. So category 6
        /// with isValid false gives 7, and a null category with isValid true gives 11. btNoIcon,
        /// bfProduct, bfProductOS, bfProductInvalid and bfLicNotInst are never returned here.
        /// </summary>
        private ProductIcons GetProductIcon(int? productCategoryId, bool isValid)
        {
            if (productCategoryId != null)
            {
                // Casting an int to an enum does not check that the value is defined, so unknown
                // ids reach no case and fall through to the installed icons below.
                switch ((ProductCategory)productCategoryId)
                {
                    case ProductCategory.pcReg:
                        {
                            return ProductIcons.bfRegProduct;
                        }
                    case ProductCategory.pcLicNotInst:
                    case ProductCategory.pcCALLic:
                        {
                            if (!isValid)
                            {
                                return ProductIcons.bfLicNotInstInvalid;
                            }
                            return ProductIcons.bfCALLic;
                        }
                    case ProductCategory.pcProfReq:
                        {
                            if (!isValid)
                            {
                                return ProductIcons.bfProfReqInvalid;
                            }
                            return ProductIcons.bfProfRequired;
                        }
                }
            }
            if (!isValid)
            {
                return ProductIcons.bfInstInvalid;
            }
            return ProductIcons.bfInst;
        }

        /// <summary>
        /// Static so it can run inside the base-constructor call, before the instance exists. It
        /// returns the profile key for the mode, with a backslash-separated prefix, or an empty
        /// string for any other value.
        /// </summary>
        private static string GetGridProfileByMode(SoftwareGridModes gridMode)
        {
            switch (gridMode)
            {
                case SoftwareGridModes.basic:
                    return "Console\\CSwInstView.State.Basic";
                case SoftwareGridModes.extended:
                    return "Console\\CSwInstView.State.Ext";
                default:
                    return "";
            }
        }

        /// <summary>
        /// Static helper for GetInitialProfileValue that returns the localized display name of the
        /// mode.
        /// </summary>
        private static string GetGridDefaultStateByMode(SoftwareGridModes gridMode)
        {
            switch (gridMode)
            {
                case SoftwareGridModes.basic:
                    return Resources.Localization.NodeSoftwareModel_SoftwareGridModes_Basic;
                case SoftwareGridModes.extended:
                    return Resources.Localization.NodeSoftwareModel_SoftwareGridModes_Extended;
                default:
                    return "";
            }
        }

        /// <summary>
        /// GridMode.ToString() yields the member name, such as "basic", which Enum.Parse in the
        /// dictionary constructor turns back into the same mode.
        /// </summary>
        public override void OnInitialSelect(SelectCallbackResponse response)
        {
            response.AdditionalParameters["nodeId"] = NodeId.ToString();
            response.AdditionalParameters["gridMode"] = GridMode.ToString();
        }

        /// <summary>
        /// With no callback model, the response is created from the grid alone; otherwise the
        /// model's request is passed along as well.
        /// </summary>
        public override SelectCallbackResponse GetSelectCallbackResponse(CallbackModel model)
        {
            if (model == null)
            {
                return new NodeSoftwareGridSelectResponse(this);
            }

            return new NodeSoftwareGridSelectResponse(model, this);
        }

        public class NodeSoftwareGridSelectResponse : SelectCallbackResponse
        {
            public NodeSoftwareGridSelectResponse(NodeSoftwareGrid grid) : base(grid)
            {
            }

            public NodeSoftwareGridSelectResponse(CallbackModel model, NodeSoftwareGrid grid) : base(model, grid)
            {
            }

            protected override void FormatQuery()
            {
                _query = GetQueryByMode(((NodeSoftwareGrid)_grid).GridMode);
                _whereParameters.Add("nodeId", ((NodeSoftwareGrid)_grid).NodeId, DbType.Int32);
            }

            private string GetQueryByMode(SoftwareGridModes gridMode)
            {
                switch (gridMode)
                {
                    case (SoftwareGridModes.basic):
                        // One row per product in vSwInst_ProductComputer for the node. Every row
                        // gets the SwItemKind text with id 1 as RecordKind, and bolOS is true only
                        // for category 1. The query has no bError or sErrorMsg, matching the basic
                        // column set.
                        return @"
SELECT 	
	P.txtProductName,
	VPT.txtProductType,
	(SELECT Kind FROM SwItemKind WHERE id=1) RecordKind,
	P.bolValid,
	P.lintProductCategoryId,
    case when P.lintProductCategoryId = 1 then cast(1 as bit)
		else cast(0 as bit)
	    end bolOS
FROM vSwInst_ProductComputer AS I
	JOIN vProduct AS P ON P.intProductId=I.lintProductId
	JOIN vProductType AS VPT ON VPT.intProductTypeId=P.lintProductTypeId
WHERE I.lintComputerNodeId = @nodeId";
                    case (SoftwareGridModes.extended):
                        // The derived table aux is a UNION ALL of four branches whose nine columns
                        // line up by position, so any new branch must keep that order. The first
                        // branch takes the node's installations, joined to licence coverage,
                        // trial, transfer and profile presence. The second takes valid non-kind-2
                        // licence items that have no open installation, found through HAVING
                        // count(...)=0. The third takes valid kind-2 licences whose user has no
                        // computer with the product installed. The fourth takes profile products
                        // with presence 2 that are not installed on nodes where bSwAllAllowed is
                        // 0. The rows are then limited to active computer-class nodes and to
                        // @nodeId. bError and sErrorMsg are derived from the status ids, and
                        // sErrorMsg joins dictionary texts with tString 49, in which "$1" is
                        // replaced by the product state name. The inner join on tProperty needs a
                        // NonClasProdStateWarn row, or no rows come back.
                        return @"
select 
	case 
		when aux.LicStatusId in (3,4) then 1
		when isnull(aux.ProfStatusId,3) in (3,4) and isnull(aux.lintProductCategoryId,0)!=3 then 1
		when prop.bPropertyValue=1 and ip.ProductStateId in (1,5,6) then 1
		when prop.bPropertyValue is null and ip.ProductStateId in (5,6) then 1
		else 0
	end bError,
	case 
		when ih.lintProductId IS NOT NULL AND ih.lintProductId=lh.intLicHistId then (SELECT Kind FROM SwItemKind WHERE id=1)
		when ISNULL(ProfStatusId, 0) = 4 then (SELECT Kind FROM SwItemKind WHERE id=4)
		when lh.lintProductId != ip.intProductId  then (SELECT Kind FROM SwItemKind WHERE id=1)
		when ih.lintProductId != ip.intProductId  then (SELECT Kind FROM SwItemKind WHERE id=3)
		when aux.InstHistId IS NULL then (SELECT Kind FROM SwItemKind WHERE id=3)
		else (SELECT Kind FROM SwItemKind WHERE id=1)
	end RecordKind,
	ip.FullName txtProductName,
	pt.txtText txtProductType,
	ls.txtText sLicenseStatus,
	case when aux.ProfStatusId=4 then (select txtText from tblDict where liSwPresenceId=4) else pres.sSwPresence end sProfileStatus,
	(select isnull(d1.txtText+' ','')+isnull(d2.txtText+' ','')+ 
		case when prop.bPropertyValue=1 and ip.ProductStateId in (1,5,6) then replace(ts.mString,'$1',(select ProductState from ProductState where id = ip.ProductStateId))
			else case when ip.ProductStateId in (5,6) then replace(ts.mString,'$1',(select ProductState from ProductState where id = ip.ProductStateId)) 
			else '' end end
	from (select
			case 
				when aux.LicStatusId=3 then 1 
				when aux.LicStatusId=4 then 2
				else null 
			end iLicMsgId,
			case
				when aux.ProfStatusId=4 then 3 
				when aux.ProfStatusId is null and isnull(aux.lintProductCategoryId,0) != 3 then 2 
				when aux.ProfStatusId=3 then 1
			end iProfMsgId
			) t
		left join tblDict d1 ON t.iLicMsgId=d1.iLicErrMsgId
		left join tblDict d2 ON t.iProfMsgId=d2.iSwProfErrMsgId
		left join tString ts ON ts.iStringId = 49
	) sErrorMsg,
	ip.bolValid,
	aux.lintProductCategoryId,
	case 
		when ip.lintProductCategoryId = 1 then cast(1 as bit)
		else cast(0 as bit)
	end bolOS
from (
		--instalace a vykryti licenci na PC nebo USR
		select 
			ih.lintProductId InstProductId, 
			lpc.LicProductId,
			n.intNodeId ComputerId,
			case 
				when lpc.ProductId is not null then 2
				when it.lintProductId is not null then 5
				when lt.lintProductId is not null then 6
				when ip.lintProductTypeId in (1,3,4) then 3
				else 1
			end LicStatusId,
			case 
				when n.bSwAllAllowed=1 then 1
				else pn.liSwPresenceId
			end ProfStatusId,
			ih.intInstHistId InstHistId,
			lpc.intLicHistItemId,
			ip.lintProductCategoryId,
			cast(case 
				when lt.NodeId is not null then lt.txtDesc
				when it.lintComputerNodeId is not null then it.txtDesc
				else lpc.txtMemo
			end as nvarchar(255)) LicNote
		from tblNode n
			join vSwInst_ProductComputer ih on ih.lintComputerNodeId=n.intNodeId
			join tblProduct ip on ip.intProductId=ih.lintProductId
			left join (
				-- USR
				select 
					l.ProductId,
					l.LicProductId, 
					l.ComputerId, 
					lhi.intLicHistItemId,
					lhi.txtMemo
				from vSwLic_UserComputer l
					join tblLicHistItem lhi on lhi.NodeId=l.UserId and lhi.lintLicHistId=l.LicHistId
				union all
				--PC
				select
					lpc.ProductId,
					lh.lintProductId,
					lhi.NodeId, 
					lhi.intLicHistItemId,
					lhi.txtMemo
				from tblLicHist lh
					join tblLicHistItem lhi on lhi.lintLicHistId=lh.intLicHistId
					join LicProductCoverage lpc on lpc.LicHistId=lh.intLicHistId                    
                    left join tblInstHist pih on pih.lintProductId=lpc.ProductPackId and pih.lintComputerNodeId=lhi.NodeId and pih.Uninstalled is null    --instalace baliku
				where lh.IsValid=1
					and lh.LicKindId!=2
				    and (lpc.ProductPackId is null or lh.CoverPackPartsWithoutPackageInstalled=1 or pih.intInstHistId is not null)
			) lpc on lpc.ComputerId=ih.lintComputerNodeId and lpc.ProductId=ih.lintProductId
			left join vInstTrial it on it.lintProductId=ih.lintProductId and it.lintComputerNodeId=ih.lintComputerNodeId
			left join vLicTrans lt on lt.NodeId=ih.lintComputerNodeId and lt.lintProductId=ih.lintProductId
			left join vSwProfileProduct_Node pn on pn.liNodeId=ih.lintComputerNodeId and pn.liProductId=ih.lintProductId

		union all

		--zbytecne pridelene licence na PC
		select
			lh.lintProductId,
			lh.lintProductId,
			lhi.NodeId,
			case when lh.LicTypeId in (4,5) then 2 else 4 end LicStatusId,
			null,
			null,
			lhi.intLicHistItemId,
			3 lintProductCategoryId,
			cast(lh.txtMemo as nvarchar(255))
		from tblLicHist lh            
			join tblLicHistItem lhi on lhi.lintLicHistId=lh.intLicHistId and lhi.NodeId is not null
			join LicProductCoverage lpc on lpc.LicHistId=lh.intLicHistId            
            left join tblInstHist pih on pih.lintProductId=lpc.ProductPackId and pih.lintComputerNodeId=lhi.NodeId and pih.Uninstalled is null    --instalace baliku
			left join tblInstHist ih on ih.lintProductId=lpc.ProductId and ih.lintComputerNodeId=lhi.NodeId and ih.Uninstalled is null
                and (lpc.ProductPackId is null or lh.CoverPackPartsWithoutPackageInstalled=1 or pih.intInstHistId is not null)
		where lh.IsValid=1
			and lh.LicKindId!=2
            and lh.NoProductInstallation=0
		group by lhi.NodeId, lh.intLicHistId,lh.lintProductId,lhi.intLicHistItemId,lh.LicTypeId,lh.txtMemo
		having count(ih.intInstHistId)=0

		union all

		--zbytecne na USR
		select 
			lh.lintProductId, 
			lh.lintProductId, 
			luc.ComputerId,
			4 LicStatusId,
			null,
			null,
			lhi.intLicHistItemId,
			3,
			cast(lhi.txtMemo as nvarchar(255))
		from tblLicHist lh 
			join tblLicHistItem lhi on lhi.lintLicHistId=lh.intLicHistId
			left join (
				select luc.LicHistId, luc.UserId 
				from vSwLic_UserComputer luc
					left join (
						select luc.LicHistId, luc.UserId 
						from vSwLic_UserComputer luc
							join vSwInst_ProductComputer ipc on ipc.lintComputerNodeId=luc.ComputerId and ipc.lintProductId=luc.ProductId
						group by luc.LicHistId, luc.UserId
					) usl on usl.LicHistId=luc.LicHistId and usl.UserId=luc.UserId
				where usl.LicHistId is null
				group by luc.LicHistId, luc.UserId
			) wlic on wlic.UserId=lhi.NodeId and wlic.LicHistId=lh.intLicHistId
			left join vSwLic_UserComputer luc on luc.UserId=lhi.NodeId and luc.ProductId=lh.lintProductId
		where lh.IsValid = 1
			and lh.LicKindId=2
			and lh.LicTypeId!=5
            and lh.NoProductInstallation=0
			and wlic.LicHistId is not null
			
		union all
		
		-- povinny v profilu, chybi
		select 
			pn.liProductId,
			null,
			n.intNodeId,
			null,
			4,
			null,
			null,
			4,
			null
		from tblNode n 
			join vSwProfileProduct_Node pn on pn.liNodeId=n.intNodeId
			left join tblInstHist ih on ih.lintComputerNodeId=n.intNodeId and ih.lintProductId=pn.liProductId and ih.Uninstalled is null
		where n.bSwAllAllowed=0
			and ih.lintProductId is null
			and pn.liSwPresenceId=2
	) aux
	join (select intNodeId from vNodeClass where lintClassId IN (SELECT intClassId FROM tblClass WHERE bComputer = 1) and IsActive = 1) pc on pc.intNodeId=aux.ComputerId
	join tProperty prop on prop.sProperty='NonClasProdStateWarn'
	left join tblInstHist ih on ih.intInstHistId=aux.InstHistId
	left join tblProduct ip on ip.intProductId=aux.InstProductId
	left join tblDict pt on pt.lintProductTypeId=ip.lintProductTypeId
	left join tblDict ls on ls.iLicenseStatusId=aux.LicStatusId
	left join tblLicHistItem lhi on lhi.intLicHistItemId=aux.intLicHistItemId
	left join tblLicHist lh on lh.intLicHistId=lhi.lintLicHistId
	left join tSwPresence pres on pres.iSwPresenceId=isnull(aux.ProfStatusId,3) and isnull(aux.lintProductCategoryId,0)!=3
where aux.ComputerId=@nodeId";
                    // An undefined mode gets an empty query text.
                    default:
                        return "";
                }
            }
        }

        /// <summary>
        /// The member names travel as strings in the "gridMode" parameter, so renaming a member
        /// breaks parsing of values that have already been sent out.
        /// </summary>
        public enum SoftwareGridModes
        {
            basic = 1,
            extended = 2
        }

        /// <summary>
        /// The numeric values double as icon file names under ~/img/NodeSoftwareList, so changing a
        /// number changes the image that is loaded.
        /// </summary>
        public enum ProductIcons
        {
            btNoIcon=0,
            bfProduct = 1, //pro produkty pouze instalovane
            bfProductOS = 2, //pro systemove produkty pouze instalovane
            bfProductInvalid = 3, //pro neplatne produkty pouze instalovane
            bfRegProduct = 4, //pro produkty unregistered
            bfLicNotInst = 5, //pro licencovane produkty, ktere nejsou instalovane
            bfProfRequired = 6, //pro produkty povinne v profilu, ktere nejsou instalovane
            bfLicNotInstInvalid = 7, //pro neplatne licencovane produkty, ktere nejsou instalovane
            bfProfReqInvalid = 8, //pro neplatne povinne produkty v profilu, ktere nejsou instalovane
            bfCALLic = 10, //pro CAL licence, ktere nejsou instalovane
            bfInst = 11, /*pro nainstalovane produkty, tj. oznaceni prvku bfProduct se nazvem 'Product_Icon_01.Selected'*/
            bfInstInvalid = 12,   /*pro neplatne nainstalovane produkty, tj. oznaceni prvku bfProductInvalid se nazvem 'Product_Icon_01.Selected'*/
        }
    }
}
