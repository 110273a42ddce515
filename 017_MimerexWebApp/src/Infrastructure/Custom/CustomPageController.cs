/*
 * Base for custom ticket forms: Index builds a DynamicModel from the request and fills the header
 * selector, then either configures controls for first display or, when the form is posted, reads
 * the fields, resolves requester and requested-for person, composes the body and hands it to an
 * overridable Process or approval hook before redirecting. Derived pages override LoadPage,
 * ConfigControls, Process and the approval hooks, and inside them call CreateTicket, the field
 * writers and the TicketApproval helpers. Index sets Model, RequestedForPersonId and
 * RedirectTicketId before calling the hooks, and CreateTicket, Redirect and the attachment and
 * cost accessors read them back. Approve fills approval data in ViewBag and then runs the same
 * Index flow.
 */
using Mimerex.API.SD;
using Mimerex.API.SD.Exceptions;
using Mimerex.API.Utils;
using Mimerex.Global;
using Mimerex.WebApp.Models;
using Mimerex.WebApp.Service.SD.Ticket;
using Mimerex.WebApp.Models.Database;
using Mimerex.WebApp.Models.Exceptions;
using Mimerex.WebApp.Resources;
using Mimerex.WebApp.Mappers.SD.Ticket;
using Mimerex.WebApp.Service.SD.Ticket.Interfaces;
using Mimerex.WebApp.Shared.Enums;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Infrastructure.Data;
using Dapper.Contrib.Extensions;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.CSharp.RuntimeBinder;
using System;
using System.Collections.Generic;
using System.Net;
using System.Resources;
using System.Text;
using System.Text.Json;

namespace Mimerex.WebApp.Infrastructure.Custom
{
    /// <summary>
    /// Every virtual hook here is empty, so a derived page only does work in the steps it
    /// overrides.
    /// </summary>
    public class CustomPageController : CustomPageBaseController
	{
		/// <summary>
		/// Declared with new, so it hides the base member of the same name; code that works through
		/// the base type reaches the other member.
		/// </summary>
		public new ResourceManager CustomResources;
		private readonly IHttpContextAccessor httpContextAccessor;
		protected HdTicketCreator TicketCreator;

		/// <summary>
		/// Hides Controller.HttpContext with the context taken from the accessor once, in the
		/// constructor.
		/// </summary>
		public new HttpContext HttpContext { get; }

		private string _FileUploadListCtrl1Id = "FileUploadListCtrl1";
		/// <summary>
		/// Protected so a derived page can point it at another cost control, or set it to null or
		/// empty to make CostCtrl null and skip UpdateTicketCost.
		/// </summary>
		protected string CostCtrlId = "CostCtrl";

		/// <summary>
		/// Loads the current person's record, binds the ticket creator to this request, and
		/// switches to HTML bodies when the request carries a "BodyHtmlUniqueidUploadId" parameter,
		/// whatever its value.
		/// </summary>
		public CustomPageController(IHttpContextAccessor httpContextAccessor): base()
		{
			HttpContext = httpContextAccessor.HttpContext;
			this.httpContextAccessor = httpContextAccessor;
			PersonContacts = tPerson.Get(PersonPrincipal.CurrentPerson.iPersonId);
			TicketCreator = new HdTicketCreator(HttpContext);
			IsHtmlText = HttpContext.GetParam("BodyHtmlUniqueidUploadId") != null;
		}

		/// <summary>
		/// Set by Index; the accessors and helpers below cast it to DynamicModel, so they need
		/// Index to have run first.
		/// </summary>
		protected dynamic Model { get; set; }

		public virtual void Load()
		{
		}

		/// <summary>
		/// Rebuilt from the model on every read rather than cached.
		/// </summary>
		protected string TicketBody { get { return MakeBody(); } }

		protected tPerson PersonContacts { get; set; }

		/// <summary>
		/// Default attachments for every CreateTicket overload that takes none, and for the
		/// approval wrappers.
		/// </summary>
		protected AttachmentsModel FileUploadListCtrl1
		{
			get
			{
				if (String.IsNullOrEmpty(_FileUploadListCtrl1Id))
					return null;
				else
					return ((DynamicModel)Model).GetControl<AttachmentsModel>(_FileUploadListCtrl1Id);
			}
		}

