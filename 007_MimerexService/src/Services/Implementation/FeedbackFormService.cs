/*
 * Fetches feedback form definitions from the AddinWeb endpoint for this assembly's version and
 * mirrors them into the database inside one transaction. RunFetchFeedbackForms exits early when
 * feedback is disabled, the base URL is blank or the version is unknown. It turns each form that
 * passes ValidateForm into a FeedbackForm row and upserts it, collecting the stored Guids. The
 * repository's delete calls then get that Guid list. Errors are logged and not rethrown, so a
 * failed fetch leaves the method completing normally without reaching the commit.
 */
using Mimerex.API.Common.Model.Database;
using Mimerex.API.Common.Model.Feedback;
using Mimerex.Context.DB;
using Mimerex.Service.Repository;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Json;
using System.Reflection;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;

namespace Mimerex.Service.Services.Implementation
{
	class FeedbackFormService : ServiceBase, IFeedbackFormService
	{
		private IDbContext dbContext;
		private IFeedbackFormRepository feedbackFormRepository;
		private IPropertyService propertyService;
		private IHttpClientFactory httpClientFactory;

		public FeedbackFormService(
			ILogger<FeedbackFormService> loggerX,
			IDbContext dbContext,
			IFeedbackFormRepository feedbackFormRepository,
			IPropertyService propertyService,
			IHttpClientFactory httpClientFactory) : base(loggerX) {

			this.dbContext = dbContext;
			this.feedbackFormRepository = feedbackFormRepository;
			this.propertyService = propertyService;
			this.httpClientFactory = httpClientFactory;
		}

		public async Task RunFetchFeedbackForms(CancellationToken cancellationToken) {
			logger.LogTrace("");

			if (propertyService.CustomerFeedback_Disable)
				return;

			// Trailing slashes are trimmed so the path below joins with a single slash; a null
			// property stays null and is caught by the blank check.
			string addinWebUrl = propertyService.AddinWebUrl?.TrimEnd('/');

			if (string.IsNullOrWhiteSpace(addinWebUrl))
			{
				logger.LogInformation("AddinWebUrl property is empty.");
				return;
			}

			var version = Assembly.GetExecutingAssembly().GetName().Version?.ToString(2);

			if (String.IsNullOrEmpty(version))
			{
				logger.LogInformation("Version is empty.");
				return;
			}

			string url = addinWebUrl + "/api/feedback/config?version=" + version;

			using HttpClient httpClient = httpClientFactory.CreateClient();

			try
			{
				List<FeedbackFormDefinition> forms = await httpClient.GetFromJsonAsync<List<FeedbackFormDefinition>>(url, cancellationToken);

				// The property pattern rejects both a null response and an empty list.
				if (forms is not { Count: > 0 })
				{
					logger.LogInformation("No feedback forms received or AddinWeb unreachable.");
					return;
				}

				using var scope = dbContext.GetScope();
				scope.BeginTransaction();

				var activeFormsGuids = new List<Guid>();

				foreach (var form in forms)
				{
					if (ValidateForm(form))
					{
						var audience = form.Audience;
						var uiDefinition = form.Ui;

						// List fields are stored comma-joined, so role ids 2 and 5 become "2,5".
						// Audience flags that are null convert to false. Null Fields serialize to
						// the JSON text "null".
						var dbForm = new FeedbackForm
						{
							Guid = form.Id,
							FromDate = form.FromUtc,
							ToDate = form.ToUtc,
							UrlPattern = form.Url?.Pattern,
							RoleBehaviorIds = audience?.RoleBehaviorIds != null ? string.Join(",", audience.RoleBehaviorIds) : null,
							ShowOnlyToRequester = Convert.ToBoolean(audience?.OnlyRequester),
							ShowToAllSolvers = Convert.ToBoolean(audience?.SolverOnAnyService),
							RequiredModules = audience?.RequiredModules != null ? string.Join(",", audience.RequiredModules) : null,
							Title = uiDefinition?.Title,
							Description = uiDefinition?.Description,
							SubmitButtonText = uiDefinition?.SubmitText,
							CancelButtonText = uiDefinition?.CancelText,
							FieldsJson = JsonSerializer.Serialize(uiDefinition?.Fields),
							FromMimerexVersion = form.FromMimerexVersion
						};

						await feedbackFormRepository.UpdateOrInsertFormAsync(dbForm, cancellationToken);
						activeFormsGuids.Add(dbForm.Guid);
					}
				}

				// Forms that failed validation are absent from the Guid list, just like forms the
				// endpoint no longer returned.
				await feedbackFormRepository.DeleteOldFormsAsync(activeFormsGuids, cancellationToken);
				await feedbackFormRepository.DeleteProfileValuesAsync(activeFormsGuids, cancellationToken);

				// Reached only when every upsert and delete succeeded; any exception jumps to the
				// handlers below first.
				scope.CommitTransaction();
			}
			catch (JsonException ex)
			{
				logger.LogError(ex, "Error during JSON deserialization.");
			}
			catch (HttpRequestException ex)
			{
				logger.LogError(ex, "Error during HTTP request.");
			}
			catch (Exception ex)
			{
				logger.LogError(ex, "Error during feedback fetch.");
			}
		}

		/// <summary>
		/// A null form is tolerated in the log call through form?.Id; the validator's error text is
		/// logged with the form id.
		/// </summary>
		private bool ValidateForm(FeedbackFormDefinition form)
		{
            if (FeedbackFormValidator.TryValidate(form, out string error))
                return true;

            logger.LogWarning("Skipping invalid feedback form {Id}: {Error}", form?.Id, error);
            return false;
        }
	}
}
