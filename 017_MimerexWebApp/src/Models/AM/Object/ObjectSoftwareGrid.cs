/*
 * Lists all software tied to one computer node as a grid. This covers detected installations with
 * their license coverage, assigned licenses with no installation, products a software profile
 * requires but that are missing, and registry uninstall entries. ObjectSoftwareGrid declares the
 * columns and carries ObjectId, and its nested ObjectSoftwareSelectResponse builds one SQL query
 * per select with that id bound as @objectId. CustomViewParameters then shapes single cells: error
 * flags and record kinds become icons, product and license names become links, and detected
 * install dates become DateTime values. Each constructor declares the columns before calling
 * LoadState.
 */
using Mimerex.WebApp.Models.Helpers;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Models.Database;
using Mimerex.WebApp.Models.Grid;
using Mimerex.WebApp.Models.Grid.Callbacks;
using Mimerex.WebApp.Resources;
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;

namespace Mimerex.WebApp.Models.AM.Object
{
    /// <summary>
    /// Grid bound to the profile named by PROFILE_NAME. ObjectId picks the node whose software is
    /// listed and is read when FormatQuery binds its parameters.
    /// </summary>
    public class ObjectSoftwareGrid : WebGrid
    {
        /// <summary>
        /// DeclareColumns and CustomViewParameters turn these names into strings with ToString()
        /// and match them against the query's column aliases, so renaming a member changes the
        /// string it compares against. Values are implicit and count from zero in declaration
        /// order, so inserting or moving a member shifts every later value.
        /// </summary>
        public enum ColumnIds
        {
            RecordKind,
            txtProductName,
            txtLang,
            txtCompanyName,
            /// <summary>
            /// The Empty members are never passed to DeclareColumns; they only take up places in
            /// the numbering.
            /// </summary>
            Empty,
            txtProductType,
            dteInstalled,
            sInstalledPerson,
            txtDetProductId,
            txtDetInstallDate,
            Empty12,
            txtDetProductName,
            txtDetProductVersion,
            txtDetLanguage,
            txtMemo,
            dteInstallDetected,
            txtDetRecognizedBy,
            bolLicAssigned,
            txtLicSerialNumber,
            txtLicInventoryNumber,
            SamType,
            bolLicFromPack,
            bolAuthorized,
            txtDetCDKey,
            Empty6,
            Empty7,
            Empty2,
            Empty3,
            txtCertificateNo,
            Empty5,
            Empty4,
            sProfileStatus, //31 nedetekovanny software v profile
            sLicenseStatus,//32 chybajuca licencia, nadbytok licencii
            sErrorMsg,//33
            sLicenceNote,//34
            sLicType,//35 typ licencie
            sLicName,//36 nazov licencie
            ProductState,
            SupportedVersion,
            ProductModifiedPerson,
            ProductStateModifiedDate,
            ProductRejectedFrom,
            Empty8,
            bolOS,
            LicensesCount,
            ProductCpe,
            VendorCpe,
            cCheckBoxSelect
        }


        /// <summary>
        /// Profile key passed to the base constructor by all three constructors.
        /// </summary>
        public const string PROFILE_NAME = "Console\\CSwInstView.State";

        public int ObjectId { get; set; }

        /// <summary>
        /// Leaves ObjectId at 0 until it is set. The flags are set before DeclareColumns and
        /// LoadState run.
        /// </summary>
        public ObjectSoftwareGrid() : base(PROFILE_NAME)
        {
            this.AllowHighlight = true;
            this.AllowClickToUrl = true;
            this.ProfileType = GridProfileType.AM;

            DeclareColumns();
            // LoadState comes after DeclareColumns here, and in the other two constructors as
            // well.
            LoadState();
        }

        /// <summary>
        /// Same setup as the parameterless constructor, except that ObjectId is set before the
        /// columns are declared and the state is loaded.
        /// </summary>
        public ObjectSoftwareGrid(int objectId) : base(PROFILE_NAME)
        {
            this.AllowHighlight = true;
            this.AllowClickToUrl = true;
            this.ObjectId = objectId;
            this.ProfileType = GridProfileType.AM;

            DeclareColumns();
            LoadState();
        }

