/*
 * Lists the software tied to one asset object in a grid: products installed, licensed, required or
 * forbidden on active nodes whose parent is that object, plus unrecognized registry entries for
 * some roles. Each constructor declares the columns and then loads the saved grid state. A nested
 * select response builds the SQL, binds @objectId from the grid's ObjectId and, for some users,
 * brackets the batch with a temp table of node ids the person may read. CustomViewParameters turns
 * row values into icon and link settings for the cell views named in DeclareColumns, reading the
 * hidden ProductId and InstCnt data columns.
 */
using Mimerex.API.AM;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Models.Database;
using Mimerex.WebApp.Models.Grid;
using Mimerex.WebApp.Models.Grid.Callbacks;
using Mimerex.WebApp.Resources;
using System;
using System.Collections.Generic;
using System.Data;

namespace Mimerex.WebApp.Models.AM.Object
{
	public class ObjectSoftwareOverviewGrid : WebGrid
	{
		/// <summary>
		/// Holds the same text that each constructor passes to the base class as a literal, so
		/// changing one without the others makes them differ.
		/// </summary>
		public const string PROFILE_NAME = "Console\\CInstSumView.State";

		/// <summary>
		/// Builds the SQL for one select callback, taking ObjectId from the grid it was created
		/// with.
		/// </summary>
		public class ObjectSoftwareOverviewSelectResponse : SelectCallbackResponse
		{
			public ObjectSoftwareOverviewSelectResponse(ObjectSoftwareOverviewGrid grid)
				: base(grid)
			{
			}

			public ObjectSoftwareOverviewSelectResponse(CallbackModel model, ObjectSoftwareOverviewGrid grid)
				: base(model, grid)
			{
			}

			/// <summary>
			/// Prepends a batch that fills #t with the node ids from vPersonNodeRight_Read for the
			/// current person, and appends a drop so the table is gone when the batch ends. This
			/// runs when the person is not an AM admin or when object rights are enabled.
			/// </summary>
			private void WrapQueryWithTempTable()
			{
				if (!PersonPrincipal.CurrentPerson.IsAMAdmin() || ObjectRight.Enabled())
				{
					// The person id is written into the SQL text itself, while the object id goes
					// in as the @objectId parameter.
					_query = $"\r\n                create table #t (id int primary key) \r\n                insert into #t \r\n                    select liNodeId \r\n                    from vPersonNodeRight_Read \r\n                    where liPersonId={PersonPrincipal.CurrentPersonId}" + _query + " drop table #t";
				}
			}

			protected override void WrapQuery()
			{
				// The base wrapping runs first, so the temp-table creation ends up in front of
				// everything the base added and the drop ends up after it.
				base.WrapQuery();
				WrapQueryWithTempTable();
			}

			protected override void WrapQueryForPossibleValues()
			{
				// Gives the possible-values query the same temp-table prefix and drop as the main
				// query.
				base.WrapQueryForPossibleValues();
				WrapQueryWithTempTable();
			}