		protected WorkTimeCostModel CostCtrl
		{
			get
			{
				if (string.IsNullOrEmpty(CostCtrlId))
					return null;
				else
					return ((DynamicModel)Model).Cost[CostCtrlId];
			}
		}

		protected int RedirectTicketId { get; set; }
		protected int? RequestedForPersonId { get; set; }

		protected bool IsHtmlText { get; private set; }

		public ActionResult Index()
		{
			Model = new DynamicModel(HttpContext);
			SectionAndUserSelectorModel selectorModel = new SectionAndUserSelectorModel(HttpContext);
			
			// The relation is only looked up when the form was opened from an existing ticket.
			if (selectorModel.LinkedTicketId > 0)
				selectorModel.Relation = TicketRelationMapper.ToTicketRelationViewModel(DIContainerAccessor.Get<ITicketRelationService>().GetByCompositeId(selectorModel.RelCompositeId));

			Mimerex.API.Utils.CacheUtil.TryGetFromCache(CacheIdUtils.UserContactDetails(), out UserContactsModel cachedContactsModel);

			// For the guest requester only, contact details cached earlier replace the guest
			// person's own contact fields in the header.
			if (selectorModel.RequesterPerson.iPersonId == tPerson.GetGuestPersonId() && cachedContactsModel != null)
			{
				selectorModel.RequesterPerson.sPerson = cachedContactsModel.sPerson;
				selectorModel.RequesterPerson.sPersonEmail = cachedContactsModel.sPersonEmail;
				selectorModel.RequesterPerson.Email2 = cachedContactsModel.Email2;
				selectorModel.RequesterPerson.sPersonPhone = cachedContactsModel.sPersonPhone;
				selectorModel.RequesterPerson.Phone2 = cachedContactsModel.Phone2;
				selectorModel.RequesterPerson.sPersonMobile = cachedContactsModel.sPersonMobile;
				selectorModel.RequesterPerson.sPersonCompany = cachedContactsModel.sPersonCompany;
				selectorModel.RequesterPerson.sPersonDepartment = cachedContactsModel.sPersonDepartment;
				selectorModel.RequesterPerson.sPersonOffice = cachedContactsModel.sPersonOffice;
				selectorModel.RequesterPerson.sPersonWorkPosition = cachedContactsModel.sPersonWorkPosition;
				selectorModel.RequesterPerson.mPersonContact = cachedContactsModel.mPersonContact;
			}

			ViewBag.NewTicketHeaderModel = selectorModel;

			InitCustomResources(Model);

			SetFormHeading(selectorModel.liHdTicketHdSectionId, selectorModel.LinkedTicketId > 0);

			// Runs after the model, header and heading are in place, so an override can use or
			// change them.
			LoadPage();

			// Set before any Process hook runs so tickets created there carry the service catalog
			// flag.
			TicketCreator.ServiceCatalog = selectorModel.IsServiceCatalog();

			// The presence of "__fields__" marks a posted form; without it the page is shown for
			// the first time.
			if (HttpContext.Request.HttpContext.GetParam("__fields__") != null)
			{
				try
				{
					((DynamicModel)Model).FetchFromRequest(ModelState);
					// Requester precedence: "liHdTicketUserPersonId", then "personId", then the
					// signed-in person. A non-numeric value makes int.Parse throw FormatException,
					// which the catch below turns into a model error.
					tPerson requester;
					if (HttpContext.Request.HttpContext.GetParam("liHdTicketUserPersonId") != null)
						requester = tPerson.Get(int.Parse(HttpContext.Request.HttpContext.GetParam("liHdTicketUserPersonId")));
					else if (HttpContext.Request.HttpContext.GetParam("personId") != null)
						requester = tPerson.Get(int.Parse(HttpContext.Request.HttpContext.GetParam("personId")));
					else
						requester = PersonPrincipal.CurrentPerson;
					TicketCreator.Requester = requester;
					int ticketId = 0;
					if (HttpContext.Request.HttpContext.GetParam("iHdTicketId") != null)
						ticketId = int.Parse(HttpContext.Request.HttpContext.GetParam("iHdTicketId"));
					int? requestedForPersonId = null;
					bool requestedForEnabled = HttpContext.Request.HttpContext.GetCheckboxValue("RequestedForEnabled");
					if (requestedForEnabled)
					{
						string personIdString = HttpContext.Request.HttpContext.GetParam("RequestedForSuggestionHelper");
						int personId;
						if (int.TryParse(personIdString, out personId))
							requestedForPersonId = personId;
						if (!requestedForPersonId.HasValue)
						{
							ModelState.AddModelError("RequestedForSuggestionHelper", Localization.FillInThisField);
						}
						else if (!tPerson.IsPersonTicketRequesterAuthority(TicketCreator.Requester.iPersonId))
						{
							ModelState.AddModelError("RequestedForSuggestionHelper", Localization.RequesterIsNotTicketRequestAuthority);
						}
					}

					// The body is built before the validity check, after FetchFromRequest has
					// filled the model.
					string body = MakeBody();
					// Errors added by FetchFromRequest or by the requested-for checks skip
					// processing and redisplay the form.
					if (ModelState.IsValid)
					{
						if (requestedForEnabled && requestedForPersonId.HasValue)
							RequestedForPersonId = requestedForPersonId.Value;
						RedirectTicketId = 0;
						// ViewBag.Action is "Approval" only when the request came in through
						// Approve.
						if (ViewBag.Action == "Approval")
						{
							TicketApprovalModel model = ViewBag.TicketApprovalModel as TicketApprovalModel;
							// The approval model's ticket id replaces any "iHdTicketId" read from
							// the request.
							ticketId = model.TicketId;
							if (Request.HttpContext.GetParam("approve") != null)
							{
								RedirectTicketId = ticketId;
								ProcessApprovalAccept(ticketId, body);
							}
							else if (Request.HttpContext.GetParam("reject") != null)
							{
								RedirectTicketId = ticketId;
								ProcessApprovalReject(ticketId, body);
							}
						}
						else
							Process(body);
						// Reached after any branch, including an approval post that has neither
						// "approve" nor "reject", in which case no hook runs.
						return Redirect();
					}
				}
				catch (ValidationException ex)
				{
					// The exception's field is mapped to a request parameter key so the error
					// shows beside the matching input.
					ModelState.AddModelError(((DynamicModel)Model).GuessRequestParamKey(ex.Field), ex.Message);
				}
				catch (FormatException ex)
				{
					ModelState.AddModelError("", ex.Message);
				}
				catch (SlaAccessException ex)
				{
					ModelState.AddModelError("", ex.Message);
				}
				catch (Exception ex)
				{
					ModelState.AddModelError("", StringLib.ExplodeException(ex));
				}
			}
			else
			{
				// Runs only for a first display; a failed post redisplays without calling it
				// again.
				ConfigControls();
			}
			return View(Model);
		}

