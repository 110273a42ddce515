/*
 * Runs the license administration pages: it shows the current license details, accepts and
 * installs a new activation key, checks a key without saving it, and sends a license change
 * request to an external web service. The LicenseChange_Sent property links these steps: a
 * successful request stores the time it was sent, the request page shows that time, and saving a
 * new key clears it. The class-level role list covers every action, and key and request actions
 * also require the Administrator role.
 */
using Mimerex.API.Common.Repository.Interfaces;
using Mimerex.API.SD;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Infrastructure.Attributes;
using Mimerex.WebApp.Models;
using Mimerex.WebApp.Models.Commands;
using Mimerex.WebApp.Models.License;
using Mimerex.WebApp.Resources;
using Mimerex.WebApp.Service.Common.Commands.Interfaces;
using Mimerex.WebApp.Service.Common.Interfaces;
using Mimerex.WebApp.ViewModels.Admin.License.LicenseChange;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using System;
using System.Net.Http.Json;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;

namespace Mimerex.WebApp.Controllers.Admin;

[AccessAuthorize(Roles = "Administrator,SettingsManager")]
public class LicenseController : Infrastructure.Controller
{
	private readonly ICheckSettingsService checkSettingsService;
	private readonly IConfiguration _configuration;
	private readonly ILogger<LicenseController> _logger;
	private readonly IPropertyRepository propertyRepository;
	private readonly System.Net.Http.IHttpClientFactory httpClientFactory;
	private readonly ICommandsWrapperService commandsWrapperService;

	public LicenseController(ICheckSettingsService checkSettingsService, IConfiguration configuration, ILogger<LicenseController> logger, IPropertyRepository propertyRepository, System.Net.Http.IHttpClientFactory httpClientFactory, ICommandsWrapperService commandsWrapperService)
		: base("license", AppIds.Admin)
    {
        this.commandsWrapperService = commandsWrapperService;
        this.checkSettingsService = checkSettingsService;
		_configuration = configuration;
		_logger = logger;
		this.propertyRepository = propertyRepository;
		this.httpClientFactory = httpClientFactory;
	}

	public ActionResult Index()
	{
		ViewBag.Navigation = commandsWrapperService.SetCommands(CommandsForPage.LicenseIndex);
		ViewBag.HelpUrl = Help.GetUrl("ui/administration/licenses");
		// Each step is null-conditional, so if the version cannot be read the text is just "v".
		ViewBag.NavigationBarText = $"v{Assembly.GetExecutingAssembly()?.GetName()?.Version?.ToDisplayString()}";

		LicenseDetailModel model = checkSettingsService.GetLicenseDetail();
		return View(model);
	}

	[AccessAuthorize(Roles = "Administrator")]
	public ActionResult EnterKey()
	{
		ViewBag.Navigation = commandsWrapperService.SetCommands(CommandsForPage.OnlySubmitSave);
		ViewBag.HelpUrl = Help.GetUrl("ui/administration/licenses/activation");
		LicenseEnterKeyModel model = new LicenseEnterKeyModel();

		return View(model);
	}

	[AccessAuthorize(Roles = "Administrator")]
	public async Task<ActionResult> LicenseChangeAsync(CancellationToken cancellationToken)
	{
		ViewBag.HelpUrl = Help.GetUrl("ui/administration/licenses/request");
		ViewBag.Navigation = commandsWrapperService.SetCommands(CommandsForPage.OnlySubmitSend);

		LicenseChangeViewModel model = new LicenseChangeViewModel();
		// This shows the time stored when the last successful request was posted; it is null again
		// once a new key has been saved.
		model.LastRequestSent = propertyRepository.LicenseChange_Sent.Value;
		model.Organization = await checkSettingsService.GetOrganizationNameAsync(cancellationToken);

		return View("~/Views/Admin/License/LicenseChange.cshtml", model);
	}

