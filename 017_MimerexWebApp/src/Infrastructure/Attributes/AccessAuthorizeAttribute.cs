/*
 * Decides per request whether an MVC action may run, checking in turn the SaaS setting, the
 * insider-preview flag, licensed module combinations and a comma-separated role list. The first
 * failing check sets the filter context's Result, either to a 403 with a localized message or to a
 * redirect, and the later checks are skipped. When modules are missing, the redirect target
 * depends on which base module is activated and on the person's roles. When neither base module is
 * activated, non-admins get a 403 explaining why the licence fails.
 */
using Mimerex.API.Common;
using Mimerex.ActivationKey.Modules;
using Mimerex.WebApp.Controllers;
using Mimerex.WebApp.Resources;
using Mimerex.WebApp.Service.Common.Interfaces;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Collections.Generic;
using System.Linq;


namespace Mimerex.WebApp.Infrastructure.Attributes
{
	public class AccessAuthorizeAttribute : Attribute, IAuthorizationFilter
	{
		/// <summary>
		/// Each value maps to one boolean expression in AreRequiredModulesActivated; a value added
		/// here without a matching case falls to default there and blocks every request.
		/// </summary>
		public enum ModulesCombination
		{
			None,
			SD,
			AM,
			SDorAM,
			SDandAttendance,
			AMandEHF,
			AMandConfigurationManagement,
			SDandFeedback,
			AMandMEMC,
			SDandAdvancedWorkflow,
			AMandAutopilot,
			AMandAutopilotorIA,
			AMandAutopilotorIAorEHF,
			SDandEnterpriseApi,
			SDandSDCustomAppsorAdvancedWorkflow,
			SDorAMCustomApps,
			AMandSoftwareAssetManagement,
			AMandDiscoveryAgent,
			AMandIntelligenceAI,
			AIAgent,
			OpenAIRequired,
			ObjectRulesModules
		}

		/// <summary>
		/// None skips the module check entirely, so an attribute that sets no RequiredModules only
		/// checks the other conditions.
		/// </summary>
		private ModulesCombination requiredModules = ModulesCombination.None;
		/// <summary>
		///  When the required modules are not activated, the request is redirected to the SD or AM information page,
		///  or denied with the key expiration message if neither module is activated
		/// </summary>
		public ModulesCombination RequiredModules
		{
			get { return requiredModules; }
			set { requiredModules = value; }
		}

		/// <summary>
		/// Used to allow only on-premise systems
		/// </summary>
		public bool HideInSaaS { get; set; }

		/// <summary>
		/// Comma-separated role names; membership in any one of them is enough, and null or empty
		/// allows everyone.
		/// </summary>
		public string Roles { get; set; }
		/// <summary>
		/// When set, only people whose principal has InsiderPreview enabled pass.
		/// </summary>
		public bool InsiderPreview { get; set; }

		/// <summary>
		/// The order matters: the SaaS and insider checks run before module and role checks, so
		/// their messages win when several conditions fail.
		/// </summary>
		public void OnAuthorization(AuthorizationFilterContext context)
		{
			// HideInSaaS only takes effect when the SaaS_HideSettings database property is on;
			// otherwise the flag is ignored.
			if (HideInSaaS && DbProperty.SaaS_HideSettings)
			{
				HandleUnauthorizedRequest(context);
				return;
			}

			if (InsiderPreview && !PersonPrincipal.Current.InsiderPreview)
			{
				HandleUnauthorizedRequest(context, Localization.AccessIsDeniedBecauseInsiderPreview);
				return;
			}

			// CheckModulesActivation sets the Result itself (redirect or 403), so a failure here
			// only needs to return.
			if (!CheckModulesActivation(context))
			{
				return;
			}

			// The person service is resolved from the request's own service provider, since the
			// attribute instance is not created through dependency injection.
			var currentPersonService = context.HttpContext.RequestServices.GetRequiredService<ICurrentPersonService>();
			if (!CheckRoles(currentPersonService))
			{
				HandleUnauthorizedRequest(context);
			}
		}