		/// <summary>
		/// The heading depends on the section's ticket type and on whether a linked ticket is
		/// present; an unknown section leaves ViewBag.FormHeading unset.
		/// </summary>
		public void SetFormHeading(int sectionId, bool linkedTicket)
		{
			tHdSection section = tHdSection.Get(sectionId, false);
			if (section != null)
			{
				ViewBag.FormHeading = tHdSection.GetFormHeading(section.TicketTypeId, linkedTicket);
			}
		}

		/// <summary>
		/// A missing "approvalItemId" leaves the id at 0, and any failure to load the item becomes
		/// a 404. Calling Index afterwards lets the same form handle both the display and the
		/// approve or reject post.
		/// </summary>
		public ActionResult Approve()
		{
			int approvalItemId = 0;
			if (Request.HttpContext.GetParam("approvalItemId") != null)
				approvalItemId = int.Parse(Request.HttpContext.GetParam("approvalItemId"));
			TicketApprovalModel model = new TicketApprovalModel();
			try
			{
				model.SetByApprovalItemId(approvalItemId);
			}
			catch
			{
				throw new CustomHttpException(HttpStatusCode.NotFound);
			}

			ViewBag.TicketApprovalModel = model;
			ViewBag.TicketId = model.TicketId;
			ViewBag.Action = "Approval";
			ViewBag.ApprovalActionLabel = Localization.ApproveOrReject;
			return Index();
		}

