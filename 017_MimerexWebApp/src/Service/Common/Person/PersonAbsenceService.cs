/*
 * Reads and writes the current person's absence settings (delegate, out-of-office dates and
 * Outlook auto-reply sync) and out-of-office dates for any person by id. GetAbsenceModel combines
 * the person record, the Entra auto-replies feature and a profile value into the model, and
 * UpdateAbsenceModelAsync writes such a model back inside one transaction. GetOutOfOfficeModel and
 * SetOutOfOfficeAsync handle the date pair for a person chosen by id. All three reading and
 * writing paths use the same "currently out" test: the out-of-office flag, or a start time still
 * in the future with no end or a future end.
 */
using Mimerex.Context.DB;
using Mimerex.WebApp.Models;
using Mimerex.WebApp.Models.Admin.Entra;
using Mimerex.WebApp.Repository.Common.Interfaces;
using Mimerex.WebApp.Service.Common.Person.Interfaces;
using Mimerex.WebApp.Service.Common.Interfaces;
using Mimerex.API.Common.Service.Interfaces;
using Mimerex.API.SD.Repository.Interfaces;

namespace Mimerex.WebApp.Service.Common.Person
{
    /// <summary>
    /// Provides absence (out-of-office, absence model) operations for persons.
    /// </summary>
    public class PersonAbsenceService : IPersonAbsenceService
    {
        #region Constants

        /// <summary>
        /// The profile key is written by UpdateAbsenceModelAsync and read by GetAbsenceModel; a
        /// stored value of 1 means auto-reply sync is on.
        /// </summary>
        private const string AutoRepliesProfileKey = "OutOfOfficeOutlookSyncEnabled";

        #endregion

        #region Fields