		private void HandleUnauthorizedRequest(AuthorizationFilterContext actionContext, string message = null)
		{
			// Setting Result on an authorization filter short-circuits the pipeline, so the action
			// never runs; a null message becomes the generic AccessIsDenied text.
			actionContext.Result = new ObjectResult(message ?? Localization.AccessIsDenied) { StatusCode = 403 };
		}

		#region Roles

		/// <summary>
		/// Example: Roles "Admin, Agent" checks "Admin" and then "Agent" and returns true at the
		/// first role the person holds. A Roles value made only of commas, such as ",,", is not
		/// empty but yields no roles, so everyone is refused.
		/// </summary>
		public virtual bool CheckRoles(ICurrentPersonService currentPersonService)
		{
			if (string.IsNullOrEmpty(Roles))
			{
				return true;
			}
			
			var allowedRoles = SplitRoles(Roles);
			foreach (var role in allowedRoles)
			{
				if (currentPersonService.IsInRole(role))
				{
					return true;
				}
			}

			return false;
		}

		private IEnumerable<string> SplitRoles(string text)
		{
			if (string.IsNullOrEmpty(text))
			{
				return new string[0];
			}

			// Entries are trimmed and blanks dropped: " Admin, ,Agent " becomes "Admin" and
			// "Agent".
			return text.Split(',').Select(s => s.Trim()).Where(s => !string.IsNullOrEmpty(s));
		}
		#endregion
		#region ModulesActivation
		//returns false if the required modules are not activated
		private bool CheckModulesActivation(AuthorizationFilterContext filterContext)
		{
			if (!AreRequiredModulesActivated())
			{
				// This default target is used only when neither SD nor AM is activated and the
				// person is an admin. Each later assignment must use the same property names and
				// types, because C# only lets the variable hold that one anonymous type.
				var route = new { controller = "License", action = "EnterKey" };

				// SD takes precedence over AM when both are activated.
				if (ActivationHelper.IsSdActivated)
				{
					//Service desk activated -> there must be some error -> go to SD information page
					route = new { controller = "Tickets", action = "Index" };
				}
				else if (ActivationHelper.IsAmActivated)
				{
					//users without any AM role see only their own assets
					if (PersonPrincipal.CurrentPerson.HaveAnyAMRole())
					{
						route = new { controller = "Objects", action = "Index" };
					}
					else
					{
						route = new { controller = "MyAsset", action = "Index" };
					}
				}
				else
				{
					// neither SD nor AM is activated
					if (!PersonPrincipal.CurrentPerson.IsAdmin())
					{
						// Non-admins cannot enter a key, so they get a 403 with the licence reason
						// instead of a redirect.
						HandleUnauthorizedRequest(filterContext, GetInvalidLicenceMessage());
						return false;
					}
				}
				
				// The redirect also returns false so OnAuthorization skips the role check.
				filterContext.Result = new RedirectToRouteResult(new Microsoft.AspNetCore.Routing.RouteValueDictionary(route));
				return false;
			}
			return true;
		}