		protected virtual void Process(string ticketBody) { }
		protected virtual void ProcessApprovalAccept(int iHdTicketId, string ticketBody) { }
		protected virtual void ProcessApprovalReject(int iHdTicketId, string ticketBody) { }

		protected virtual void ConfigControls() { }

		protected virtual void LoadPage() { }

		/// <summary>
		/// A "Popup" value of exactly "True" shows an empty popup view. Otherwise the browser goes
		/// to the ticket in RedirectTicketId, or to the application root when it is 0.
		/// </summary>
		protected virtual ActionResult Redirect()
		{
			string targetUrl = "~";

			if (Request.HttpContext.GetParam("Popup") == "True")
			{
				return View("PopupEmpty");
			}

			if (RedirectTicketId > 0)
			{
				targetUrl = "~/Ticket/" + RedirectTicketId.ToString();
			}

			return new RedirectResult(targetUrl);
		}

		/// <summary>
		/// Resolves the section by name; an unknown name throws through GetSection.
		/// </summary>
		protected void AppendRequiredColumns(string sectionName, string columnControlName)
		{
			AppendRequiredColumns(GetSection(sectionName).iHdSectionId, columnControlName);
		}

		protected void AppendRequiredColumns(int sectionId, string columnControlName)
		{
			((DynamicModel)Model).GetControl<ColumnsControl>(columnControlName).AppendColumns(sectionId, true);
		}

		protected object InitControl(Type type, string name)
		{
			return ((DynamicModel)Model).GetControl(type, name);
		}

		private tHdSection GetSection(string sectionName)
		{
			tHdSection section = tHdSection.GetByName(sectionName);
			if (section == null)
				throw new Exception(String.Format("Service '{0}' not found", sectionName));
			return section;
		}

		/// <summary>
		/// beginName is true when the given name equals the type's BeginName, and callers use it to
		/// decide which ticket becomes the begin of the link.
		/// </summary>
		private int GetRelationId(string relationName, out bool beginName)
		{
			TicketRelationType relType = TicketRelationType.Get(relationName) ?? throw new Exception(String.Format("Relation type '{0}' not found", relationName));

			beginName = relType.BeginName == relationName;
			return relType.id;
		}

		/// <summary>
		/// The low four bits of the enum value give the relation type and the bits above give the
		/// direction. Direction 1 makes this ticket the begin; direction 2 makes the related ticket
		/// the begin. Example: 0x21 gives type 1 and direction 2, so the related ticket becomes the
		/// begin. Any other direction throws.
		/// </summary>
		private void MakeLink(int relatedTicketId, int thisTicketId,
			TicketRelationType.SystemTicketRelationType wellKnownType)
		{
			int beginTicketId, endTicketId; // Musí to být takhle nezávisle, protože typ je sám o sobě buď LeftOf, nebo RightOf.
			int type = (int)wellKnownType & 0xF;
			int direction = (int)wellKnownType >> 4;
			if (direction == 1)
			{
				beginTicketId = thisTicketId;
				endTicketId = relatedTicketId;
			}
			else if (direction == 2)
			{
				beginTicketId = relatedTicketId;
				endTicketId = thisTicketId;
			}
			else
				throw new ArgumentException(null, "wellKnownType");

			MakeLink(beginTicketId, endTicketId, type);
		}

		/// <summary>
		/// Inserts a single relation row through the scope's connection, passing the scope's
		/// transaction.
		/// </summary>
		private void MakeLink(int beginTicketId, int endTicketId, int ticketRelationType)
		{
			TicketRelation ticketLink = new TicketRelation
			{
				TicketRelationTypeId = ticketRelationType,
				BeginHdTicketId = beginTicketId,
				EndHdTicketId = endTicketId
			};

			using(ScopeInfo scope = ConnectionScope.Get())
			{
				scope.Connection.Insert(ticketLink, scope.Transaction);
			}
		}

