/*
 * Serves the admin database maintenance page and three actions behind it, each calling a static
 * DbMaintenance operation and returning a localized message as JSON. Optimization and repair are
 * only scheduled, and the boolean result picks which message to show.
 */
namespace Mimerex.WebApp.Controllers.Admin;

using System;
using Microsoft.AspNetCore.Mvc;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Infrastructure.Attributes;
using Mimerex.WebApp.Models;


[AccessAuthorize(
	Roles = "Administrator",
	RequiredModules = AccessAuthorizeAttribute.ModulesCombination.SDorAM)]
public class DbMaintenanceController : Infrastructure.Controller
{
	public DbMaintenanceController() : base("dbMaintenance", AppIds.Admin)
	{}


	public ActionResult Index()
	{
		ViewBag.HelpUrl = Help.GetUrl("ui/administration/database-maintenance");
		return View(new DbMaintenanceSitesModel());
	}


	public ActionResult UpdateReportViews()
	{
		// The message is returned only after this call comes back, so the request lasts as long as
		// the update.
		DbMaintenance.UpdateReportViews();

		return Json(Resources.Localization.UpdateReportViewsCompleted);
	}


	public ActionResult OptimizePerformance()
	{
		// A false result selects the "already running" text instead of the "planned" text.
		bool planned = DbMaintenance.PlanDbOptimization();

		return Json(planned
			? Resources.Localization.OptimizePerformancePlanned
			: Resources.Localization.OptimizePerformanceAlreadyRunning);
	}


	public ActionResult DbRepair()
	{
		bool planned = DbMaintenance.PlanDbRepair();

		return Json(planned
			? Resources.Localization.DatabaseRepairPlanned
			: Resources.Localization.DatabaseRepairAlreadyRunning);
	}
}
