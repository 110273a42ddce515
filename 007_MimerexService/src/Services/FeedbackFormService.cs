/*
 * Pulls feedback form definitions from the configured add-in web address, asking for the ones that
 * match the running assembly's major.minor version, and stores them in the database. Each form is
 * first checked by the validator, then mapped to a database row and upserted, all inside one scope
 * and transaction. After the loop, the ids of the stored forms go to the repository's delete calls
 * for old forms and profile values. A commit happens only if every step succeeds. Any exception is
 * logged and not rethrown, so callers see no failure.
 */
using Mimerex.API.Common.Model.Database;
using Mimerex.API.Common.Model.Feedback;
using Mimerex.Context.DB;
using Mimerex.Service.Repository.Interfaces;
using Mimerex.Service.Services.Interfaces;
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

namespace Mimerex.Service.Services
{
    internal class FeedbackFormService : ServiceBase, IFeedbackFormService
    {
        private readonly IDbContext _dbContext;
        private readonly IFeedbackFormRepository _feedbackFormRepository;
        private readonly IPropertyService _propertyService;
        private readonly IHttpClientFactory _httpClientFactory;

        public FeedbackFormService(
            Microsoft.Extensions.Logging.ILogger<FeedbackFormService> loggerX,
            IDbContext dbContext,
            IFeedbackFormRepository feedbackFormRepository,
            IPropertyService propertyService,
            IHttpClientFactory httpClientFactory) : base(loggerX)
        {
            _dbContext = dbContext;
            _feedbackFormRepository = feedbackFormRepository;
            _propertyService = propertyService;
            _httpClientFactory = httpClientFactory;
        }

        public async Task RunFetchFeedbackForms(CancellationToken cancellationToken)
        {
            logger.LogTrace("");

            // The disable property switches the whole fetch off before any network or database
            // work.
            if (_propertyService.CustomerFeedback_Disable)
                return;

            // The trailing slash is trimmed so that the path added below has no double slash:
            // "host/" becomes "host", then "host/api/feedback/config".
            var addinWebUrl = _propertyService.AddinWebUrl?.TrimEnd('/');
            if (string.IsNullOrWhiteSpace(addinWebUrl))
            {
                logger.LogInformation("AddinWebUrl property is empty.");
                return;
            }

            var mimerexVersion = Assembly.GetExecutingAssembly().GetName().Version?.ToString(2);
            if (string.IsNullOrEmpty(mimerexVersion))
            {
                logger.LogInformation("Version is empty.");
                return;
            }

            var url = $"{addinWebUrl}/api/feedback/config?version={mimerexVersion}";
            using var httpClient = _httpClientFactory.CreateClient();

            try
            {
                // GetFromJsonAsync throws HttpRequestException on a non-success status and
                // JsonException on a body it cannot parse; both are caught below. A JSON body of
                // null yields a null list.
                var forms = await httpClient.GetFromJsonAsync<List<FeedbackFormDefinition>>(url, cancellationToken);
                if (forms == null || forms.Count == 0)
                {
                    logger.LogInformation("No feedback forms received or AddinWeb unreachable.");
                    return;
                }
                // The scope and transaction open only after forms arrive. An exception thrown
                // before CommitTransaction skips the commit, and the scope is disposed when the
                // try block exits.
                using var scope = _dbContext.GetScope();
                scope.BeginTransaction();
                // Only forms that pass validation get their ids collected, so skipped forms are
                // left out of the id list given to the delete calls.
                var processedFormIds = new List<Guid>();
                foreach (var form in forms)
                {
                    if (!ValidateForm(form))
                        continue;

                    var audience = form.Audience;
                    var ui = form.Ui;

                    // Id lists are joined with commas, so role ids [3, 7] become "3,7". A missing
                    // list stays null. Missing audience flags default to 0 and give false; any
                    // non-zero value gives true. Fields are stored as JSON, and null Fields
                    // becomes the text "null".
                    var dbForm = new FeedbackForm
                    {
                        Guid = form.Id,
                        FromDate = form.FromUtc,
                        ToDate = form.ToUtc,
                        UrlPattern = form.Url?.Pattern,
                        RoleBehaviorIds = audience?.RoleBehaviorIds != null ? string.Join(',', audience.RoleBehaviorIds) : null,
                        ShowOnlyToRequester = Convert.ToBoolean(audience?.OnlyRequester ?? 0),
                        ShowToAllSolvers = Convert.ToBoolean(audience?.SolverOnAnyService ?? 0),
                        RequiredModules = audience?.RequiredModules != null ? string.Join(",", audience.RequiredModules) : null,
                        Title = ui?.Title,
                        Description = ui?.Description,
                        SubmitButtonText = ui?.SubmitText,
                        CancelButtonText = ui?.CancelText,
                        FieldsJson = JsonSerializer.Serialize(ui?.Fields),
                        FromMimerexVersion = form.FromMimerexVersion,
                    };

                    await _feedbackFormRepository.UpdateOrInsertFormAsync(dbForm, cancellationToken);
                    processedFormIds.Add(dbForm.Guid);
                }

                // Both delete calls run after every upsert and inside the same transaction, so
                // they see the complete set of processed ids.
                await _feedbackFormRepository.DeleteOldFormsAsync(processedFormIds, cancellationToken);
                await _feedbackFormRepository.DeleteProfileValuesAsync(processedFormIds, cancellationToken);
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
        /// Returns true when the validator accepts the form. Otherwise it logs the validator's
        /// error with the form id and returns false. form?.Id lets the log call work even for a
        /// null entry in the list.
        /// </summary>
        private bool ValidateForm(FeedbackFormDefinition form)
        {
            if (FeedbackFormValidator.TryValidate(form, out var error))
                return true;

            logger.LogWarning("Skipping invalid feedback form {Id}: {Error}", form?.Id, error);
            return false;
        }
    }
}