			protected override void FormatQuery()
			{
				// The union parts are installations, whose Err is 1 when the product type is not 2
				// and no coverage, trial or transaction row matches; unrecognized registry names
				// with a null product id; device licenses without an installation; per-user
				// licenses without one; and software profile rows with Err 1. The registry part is
				// added only for asset administrators or detection managers, and its text carries
				// its own trailing union all so the query stays valid without it. tProperty is an
				// inner join, so with no NonClasProdStateWarn row the result is empty.
				_query = $"\r\n    select\r\n\ttt.ProdId ProductId,\r\n\tisnull(tt.Product,p.FullName) txtProductName,\r\n\tl.txtLang,\r\n\tc.txtName txtCompanyName,\r\n\tpt.txtProductType,\r\n\ttt.InstCnt,\r\n\tcase \r\n\t\twhen tt.Err=1 then '{(global::Mimerex.WebApp.Resources.Localization.Warning)}'\r\n        when prop.bPropertyValue=1 and p.ProductStateId in (1) then '{(global::Mimerex.WebApp.Resources.Localization.ProductStatusIsUnclassified)}'\r\n\t\twhen p.ProductStateId = 5 then '{(global::Mimerex.WebApp.Resources.Localization.ProductWasRetired)}'\r\n\t\twhen p.ProductStateId = 6 then '{(global::Mimerex.WebApp.Resources.Localization.UserOfProductWasRejected)}'\r\n\t\telse ''\r\n\tend sErrorMsg,\r\n\tcase \r\n\t\twhen p.lintProductCategoryId = 1 then cast(1 as bit)\r\n\t\telse cast(0 as bit)\r\n\tend bolOS,\r\n\tp.bolValid,\r\n\tst.Name as SamType,\r\n\tps.ProductState as ProductState,\r\n\tp.SupportedVersion as SupportedVersion,\r\n\tp.ProductRejectedFrom as ProductRejectedFrom,\r\n\tprsn.sPerson as ProductModifiedPerson,\r\n\tp.ProductStateModifiedDate as ProductStateModifiedDate,\r\n\trk.Kind RecordKind,\r\n    case when lic.ProductId is not null then 1 else 0 end IsCoveredByObjectLicense,\r\n\tlic.LicTypeId,\r\n\tlic.LicKindId,\r\n\tlic.intLicHistItemId,\r\n    @objectId as ObjectId,\r\n    case when rk.id=2 then 1 else 0 end IsUnrecognizedSw\r\n\t{SelectCustomColumns()}\r\nfrom (\r\n\t\tselect\r\n\t\t\tt.ProdId,\r\n\t\t\tmin(t.IconId) IconId,\r\n\t\t\tt.Product,\r\n\t\t\tmax(Err) Err,\r\n\t\t\tsum(cnt) InstCnt\r\n\t\tfrom (\r\n\t\t\t\t--lic vs inst\r\n\t\t\t\tselect\r\n\t\t\t\t\tipc.lintProductId ProdId,\r\n\t\t\t\t\tipc.lintComputerNodeId NodeId,\r\n\t\t\t\t\tisnull(p.lintProductCategoryId,0) IconId,\r\n\t\t\t\t\tnull Product,\r\n\t\t\t\t\t1 cnt,\r\n\t\t\t\t\tcase when p.lintProductTypeId!=2 and isnull(coalesce(lpc.ProductId,it.lintProductId,lt.lintProductId),0)=0 then 1 else 0 end Err\r\n\t\t\t\tfrom tblInstHist ipc\r\n\t\t\t\t\tjoin tblProduct p on p.intProductId=ipc.lintProductId\r\n\t\t\t\t\tjoin tblNode n on n.intNodeId=ipc.lintComputerNodeId\r\n\t\t\t\t\tjoin tblClass cl on cl.intClassId=n.lintClassId and cl.bComputer=1\r\n\t\t\t\t\tleft join vInstTrial it on it.lintComputerNodeId=ipc.lintComputerNodeId and it.lintProductId=ipc.lintProductId\r\n\t\t\t\t\tleft join vLicTrans lt on lt.NodeId=ipc.lintComputerNodeId and lt.lintProductId=ipc.lintProductId\r\n\t\t\t\t\tleft join (\r\n\t\t\t\t\t\tselect\r\n\t\t\t\t\t\t\tlcpp.ComputerId,\r\n\t\t\t\t\t\t\tlcpp.ProductId\r\n\t\t\t\t\t\tfrom vLicProductCoveredOnComputer lcpp\r\n\t\t\t\t\t\tgroup by lcpp.ComputerId,lcpp.ProductId\r\n\t\t\t\t\t) lpc on lpc.ComputerId=ipc.lintComputerNodeId and lpc.ProductId=ipc.lintProductId\r\n\t\t\t\twhere ipc.Uninstalled is null\r\n\t\t\t\t\t\t\t\t\r\n\t\t\t\tunion all\r\n\t\t\t\t\r\n\t\t\t\t{((PersonPrincipal.CurrentPerson.HaveGlobalRoles(tPerson.GlobalRoles.AssetAdministrators | tPerson.GlobalRoles.HwAndSwDetectionsManagers)) ? ("\r\n                --unrecognized registry\r\n\t\t\t\tselect\r\n\t\t\t\t\tnull ProdId,\r\n\t\t\t\t\tlsd.lintComputerNodeId,\r\n\t\t\t\t\t2 IconId,\r\n\t\t\t\t\tru.FullName Product,\r\n\t\t\t\t\t1 RegCnt,\r\n\t\t\t\t\t0 Err\r\n\t\t\t\tfrom vLastEvaluatedSwDetect lsd\r\n\t\t\t\t\tjoin DetRegUninstall dru on dru.DetectId=lsd.intDetectId\r\n\t\t\t\t\tjoin tblRegUninstall ru on ru.intRegUninstallId=dru.RegUninstallId\r\n\t\t\t\twhere ru.lintRegImageId is null\r\n\t\t\t\t\tand ru.FullName!=''\t\t\t\t\r\n\t\t\t\t\r\n\t\t\t\tunion all\r\n                ") : string.Empty)}\r\n\r\n\t\t\t\t--assigned licenses per device without installation\r\n\t\t\t\tselect\r\n\t\t\t\t\tlh.lintProductId ProdId,\r\n\t\t\t\t\tlhi.NodeId,\r\n\t\t\t\t\t3 IconId,\r\n\t\t\t\t\tnull Product,\r\n\t\t\t\t\t0 cnt,\r\n\t\t\t\t\tcase\r\n\t\t\t\t\t\twhen lh.LicTypeId=4 then 0  --OEM\r\n\t\t\t\t\t\twhen lh.NoProductInstallation=1 then 0\r\n\t\t\t\t\t\telse 1\r\n\t\t\t\t\tend Err\r\n\t\t\t\tfrom tblLicHist lh\r\n\t\t\t\t\tjoin tblLicHistItem lhi on lhi.lintLicHistId=lh.intLicHistId and lhi.NodeId is not null\r\n\t\t\t\t\tjoin LicProductCoverage lpc on lpc.LicHistId=lh.intLicHistId\r\n\t\t\t\t\tleft join tblInstHist pih on pih.lintProductId=lpc.ProductPackId and pih.lintComputerNodeId=lhi.NodeId and pih.Uninstalled is null    --instalace baliku\r\n\t\t\t\t\tleft join tblInstHist ih on ih.lintProductId=lpc.ProductId and ih.lintComputerNodeId=lhi.NodeId and ih.Uninstalled is null\r\n\t\t\t\t\t\tand (lpc.ProductPackId is null or lh.CoverPackPartsWithoutPackageInstalled=1 or pih.intInstHistId is not null)\r\n\t\t\t\twhere lh.IsValid=1\r\n\t\t\t\t\tand lh.LicKindId!=2\r\n\t\t\t\tgroup by lhi.NodeId,lh.intLicHistId,lh.lintProductId,lh.LicTypeId,lh.NoProductInstallation\r\n\t\t\t\thaving count(ih.intInstHistId)=0\r\n\r\n\t\t\t\tunion all\r\n\r\n\t\t\t\t--assigned licenses per user without any coverage\r\n\t\t\t\tselect \r\n\t\t\t\t\tlh.lintProductId,\r\n\t\t\t\t\tpcc.UserId,\r\n\t\t\t\t\t3 IconId,\r\n\t\t\t\t\tnull Product,\r\n\t\t\t\t\t0 cnt,\r\n\t\t\t\t\tcase\r\n\t\t\t\t\t\twhen lh.NoProductInstallation=1 then 0\r\n\t\t\t\t\t\telse 1\r\n\t\t\t\t\tend Err\r\n\t\t\t\tfrom vLicProductCoveredOnComputer pcc\r\n\t\t\t\t\tjoin tblLicHist lh on lh.intLicHistId=pcc.LicHistId and lh.LicKindId=2\r\n\t\t\t\t\tleft join tblInstHist ih on ih.lintProductId=pcc.ProductId and ih.lintComputerNodeId=pcc.ComputerId and ih.Uninstalled is null\r\n\t\t\t\tgroup by lh.lintProductId,pcc.UserId,lh.LicTypeId, lh.NoProductInstallation\r\n\t\t\t\thaving count(ih.intInstHistId)=0\t\r\n\t\t\t\t\t\r\n\t\t\t\tunion all\t\t\t\t\t\t\t\t\t\r\n\t\t\t\t\r\n\t\t\t\t--sw profily\r\n\t\t\t\tselect \r\n\t\t\t\t\tswp.liProductId ProdId,\r\n\t\t\t\t\tswp.intNodeId,\r\n\t\t\t\t\t4 IconId,\r\n\t\t\t\t\tnull Product,\r\n\t\t\t\t\t0 cnt,\r\n\t\t\t\t\t1 Err\r\n\t\t\t\tfrom (\r\n\t\t\t\t\t\t/* povinny */\r\n\t\t\t\t\t\tselect \r\n\t\t\t\t\t\t\tpr.liProductId,\r\n\t\t\t\t\t\t\tn.intNodeId\r\n\t\t\t\t\t\tfrom tblNode n \r\n\t\t\t\t\t\t\tjoin vSwProfileProduct_Node pr on pr.liNodeId=n.intNodeId\r\n\t\t\t\t\t\t\tleft join tblInstHist ih on ih.lintComputerNodeId=n.intNodeId and ih.lintProductId=pr.liProductId and ih.Uninstalled is null\r\n\t\t\t\t\t\twhere pr.liSwPresenceId=2\t-- povinny\t\t\t\t\t\t\t\r\n\t\t\t\t\t\t\tand ih.lintProductId is null\r\n\t\t\t\t\t\t\t\r\n\t\t\t\t\t\tunion all\r\n\t\t\t\t\t\t\r\n\t\t\t\t\t\t/* nainstalovany zakazany */\r\n\t\t\t\t\t\tselect \r\n\t\t\t\t\t\t\tpr.liProductId,\r\n\t\t\t\t\t\t\tn.intNodeId\r\n\t\t\t\t\t\tfrom tblNode n \r\n\t\t\t\t\t\t\tjoin vSwProfileProduct_Node pr on pr.liNodeId=n.intNodeId\r\n\t\t\t\t\t\t\tleft join tblInstHist ih on ih.lintComputerNodeId=n.intNodeId and ih.lintProductId=pr.liProductId and ih.Uninstalled is null\r\n\t\t\t\t\t\twhere pr.liSwPresenceId=3\t-- zakazany\t\t\t\t\t\t\r\n\t\t\t\t\t\t\tand ih.lintProductId is not null\r\n\r\n\t\t\t\t\t\tunion all\r\n\r\n\t\t\t\t\t\t/* profil na pc zapnut, instalace ktere nejsou v profilu - zakazany */\r\n\t\t\t\t\t\tselect\r\n\t\t\t\t\t\t\tipc.lintProductId,\r\n\t\t\t\t\t\t\tn.intNodeId\r\n\t\t\t\t\t\tfrom vSwInst_ProductComputer ipc \r\n\t\t\t\t\t\t\tjoin tblNode n on n.intNodeId=ipc.lintComputerNodeId\r\n\t\t\t\t\t\t\tleft join vSwProfileProduct_Node pr on pr.liNodeId=n.intNodeId and ipc.lintProductId=pr.liProductId\r\n\t\t\t\t\t\twhere n.bSwAllAllowed=0 and n.liSwProfileId is not null\r\n\t\t\t\t\t\t\tand pr.liProductId is null\r\n\t\t\t\t\t) swp\r\n\t\t\t) t\r\n\t\t\tjoin tblNode n on n.intNodeId=t.NodeId and n.IsActive = 1\r\n\t\t\tjoin tblNodeParent np on np.lintNodeId=t.NodeId and np.lintParentNodeId=@objectId\r\n\t\t\t\r\n            {((!PersonPrincipal.CurrentPerson.IsAMAdmin() && ObjectRight.Enabled()) ? " join #t r on r.id=t.NodeId " : "")}\r\n\t\t\t\r\n\t\tgroup by t.ProdId,t.Product\r\n\t) tt\r\n\tjoin SwItemKind rk on rk.id = case \r\n\t\twhen tt.IconId < 2 then 1\r\n\t\twhen tt.IconId = 2 then 2\r\n\t\twhen tt.IconId = 3 then 3\r\n\t\twhen tt.IconId = 4 then 4\r\n\t\telse 3 \r\n\tend\r\n\tjoin tProperty prop on prop.sProperty='NonClasProdStateWarn'\t--joinovat az nad konecnou sumou, jinak zpomaluje\r\n\tleft join tblProduct p on p.intProductId=tt.ProdId\r\n\tleft join ProductCust {"CPC"} on {"CPC"}.ProductId = p.intProductId\r\n\tleft join vProductType pt on pt.intProductTypeId=p.lintProductTypeId\r\n\tleft join tblCompany c on c.intCompanyId=p.lintProducerCompanyId\r\n\tleft join vLang l on l.intNameLangId=p.lintLangId\r\n\tleft join SamType st on st.id=p.SamTypeId\r\n\tleft join ProductState ps on ps.id=p.ProductStateId\r\n\tleft join tPerson prsn on prsn.iPersonId=p.ProductStateModifiedPersonId\r\n    left join (\r\n        select\r\n            lpc.ProductId, \r\n            lh.LicTypeId, \r\n            lh.LicKindId,\r\n            lhi.intLicHistItemId\r\n        from tblLicHistItem lhi\r\n        join tblLicHist lh on lh.intLicHistId=lhi.lintLicHistId and lh.IsValid=1\r\n        join LicProductCoverage lpc on lpc.LicHistId=lh.intLicHistId\r\n        where lhi.NodeId=@objectId\r\n    ) lic on lic.ProductId=tt.ProdId\r\n                ";
				// Binds @objectId, which the query uses three times: in the parent filter, as an
				// output column and in the lic subquery.
				_whereParameters.Add("objectId", ((ObjectSoftwareOverviewGrid)_grid).ObjectId, DbType.Int32, null, null, null, null);
			}
		}