        /// <summary>
        /// Rebuilds the grid from string parameters, such as the "ObjectId" entry that
        /// OnInitialSelect writes.
        /// </summary>
        public ObjectSoftwareGrid(Dictionary<string, string> additionalData) : base(PROFILE_NAME)
        {
            this.AllowHighlight = true;

            // A missing "ObjectId" key leaves ObjectId at 0 instead of throwing.
            if (additionalData.ContainsKey("ObjectId"))
            {
                // int.Parse throws FormatException for a non-numeric value and OverflowException
                // outside the Int32 range. For example, "42" gives 42, while "4x" throws.
                this.ObjectId = int.Parse(additionalData["ObjectId"]);
            }

            this.ProfileType = GridProfileType.AM;

            DeclareColumns();
            LoadState();
        }

        /// <summary>
        /// Overrides the base hook with a constant true for this grid.
        /// </summary>
        public override bool EmptyInitialSelect()
        {
            return true;
        }

        public override string GetInitialProfileValue()
        {
            return Localization.Asset_ObjectSoftwareGrid_StateString;
        }

        /// <summary>
        /// Stores ObjectId as a string under "ObjectId", the same key the dictionary constructor
        /// parses, so the id can travel back through the additional parameters.
        /// </summary>
        public override void OnInitialSelect(SelectCallbackResponse response)
        {
            response.AdditionalParameters["ObjectId"] = this.ObjectId.ToString();
        }

        /// <summary>
        /// A null model selects the response constructor that takes only the grid; otherwise the
        /// model is passed along with this grid.
        /// </summary>
        public override SelectCallbackResponse GetSelectCallbackResponse(CallbackModel model)
        {
            if (model != null)
            {
                return new ObjectSoftwareSelectResponse(model, this);
            }
            else
            {
                return new ObjectSoftwareSelectResponse(this);
            }
        }

        /// <summary>
        /// Select response whose own work is building the query in FormatQuery. Both constructors
        /// hand an ObjectSoftwareGrid to the base, and FormatQuery casts _grid to that type to read
        /// ObjectId.
        /// </summary>
        public class ObjectSoftwareSelectResponse : SelectCallbackResponse
        {
            public ObjectSoftwareSelectResponse(ObjectSoftwareGrid grid)
                : base(grid)
            { }

            public ObjectSoftwareSelectResponse(CallbackModel model, ObjectSoftwareGrid grid)
              : base(model, grid)
            { }