		/// <summary>
		/// When the name is the relation's begin name, this ticket becomes the begin; otherwise the
		/// related ticket does.
		/// </summary>
		private void MakeLink(int relatedTicketId, int thisTicketId, string thisLinkType)
		{
			int beginTicketId, endTicketId;
			int relationType = GetRelationId(thisLinkType, out bool beginName);
			if (beginName)
			{
				beginTicketId = thisTicketId;
				endTicketId = relatedTicketId;
			}
			else
			{
				beginTicketId = relatedTicketId;
				endTicketId = thisTicketId;
			}

			MakeLink(beginTicketId, endTicketId, relationType);
		}

		/// <summary>
		/// Links only when both "_linkedTicketId" and "RelationCid" parse to positive numbers. The
		/// relation's begin name is passed, so when GetRelationId reports a begin match, the form's
		/// linked ticket becomes the begin and TargetTicketId the end.
		/// </summary>
		protected virtual void ProcessLinkedTicket(int TargetTicketId)
		{
			int ticketId, relationCid;
			if (int.TryParse((string)HttpContext.Request.Form["_linkedTicketId"], out ticketId) &&
				ticketId > 0 &&
				int.TryParse((string)HttpContext.Request.Form["RelationCid"], out relationCid) &&
				relationCid > 0)
			{
				var relation = DIContainerAccessor.Get<ITicketRelationService>().GetByCompositeId(relationCid);
				MakeLink(TargetTicketId, ticketId, relation.RelationBeginName);
			}
		}

		/// <summary>
		/// The cost is written only when the control exists and is visible.
		/// </summary>
		protected virtual void UpdateTicketCost(int ticketId)
		{
			if (CostCtrl != null)
			{
				if (CostCtrl.Visible)
				{
					CostCtrl.UpdateTicket(ticketId);
				}
			}
		}

		protected int CreateTicket(string section, string subject, string ticketBody)
		{
			return CreateTicket(section, subject, ticketBody, null, null, null, FileUploadListCtrl1);
		}

		protected int CreateTicket(string section, string subject, string ticketBody, AttachmentsModel attachments)
		{
			return CreateTicket(section, subject, ticketBody, null, null, null, attachments);
		}

		/// <summary>
		/// The link type is given by name and resolved to an id and a direction before delegating.
		/// </summary>
		protected int CreateTicket(string section, string subject, string ticketBody, int? rootTicketId, string linkType)
		{
			bool rootIsLinkBegin;
			int linkTypeId = GetRelationId(linkType, out rootIsLinkBegin);

			return CreateTicket(section, subject, ticketBody, rootTicketId, linkTypeId, rootIsLinkBegin, FileUploadListCtrl1);
		}
		protected int CreateTicket(string section, string subject, string ticketBody, int? rootTicketId, string linkType, AttachmentsModel attachments)
		{
			bool rootIsLinkBegin;
			int linkTypeId = GetRelationId(linkType, out rootIsLinkBegin);

			return CreateTicket(section, subject, ticketBody, rootTicketId, linkTypeId, rootIsLinkBegin, attachments);
		}

		protected int CreateTicket(string section, string subject, string ticketBody,
			int rootTicketId, TicketRelationType.SystemTicketRelationType linkToRootTicket)
		{
			return CreateTicket(section, subject, ticketBody, rootTicketId, linkToRootTicket, FileUploadListCtrl1);
		}

		/// <summary>
		/// Decoded like MakeLink: the low four bits select the type, and a direction of 2 makes the
		/// root the link begin. Every other direction, 1 included, gives false instead of throwing.
		/// </summary>
		protected int CreateTicket(string section, string subject, string ticketBody,
			int rootTicketId, TicketRelationType.SystemTicketRelationType linkToRootTicket, AttachmentsModel attachments)
		{
			int type = (int)linkToRootTicket & 0xF;
			bool rootIsLeftOfTargetTicket = (((int)linkToRootTicket) >> 4) == 2;

			TicketRelationType linkType = TicketRelationType.Get(type);
			if (linkType == null)
				throw new ArgumentException(null, "linkType");

			return CreateTicket(section, subject, ticketBody, rootTicketId, linkType.id, rootIsLeftOfTargetTicket, attachments);
		}