		//Returns true if the required modules are activated
		private bool AreRequiredModulesActivated()
		{
			// Combinations named with "or" inside require the base module plus at least one of the
			// listed add-ons.
			switch (RequiredModules)
			{
				case ModulesCombination.None:
					return true;
				case ModulesCombination.SD:
					return ActivationHelper.IsSdActivated;
				case ModulesCombination.AM:
					return ActivationHelper.IsAmActivated;
				case ModulesCombination.SDorAM:
					return ActivationHelper.IsSdActivated || ActivationHelper.IsAmActivated;
				case ModulesCombination.SDandAttendance:
					return ActivationHelper.IsSdActivated && ActivationHelper.IsAttendanceActivated;
				case ModulesCombination.AMandEHF:
					return ActivationHelper.IsAmActivated && ActivationHelper.IsElectronicHandoverFormsActivated;
				case ModulesCombination.SDandFeedback:
					return ActivationHelper.IsSdActivated && ActivationHelper.IsSdFeedbackActivated;
				case ModulesCombination.AMandMEMC:
					return ActivationHelper.IsAmActivated && ActivationHelper.IsEndpointConnectorsActivated;
				case ModulesCombination.AMandConfigurationManagement:
					return ActivationHelper.IsAmActivated && ActivationHelper.IsConfigurationManagementActivated;
				case ModulesCombination.SDandAdvancedWorkflow:
					return ActivationHelper.IsSdActivated && ActivationHelper.IsSDAdvancedWorkflowActivated;
				case ModulesCombination.AMandAutopilot:
					return ActivationHelper.IsAmActivated && ActivationHelper.IsAMAutopilotActivated;
				case ModulesCombination.AMandAutopilotorIA:
					return ActivationHelper.IsAmActivated && (ActivationHelper.IsAMAutopilotActivated || ActivationHelper.IsInventoryAuditsActivated);
				case ModulesCombination.AMandAutopilotorIAorEHF:
					return ActivationHelper.IsAmActivated && (ActivationHelper.IsAMAutopilotActivated || ActivationHelper.IsInventoryAuditsActivated || ActivationHelper.IsElectronicHandoverFormsActivated);
				case ModulesCombination.SDandEnterpriseApi:
					return ActivationHelper.IsSdActivated && ActivationHelper.IsSDEnterpriseApiActivated;
				case ModulesCombination.SDandSDCustomAppsorAdvancedWorkflow:
					return ActivationHelper.IsSdActivated && (ActivationHelper.IsSdCustomAppsActivated || ActivationHelper.IsSDAdvancedWorkflowActivated);
				case ModulesCombination.SDorAMCustomApps:
					// Unlike most cases, this one does not require SD or AM itself, only either
					// custom apps module.
					return ActivationHelper.IsSdCustomAppsActivated || ActivationHelper.IsAmCustomAppsActivated;
				case ModulesCombination.AMandSoftwareAssetManagement:
					return ActivationHelper.IsAmActivated && ActivationHelper.IsSoftwareAssetManagementActivated;
				case ModulesCombination.AMandDiscoveryAgent:
					return ActivationHelper.IsAmActivated && ActivationHelper.IsDiscoveryAgentActivated;
				case ModulesCombination.AMandIntelligenceAI:
					return ActivationHelper.IsAmActivated && ActivationHelper.IsIntelligenceAIActivated;
				case ModulesCombination.AIAgent:
					return ActivationHelper.IsAIAgentActivated;
				case ModulesCombination.OpenAIRequired:
					// Any one of the four AI-related modules is enough.
					return ActivationHelper.IsIntelligenceAIActivated || ActivationHelper.IsServiceDeskAIAssistantActivated || ActivationHelper.IsAIAgentActivated || ActivationHelper.IsKnowledgeBaseAIAssistantActivated;
				case ModulesCombination.ObjectRulesModules:
					return ActivationHelper.ObjectRulesModulesActivated;
				// Unknown values deny access rather than allow it.
				default:
					return false;
			}
		}

		//When ActivationKeyError critical error occurs - find the reason - the message will be displayed
		private static string GetInvalidLicenceMessage()
		{
			// Key may be null, and then the whole chain below yields null.
			var key = ActivationHelper.Key;
			//use ServiceDesk expiration message if possible (fallbacks are Asset Management and then the core module expiration message)
			var module = key?.GetModule(ModuleKey.SERVICE_CENTER_Global) ?? key?.GetModule(ModuleKey.ASSET_MANAGEMENT_Global) ?? key?.GetModule(ModuleKey.CORE_Global);

			//if module expiration date is missing -> the key is not correctly signed or has no expiration date
			if (module == null)
			{
				// No module was found at all, so the generic access-denied text is used instead of
				// an expiry message.
				return Localization.AccessDenied;
			}
			//access denied because license is expired (if modules were trial-only, display message with purchase option)
			return module.GetTimeLimited() ? Localization.ActivationKeyExpired : Localization.ActivationKeyOld;
		}
		#endregion
	}
}
