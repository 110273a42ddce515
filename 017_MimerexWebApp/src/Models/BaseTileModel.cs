/*
 * Maps knowledge, service, object and news records onto one tile view model and renders it as
 * HTML. Each static factory copies the record's fields, sets the tile type and builds the link
 * with UrlHelper.Action. Html draws the shared tile partial view through a controller that
 * GetController creates on first use and keeps in an AsyncLocal, so later tiles in the same async
 * flow reuse it. The controller is built from the current HttpContext, so Html needs to run while
 * a request is active.
 */
using Mimerex.API;
using Mimerex.API.AI.Model;
using Mimerex.API.Utils;
using Mimerex.WebApp.Infrastructure;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc.Abstractions;
using Microsoft.AspNetCore.Mvc.Controllers;
using Microsoft.AspNetCore.Routing;
using System;
using System.Collections.Generic;
using System.Threading;
using Mimerex.WebApp.Resources;
using ActionContext = Microsoft.AspNetCore.Mvc.ActionContext;
using ControllerContext = Microsoft.AspNetCore.Mvc.ControllerContext;
using Controller = Mimerex.WebApp.Infrastructure.Controller;
using UrlHelper = Mimerex.WebApp.Infrastructure.UrlHelper;

namespace Mimerex.WebApp.Models
{
  public class BaseTileModel
  {
    /// <summary>
    /// One controller per async execution context. It is filled lazily by GetController and then
    /// reused by every tile rendered in that flow.
    /// </summary>
    private static AsyncLocal<Controller> LocalController = new AsyncLocal<Controller>();

    public BaseTileModel()
    {
      this.HideIcon = false;
    }

    public virtual List<TileValuesModel> Properties { get; set; } = new List<TileValuesModel>();

    public virtual string SortType { get; set; } = "";

    public TileIconModel Icon { get; set; } = new TileIconModel();

    public int Id { get; set; }

    public string Name { get; set; }

    public string ShortName
    {
      get
      {
        // A null Name skips the cut because null?.Length > 50 is false. A 60-character name
        // becomes its first 49 characters followed by Localization.Dots.
        if (this.Name?.Length > 50)
        {
          return this.Name.Substring(0, 49) + Localization.Dots;
        }
        return this.Name;
      }
    }

    public string Url { get; set; }

    public virtual TileType Type { get; set; }

    public SuggestionRowType RowType { get; set; }

    public bool HideIcon { get; set; }

    public bool DontUseHref { get; set; }

    public bool IsExternal { get; set; }

    public int? ExternalId { get; set; }

    public bool Displayed { get; set; }

    public double FeedbackPositiveCount { get; set; }

    public double FeedbackNegativeCount { get; set; }

    public int? FeedbackScore { get; set; }

    public DateTime? CreatedDate { get; set; }

    public virtual string Html
    {
      get
      {
        Controller controller = this.GetController();
        string viewName = "~/Views/Shared/Tiles/_Tile.cshtml";
        // The tile itself is the view model, so the partial reads the properties set by the
        // factories.
        return controller.RenderPartialView(viewName, this, null);
      }
    }

    public string Description { get; set; }

    public double? Similarity { get; set; }

    public string SimilarityValue
    {
      get
      {
        // The "0" format rounds to a whole number, so 87.6 becomes "88%". Without a similarity the
        // result is null, not an empty string.
        return !Similarity.HasValue ? null : Similarity.Value.ToString("0") + "%";
      }
    }
    public bool IsAutomaticallyTranslated { get; set; }

    public static BaseTileModel GetKnowledgeTileFromModel(KnowledgeTile knowledge)
    {
      // A stored knowledge Url wins over the internal Knowledge/Index link. IsExternal is true
      // exactly when that stored Url is present.
      BaseTileModel tile = new BaseTileModel()
      {
        Id = knowledge.Id,
        Name = knowledge.Name,
        Description = knowledge.Description,
        Type = TileType.Knowledge,
        Similarity = knowledge.Similarity,
        Url = knowledge.Url ?? UrlHelper.Action("Index", "Knowledge", new
        {
          id = knowledge.Id
        }),
        IsExternal = knowledge.Url != null
      };
      return tile;
    }

    public static BaseTileModel GetServiceTileFromModel(ServiceTile service)
    {
      // Similarity falls back to MajorIncidentScore only when the score is non-zero. A null
      // similarity with score 0.0 stays null, while a score of 42 gives 42.
      BaseTileModel tile = new BaseTileModel()
      {
        Id = service.Id,
        Name = service.Name,
        Description = service.Description,
        Type = TileType.Service,
        Similarity = service.Similarity ?? (service.MajorIncidentScore != 0.0 ? new double?(service.MajorIncidentScore) : new double?()),
        Url = UrlHelper.Action("SectionDetail", "Section", new
        {
          id = service.Id
        }),
        SortType = "sections",
        Icon = new TileIconModel()
        {
          BackgroundColor = service.TileBackgroundColor,
          ImgId = service.IconId,
          TileType = service.TileType
        }
      };
      return tile;
    }

    public static BaseTileModel GetObjectTileFromModel(ObjectTile obj)
    {
      // The object's Path fills Description, and only the icon image id is copied, not colors.
      BaseTileModel tile = new BaseTileModel()
      {
        Id = obj.Id,
        Name = obj.Name,
        Description = obj.Path,
        Type = TileType.Object,
        Similarity = obj.Similarity ?? (obj.MajorIncidentScore != 0.0 ? new double?(obj.MajorIncidentScore) : new double?()),
        Url = UrlHelper.Action("Index", "Object", new
        {
          id = obj.Id
        }),
        Icon = new TileIconModel()
        {
          ImgId = obj.IconId
        }
      };
      return tile;
    }

    public static BaseTileModel GetNewsTileFromModel(NewsToShow news)
    {
      // A ProviderId above zero routes to ProviderNews with the provider id and marks the tile
      // external. Otherwise News/ShowNews is used. Displayed mirrors the read flag.
      BaseTileModel tile = new BaseTileModel()
      {
        Id = news.id,
        Name = news.Subject,
        Description = news.Text,
        HideIcon = true,
        Type = TileType.News,
        CreatedDate = news.CreatedDate,
        Url = news.ProviderId > 0 ? UrlHelper.Action("Index", "ProviderNews", new
        {
          id = news.id,
          provider = news.ProviderId
        }) : UrlHelper.Action("ShowNews", "News", new
        {
          id = news.id
        }),
        IsExternal = news.ProviderId > 0,
        Displayed = news.Read,
        IsAutomaticallyTranslated = news.IsAutomaticallyTranslated
      };
      return tile;
    }

    private Controller GetController()
    {
      // Builds the controller only once per async flow. It gets minimal route values and an empty
      // action descriptor, which is just enough context for RenderPartialView.
      if ((object) BaseTileModel.LocalController.Value == null)
      {
        RouteData routeData = new RouteData();
        routeData.Values.Add("action", "RenderPartialView");
        routeData.Values.Add("controller", "Controller");
        ControllerActionDescriptor actionDescriptor = new ControllerActionDescriptor();
        ActionContext actionContext = new ActionContext((HttpContext) new HttpContextAccessor().HttpContext, routeData, (ActionDescriptor) actionDescriptor);
        BaseTileModel.LocalController.Value = new Controller("", AppIds.SD)
        {
          ControllerContext = new ControllerContext(actionContext)
        };
      }
      return BaseTileModel.LocalController.Value;
    }
  }
}