		protected int CreateTicket(string section, string subject, string ticketBody, int? rootTicketId, int? linkTypeId, bool? rootIsLinkBegin)
		{
			return CreateTicket(section, subject, ticketBody, rootTicketId, linkTypeId, rootIsLinkBegin, FileUploadListCtrl1);
		}

		/// <summary>
		/// Creates the ticket and its optional link to a root ticket in one transaction that is
		/// committed only after both steps succeed.
		/// </summary>
		protected int CreateTicket(string section, string subject, string ticketBody, int? rootTicketId, int? linkTypeId, bool? rootIsLinkBegin, AttachmentsModel attachments)
		{
			int ticketId = 0;
			using(var scope = ConnectionScope.Get())
			{
				scope.BeginTransaction();
				tHdSection tHdSection = GetSection(section);
				// When someone other than the requester is named, a "heading: name" line goes
				// before the body. Example: requester 5 and requested-for 7 give "<localized
				// heading>: <person 7's name>" followed by "\r\n" and the body, or the
				// HTML-encoded line followed by "<br />" when bodies are HTML.
				if (RequestedForPersonId.HasValue && TicketCreator.Requester.iPersonId != RequestedForPersonId)
				{
					int columnHeadingId = tColumn.GetId("RequestedForPersonId", "tHdTicket");
					string headingName = tColumn.LocalizedColumnName(columnHeadingId, tHdSection.DefaultLanguageId);

					string textToAppend = headingName + ": " + tPerson.Get(RequestedForPersonId.Value).sPerson;

					ticketBody = IsHtmlText ? StringLib.HtmlEncode2(textToAppend, true) + "<br />" + ticketBody :
											  textToAppend + "\r\n" + ticketBody;
				}
				TicketCreator.HdSectionId = tHdSection.iHdSectionId;
				TicketCreator.Subject = subject;
				TicketCreator.Text = ticketBody;
				if (IsHtmlText)
				{
					TicketCreator.HtmlText = ticketBody;
				}

				TicketCreator.IntextGuid = Model.TicketBodyGuid;
				
				// Required columns are not enforced at this stage, yet a RequiredFieldsException
				// is still mapped below.
				TicketCreator.IgnoreRequiredColumns = true;
				// Without a requested-for person, the requester fills that field.
				TicketCreator.RequestedForPersonId = RequestedForPersonId.HasValue ? RequestedForPersonId.Value : TicketCreator.Requester.iPersonId;

				// Guid.Empty stands for "no attachments" when none are given.
				Guid ticketBodyPersistPath = Guid.Empty;
				if (attachments != null)
				{
					ticketBodyPersistPath = attachments.UniqueUploadId;
				}
				int requestId = -1;
				try
				{
					TicketCreator.CreateNewHdTicket(
						null, ticketBodyPersistPath, out ticketId, out requestId, (DynamicModel)Model);
				}
				catch (Mimerex.API.SD.Exceptions.RequiredFieldsException ex)
				{
					// Turned into a ValidationException with an empty field so Index records it as
					// a model error.
					throw new ValidationException("",
						Localization.MissingRequiredCustomForm, ex.GetEmptyColumns());
				}

				// A link is made only when the root id is positive and both the link type and the
				// direction are given; if the root is the begin, it becomes BeginHdTicketId.
				if (rootTicketId != null && rootTicketId > 0 && linkTypeId != null && rootIsLinkBegin != null)
				{
					if (rootIsLinkBegin.Value)
						MakeLink(rootTicketId.Value, ticketId, linkTypeId.Value);
					else
						MakeLink(ticketId, rootTicketId.Value, linkTypeId.Value);
				}
				scope.CommitTransaction();
			}
			// Only the first ticket created during a request becomes the redirect target, unless
			// an approval has already set one.
			if (RedirectTicketId == 0)
				RedirectTicketId = ticketId;

			return ticketId;
		}

		/// <summary>
		/// Returns null before Index has created the model; otherwise returns the HTML or
		/// plain-text rendering, chosen by IsHtmlText.
		/// </summary>
		protected string MakeBody()
		{
			StringBuilder body = new StringBuilder();
			if (Model == null)
				return null;
			if (IsHtmlText)
				((DynamicModel)Model).MakeBodyHtml(body);
			else
				((DynamicModel)Model).MakeBody(body);
			return body.ToString();
		}