	[AccessAuthorize(Roles = "Administrator")]
	[HttpPost]
	[ValidateAntiForgeryToken]
	public async Task<JsonResult> LicenseChangeAsync(string comment, CancellationToken cancellationToken)
	{
		// The outer catch handles any other failure, such as reading properties, and returns the
		// raw exception message. The inner catch covers only the HTTP call and returns a localized
		// message.
		try
		{
			var mimerexAddinWebUrl = propertyRepository.AddinWebUrl.Value;
			// When no service URL is configured, nothing is sent and no time is stored, but the
			// client is still told the request succeeded.
			if (!string.IsNullOrEmpty(mimerexAddinWebUrl))
			{
				try
				{
					using var client = httpClientFactory.CreateClient();
					var organizationName = await checkSettingsService.GetOrganizationNameAsync(cancellationToken);
					var payload = new
					{
						organizationName,
						email = PersonPrincipal.CurrentPerson.sPersonEmail,
						comment = comment ?? string.Empty
					};
					// TrimEnd('/') stops the path from getting a double slash: a base URL ending
					// in "/" becomes base + "/api/ticket".
					var response = await client.PostAsJsonAsync(mimerexAddinWebUrl.TrimEnd('/') + "/api/ticket", payload, cancellationToken);
					if (!response.IsSuccessStatusCode)
					{
						// Turning a non-success status into an exception sends HTTP errors down
						// the same warning-and-localized-message path as network errors; a 500
						// response is logged as "HTTP 500".
						throw new System.Net.Http.HttpRequestException($"HTTP {(int)response.StatusCode}");
					}
				}
				catch (Exception ex)
				{
					_logger.LogWarning(ex, "LicenseChange: request to AddinWeb failed.");
					return Json(new { success = false, message = Localization.RequestLicenseChange_ServiceUnavailable });
				}

				// This is reached only after a successful post, so failed requests never update
				// the stored send time.
				propertyRepository.LicenseChange_Sent.Value = DateTime.Now;
			}

			return Json(new { success = true });
		}
		catch (Exception ex)
		{
			_logger.LogError(ex, "LicenseChange: unexpected error.");
			return Json(new { success = false, message = ex.Message });
		}
	}

	[AccessAuthorize(Roles = "Administrator")]
	[HttpPost]
	[ValidateAntiForgeryToken]
	public ActionResult EnterKey(LicenseEnterKeyModel model)
	{
		// An empty key shows the form again with a field error instead of redirecting, so the user
		// keeps the entered values.
		if (string.IsNullOrEmpty(model.ActivationKey))
		{
			this.ModelState.AddModelError("ActivationKey", Localization.FillInThisField);
			return View(model);
		}

		//Parse new key
		model.ParseKey();

		// An invalid key, or a key not newer than the current one, is dropped without being saved.
		// Only OverwriteNewerKey set to exactly true lets an older key through; null counts as not
		// confirmed.
		if (!model.IsKeyValid || (!model.IsKeyNewerThanCurrent && model.OverwriteNewerKey != true))
		{
			return RedirectToAction("Index", "License");
		}

		//Save key file 
		if (model.SaveKey())
		{
			// The stored request time is cleared only when SaveKey reports success, so a pending
			// request still shows if the save failed.
			propertyRepository.LicenseChange_Sent.Value = null;
		}

		//Refresh cached key for apps - not needed after restart of application, but good for sure!
		ActivationHelper.RefreshCachedKey();

		return RedirectToAction("Index", "License");
	}

	[AccessAuthorize(Roles = "Administrator")]
	public JsonResult ValidateKey(string ActivationKey)
	{
		//Is key valid?
		LicenseEnterKeyModel licenseEnterKeyModel = new LicenseEnterKeyModel()
		{
			ActivationKey = ActivationKey
		};
		// The same parsing as EnterKey is used but nothing is saved, so the client can check a
		// key's validity and expiry before submitting it.
		licenseEnterKeyModel.ParseKey();

		return Json(new
		{
			isKeyValid = licenseEnterKeyModel.IsKeyValid,
			isKeyNewer = licenseEnterKeyModel.IsKeyNewerThanCurrent,
			isKeyExpiredPartialy = licenseEnterKeyModel.IsKeyExpiredPartialy,
			isKeyExpiredCompletely = licenseEnterKeyModel.IsKeyExpiredCompletely,
			expiredModules = licenseEnterKeyModel.ExpiredModules
		});
	}

	public JsonResult RecalculateLicensesCount()
	{
		Section.RecountSolversAndRequesters();
		// The response is always the constant 1, whatever the recount did.
		return Json(1);
	}
}