			/// <summary>
			/// Rebuilds _query as a whole and then adds the objectId and personId parameters. The
			/// text depends on the current person's roles and on SelectCustomColumns(), whose
			/// output is spliced into the select list of both unioned parts.
			/// </summary>
			protected override void FormatQuery()
            {
                // True when HaveGlobalRoles, called with the combined AssetAdministrators and
                // HwAndSwDetectionsManagers flags and false, reports a match. It only changes the
                // registry part: when false, the filter ru.FullName = '' is appended to that
                // part's where clause.
                bool viewUnrecognized = PersonPrincipal.CurrentPerson
                .HaveGlobalRoles(tPerson.GlobalRoles.AssetAdministrators | tPerson.GlobalRoles.HwAndSwDetectionsManagers, false);

                // Two parts are joined by UNION ALL, so both select lists must keep the same count
                // and order of columns. The first part reads aux, itself four UNION ALL branches.
                // These are installations with device or user license coverage, valid device
                // licenses with no installation of a covered product (having count = 0), user
                // licenses (LicKindId 2) with nothing installed behind them, and profile products
                // with presence 2 missing on nodes with bSwAllAllowed 0. Only active
                // computer-class nodes equal to @objectId remain. The second part lists registry
                // uninstall entries from the last evaluated detection.
                _query = $@"
                select 
	aux.InstHistId intInstHistId,
	lh.intLicHistId,
	aux.ComputerId lintComputerNodeId,
	aux.InstProductId ProductId,
	aux.lintProductCategoryId,
	ip.lintProductTypeId,
	ip.FullName txtProductName, 
	ip.bolValid,
	pl.txtText txtLang,
	c.txtName txtCompanyName,
	pt.txtText txtProductType,
	cast(ih.txtMemo as nvarchar(255)) txtMemo,
	ih.dteInstallDetected,
	ih.dteInstalled,
	ih.liInstalledPersonId,
	iu.sPerson sInstalledPerson,
	ih.dteUninstalled,
	ih.dteUninstallDetected,
	ih.txtDetProductId txtDetProductId,
	ih.txtDetCDKey,
	ih.txtDetInstallDate,
	ih.txtDetProductName, 
	ih.txtDetProductVersion + 
		case 
			when ip.lintProductCategoryId = 1 and osRelId.txtValue is not null then ' (' + osRelId.txtValue + ')'
			else ''
		end as txtDetProductVersion,
	lh.LicTypeId,
	lh.LicKindId,
	dl.txtText txtDetLanguage,
	ih.txtDetRecognizedBy,
	(case aux.lintProductCategoryId when 5 then null else (cast(case when aux.intLicHistItemId is null then 0 else 1 end as bit)) end)  bolLicAssigned,
	lhi.intLicHistItemId,
	lhi.LicensesCount as LicensesCount,
	lhi.ActivationKey txtLicSerialNumber,
	lhi.txtInventoryNum txtLicInventoryNumber,
	lhi.txtDepartment txtLicDepartment,
	(case aux.lintProductCategoryId when 5 then null else (cast(case when aux.LicProductId is not null and aux.InstProductId!=aux.LicProductId then 1 else 0 end as bit)) end) bolLicFromPack,
	(case aux.lintProductCategoryId when 5 then null else (cast(case when ih.dteInstalled is null and aux.LicProductId is null then 0 else 1 end as bit)) end) bolAuthorized,
	cer.IdNumber txtCertificateNo,
	ls.txtText sLicenseStatus,
	(case aux.lintProductCategoryId when 5 then null else (case when aux.ProfStatusId=4 then (select txtText from tblDict where liSwPresenceId=4) else pres.sSwPresence end) end) sProfileStatus,
	case 
		when aux.LicStatusId in (3,4) then 1
		when isnull(aux.ProfStatusId,3) in (3,4) and isnull(aux.lintProductCategoryId,0)!=3 then 1
		when prop.bPropertyValue=1 and ip.ProductStateId in (1,5,6) then 1
		when prop.bPropertyValue is null and ip.ProductStateId in (5,6) then 1
		else 0
	end bError,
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
				when aux.ProfStatusId is null and isnull(aux.lintProductCategoryId,0) not in (3,5) then 2 
				when aux.ProfStatusId=3 then 1
			end iProfMsgId
			) t
		left join tblDict d1 ON t.iLicMsgId=d1.iLicErrMsgId
		left join tblDict d2 ON t.iProfMsgId=d2.iSwProfErrMsgId
		left join tString ts ON ts.iStringId = 49
	) sErrorMsg,
	aux.LicNote sLicenceNote,
	lt.LicType AS sLicType,
	lh.txtLicName sLicName,
    aux.LicStatusId,
	(case aux.lintProductCategoryId when 5 then null else st.Name end) as SamType,
	(case aux.lintProductCategoryId when 5 then null else ps.ProductState end) as ProductState,
	ip.SupportedVersion,
	ip.ProductRejectedFrom,
	prsn.sPerson ProductModifiedPerson,
	ip.ProductStateModifiedDate,
	case 
		when ip.lintProductCategoryId = 1 then cast(1 as bit)
		else cast(0 as bit)
	end bolOS,
	case 
		when ih.lintProductId IS NOT NULL AND ih.lintProductId=lh.intLicHistId then (SELECT Kind FROM SwItemKind WHERE id=1)
		when ISNULL(ProfStatusId, 0) = 4 then (SELECT Kind FROM SwItemKind WHERE id=4)
		when lh.lintProductId != ip.intProductId  then (SELECT Kind FROM SwItemKind WHERE id=1)
		when ih.lintProductId != ip.intProductId  then (SELECT Kind FROM SwItemKind WHERE id=3)
		when aux.InstHistId IS NULL then (SELECT Kind FROM SwItemKind WHERE id=3)
		else (SELECT Kind FROM SwItemKind WHERE id=1)
	end RecordKind,
    0 as IsUnrecognizedSw,    
    'p_' + cast(isnull(aux.InstProductId,0) as nvarchar(20)) + 'i_' + cast(isnull(aux.InstHistId,0) as nvarchar(20))  + 'l_' + cast(isnull(aux.intLicHistItemId,0) as nvarchar(20)) TempKeyId,
    ip.ProductCpe,
    c.VendorCpe
    {SelectCustomColumns()}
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
				--when pn.liSwPresenceId is null then 3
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

