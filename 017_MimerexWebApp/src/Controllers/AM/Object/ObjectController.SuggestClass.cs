/*
 * Answers a class lookup with a JSON list of Id and Name pairs, in one of two modes chosen by the
 * request's Type. "suggestion" searches classes by the query text and returns at most 50 matches.
 * "value" takes a delimited list of class ids and looks each one up in turn. In both modes the
 * entry with Id 0 can be shown under a caller-supplied label in angle brackets, and any other Type
 * ends in a BadRequest error.
 */
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Infrastructure.Attributes;
using Mimerex.WebApp.Models.AM.Object.Redirect;

using System;
using System.Linq;
using System.Net;
using System.Threading.Tasks;

using Dapper;
using HtmlAgilityPack;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Mimerex.WebApp.Models.Nodes.Object;
using Mimerex.WebApp.Controllers.AM.Message;
using Mimerex.WebApp.Models.AM.Message;
using Mimerex.WebApp.Models;
using System.Collections.Generic;
using Mimerex.WebApp.Models.Database;
using static Mimerex.WebApp.Models.Database.tblDict;
using Mimerex.WebApp.Models.Nodes;
using System.Threading;
using Microsoft.AspNetCore.Authorization;
using Mimerex.WebApp.Infrastructure.Helpers;

namespace Mimerex.WebApp.Controllers.AM.Object
{
  [AccessAuthorize(Roles = "AnyAMRole", RequiredModules = AccessAuthorizeAttribute.ModulesCombination.AM)]
  public partial class ObjectController : Mimerex.WebApp.Infrastructure.Controller
  {
    [HttpPost]
    [OverrideAuthorization]
    [AccessAuthorize(RequiredModules = AccessAuthorizeAttribute.ModulesCombination.SDorAM)]
    public async Task<JsonResult> SuggestClassAsync(SuggestClassModel model, CancellationToken cancellationToken)
    {

      if (model.Type == "suggestion")
      {
        List<dynamic> classes = (await tblDict.GetAllClassesSuggestionAsync(model.Query, model.HideAllClasses, cancellationToken)).AsList();
        List<SuggestDictModel> suggests = new List<SuggestDictModel>();

        if (!string.IsNullOrEmpty(model.AllClassesLabel))
        {
          // The relabel runs on the full result before the 50-item cap, and only if the query
          // returned an entry with Id 0.
          dynamic allClassesItem = classes.Find(s => s.Id == 0);
          if (allClassesItem != null)
          {
            allClassesItem.Name = "<" + model.AllClassesLabel + ">";
          }
        }

        // Only the first 50 classes, in the order returned, reach the response.
        foreach (dynamic cl in classes.Take(50))
        {
          suggests.Add(new SuggestDictModel { Id = cl.Id, Name = cl.Name });
        }

        return Json(suggests);
      }
      else if (model.Type == "value")
      {
        // Only the first character of Delimiter splits the query, so "3,7" with "," yields ids 3
        // and 7, returned in that order.
        string[] modelGroupIds = model.Query?.Split(model.Delimiter[0]);
        List<SuggestDictModel> suggests = new List<SuggestDictModel>();

        // An empty or null query returns an empty list without any lookup.
        if (!string.IsNullOrEmpty(model.Query))
        {
          foreach (string modelGroupId in modelGroupIds)
          {
            // Each piece must parse as an integer or int.Parse throws, and ids with no class found
            // are skipped.
            dynamic classSuggestion = await tblDict.GetSpecificClassSuggestionAsync(int.Parse(modelGroupId), cancellationToken);

            if (classSuggestion != null)
            {
              if ((!string.IsNullOrEmpty(model.AllClassesLabel) && classSuggestion.Id == 0))
              {
                classSuggestion.Name = "<" + model.AllClassesLabel + ">";
              }

              suggests.Add(new SuggestDictModel { Id = classSuggestion.Id, Name = classSuggestion.Name });
            }
          }
        }

        return Json(suggests);
      }
      else
      {
        throw new CustomHttpException(HttpStatusCode.BadRequest, String.Format("Unrecognized ticket type {0}", model.Type));
      }
    }
  }
}