		/// <summary>
		/// The names are the SQL column aliases and the rowData keys that CustomViewParameters
		/// compares against with ToString. Renaming one without the query breaks that lookup. The
		/// Empty entries are not passed to DeclareColumns.
		/// </summary>
		public enum ColumnIds
		{
			sErrorMsg,
			txtProductName,
			txtLang,
			txtCompanyName,
			txtProductType,
			InstCnt,
			SamType,
			Empty,
			Empty2,
			ProductState,
			SupportedVersion,
			ProductModifiedPerson,
			ProductStateModifiedDate,
			ProductRejectedFrom,
			Empty3,
			RecordKind,
			bolOS,
			Empty4,
			cCheckBoxSelect
		}

		public int ObjectId
		{
			get;
			set;
		}

		/// <summary>
		/// Leaves ObjectId at 0. Columns must be declared before LoadState runs.
		/// </summary>
		public ObjectSoftwareOverviewGrid()
			: base("Console\\CInstSumView.State")
		{
			AllowHighlight = true;
			AllowClickToUrl = true;
			ProfileType = GridProfileType.AM;
			DeclareColumns();
			LoadState();
		}

		public ObjectSoftwareOverviewGrid(int objectId)
			: base("Console\\CInstSumView.State")
		{
			AllowHighlight = true;
			AllowClickToUrl = true;
			ObjectId = objectId;
			ProfileType = GridProfileType.AM;
			DeclareColumns();
			LoadState();
		}