		/// <summary>
		/// Writes one value into the ticket's custom column table, "tHdTicketCust", for the given
		/// ticket.
		/// </summary>
		protected void WriteTicketCustField(int ticketId, string columnName, object value)
		{
			Mimerex.API.Common.Model.CustomColumnsModel model = new Mimerex.API.Common.Model.CustomColumnsModel();

			Mimerex.API.Common.Model.ColumnValue column = new Mimerex.API.Common.Model.ColumnValue()
			{
				ColumnName = columnName,
				Value = value
			};

			model.EntityId = ticketId;
			model.ColumnValues = new List<Mimerex.API.Common.Model.ColumnValue> { column };
			model.CustomTableName = "tHdTicketCust";

			Mimerex.API.Common.CustomColumn.UpdateValues(model, false);
		}

		/// <summary>
		/// The value is stored as text via ToString, so it must not be null.
		/// </summary>
		protected void WriteTicketField(int ticketId, string columnName, object value)
		{
			Mimerex.API.SD.Ticket.UpdateColumnValue(ticketId, columnName, value.ToString());
		}

		protected void TicketApprovalAccept(int iHdTicketId, string ApprovalText, bool? HTML = null, int PersonId = 0, int NextStep = 0)
		{
			TicketApproval(iHdTicketId, ApprovalText, HTML, PersonId, NextStep, ApprovalResult.Accepted, false, FileUploadListCtrl1);
		}

		/// <summary>
		/// A rejection never sets a next approval step.
		/// </summary>
		protected void TicketApprovalReject(int iHdTicketId, string RejectText, bool? HTML = null, int PersonId = 0)
		{
			TicketApproval(iHdTicketId, RejectText, HTML, PersonId, 0, ApprovalResult.Rejected, false, FileUploadListCtrl1);
		}

		/// <summary>
		/// Same as TicketApprovalAccept, but without a next step and with the approval marked as
		/// finished.
		/// </summary>
		protected void TicketApprovalAcceptAndFinish(int iHdTicketId, string ApprovalText, bool? HTML = null, int PersonId = 0)
		{
			TicketApproval(iHdTicketId, ApprovalText, HTML, PersonId, 0, ApprovalResult.Accepted, true, FileUploadListCtrl1);
		}

		/// <summary>
		/// Finds the approval item waiting for PersonId, or for the signed-in person when PersonId
		/// is 0, and throws if the ticket or the item is missing. A 0 for NextStep or PersonId is
		/// passed on as null. When bodies are HTML, the model's body upload id goes to the
		/// approval.
		/// </summary>
		protected void TicketApproval(int iHdTicketId, string ApprovalText, bool? HTML = null,
			int PersonId = 0, int NextStep = 0, ApprovalResult ApprovalAction = ApprovalResult.Accepted, bool finishApproval = false, AttachmentsModel attachments = null)
		{
			var ticket = tHdTicket.Get(iHdTicketId);
			if (ticket == null)
				throw new TicketNotFoundException(iHdTicketId);
			var model = new TicketApprovalModel();
			int? approvalItemId = tHdTicketApproval.GetApprovalItemToApprove(
				iHdTicketId, ((PersonId == 0) ? PersonPrincipal.CurrentPersonId : PersonId));
			if (!approvalItemId.HasValue)
				throw new ApprovalException($"Approval item for ticket ID {iHdTicketId} not found");
			model.SetByApprovalItemId(approvalItemId.Value);
			model.Message = ApprovalText;
			model.FinishApproval = finishApproval;
			model.ApprovalResultTicket = ApprovalAction;
			model.NextApprovalSchemaItemId = NextStep == 0 ? null : NextStep;
			model.ApproverPersonId = PersonId == 0 ? null : PersonId;
			if (IsHtmlText)
			{
				model.UniqueUploadId = Model.TicketBodyGuid;
			}
			if(attachments != null)
			{
				model.Attachments = attachments;
			}
			model.Execute();
		}
	}
}