		--assigned licenses per device without installation
		select
			lh.lintProductId,
			lh.lintProductId,
			lhi.NodeId,
			case 
                when lh.LicTypeId=4 then 2 --OEM
                when lh.NoProductInstallation=1 then 2
                else 4 
            end LicStatusId,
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
		group by lhi.NodeId, lh.intLicHistId,lh.lintProductId,lhi.intLicHistItemId,lh.LicTypeId,lh.txtMemo,lh.NoProductInstallation
		having count(ih.intInstHistId)=0

		union all

		--assigned licenses per user without any coverage
		select distinct 
			lh.lintProductId, 
			lh.lintProductId, 
			luc.ComputerId,
			case 
                when NoProductInstallation=1 then 2
                else 4
            end LicStatusId,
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
	left join tPerson iu on iu.iPersonId=ih.liInstalledPersonId
	left join tblDict dl on dl.lintNameLangId=ih.intDetLanguage
	left join tblProduct ip on ip.intProductId=aux.InstProductId
	left join tblDict pl on pl.lintNameLangId=ip.lintLangId
	left join tblCompany c on c.intCompanyId=ip.lintProducerCompanyId
	left join tblDict pt on pt.lintProductTypeId=ip.lintProductTypeId
	left join tblDict ls on ls.iLicenseStatusId=aux.LicStatusId
	left join tblLicHistItem lhi on lhi.intLicHistItemId=aux.intLicHistItemId
	left join tblLicHist lh on lh.intLicHistId=lhi.lintLicHistId
	left join LicType lt on lh.LicTypeId = lt.id
	left join tSwPresence pres on pres.iSwPresenceId=isnull(aux.ProfStatusId,3) and isnull(aux.lintProductCategoryId,0)!=3
    outer apply (select top 1 doc.IdNumber from LicHistDocument lhd
		join tblDocument doc on doc.id=lhd.AMDocumentId and doc.lintDocumentKindId=4
		where lhd.LicHistId=lh.intLicHistId
		order by doc.id desc
	) cer
	left join SamType st on st.id=ip.SamTypeId
	left join ProductState ps on ps.id=ip.ProductStateId
	left join tPerson prsn on prsn.iPersonId=ip.ProductStateModifiedPersonId
	left join LicHistCust CLICHIST on CLICHIST.LicHistId = lh.intLicHistId
	left join ProductCust CPC on CPC.ProductId = ip.intProductId
	left join vComputerDetectLast cd on cd.lintComputerNodeId = ih.lintComputerNodeId and cd.lintDetectKindId=2
	left join tblRegValue osRelId on cd.lintDetectId = osRelId.lintDetectId and osRelId.txtName = 'releaseid'
where aux.ComputerId=@objectId

-- registry
UNION ALL
select 
	null,
	null,
	lsd.lintComputerNodeId,
	null,
	2 lintProductCategoryId,
	2 lintProductTypeId,
	ru.txtDisplayName txtProductName,
	1 bolValid,
	null txtLang, 
	ru.txtPublisher txtCompanyName, 
	null txtProductType, 
	null txtMemo,
	lsd.dteCreated dteInstallDetected,
	null dteInstalled,
	null liInstalledPersonId,
	null sInstalledPerson,
	null dteUninstalled,
	null dteUninstallDetected,
	dru.ProductID txtDetProductId,
	coalesce(dru.CD_KEY,dru.DigitalProductId) txtDetCDKey,
	dru.InstallDate txtDetInstallDate,
	ru.txtDisplayName txtDetProductName, 
	ru.txtDisplayVersion txtDetProductVersion,
	0 AS LicTypeId,
	0 AS LicKindId,
	ld.txtText txtDetLanguage,
	null txtDetRecognizedBy,
	cast(0 as bit) bolLicAssigned,
	0 as LicensesCount,
	null intLicHistItemId,
	null txtLicSerialNumber,
	null txtLicInventoryNumber,
	null txtLicDepartment,
	cast(0 as bit) bolLicFromPack,
	cast(0 as bit) bolAuthorized,
	null txtCertificateNo,
	null,
	null,
	0,
	null,
	null sLicenceNote,
	null sLicType,
	null sLicName,
    0 as LicStatusId,
	null SamType,
	null ProductState,
	null SupportedVersion,
	null ProductRejectedFrom,
	null ProductModifiedPerson,
	null ProductStateModifiedDate,
	cast(0 as bit) bolOS,
	swk.Kind RecordKind, 
    1 as IsUnrecognizedSw,
    'p_' + cast(ru.intRegUninstallId as nvarchar(20)) TempKeyId,
    null as ProductCpe,
    null as VendorCpe
    {SelectCustomColumns()}
from tblNode n
	join SwItemKind swk on swk.id=2
	join vLastEvaluatedSwDetect lsd on lsd.lintComputerNodeId=n.intNodeId
	join DetRegUninstall dru on dru.DetectId=lsd.intDetectId
	join tblRegUninstall ru on ru.intRegUninstallId=dru.RegUninstallId and ru.lintRegImageId is null and ISNULL(ru.txtDisplayName,'') != ''
	left join tblDict ld on ld.lintNameLangId=ru.intLanguage
	left join LicHistCust CLICHIST on 1 = 0
	left join ProductCust CPC on 1 = 0
where n.IsActive = 1
	and n.intNodeId=@objectId
    {(viewUnrecognized? string.Empty : "and (ru.FullName = '')")}";