		/// <summary>
		/// Unlike the other constructors, this one does not set AllowClickToUrl. A missing
		/// "ObjectId" key leaves ObjectId at 0, and a non-numeric value makes int.Parse throw.
		/// </summary>
		public ObjectSoftwareOverviewGrid(Dictionary<string, string> additionalData)
			: base("Console\\CInstSumView.State")
		{
			AllowHighlight = true;
			if (additionalData.ContainsKey("ObjectId"))
			{
				ObjectId = int.Parse(additionalData["ObjectId"]);
			}
			ProfileType = GridProfileType.AM;
			DeclareColumns();
			LoadState();
		}

		/// <summary>
		/// Always returns true for this grid.
		/// </summary>
		public override bool EmptyInitialSelect()
		{
			return true;
		}

		public override string GetInitialProfileValue()
		{
			return Localization.Asset_ObjectSoftwareOverviewGrid_StateString;
		}

		/// <summary>
		/// Stores ObjectId under the same "ObjectId" key that the dictionary constructor reads.
		/// </summary>
		public override void OnInitialSelect(SelectCallbackResponse response)
		{
			response.AdditionalParameters["ObjectId"] = ObjectId.ToString();
		}

		/// <summary>
		/// A null model selects the constructor that takes only the grid.
		/// </summary>
		public override SelectCallbackResponse GetSelectCallbackResponse(CallbackModel model)
		{
			if (model == null)
			{
				return new ObjectSoftwareOverviewSelectResponse(this);
			}
			return new ObjectSoftwareOverviewSelectResponse(model, this);
		}

