/*
 * Serves the purchase order editor attached to a ticket. Index checks the caller's ticket role and
 * a per-state enable flag, then builds the view model from JSON stored in a ticket custom column,
 * enriched with current product, site and cost center data from the purchase order service. Save
 * writes that JSON and the total cost back to custom columns and pushes item prices to catalog
 * products. The Suggest actions answer autocomplete requests in two modes: "suggestion" searches
 * and returns at most 50 hits, and "value" resolves an already chosen entry. One service instance
 * per controller is shared by all actions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Mimerex.API.Common;
using Mimerex.API.Common.Model.Database;
using static Mimerex.API.Common.PersonRights;
using Mimerex.API.SD;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Infrastructure.Attributes;
using Mimerex.WebApp.Models;
using Mimerex.WebApp.Service.SD;
using Mimerex.WebApp.Service.SD.Interfaces;
using Mimerex.WebApp.ViewModels.SD.Ticket;
using Microsoft.AspNetCore.Mvc;
using Mimerex.WebApp.Resources;

namespace Mimerex.WebApp.Controllers.SD
{
  [AccessAuthorize(RequiredModules = AccessAuthorizeAttribute.ModulesCombination.SD)]
  public class PurchaseOrderController : Infrastructure.Controller
  {
    /// <summary>
    /// Created directly rather than injected, so every controller instance gets its own service.
    /// </summary>
    private readonly IPurchaseOrderService purchaseOrderService = new PurchaseOrderService();

    public PurchaseOrderController() : base("tickets", AppIds.SD) { }

    public ActionResult Index(int id)
    {
      var ticket = Ticket.GetById(id);

      // Flags are OR-ed, so holding any one of these three roles on the ticket is enough.
      TicketRoles roleRight = TicketRoles.Owner | TicketRoles.Operator | TicketRoles.RealWorker;
      bool accessByRole = PersonRights.HaveTicketRole(PersonPrincipal.CurrentPersonId, id, null, roleRight, false);

      // The flag is read for the ticket's current state, so enabling depends on the state, not on
      // the ticket.
      string poEnable = CustomColumn.GetValue("TicketStateCust", "PurchaseOrderEnable", ticket.TicketStateId, new System.Globalization.CultureInfo(PersonPrincipal.CurrentPerson.LocaleId()), DbProperty.DefaultTimeZone);
      // Only the exact string "1" enables the feature; empty, null or any other value counts as
      // disabled.
      bool poEnableBool = poEnable == "1";

      // Both checks must pass; failing either gives 403 before any purchase order data is read.
      if (!accessByRole || !poEnableBool)
      {
        throw new CustomHttpException(HttpStatusCode.Forbidden, Localization.AccessIsDenied);
      }

      string jsonData = CustomColumn.GetValue("tHdTicketCust", "PurchaseOrderDataJson", id, new System.Globalization.CultureInfo(PersonPrincipal.CurrentPerson.LocaleId()), DbProperty.DefaultTimeZone);

      PurchaseOrderViewModel viewModel = new PurchaseOrderViewModel();
      Models.SD.Ticket.PurchaseOrderJsonModel jsonModel;

      var settings = purchaseOrderService.CheckSettings();
      // All returns true on an empty settings list. When false, the view gets a model with only
      // this flag set and none of the data below.
      viewModel.SettingsComplete = settings.All(s => s.Correct);
      if (viewModel.SettingsComplete)
      {
        if (string.IsNullOrEmpty(jsonData))
        {
          jsonModel = new Models.SD.Ticket.PurchaseOrderJsonModel();
        }
        else
        {
          try
          {
            jsonModel = Newtonsoft.Json.JsonConvert.DeserializeObject<Models.SD.Ticket.PurchaseOrderJsonModel>(jsonData);

            // ToViewModel returns a new instance that replaces the one whose flag was set above,
            // so the flag is set again on the result.
            viewModel = viewModel.ToViewModel(jsonModel);
            viewModel.SettingsComplete = true;
          }
          catch
          {
            // Malformed stored JSON falls back to an empty model instead of failing the page, but
            // NewPurchaseOrder stays false because the column was not empty.
            jsonModel = new Models.SD.Ticket.PurchaseOrderJsonModel();
          }
        }

        viewModel.TicketId = id;
        viewModel.TicketName = ticket.sHdTicket;

        viewModel.Requester = ticket.sHdTicketUser;

        viewModel.Locale = PersonPrincipal.CurrentPerson.Get2CharLangCode();

        // Only a truly empty column marks the order as new.
        if (string.IsNullOrEmpty(jsonData))
        {
          viewModel.NewPurchaseOrder = true;
        }

        viewModel.ExchangeRateApiKey = DbProperty.PurchaseOrder_Currency_ExchangeRate_ApiKey;

        var requiredBy = CustomColumn.GetValue("tHdTicketCust", "PurchaseOrderRequiredBy", id, new System.Globalization.CultureInfo(PersonPrincipal.CurrentPerson.LocaleId()), DbProperty.DefaultTimeZone);
        // An empty or unparseable value leaves RequiredBy at its default; a parsed value keeps
        // only its date part.
        if (DateTime.TryParse(requiredBy, out DateTime requiredByDateTime))
        {
          viewModel.RequiredBy = requiredByDateTime.Date;
        }

        // A CreatedById of 0 means no creator was stored, so the current user and today's date are
        // filled in. They are persisted only when the form is saved.
        if (viewModel.CreatedById == 0)
        {
          viewModel.CreatedById = PersonPrincipal.CurrentPersonId;
          viewModel.Created = DateTime.Now.Date;
        }

        viewModel.CreatedBy = API.Common.Person.GetById(viewModel.CreatedById).sPerson;

        // Only itemId and quantity come from the stored JSON. Every other product field is looked
        // up again, so the page shows current catalog data. With no items, ProductsJson is left
        // unset.
        if (jsonModel.items != null && jsonModel.items.Any())
        {
          List<PurchaseOrderProductViewModel> products = new List<PurchaseOrderProductViewModel>();
          foreach (var item in jsonModel.items)
          {
            var productData = purchaseOrderService.GetProductData(item.itemId);

            productData.Quantity = item.quantity;

            products.Add(productData);
          }

          viewModel.ProductsJson = Newtonsoft.Json.JsonConvert.SerializeObject(products);
        }

        viewModel.SitesList = purchaseOrderService.GetSitesData();

        // Takes the first site flagged Main. Empty parts still keep their separators, so Street
        // "Main St" with nothing else gives "Main St, , , ".
        var mainSiteData = viewModel.SitesList.FirstOrDefault(s => s.Main);
        if (mainSiteData != null)
        {
          viewModel.MainSiteName = mainSiteData.Name;
          viewModel.MainSiteAddress = $"{mainSiteData.Street}, {mainSiteData.City}, {mainSiteData.State}, {mainSiteData.Country}";

          viewModel.MainSiteLogoId = mainSiteData.LogoId;
          viewModel.MainSiteCurrency = mainSiteData.Currency;
        }

        // Each service row is dynamic, so Id and Name are resolved at run time. Only an entry
        // whose Id equals the model's CostCenterId is preselected.
        viewModel.CostCenterList = purchaseOrderService.GetCostCenters().Select((dynamic t) => new Microsoft.AspNetCore.Mvc.Rendering.SelectListItem()
        {
          Value = t.Id.ToString(),
          Text = t.Name,
          Selected = t.Id == viewModel.CostCenterId
        });
      }

      return View("~/Views/SD/Ticket/PurchaseOrder.cshtml", viewModel);
    }

    [HttpPost]
    [ValidateAntiForgeryToken]
    public ActionResult Save(PurchaseOrderViewModel viewModel)
    {
      // The item list is rebuilt from the client's ProductsJson and replaces whatever ToJsonModel
      // produced for items.
      var jsonData = viewModel.ToJsonModel();

      var products = Newtonsoft.Json.JsonConvert.DeserializeObject<List<Models.SD.Ticket.PurchaseOrderJsonItemModel>>(viewModel.ProductsJson);

      jsonData.items = products;

      string jsonString = Newtonsoft.Json.JsonConvert.SerializeObject(jsonData);

      // The full order JSON and the total cost go into two separate custom column updates, in this
      // order. The total is formatted with the current culture's ToString.
      CustomColumn.UpdateValues(jsonData.ToCustomColumn(viewModel.TicketId, "PurchaseOrderDataJson", jsonString), false);

      CustomColumn.UpdateValues(jsonData.ToCustomColumn(viewModel.TicketId, "PurchaseOrderTotalCost", viewModel.TotalCostSite.ToString()), false);

      // Only items that carry a price update their catalog product. Each update's exception is
      // swallowed, so one failing product stops neither the others nor the redirect.
      foreach (var item in products.Where(i => i.price != null))
      {
        try
        {
          Mimerex.API.AM.ObjectProperty.Update(item.itemId, tblKind.KindCode.AMKIND_CATALOG_PRODUCT, item.price.ToString(), true, true);
        }
        catch (Exception)
        { }
      }

      // A popup returns to the empty popup page for the ticket; otherwise the user goes back to
      // the ticket detail page.
      if (viewModel.IsPopup)
      {
        return RedirectToAction("Index", "PopupEmpty", new { id = viewModel.TicketId, type = "ticket" });
      }
      else
      {
        return RedirectToAction(nameof(TicketController.Index), "Ticket", new { id = viewModel.TicketId });
      }
    }

    [HttpPost]
    public JsonResult SuggestProduct(SuggestQueryModel model, int? parentId = null)
    {
      // "suggestion" also needs parentId. A "suggestion" request without it is not "value" either,
      // so it ends in the BadRequest branch.
      if (model.Type == "suggestion" && parentId.HasValue)
      {
        List<PurchaseOrderProductViewModel> products = new List<PurchaseOrderProductViewModel>();

        var productsData = purchaseOrderService.SuggestProduct(model.Query, parentId.Value);

        // Results are cut to the first 50 before icon URLs are built. The icon URL carries the
        // icon cache version.
        foreach (dynamic productData in productsData.Take(50))
        {
          products.Add(new PurchaseOrderProductViewModel()
          {
            Id = productData.Id,
            Name = productData.Name,
            IconUrl = Url.DefaultAction("Icon", "Object", new { id = productData.IconId, v = CacheParams.ObjectIcons.Value }),

            Category = productData.Category,
            Price = productData.Price,
            PartNumber = productData.PartNumber,
            Quantity = productData.Quantity
          });
        }

        return Json(products);
      }
      else if (model.Type == "value")
      {
        return Json(new List<PurchaseOrderProductViewModel>());
      }
      else
      {
        throw new CustomHttpException(HttpStatusCode.BadRequest, $"Unrecognized ticket type {model.Type}");
      }
    }

    [HttpPost]
    public JsonResult SuggestCategory(SuggestQueryModel model, int? parentId = null)
    {
      // Same mode rules as SuggestProduct: a "suggestion" request without parentId gets
      // BadRequest.
      if (model.Type == "suggestion" && parentId.HasValue)
      {
        List<PurchaseOrderSuggestViewModel> suggest = new List<PurchaseOrderSuggestViewModel>();

        var categories = purchaseOrderService.SuggestCategory(model.Query, parentId.Value);

        foreach (dynamic category in categories.Take(50))
        {
          suggest.Add(new PurchaseOrderSuggestViewModel()
          {
            Id = category.Id,
            Name = category.Name,
            IconUrl = Url.DefaultAction("Icon", "Object", new { id = category.IconId, v = CacheParams.ObjectIcons.Value }),
          });
        }

        return Json(suggest);
      }
      else if (model.Type == "value")
      {
        return Json(new List<PurchaseOrderSuggestViewModel>());
      }
      else
      {
        throw new CustomHttpException(HttpStatusCode.BadRequest, $"Unrecognized ticket type {model.Type}");
      }
    }

    [HttpPost]
    public JsonResult SuggestVendor(SuggestQueryModel model)
    {
      // Vendor search has no parent scope, so any "suggestion" request is served.
      if (model.Type == "suggestion")
      {
        List<PurchaseOrderVendorViewModel> suggest = new List<PurchaseOrderVendorViewModel>();

        var vendors = purchaseOrderService.SuggestVendor(model.Query);

        foreach (dynamic vendor in vendors.Take(50))
        {
          suggest.Add(new PurchaseOrderVendorViewModel()
          {
            Id = vendor.Id,
            Name = vendor.Name,
            IconUrl = Url.DefaultAction("Icon", "Object", new { id = vendor.IconId, v = CacheParams.ObjectIcons.Value }),
            Street = vendor.Street,
            City = vendor.City,
            State = vendor.State,
            Country = vendor.Country,
            Phone = vendor.Phone,
            Email = vendor.Email,
            Web = vendor.Web,
            Currency = vendor.Currency
          });
        }

        return Json(suggest);
      }
      else if (model.Type == "value")
      {
        List<PurchaseOrderVendorViewModel> vendors = new List<PurchaseOrderVendorViewModel>();

        // An empty Query gives an empty list. A non-numeric Query makes int.Parse throw.
        if (!string.IsNullOrEmpty(model.Query))
        {
          var id = int.Parse(model.Query);
          var vendor = purchaseOrderService.GetVendorData(id);

          // An id with no matching vendor also yields an empty list, not an error.
          if (vendor != null)
          {
            vendors.Add(new PurchaseOrderVendorViewModel()
            {
              Id = vendor.Id,
              Name = vendor.Name,
              IconUrl = Url.DefaultAction("Icon", "Object", new { id = vendor.IconId, v = CacheParams.ObjectIcons.Value }),
              Street = vendor.Street,
              City = vendor.City,
              State = vendor.State,
              Country = vendor.Country,
              Phone = vendor.Phone,
              Email = vendor.Email,
              Web = vendor.Web,
              Currency = vendor.Currency
            });
          }
        }

        return Json(vendors);
      }
      else
      {
        // Any mode other than "suggestion" or "value" is rejected with 400.
        throw new CustomHttpException(HttpStatusCode.BadRequest, $"Unrecognized ticket type {model.Type}");
      }
    }
  }
}
