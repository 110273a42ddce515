/*
 * Backs suggest-style fields with column values and translates values on demand. Suggest either
 * searches the values for a column or resolves the values already in a field into display records.
 * Before that, it stamps performance headers tagged with the column id. Translate returns the
 * original text unchanged when automatic translation is off and maps each translation failure to a
 * localized message.
 */
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Infrastructure.Attributes;
using Mimerex.WebApp.Infrastructure.Middlewares;
using Mimerex.WebApp.Models;
using Mimerex.WebApp.Models.Database;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using System.Net;
using Localization = Mimerex.WebApp.Resources.Localization;
using Mimerex.Global.Performance.Models;

namespace Mimerex.WebApp.Controllers.Common
{
    public class CustomValuesController : Infrastructure.Controller
    {
        public CustomValuesController() : base("", AppIds.SD) { }

        /// <summary>
        /// Anonymous access is allowed, so this runs without a signed-in user.
        /// </summary>
        [AllowAnonymous]
        public JsonResult Suggest(CustomValuesSuggestQuery model, int top = 100)
        {
            PerformanceHelper.AddPerformanceHeadersForSuggestField(
                Response,
                model,
                [new AppOperationData("columnId", model.ColumnId)],
                this);

            // Type picks the mode; anything other than suggestion or value is rejected as a bad
            // request.
            if (model.Type == "suggestion")
            {
                // Suggestion mode passes top, 100 by default, on as the limit.
                return Json(ColumnValueWithCustom.SuggestValues(model.ColumnId, model.SectionId, model.Query, top));
            }
            else if (model.Type == "value")
            {
                List<tColumnValue> names = new List<tColumnValue>();
                if (!string.IsNullOrEmpty(model.Query))
                {
                    // Only the first character of Delimiter splits the query.
                    string[] queryArray = model.Query.Split(model.Delimiter[0]);

                    foreach (string queryValue in queryArray)
                    {
                        tColumnValue fromDb;
                        // String columns match by text and echo unknown text back as a value whose
                        // four display fields all equal that text. Other columns take each part as
                        // a numeric id and drop parts that don't parse or aren't found: Query
                        // 3,abc,7 with a comma delimiter looks up 3 and 7 only.
                        if (model.ColumnType == "string")
                        {
                            fromDb = ColumnValueWithCustom.Get(model.ColumnId, queryValue);
                            if (fromDb == null)
                            {
                                names.Add(new tColumnValue
                                {
                                    mColumnValue = queryValue,
                                    ColumnValueShort = queryValue,
                                    LocalizedColumnValue = queryValue,
                                    LocalizedColumnValueShort = queryValue,
                                });
                            }
                            else
                            {
                                names.Add(fromDb);
                            }
                        }
                        else
                        {
                            int value;
                            if (int.TryParse(queryValue, out value))
                            {
                                fromDb = ColumnValue.Get(value);
                                if (fromDb != null)
                                    names.Add(fromDb);
                            }
                        }
                    }
                }

                return Json(names);
            }
            else
                throw new CustomHttpException(HttpStatusCode.BadRequest, $"Unrecognized ticket type {model.Type}");
        }
        [AccessAuthorize(RequiredModules = AccessAuthorizeAttribute.ModulesCombination.SD)]
        public ActionResult Translate(string value)
        {
            // Success false with the input as the translation means the caller gets the text
            // unchanged.
            if (!ActivationHelper.IsAutomaticContentTranslationActivated)
            {
                return Json(new { Success = false, Translation = value });
            }

            try
            {
                var responseText = ColumnValue.TranslateValue(value);

                return Json(new { Success = true, Translation = responseText });
            }
            catch (Mimerex.API.Common.Exceptions.TranslationRequestLenghtExceeded)
            {
                // Each failure answers with Success false and a localized message in the
                // Translation field instead of text: text too long, quota used up, or a generic
                // apology for anything else.
                return Json(new { Success = false, Translation = Localization.CantTranslateTextIsTooLong });
            }
            catch (Mimerex.API.Common.Exceptions.TranslationsQuotaExceededException)
            {
                return Json(new { Success = false, Translation = Localization.YourDailyQuotaExceeded });
            }
            catch
            {
                return Json(new { Success = false, Translation = Localization.WeApologizeCheckBack });
            }
        }
    }
}