		/// <summary>
		/// Returns view settings for three columns and defers every other column to the base class.
		/// </summary>
		public override Dictionary<string, object> CustomViewParameters(string dbColumn, IDictionary<string, object> rowData)
		{
			if (dbColumn == ColumnIds.sErrorMsg.ToString())
			{
				Dictionary<string, object> dictionary = new Dictionary<string, object>();
				List<Tuple<string, string, string>> list = new List<Tuple<string, string, string>>();
				// A non-empty message gets a red icon whose tooltip text is the message, plus a
				// link to the product page that carries ObjectId as objectIdView.
				if (!string.IsNullOrEmpty((string)rowData[ColumnIds.sErrorMsg.ToString()]))
				{
					list.Add(new Tuple<string, string, string>("important_20_filled", "fabric-icon__red", (string)rowData[ColumnIds.sErrorMsg.ToString()]));
					// The unboxing cast needs ProductId to be a non-null int in this row.
					dictionary.Add("url", UrlHelper.DefaultAction("Index", "Product", new
					{
						id = (int)rowData["ProductId"],
						objectIdView = ObjectId
					}));
					dictionary.Add("showLink", true);
				}
				else
				{
					// An empty message still adds one all-null icon entry, so the view always
					// receives a one-element list.
					list.Add(new Tuple<string, string, string>(null, null, null));
				}
				dictionary.Add("showText", true);
				dictionary.Add("icons", list);
				return dictionary;
			}
			// Both columns link to the product page in a new tab; only the displayed text differs.
			if (dbColumn == ColumnIds.txtProductName.ToString() || dbColumn == ColumnIds.InstCnt.ToString())
			{
				bool flag = true;
				string value;
				if (dbColumn == ColumnIds.InstCnt.ToString())
				{
					int num = (int)rowData[ColumnIds.InstCnt.ToString()];
					value = num.ToString();
					// A count of zero shows "0" with no link.
					if (num == 0)
					{
						flag = false;
					}
				}
				else
				{
					value = (string)rowData[ColumnIds.txtProductName.ToString()];
				}
				string text;
				// ToString on a null ProductId gives null, which TryParse rejects. Unrecognized
				// registry rows therefore get an empty url and no link.
				if (int.TryParse(rowData["ProductId"]?.ToString(), out var result))
				{
					text = UrlHelper.DefaultAction("Index", "Product", new
					{
						id = result,
						objectIdView = ObjectId
					});
				}
				else
				{
					text = string.Empty;
					flag = false;
				}
				return new Dictionary<string, object>
				{
					{ "text", value },
					{ "url", text },
					{ "openNewTab", true },
					{ "showLink", flag }
				};
			}
			// Picks the icon from InstCnt and ProductId. InstCnt 3 with ProductId 12 gives the
			// desktop icon. InstCnt 0 with ProductId 12 gives the certificate icon. A null
			// ProductId, as on registry rows, gives text only.
			if (dbColumn == ColumnIds.RecordKind.ToString())
			{
				Dictionary<string, object> dictionary2 = new Dictionary<string, object>();
				List<Tuple<string, string, string>> list2 = new List<Tuple<string, string, string>>();
				int num2 = (int)rowData["InstCnt"];
				// GetValueOrDefault turns a null id into 0, which fails both greater-than-zero
				// tests.
				int? num3 = (int?)rowData["ProductId"];
				if (num2 > 0 && num3.GetValueOrDefault() > 0)
				{
					list2.Add(new Tuple<string, string, string>("desktop_arrow_down_20_regular", string.Empty, (string)rowData[ColumnIds.RecordKind.ToString()]));
				}
				else if (num2 == 0 && num3.GetValueOrDefault() > 0)
				{
					list2.Add(new Tuple<string, string, string>("certificate_20_regular", string.Empty, (string)rowData[ColumnIds.RecordKind.ToString()]));
				}
				else
				{
					// ToString is used here instead of a cast.
					list2.Add(new Tuple<string, string, string>(null, null, rowData[ColumnIds.RecordKind.ToString()].ToString()));
				}
				dictionary2.Add("showText", true);
				dictionary2.Add("icons", list2);
				return dictionary2;
			}
			return base.CustomViewParameters(dbColumn, rowData);
		}