        private readonly IDbContext dbContext;
        private readonly IPersonRepository personRepository;
        private readonly ICurrentPersonService currentPersonService;
        private readonly IEntraService entraService;
        private readonly IProfileValueService profileValueService;
        private readonly ISolversAvailabilityRepository solversAvailabilityRepository;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="PersonAbsenceService"/> class.
        /// </summary>
        /// <param name="dbContext">Database context.</param>
        /// <param name="personRepository">Person repository.</param>
        /// <param name="currentPersonService">Current person service.</param>
        /// <param name="entraService">Entra service.</param>
        /// <param name="profileValueService">Profile value service.</param>
        /// <param name="solversAvailabilityRepository">Solvers availability repository.</param>
        public PersonAbsenceService(IDbContext dbContext, IPersonRepository personRepository, ICurrentPersonService currentPersonService,
            IEntraService entraService, IProfileValueService profileValueService, ISolversAvailabilityRepository solversAvailabilityRepository)
        {
            this.dbContext = dbContext;
            this.personRepository = personRepository;
            this.currentPersonService = currentPersonService;
            this.entraService = entraService;
            this.profileValueService = profileValueService;
            this.solversAvailabilityRepository = solversAvailabilityRepository;
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Gets the absence model for the current person.
        /// </summary>
        /// <returns>Absence model.</returns>
        public AbsenceModel GetAbsenceModel()
        {
            AbsenceModel absenceModel = new AbsenceModel();
            var person = currentPersonService.GetCurrentPerson();

            // A person without a tenant id is looked up with tenant id 0.
            var entraSettings = entraService.GetSettingsById(person.AzureAdTenantId ?? 0);
            var autoRepliesFeature = entraService.CreateFeatureModel<AutoRepliesFeatureModel>(entraSettings);
            // Auto-replies count as available only when the feature model exists, is enabled and
            // reports no missing rights; the user's own auto-reply choice is honoured only when
            // this is true.
            absenceModel.AutoRepliesEnabled = autoRepliesFeature != null && autoRepliesFeature.IsEnabled && !entraService.MissingRights(autoRepliesFeature);
            absenceModel.IsOutOfOfficeAutoReplies = absenceModel.AutoRepliesEnabled
                && profileValueService.Get(person.iPersonId, AutoRepliesProfileKey, false)?.IntValue == 1;
            absenceModel.Delegate = person.liPersonDelegatePersonId;

            // null out expired columns values
            if (person.OutOfOfficeUntil != null && person.OutOfOfficeUntil <= DateTime.UtcNow)
            {
                absenceModel.OutOfOfficeSince = null;
                absenceModel.OutOfOfficeUntil = null;
            }
            else
            {
                absenceModel.OutOfOfficeSince = person.OutOfOfficeSince;
                absenceModel.OutOfOfficeUntil = person.OutOfOfficeUntil;
            }

            // Auto-replies mode overrides manual out-of-office. Otherwise the person counts as out
            // if the flag is set, or if a start lies in the future and the end is missing or also
            // in the future.
            absenceModel.IsOutOfOffice = !absenceModel.IsOutOfOfficeAutoReplies && (person.IsOutOfOffice ||
                (person.OutOfOfficeSince != null && person.OutOfOfficeSince > DateTime.UtcNow && (person.OutOfOfficeUntil == null || person.OutOfOfficeUntil > DateTime.UtcNow)));

            return absenceModel;
        }

        /// <summary>
        /// Asynchronously updates the absence model for the current person.
        /// </summary>
        /// <param name="model">Absence model.</param>
        /// <param name="cancellationToken">Cancellation token.</param>
        public async System.Threading.Tasks.Task UpdateAbsenceModelAsync(AbsenceModel model, System.Threading.CancellationToken cancellationToken)
        {
            using (var scope = dbContext.GetScope())
            {
                // The delegate, the profile value and the out-of-office changes below are grouped
                // in one transaction that is committed only after all of them succeed.
                scope.BeginTransaction();

                var person = currentPersonService.GetCurrentPerson();

                await personRepository.UpdateAbsenceModelDelegateAsync(model, person.iPersonId, cancellationToken);

                // Computed from the person loaded before any writes, so it reflects the previous
                // state.
                bool wasOutOfOffice = person.IsOutOfOffice ||
                    (person.OutOfOfficeSince != null && person.OutOfOfficeSince > DateTime.UtcNow && (person.OutOfOfficeUntil == null || person.OutOfOfficeUntil > DateTime.UtcNow));

                // The choice is stored as 1 or 0 on every update, including when auto-replies are
                // turned off.
                profileValueService.InsertOrUpdate(person.iPersonId, AutoRepliesProfileKey, null, model.IsOutOfOfficeAutoReplies ? 1 : 0);

                if (model.IsOutOfOfficeAutoReplies)
                {
                    await solversAvailabilityRepository.SetOooByAutoRepliesAsync(person.iPersonId, cancellationToken);
                }

                // Dates are written when manual out-of-office is on now or was on before. Turning
                // it off passes null for both dates; for example, previously out and now
                // IsOutOfOffice false writes nulls. If it is neither on now nor was before,
                // nothing is written.
                if (!model.IsOutOfOfficeAutoReplies && (model.IsOutOfOffice || wasOutOfOffice))
                {
                    DateTime? fromDt = model.IsOutOfOffice ? model.OutOfOfficeSince : null;
                    DateTime? toDt = model.IsOutOfOffice ? model.OutOfOfficeUntil : null;
                    await personRepository.SetOutOfOfficeAsync(person.iPersonId, fromDt, toDt, cancellationToken);
                }

                // The cached current person is cleared before commit, so later reads load the
                // updated record.
                currentPersonService.ClearCacheForCurrentPerson();

                scope.CommitTransaction();
            }
        }

        /// <summary>
        /// Gets the out-of-office model for the specified person.
        /// </summary>
        /// <param name="personId">Person identifier.</param>
        /// <returns>OutOfOfficeModel instance.</returns>
        public OutOfOfficeModel GetOutOfOfficeModel(int personId)
        {
            var model = new OutOfOfficeModel { PersonId = personId };
            var person = personRepository.GetById(personId);
            model.Name = person.sPerson;

            // null out expired or unset columns values
            if (person.OutOfOfficeSince == null || (person.OutOfOfficeUntil != null && person.OutOfOfficeUntil < DateTime.UtcNow))
            {
                model.OutOfOfficeSince_Delegate = null;
                model.OutOfOfficeUntil_Delegate = null;
            }
            else
            {
                model.OutOfOfficeSince_Delegate = person.OutOfOfficeSince;
                model.OutOfOfficeUntil_Delegate = person.OutOfOfficeUntil;
            }
            return model;
        }

        /// <summary>
        /// Sets the out-of-office status for the person asynchronously.
        /// </summary>
        /// <param name="model">OutOfOfficeModel instance.</param>
        /// <param name="cancellationToken">Cancellation token.</param>
        public async System.Threading.Tasks.Task SetOutOfOfficeAsync(OutOfOfficeModel model, System.Threading.CancellationToken cancellationToken)
        {
            var person = personRepository.GetById(model.PersonId);
            bool wasOutOfOffice = person.IsOutOfOffice ||
                (person.OutOfOfficeSince != null && person.OutOfOfficeSince > DateTime.UtcNow && (person.OutOfOfficeUntil == null || person.OutOfOfficeUntil > DateTime.UtcNow));

            // Nothing is written when no start is given and the person is not currently out. A
            // null start for someone who is out is still written, which clears their dates.
            if (model.OutOfOfficeSince_Delegate == null && !wasOutOfOffice)
                return;
            await personRepository.SetOutOfOfficeAsync(person.iPersonId, model.OutOfOfficeSince_Delegate, model.OutOfOfficeUntil_Delegate, cancellationToken);
        }

        #endregion
    }
}
