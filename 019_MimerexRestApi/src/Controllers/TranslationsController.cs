/*
 * Translates one piece of text into the language of a locale, taken from the request or else from
 * the current person's default locale, by passing it to the translations service. Every outcome is
 * returned as HTTP 200 with a TranslationResponse, and failures show up only as Success false with
 * a localized message.
 */
using System.Globalization;
using Mimerex.API.Common.Service.Interfaces;
using Mimerex.RestApi.Infrastructure;
using Mimerex.RestApi.Models.Common;
using Mimerex.RestApi.Resources;
using Microsoft.AspNetCore.Mvc;

namespace Mimerex.RestApi.Controllers;

public class TranslationsController : BaseApiController
{
    public readonly ITranslationsService translationsService;

    public TranslationsController(ITranslationsService translationsService)
    {
        this.translationsService = translationsService;
    }

    [HttpPost]
    [Route("v1/translate")]
    public async Task<IActionResult> Translate([FromBody] Translation model, CancellationToken cancellationToken)
    {
        try
        {
            // Null or empty text is echoed back as a success without calling the service.
            if (string.IsNullOrEmpty(model.Text))
            {
                return Ok(new TranslationResponse()
                {
                    Text = model.Text,
                    Success = true
                });
            }

            int localeId = model.LocaleId ?? PersonPrincipal.CurrentPersonLocaleOrDefault;
            // An unknown culture identifier throws here, which the last catch turns into the
            // generic apology.
            var targetLanguage = new CultureInfo(localeId);

            var translation =
                await translationsService.TranslateAsync(new List<string>() { model.Text },
                    targetLanguage.TwoLetterISOLanguageName);

            // The service receives a one-element list, so its first result is the translation; an
            // empty result gives null Text with Success still true.
            return Ok(new TranslationResponse()
            {
                Text = translation.FirstOrDefault(),
                Success = true,
            });
        }
        catch(Mimerex.API.Common.Exceptions.TranslationRequestLenghtExceeded)
        {
            return Ok(new TranslationResponse()
            { 
                Text = Localization.CantTranslateTextIsTooLong,
                Success = false
            });
        }
        catch (Mimerex.API.Common.Exceptions.TranslationsQuotaExceededException)
        {
            return Ok(new TranslationResponse()
            { 
                Text = Localization.YourDailyQuotaExceeded,
                Success = false
            });
        }
        catch
        {
            // Catches every other exception, including cancellation.
            return Ok(new TranslationResponse()
            {
                Text = Localization.WeApologizeCheckBack,
                Success = false
            });
        }
    }
}