		public override void DeclareColumns()
		{
			// The checkbox column takes no filter and is marked permanent.
			AddCheckboxColumn(ColumnIds.cCheckBoxSelect, ColumnDefinition.EGridListHeaderDataFlag.gccfNoFilter | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignCenter | ColumnDefinition.EGridListHeaderDataFlag.gccfPermanentCheckbox);
			// Record type and error message use the icon-string cell, while product name and
			// installations use the link cell, matching the branches in CustomViewParameters.
			AddDbColumn(Localization.RecordType, ColumnIds.RecordKind, SqlDbType.NVarChar, "~/Views/Shared/Grid/Cells/FabricIconStringCell.cshtml", ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft);
			AddDbColumn(Localization.ErrorMessage, ColumnIds.sErrorMsg, SqlDbType.NVarChar, "~/Views/Shared/Grid/Cells/FabricIconStringCell.cshtml", ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft);
			AddDbColumn(Localization.Product, ColumnIds.txtProductName, SqlDbType.NVarChar, "~/Views/Shared/Grid/Cells/LinkCell.cshtml", ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft);
			AddDbColumn(Localization.coLang, ColumnIds.txtLang, SqlDbType.NVarChar, flags: ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft);
			AddDbColumn(Localization.Vendor, ColumnIds.txtCompanyName, SqlDbType.NVarChar, flags: ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft);
			AddDbColumn(Localization.coProductType, ColumnIds.txtProductType, SqlDbType.NVarChar, flags: ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft);
			AddDbColumn(Localization.Audit, ColumnIds.SamType, SqlDbType.NVarChar, flags: ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft);
			AddDbColumn(Localization.ProductStatus, ColumnIds.ProductState, SqlDbType.NVarChar, flags: ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft);
			AddDbColumn(Localization.ApprovedVersion, ColumnIds.SupportedVersion, SqlDbType.NVarChar, flags: ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft);
			AddDbColumn(Localization.ProductStatusUpdatedBy, ColumnIds.ProductModifiedPerson, SqlDbType.NVarChar, flags: ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft);
			AddDbColumn(Localization.ProductStatusUpdated, ColumnIds.ProductStateModifiedDate, SqlDbType.DateTime, flags: ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft);
			AddDbColumn(Localization.WillBeRetired, ColumnIds.ProductRejectedFrom, SqlDbType.DateTime, flags: ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft);
			AddDbColumn(Localization.coOs, ColumnIds.bolOS, SqlDbType.Bit, flags: ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft);
			AddDbColumn(Localization.Installations, ColumnIds.InstCnt, SqlDbType.Int, "~/Views/Shared/Grid/Cells/LinkCell.cshtml", ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft);
			// The generated key numbers rows by sErrorMsg through ROW_NUMBER and is excluded from
			// the default sort key.
			ColumnDefinition columnDefinition = AddDataColumn("GenericTempId", true);
			columnDefinition.Expression = "ROW_NUMBER() OVER (ORDER BY sErrorMsg ASC)";
			columnDefinition.KeyInDefaultSort = false;
			// These data columns are not shown but are read from rowData: ProductId and InstCnt by
			// CustomViewParameters, and the license and object fields come from the query's lic
			// subquery.
			AddDataColumn("ProductId");
			AddDataColumn("InstCnt");
			AddDataColumn("IsCoveredByObjectLicense");
			AddDataColumn("LicTypeId");
			AddDataColumn("LicKindId");
			AddDataColumn("intLicHistItemId");
			AddDataColumn("ObjectId");
			AddDataColumn("IsUnrecognizedSw");
			// Adds the custom product columns. The query left-joins ProductCust under the alias
			// CPC and inserts SelectCustomColumns() into its select list.
			AddCustomColumns("ProductCust", PrefixProduct, null, Localization.Product.ToLower(), "");
		}

		public override string DefaultSortExpression()
		{
			// Because an empty string sorts lowest, descending sErrorMsg puts rows with a message
			// first. Ties then break on record kind descending and then product name.
			return "[sErrorMsg] desc, [RecordKind] desc, [txtProductName] asc";
		}
	}
}