				// _grid is cast to ObjectSoftwareGrid to read ObjectId. It is bound as an Int32
				// named objectId, which is the @objectId in the where clause of both parts.
				_whereParameters.Add("objectId", ((ObjectSoftwareGrid)_grid).ObjectId, DbType.Int32);
                _whereParameters.Add("personId", PersonPrincipal.CurrentPersonId, DbType.Int32);
            }
        }
        /// <summary>
        /// Returns per-cell view data keyed by column name. Columns not handled here fall through
        /// to the base implementation at the end.
        /// </summary>
        public override System.Collections.Generic.Dictionary<string, object> CustomViewParameters(string dbColumn, System.Collections.Generic.IDictionary<string, object> rowData)
        {
            // sErrorMsg is assembled in SQL from dictionary texts for the license and profile
            // messages, plus tString 49 with $1 replaced by the product state name. This cell gets
            // an icon list together with showText.
            if (dbColumn == "sErrorMsg")
            {
                var viewParams = new System.Collections.Generic.Dictionary<string, object>();
                var icons = new System.Collections.Generic.List<System.Tuple<string, string, string>>();
                // bError is 1 in SQL when LicStatusId is 3 or 4, when ProfStatusId (null read as
                // 3) is 3 or 4 outside category 3, or when ProductStateId falls in the set chosen
                // by the NonClasProdStateWarn property. The registry part always gives 0. The
                // value is compared as text, so a row with bError 1 gets the red filled icon
                // carrying its sErrorMsg text.
                if (rowData["bError"].ToString() == "1")
                {
                    icons.Add(new System.Tuple<string, string, string>("important_20_filled", "fabric-icon__red", rowData["sErrorMsg"].ToString()));
                }
                else
                {
                    // Rows without an error still get one entry with all items null, so the list
                    // always holds exactly one tuple.
                    icons.Add(new System.Tuple<string, string, string>(null, null, null));
                }
                viewParams.Add("showText", true);
                viewParams.Add("icons", icons);
                return viewParams;
            }
            // The product name becomes a link to the Product Index action when ProductId parses as
            // an int. Registry rows carry a null ProductId, so ?.ToString() gives null, TryParse
            // returns false, and the cell gets an empty url with showLink false.
            if (dbColumn == ColumnIds.txtProductName.ToString())
            {
                var showLink = true;
                string url;
                int pid;
                if (int.TryParse(rowData["ProductId"]?.ToString(), out pid))
                    url = Infrastructure.UrlHelper.DefaultAction("Index", "Product", new Models.Helpers.ModelKeyPack<int>(pid));
                else
                {
                    url = String.Empty;
                    showLink = false;
                }

                return new System.Collections.Generic.Dictionary<string, object> {
                { "text", (string)rowData[ColumnIds.txtProductName.ToString()] },
                    { "url", url },
                    { "openNewTab", true },
                    { "showLink", showLink }
                };
            }
            // The icon depends on which ids the row has, checked in order. An installation id
            // gives the desktop download icon, otherwise a license history id gives the
            // certificate icon, otherwise there is no icon; the RecordKind text is passed in every
            // case. RecordKind is computed in SQL from SwItemKind rows 1, 3 and 4, and the
            // registry part uses row 2.
            if (dbColumn == ColumnIds.RecordKind.ToString())
            {
                var viewParams = new System.Collections.Generic.Dictionary<string, object>();
                var icons = new System.Collections.Generic.List<System.Tuple<string, string, string>>();
                if (rowData["intInstHistId"] != null)
                {
                    icons.Add(new System.Tuple<string, string, string>("desktop_arrow_down_20_regular", string.Empty, rowData[ColumnIds.RecordKind.ToString()].ToString()));
                }
                else if (rowData["intLicHistId"] != null)
                {
                    icons.Add(new System.Tuple<string, string, string>("certificate_20_regular", string.Empty, rowData[ColumnIds.RecordKind.ToString()].ToString()));
                }
                else
                {
                    icons.Add(new System.Tuple<string, string, string>(null, null, rowData[ColumnIds.RecordKind.ToString()].ToString()));
                }
                viewParams.Add("showText", true);
                viewParams.Add("icons", icons);
                return viewParams;
            }

            // The license name links to the SoftwareLicense Index action keyed by intLicHistId,
            // passing hiddenLink rather than showLink. The key is cast to int?, so a row without
            // license history builds a key holding null.
            if (dbColumn == "sLicName")
            {
                return new System.Collections.Generic.Dictionary<string, object> {
                    { "text", (string)rowData["sLicName"] },
                    { "url", Infrastructure.UrlHelper.DefaultAction("Index", "SoftwareLicense", new ModelKeyPack<int?>((int?)rowData["intLicHistId"])) },
                    { "openNewTab", true },
                    { "hiddenLink", true }
                };
            }
            // The detected install date arrives as text. This branch turns it into a DateTime for
            // DateCell.cshtml, the view DeclareColumns sets for this column.
            if (dbColumn == ColumnIds.txtDetInstallDate.ToString())
            {
                var value = (string)rowData["txtDetInstallDate"];
                DateTime? retVal = null;
                DateTime tmpDate;
                // Only the exact yyyyMMdd form parses, with surrounding white space allowed. Null,
                // empty or any other form leaves the value null, while a valid eight-digit string
                // becomes that day at midnight.
                if (value != null && DateTime.TryParseExact(value, "yyyyMMdd", CultureInfo.CurrentCulture, DateTimeStyles.AllowWhiteSpaces, out tmpDate))
                {
                    retVal = tmpDate;
                }
                return new System.Collections.Generic.Dictionary<string, object> {
                    { "value", retVal }
                };
            }
            // Every other column, including all custom columns, uses the base formatting.
            return base.CustomViewParameters(dbColumn, rowData);
        }

		/// <summary>
		/// Declares the selection checkbox and then the display columns in the order listed. It
		/// then registers data columns that the cell code reads from rowData, and finally the
		/// custom columns.
		/// </summary>
		public override void DeclareColumns()
        {
            AddCheckboxColumn<ColumnIds>(ColumnIds.cCheckBoxSelect, ColumnDefinition.EGridListHeaderDataFlag.gccfNoFilter | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignCenter | ColumnDefinition.EGridListHeaderDataFlag.gccfPermanentCheckbox);
            // RecordKind and sErrorMsg use FabricIconStringCell, matching the icon lists built in
            // CustomViewParameters. txtProductName and sLicName use LinkCell, matching the link
            // dictionaries built there.
            AddDbColumn<ColumnIds>(Localization.RecordType, ColumnIds.RecordKind, SqlDbType.NVarChar, "~/Views/Shared/Grid/Cells/FabricIconStringCell.cshtml", ColumnDefinition.EGridListHeaderDataFlag.gccfSortable|ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft, false, false);
            AddDbColumn<ColumnIds>(Localization.ErrorMessage, ColumnIds.sErrorMsg, SqlDbType.NVarChar, "~/Views/Shared/Grid/Cells/FabricIconStringCell.cshtml", ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft, false, false);
            AddDbColumn<ColumnIds>(Localization.Product, ColumnIds.txtProductName, SqlDbType.NVarChar, "~/Views/Shared/Grid/Cells/LinkCell.cshtml", ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft, false, false);
            AddDbColumn<ColumnIds>(Localization.coLang, ColumnIds.txtLang, SqlDbType.NVarChar, null, ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft, false, false);
            AddDbColumn<ColumnIds>(Localization.Vendor, ColumnIds.txtCompanyName, SqlDbType.NVarChar, null, ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft, false, false);
            AddDbColumn<ColumnIds>(Localization.coProductType, ColumnIds.txtProductType, SqlDbType.NVarChar, null, ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft, false, false);
            AddDbColumn<ColumnIds>(Localization.ProductFoundDate, ColumnIds.dteInstallDetected, SqlDbType.DateTime, null, ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft, false, false);
            AddDbColumn<ColumnIds>(Localization.Installed, ColumnIds.dteInstalled, SqlDbType.DateTime, null, ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft, false, false);
            AddDbColumn<ColumnIds>(Localization.InstalledBy, ColumnIds.sInstalledPerson, SqlDbType.NVarChar, null, ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft, false, false);
            AddDbColumn<ColumnIds>(Localization.Audit, ColumnIds.SamType, SqlDbType.NVarChar, null, ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft, false, false);
            AddDbColumn<ColumnIds>(Localization.ApprovedInstallation, ColumnIds.bolAuthorized, SqlDbType.Bit, null, ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft, false, false);
            // In SQL, bolLicAssigned, bolLicFromPack and bolAuthorized are null for product
            // category 5 and 0 for registry rows. bolLicFromPack is 1 when the license product
            // differs from the installed product.
            AddDbColumn<ColumnIds>(Localization.LicenseAssigned, ColumnIds.bolLicAssigned, SqlDbType.Bit, null, ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft, false, false);
            AddDbColumn<ColumnIds>(Localization.NumberOfAssignedLicenses, ColumnIds.LicensesCount, SqlDbType.Int, null, ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft, false, false);
            AddDbColumn<ColumnIds>(Localization.LicenseFromBundle, ColumnIds.bolLicFromPack, SqlDbType.Bit, null, ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft, false, false);
            AddDbColumn<ColumnIds>(Localization.ActivationKeyLicense, ColumnIds.txtLicSerialNumber, SqlDbType.NVarChar, null, ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft, false, false);
            AddDbColumn<ColumnIds>(Localization.LicenseInventoryNumber, ColumnIds.txtLicInventoryNumber, SqlDbType.NVarChar, null, ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft, false, false);
            AddDbColumn<ColumnIds>(Localization.Notes, ColumnIds.txtMemo, SqlDbType.NVarChar, null, ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft, false, false);
            AddDbColumn<ColumnIds>(Localization.ProductId, ColumnIds.txtDetProductId, SqlDbType.Int, null, ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft, false, false);
            AddDbColumn<ColumnIds>(Localization.ActivationKeyDetected, ColumnIds.txtDetCDKey, SqlDbType.NVarChar, null, ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft, false, false);
            // Declared as NVarChar but shown through DateCell.cshtml. CustomViewParameters
            // converts the yyyyMMdd text before it reaches the cell.
            AddDbColumn<ColumnIds>(Localization.DateInstalledDetected, ColumnIds.txtDetInstallDate, SqlDbType.NVarChar, "~/Views/Shared/Grid/Cells/DateCell.cshtml", ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft, false, false);
            AddDbColumn<ColumnIds>(Localization.ProductName, ColumnIds.txtDetProductName, SqlDbType.NVarChar, null, ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft, false, false);
            // For category 1 products that have a detected releaseid registry value, the query
            // appends that value in parentheses. For example, version 10.0 with release id R shows
            // as "10.0 (R)".
            AddDbColumn<ColumnIds>(Localization.ProductVersion, ColumnIds.txtDetProductVersion, SqlDbType.NVarChar, null, ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft, false, false);
            AddDbColumn<ColumnIds>(Localization.ProductLanguage, ColumnIds.txtDetLanguage, SqlDbType.NVarChar, null, ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft, false, false);
            AddDbColumn<ColumnIds>(Localization.RecognizedBy, ColumnIds.txtDetRecognizedBy, SqlDbType.NVarChar, null, ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft, false, false);
            AddDbColumn<ColumnIds>(Localization.CertificateNumber, ColumnIds.txtCertificateNo, SqlDbType.NVarChar, null, ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft, false, false);
            AddDbColumn<ColumnIds>(Localization.coSwProfileStatus, ColumnIds.sProfileStatus, SqlDbType.NVarChar, null, ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft, false, false);
            AddDbColumn<ColumnIds>(Localization.coLicStatus, ColumnIds.sLicenseStatus, SqlDbType.NVarChar, null, ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft, false, false);
            AddDbColumn<ColumnIds>(Localization.NoteToLicense, ColumnIds.sLicenceNote, SqlDbType.NVarChar, null, ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft, false, false);
            AddDbColumn<ColumnIds>(Localization.LicenseType, ColumnIds.sLicType, SqlDbType.NVarChar, null, ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft, false, false);
            AddDbColumn<ColumnIds>(Localization.License, ColumnIds.sLicName, SqlDbType.NVarChar, "~/Views/Shared/Grid/Cells/LinkCell.cshtml", ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft, false, false);
            AddDbColumn<ColumnIds>(Localization.ProductStatus, ColumnIds.ProductState, SqlDbType.NVarChar, null, ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft, false, false);
            AddDbColumn<ColumnIds>(Localization.ApprovedVersion, ColumnIds.SupportedVersion, SqlDbType.NVarChar, null, ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft, false, false);
            AddDbColumn<ColumnIds>(Localization.ProductStatusUpdatedBy, ColumnIds.ProductModifiedPerson, SqlDbType.NVarChar, null, ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft, false, false);
            AddDbColumn<ColumnIds>(Localization.ProductStatusUpdated, ColumnIds.ProductStateModifiedDate, SqlDbType.DateTime, null, ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft, false, false);
            AddDbColumn<ColumnIds>(Localization.WillBeRetired, ColumnIds.ProductRejectedFrom, SqlDbType.DateTime, null, ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft, false, false);
            // bolOS is 1 exactly when the product category is 1; registry rows give 0.
            AddDbColumn<ColumnIds>(Localization.coOs, ColumnIds.bolOS, SqlDbType.Bit, null, ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft, false, false);
            AddDbColumn<ColumnIds>(Localization.ProductCpe, ColumnIds.ProductCpe, SqlDbType.NVarChar, null, ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft, false, false);
            AddDbColumn<ColumnIds>(Localization.VendorCpe, ColumnIds.VendorCpe, SqlDbType.NVarChar, null, ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft, false, false);

            // TempKeyId is built in SQL as 'p_' plus the installed product id, 'i_' plus the
            // installation id and 'l_' plus the license item id, with nulls as 0. For example,
            // product 12 with installation 340 and no license gives p_12i_340l_0. Registry rows
            // use only 'p_' plus the uninstall entry id. It is the only data column added with
            // true.
            AddDataColumn("TempKeyId", true);

            // These values are not declared as display columns but are read from rowData.
            // intInstHistId and intLicHistId choose the RecordKind icon, bError the error icon,
            // ProductId the product link and intLicHistId the license link.
            AddDataColumn("intInstHistId");
            AddDataColumn("intLicHistId");
            AddDataColumn("bError");
            AddDataColumn("intLicHistItemId");
            AddDataColumn("ProductId");
            AddDataColumn("LicTypeId");
            AddDataColumn("LicKindId");
            // In the installation branch, LicStatusId is 2 when license coverage matches, then 5
            // for a vInstTrial match, 6 for a vLicTrans match, 3 for product types 1, 3 or 4, and
            // 1 otherwise. The registry part gives 0.
            AddDataColumn("LicStatusId");
            // 0 for every row of the first query part and 1 for every registry row.
            AddDataColumn("IsUnrecognizedSw");

            // Custom columns come from LicHistCust and ProductCust with the license and product
            // prefixes. The query joins these tables as CLICHIST and CPC; the registry part joins
            // them on 1 = 0, so that part gets only nulls from them.
            AddCustomColumns("LicHistCust", PrefixLicense, null, Localization.License.ToLower(), "");
            AddCustomColumns("ProductCust", PrefixProduct, null, Localization.Product.ToLower(), "");
        }
        /// <summary>
        /// The default sort is the RecordKind text, so rows of the same kind name appear together.
        /// </summary>
        public override string DefaultSortExpression()
        {
            return "[RecordKind]";
        }
    }
}
