/*
 * Builds one edit form for several sections at once. LoadSectionsDataAsync parses the
 * comma-separated SelectedIds, loads each section in order as a SectionEditModel, and hands the
 * list to a group of SetSameData methods. Each method checks, field by field, whether every loaded
 * section holds the same value. Where they agree, it copies the first section's value onto this
 * model and turns on the matching Enabled flag. Most checks go through the generic
 * IsSameSectionData with a type-specific comparer, while asset classes, notifications, custom
 * columns and folder lists have their own comparison code.
 */
using Mimerex.API.Common.Repository.Interfaces;
using Mimerex.WebApp.Infrastructure.Data;
using Mimerex.WebApp.Models.Database;
using static Mimerex.WebApp.Models.Database.tblDict;
using Mimerex.WebApp.Repository.SD.Interfaces;
using Mimerex.WebApp.Service.SD.FormEditor.Interfaces;
using Newtonsoft.Json;
using System.Text;

namespace Mimerex.WebApp.Models
{
    /// <summary>
    /// Inherits the single-section fields from SectionEditModel and adds one Enabled flag per
    /// editable field, plus the ID list that says which sections are being edited together.
    /// </summary>
    public class SectionsEditModel : SectionEditModel
    {
        /// <summary>
        /// An Enabled flag is set to true only when all loaded sections agreed on that field, and
        /// in that case the inherited field holds the shared value taken from the first section.
        /// </summary>
        public bool sHdSectionShortEnabled { get; set; }
        public bool sHdSectionEmailEnabled { get; set; }
        public bool sHdSectionPhoneEnabled { get; set; }
        public bool mHdSectionDescEnabled { get; set; }
        public bool TicketTypeIdEnabled { get; set; }
        public bool sHdSectionMessageTagPrefixEnabled { get; set; }
        public bool sHdSectionMessageTagSuffixEnabled { get; set; }
        public bool bHdSectionFolderEnabled { get; set; }
        public bool ForceUseSolverLicenseEnabled { get; set; }
        public bool ShowInServiceCatalogEnabled { get; set; }
        public bool ChangeIconEnabled { get; set; }
        public bool TileTypeEnabled { get; set; }
        public bool TileColorHexEnabled { get; set; }
        public bool KeywordsEnabled { get; set; }

        public bool sHdSectionNewHdTicketUrlEnabled { get; set; }
        public bool sHdSectionUserShowFieldsEnabled { get; set; }
        public bool nHdSectionUserReopenDaysEnabled { get; set; }
        public bool bHdSectionHdTicketUserReadEnabled { get; set; }
        public bool UseFeedbackEnabled { get; set; }
        public bool UserManagerCanReadTicketsEnabled { get; set; }
        public bool GuestCanSeeTicketsEnabled { get; set; }
        public bool sHdSectionHdTicketCustomWorkflowUrlEnabled { get; set; }

        public bool sendNotificationsEnabled { get; set; }

        public bool MyAssetsClassesEnabled { get; set; }
        public bool DefaultLanguageEnabled { get; set; }
        public bool DefaultTimeZoneEnabled { get; set; }
        public bool nHdSectionOrderEnabled { get; set; }

        public bool SharepointFoldersEnabled { get; set; }

        /// <summary>
        /// Comma-separated section IDs such as "3,7,12". It must be set before
        /// LoadSectionsDataAsync is called, because that method splits and parses it.
        /// </summary>
        public string SelectedIds { get; set; }

        /// <summary>
        /// Clears the flags listed here, so that a field shows as enabled only after
        /// LoadSectionsDataAsync finds a common value for it.
        /// </summary>
        public SectionsEditModel() : base()
        {
            this.sHdSectionShortEnabled = false;
            this.sHdSectionEmailEnabled = false;
            this.sHdSectionPhoneEnabled = false;
            this.mHdSectionDescEnabled = false;
            this.TicketTypeIdEnabled = false;
            this.sHdSectionMessageTagPrefixEnabled = false;
            this.sHdSectionMessageTagSuffixEnabled = false;
            this.bHdSectionFolderEnabled = false;
            this.ForceUseSolverLicenseEnabled = false;
            this.ShowInServiceCatalogEnabled = false;
            this.ChangeIconEnabled = false;
            this.TileTypeEnabled = false;
            this.TileColorHexEnabled = false;
            this.KeywordsEnabled = false;
            this.sHdSectionNewHdTicketUrlEnabled = false;
            this.sHdSectionUserShowFieldsEnabled = false;
            this.nHdSectionUserReopenDaysEnabled = false;
            this.bHdSectionHdTicketUserReadEnabled = false;
            this.GuestCanSeeTicketsEnabled = false;
            this.sHdSectionHdTicketCustomWorkflowUrlEnabled = false;
            this.sendNotificationsEnabled = false;
            this.UseFeedbackEnabled = false;
            this.SharepointFoldersEnabled = false;
        }

        /// <summary>
        /// Entry point after SelectedIds is set. It loads every selected section, then runs each
        /// comparison group so that matching values and their flags are written onto this model.
        /// </summary>
        public async Task LoadSectionsDataAsync(ITicketRepository ticketRepository,
            INewTicketSectionFormService sectionFormService, IPropertyRepository propertyRepository,
            CancellationToken cancellationToken)
        {
            // "3,7,12" becomes [3, 7, 12]. A blank or non-numeric entry, as in "3,,7", makes
            // Convert.ToInt32 throw a FormatException, and a null SelectedIds throws before Split
            // runs.
            var sectionsIds = SelectedIds.Split(',')
                .Select(n => Convert.ToInt32(n))
                .ToArray();

            // The list keeps the order of the IDs, and its first element becomes the reference
            // value that every comparison below copies from.
            List<SectionEditModel> sections = await GetSectionsAsync(sectionsIds, ticketRepository, sectionFormService,
                cancellationToken, propertyRepository);

            SetSameDataGeneral(sections);
            SetSameDataServiceCatalog(sections);
            SetSameDataObjects(sections);
            SetSameDataExtended(sections);
            SetSameDataNotificationsSolver(sections);
            SetSameDataNotificationsRequester(sections);
            SetSameDataOther(sections);
            // Unlike the other fields, this one is true when at least one selected section is used
            // by many tickets, not only when all of them agree.
            UsedByManyTickets = sections.Any(x => x.UsedByManyTickets);
        }

        /// <summary>
        /// Compares the basic text, type, language, time zone and boolean fields across sections,
        /// and copies each field that matches everywhere.
        /// </summary>
        private void SetSameDataGeneral(List<SectionEditModel> sections)
        {
            // IsSameSectionData calls First(), which throws on an empty list, so this guard has to
            // run before any comparison.
            if (sections.Count == 0)
                return;

            SectionEditModel first = sections.First();

            // IsSameStringWrapper rejects nulls, so if every section has a null short name the
            // field still stays disabled.
            if (IsSameSectionData(sections,
                model => model.sHdSectionShort,
                IsSameStringWrapper))
            {
                this.sHdSectionShort = first.sHdSectionShort;
                this.sHdSectionShortEnabled = true;
            }

            if (IsSameSectionData(sections,
                model => model.sHdSectionEmail,
                IsSameStringWrapper))
            {
                this.sHdSectionEmail = first.sHdSectionEmail;
                this.sHdSectionEmailEnabled = true;
            }

            if (IsSameSectionData(sections,
                model => model.sHdSectionPhone,
                IsSameStringWrapper))
            {
                this.sHdSectionPhone = first.sHdSectionPhone;
                this.sHdSectionPhoneEnabled = true;
            }

            if (IsSameSectionData(sections,
                model => model.mHdSectionDesc,
                IsSameStringWrapper))
            {
                this.mHdSectionDesc = first.mHdSectionDesc;
                this.mHdSectionDescEnabled = true;
            }

            // TicketTypeId is a plain int, so sections that all hold 0 count as a match and enable
            // the field.
            if (IsSameSectionData(sections,
                model => model.TicketTypeId,
                IsSameIntWrapper))
            {
                this.TicketTypeId = first.TicketTypeId;
                this.TicketTypeIdEnabled = true;
            }

            if (IsSameSectionData(sections,
                model => model.sHdSectionMessageTagPrefix,
                IsSameStringWrapper))
            {
                this.sHdSectionMessageTagPrefix = first.sHdSectionMessageTagPrefix;
                this.sHdSectionMessageTagPrefixEnabled = true;
            }

            if (IsSameSectionData(sections,
                model => model.sHdSectionMessageTagSuffix,
                IsSameStringWrapper))
            {
                this.sHdSectionMessageTagSuffix = first.sHdSectionMessageTagSuffix;
                this.sHdSectionMessageTagSuffixEnabled = true;
            }

            // The nullable int comparer treats null == null as true, so a DefaultLanguageId that
            // is null in every section enables the field with a null value. String fields behave
            // the other way.
            if (IsSameSectionData(sections,
                model => model.DefaultLanguageId,
                IsSameIntNullWrapper))
            {
                this.DefaultLanguageId = first.DefaultLanguageId;
                this.DefaultLanguageEnabled = true;
            }

            if (IsSameSectionData(sections,
                model => model.DefaultTimeZone,
                IsSameStringWrapper))
            {
                this.DefaultTimeZone = first.DefaultTimeZone;
                this.DefaultTimeZoneEnabled = true;
            }

            // Boolean fields always have a value, so they match whenever all sections hold the
            // same true or false.
            if (IsSameSectionData(sections,
                model => model.bHdSectionFolder,
                IsSameBoolWrapper))
            {
                this.bHdSectionFolder = first.bHdSectionFolder;
                this.bHdSectionFolderEnabled = true;
            }

            if (IsSameSectionData(sections,
                model => model.ForceUseSolverLicense,
                IsSameBoolWrapper))
            {
                this.ForceUseSolverLicense = first.ForceUseSolverLicense;
                this.ForceUseSolverLicenseEnabled = true;
            }
        }

        /// <summary>
        /// Compares the service catalog settings: visibility, icon, tile color and type, order and
        /// keywords.
        /// </summary>
        private void SetSameDataServiceCatalog(List<SectionEditModel> sections)
        {
            if (sections.Count == 0)
                return;

            SectionEditModel first = sections.First();

            if (IsSameSectionData(sections,
                model => model.ShowInServiceCatalog,
                IsSameBoolWrapper))
            {
                this.ShowInServiceCatalog = first.ShowInServiceCatalog;
                this.ShowInServiceCatalogEnabled = true;
            }

            // ChangeIconEnabled is the flag for LibraryIconId, even though the names do not pair
            // up.
            if (IsSameSectionData(sections,
                model => model.LibraryIconId,
                IsSameIntWrapper))
            {
                this.LibraryIconId = first.LibraryIconId;
                this.ChangeIconEnabled = true;
            }
            else
            {
                // When the icons differ, LibraryIconId is reset to 0 instead of keeping whatever
                // value the base model held.
                this.LibraryIconId = 0;
            }

            // Only TileColor is compared. TileColorHex is copied from the first section along with
            // it and is not checked separately.
            if (IsSameSectionData(sections,
                model => model.TileColor,
                IsSameIntNullWrapper))
            {
                this.TileColor = first.TileColor;
                this.TileColorHex = first.TileColorHex;
                this.TileColorHexEnabled = true;
            }
            if (IsSameSectionData(sections,
                model => model.TileType,
                IsSameIntWrapper))
            {
                this.TileType = first.TileType;
                this.TileTypeEnabled = true;
            }

            // IsSameDoubleNullWrapper needs a value on both sides, so an order that is null in
            // every section does not enable the field.
            if (IsSameSectionData(sections,
                model => model.nHdSectionOrder,
                IsSameDoubleNullWrapper))
            {
                this.nHdSectionOrder = first.nHdSectionOrder;
                this.nHdSectionOrderEnabled = true;
            }

            if (IsSameSectionData(sections,
                model => model.Keywords,
                IsSameStringWrapper))
            {
                this.Keywords = first.Keywords;
                this.KeywordsEnabled = true;
            }
        }

        /// <summary>
        /// Enables the asset classes field only when every section has the same set of suggestion
        /// names. It returns early at the first mismatch and leaves the field disabled.
        /// </summary>
        private void SetSameDataObjects(List<SectionEditModel> sections)
        {
            if (sections.Count == 0)
                return;

            SectionEditModel first = sections.First();
            // If the first section has no asset classes, the field is never enabled, even when
            // every other section is empty as well.
            if (first.MyAssetClassesSuggests.Count == 0)
                return;

            // The counts must match before the name check. Without this check, a section that had
            // the first section's names plus extra ones would still pass.
            foreach (SectionEditModel model in sections)
            {
                if (model.MyAssetClassesSuggests.Count != first.MyAssetClassesSuggests.Count)
                    return;
            }

            // For each name in the first section, every section must contain a suggestion with
            // that Name. Here exist ends up true when no match was found. For example, {Laptop,
            // Phone} against {Phone, Laptop} passes, but against {Laptop, Printer} it returns on
            // Phone.
            foreach (SuggestDictModel suggest in first.MyAssetClassesSuggests)
            {
                foreach (SectionEditModel model in sections)
                {
                    bool exist = true;

                    foreach (SuggestDictModel modelSuggest in model.MyAssetClassesSuggests)
                    {
                        if (modelSuggest.Name == suggest.Name)
                            exist = false;
                    }
                    if (exist)
                        return;
                }
            }

            // Suggestions are matched by Name, but the list and the IDs written into
            // MyAssetClasses both come from the first section.
            this.MyAssetClassesSuggests = first.MyAssetClassesSuggests;
            this.MyAssetsClassesEnabled = true;
            this.MyAssetClasses = GetAssetClasses();
            this.UpdateMyAssetClasses = true;
        }

        /// <summary>
        /// Joins the suggestion IDs with commas and no spaces: IDs 4 and 9 give "4,9", and an empty
        /// list gives "".
        /// </summary>
        private string GetAssetClasses()
        {
            StringBuilder assetClasses = new StringBuilder();
            foreach (SuggestDictModel suggestDict in this.MyAssetClassesSuggests)
            {
                if (assetClasses.Length != 0)
                    assetClasses.Append(',');

                assetClasses.Append(suggestDict.Id);
            }
            return assetClasses.ToString();
        }

        /// <summary>
        /// Compares the requester-facing and workflow settings, the feedback pair, and the folder
        /// lists.
        /// </summary>
        private void SetSameDataExtended(List<SectionEditModel> sections)
        {
            if (sections.Count == 0)
                return;

            SectionEditModel first = sections.First();

            if (IsSameSectionData(sections,
                model => model.sHdSectionUserShowFields,
                IsSameStringWrapper))
            {
                this.sHdSectionUserShowFields = first.sHdSectionUserShowFields;
                this.sHdSectionUserShowFieldsEnabled = true;
            }

            if (IsSameSectionData(sections,
                model => model.nHdSectionUserReopenDays,
                IsSameDoubleNullWrapper))
            {
                this.nHdSectionUserReopenDays = first.nHdSectionUserReopenDays;
                this.nHdSectionUserReopenDaysEnabled = true;
            }

            if (IsSameSectionData(sections,
                model => model.bHdSectionHdTicketUserRead,
                IsSameBoolWrapper))
            {
                this.bHdSectionHdTicketUserRead = first.bHdSectionHdTicketUserRead;
                this.bHdSectionHdTicketUserReadEnabled = true;
            }

            if (IsSameSectionData(sections,
                model => model.UserManagerCanReadTickets,
                IsSameBoolWrapper))
            {
                this.UserManagerCanReadTickets = first.UserManagerCanReadTickets;
                this.UserManagerCanReadTicketsEnabled = true;
            }

            if (IsSameSectionData(sections,
                model => model.GuestCanSeeTickets,
                IsSameBoolWrapper))
            {
                this.GuestCanSeeTickets = first.GuestCanSeeTickets;
                this.GuestCanSeeTicketsEnabled = true;
            }

            if (IsSameSectionData(sections,
                model => model.sHdSectionHdTicketCustomWorkflowUrl,
                IsSameStringWrapper))
            {
                this.sHdSectionHdTicketCustomWorkflowUrl = first.sHdSectionHdTicketCustomWorkflowUrl;
                this.sHdSectionHdTicketCustomWorkflowUrlEnabled = true;
            }

            // UseFeedback and CustomFeedbackUrl are enabled together, and only when both match.
            // Because the URL goes through IsSameStringWrapper, a URL that is null in every
            // section keeps the pair disabled.
            if (IsSameSectionData(sections,
                model => model.UseFeedback,
                IsSameBoolWrapper))
            {
                if (IsSameSectionData(sections,
                    model => model.CustomFeedbackUrl,
                    IsSameStringWrapper))
                {
                    this.UseFeedback = first.UseFeedback;
                    this.CustomFeedbackUrl = first.CustomFeedbackUrl;
                    this.UseFeedbackEnabled = true;
                }
            }

            // This call also replaces SharepointFolders on this model, even when it returns false.
            if (IsSameDataKnowledgeSharepointFolders(sections))
            {
                this.SharepointFoldersEnabled = true;
            }
        }

        /// <summary>
        /// Each solver notification flag is copied only when both the flag and its custom subject,
        /// message and UseCustom setting match across sections. No Enabled flag is set here; the
        /// copied values are the only outcome.
        /// </summary>
        private void SetSameDataNotificationsSolver(List<SectionEditModel> sections)
        {
            if (sections.Count == 0)
                return;

            SectionEditModel first = sections.First();

            // The nullable bool comparer counts null == null as a match, so sections where the
            // setting is null in every one still agree.
            if (IsSameSectionData(sections,
                    model => model.NotificationSettings.bHdSectionPersonNotifySolverOnHdTicketCreated,
                    IsSameBoolNullWrapper))
            {
                // CustomNotifications is indexed by the SectionNotifications value cast to int, so
                // the same index has to be used to read and to write.
                if (IsSameCustomNotification(sections, (int)SectionNotifications.SolverWhenTicketCreated))
                {
                    this.NotificationSettings.bHdSectionPersonNotifySolverOnHdTicketCreated = first.NotificationSettings.bHdSectionPersonNotifySolverOnHdTicketCreated;
                    this.CustomNotifications[(int)SectionNotifications.SolverWhenTicketCreated] = first.CustomNotifications[(int)SectionNotifications.SolverWhenTicketCreated];
                }
            }

            if (IsSameSectionData(sections,
                    model => model.NotificationSettings.bHdSectionPersonNotifySolverOnNewMessageReceived,
                    IsSameBoolNullWrapper))
            {
                if (IsSameCustomNotification(sections, (int)SectionNotifications.SolverWhenNewComment))
                {
                    this.NotificationSettings.bHdSectionPersonNotifySolverOnNewMessageReceived = first.NotificationSettings.bHdSectionPersonNotifySolverOnNewMessageReceived;
                    this.CustomNotifications[(int)SectionNotifications.SolverWhenNewComment] = first.CustomNotifications[(int)SectionNotifications.SolverWhenNewComment];
                }
            }

            if (IsSameSectionData(sections,
                    model => model.NotificationSettings.bHdSectionPersonNotifySolverOnHdTicketPassed,
                    IsSameBoolNullWrapper))
            {
                if (IsSameCustomNotification(sections, (int)SectionNotifications.SolverWhenTicketReassigned))
                {
                    this.NotificationSettings.bHdSectionPersonNotifySolverOnHdTicketPassed = first.NotificationSettings.bHdSectionPersonNotifySolverOnHdTicketPassed;
                    this.CustomNotifications[(int)SectionNotifications.SolverWhenTicketReassigned] = first.CustomNotifications[(int)SectionNotifications.SolverWhenTicketReassigned];
                }
            }

            if (IsSameSectionData(sections,
                    model => model.NotificationSettings.bHdSectionPersonNotifySolverOnHdTicketOpen,
                    IsSameBoolNullWrapper))
            {
                if (IsSameCustomNotification(sections, (int)SectionNotifications.SolverWhenTicketOnPause))
                {
                    this.NotificationSettings.bHdSectionPersonNotifySolverOnHdTicketOpen = first.NotificationSettings.bHdSectionPersonNotifySolverOnHdTicketOpen;
                    this.CustomNotifications[(int)SectionNotifications.SolverWhenTicketOnPause] = first.CustomNotifications[(int)SectionNotifications.SolverWhenTicketOnPause];
                }
            }

            if (IsSameSectionData(sections,
                    model => model.NotificationSettings.bHdSectionPersonNotifySolverOnHdTicketHdSectionChanged,
                    IsSameBoolNullWrapper))
            {
                if (IsSameCustomNotification(sections, (int)SectionNotifications.SolverWhenCallTransferred))
                {
                    this.NotificationSettings.bHdSectionPersonNotifySolverOnHdTicketHdSectionChanged = first.NotificationSettings.bHdSectionPersonNotifySolverOnHdTicketHdSectionChanged;
                    this.CustomNotifications[(int)SectionNotifications.SolverWhenCallTransferred] = first.CustomNotifications[(int)SectionNotifications.SolverWhenCallTransferred];
                }
            }

            if (IsSameSectionData(sections,
                    model => model.NotificationSettings.bNotifySolverOnHdTicketReturnedToOperators,
                    IsSameBoolNullWrapper))
            {
                if (IsSameCustomNotification(sections, (int)SectionNotifications.SolverWhenCallReturnedToGroup))
                {
                    this.NotificationSettings.bNotifySolverOnHdTicketReturnedToOperators = first.NotificationSettings.bNotifySolverOnHdTicketReturnedToOperators;
                    this.CustomNotifications[(int)SectionNotifications.SolverWhenCallReturnedToGroup] = first.CustomNotifications[(int)SectionNotifications.SolverWhenCallReturnedToGroup];
                }
            }
        }

        /// <summary>
        /// Same rule as the solver group, applied to the requester notifications.
        /// </summary>
        private void SetSameDataNotificationsRequester(List<SectionEditModel> sections)
        {
            if (sections.Count == 0)
                return;

            SectionEditModel first = sections.First();

            if (IsSameSectionData(sections,
                    model => model.NotificationSettings.bHdSectionPersonNotifyUserOnHdTicketCreated,
                    IsSameBoolNullWrapper))
            {
                if (IsSameCustomNotification(sections, (int)SectionNotifications.RequesterWhenTicketCreated))
                {
                    this.NotificationSettings.bHdSectionPersonNotifyUserOnHdTicketCreated = first.NotificationSettings.bHdSectionPersonNotifyUserOnHdTicketCreated;
                    this.CustomNotifications[(int)SectionNotifications.RequesterWhenTicketCreated] = first.CustomNotifications[(int)SectionNotifications.RequesterWhenTicketCreated];
                }
            }

            if (IsSameSectionData(sections,
                    model => model.NotificationSettings.bHdSectionPersonNotifyUserOnHdTicketDeadlineChanged,
                    IsSameBoolNullWrapper))
            {
                if (IsSameCustomNotification(sections, (int)SectionNotifications.RequesterWhenTicketDeadlinedChanged))
                {
                    this.NotificationSettings.bHdSectionPersonNotifyUserOnHdTicketDeadlineChanged = first.NotificationSettings.bHdSectionPersonNotifyUserOnHdTicketDeadlineChanged;
                    this.CustomNotifications[(int)SectionNotifications.RequesterWhenTicketDeadlinedChanged] = first.CustomNotifications[(int)SectionNotifications.RequesterWhenTicketDeadlinedChanged];
                }
            }

            // The cast makes T a bool? so the lambda fits IsSameBoolNullWrapper, which is the
            // comparer shared with the other notification flags.
            if (IsSameSectionData(sections,
                    model => (bool?)model.NotificationSettings.bHdSectionPersonNotifyUserOnHdTicketResolved,
                    IsSameBoolNullWrapper))
            {
                if (IsSameCustomNotification(sections, (int)SectionNotifications.RequesterWhenTicketOnSolved))
                {
                    this.NotificationSettings.bHdSectionPersonNotifyUserOnHdTicketResolved = first.NotificationSettings.bHdSectionPersonNotifyUserOnHdTicketResolved;
                    this.CustomNotifications[(int)SectionNotifications.RequesterWhenTicketOnSolved] = first.CustomNotifications[(int)SectionNotifications.RequesterWhenTicketOnSolved];
                }
            }

            if (IsSameSectionData(sections,
                    model => model.NotificationSettings.bHdSectionPersonNotifyUserOnHdTicketSolverOpen,
                    IsSameBoolNullWrapper))
            {
                if (IsSameCustomNotification(sections, (int)SectionNotifications.RequesterWhenTicketOnPause))
                {
                    this.NotificationSettings.bHdSectionPersonNotifyUserOnHdTicketSolverOpen = first.NotificationSettings.bHdSectionPersonNotifyUserOnHdTicketSolverOpen;
                    this.CustomNotifications[(int)SectionNotifications.RequesterWhenTicketOnPause] = first.CustomNotifications[(int)SectionNotifications.RequesterWhenTicketOnPause];
                }
            }
        }

        /// <summary>
        /// Compares the custom columns position by position and enables each column whose value
        /// matches in every section.
        /// </summary>
        private void SetSameDataOther(List<SectionEditModel> sections)
        {
            // All sections must have as many custom columns as this model does. Otherwise the
            // index i below could run past a section's columns.
            if (sections.Count == 0 || !IsSameCustomColsCount(sections, this.CustomCols.Values.Count()))
                return;

            for (int i = 0; i < this.CustomCols.Values.Count(); i++)
            {
                // Columns are matched by position in CustomCols.Values, so this relies on every
                // section listing its columns in the same order.
                ColumnValue firstColumn = sections[0].CustomCols.Values.ElementAt(i);
                bool isSameValue = true;

                // The loop does not stop at the first difference, but the result is the same: any
                // single mismatch leaves isSameValue false.
                foreach (SectionEditModel model in sections)
                {
                    ColumnValue currentColumn = model.CustomCols.Values.ElementAt(i);

                    if (!ColumnValue.AreSameValues(firstColumn, currentColumn))
                    {
                        isSameValue = false;
                    }
                }

                if (isSameValue)
                {
                    // The column is found again by index on this model, and its value is taken
                    // from the first section.
                    this.CustomCols.Values.ElementAt(i).ValueEnabled = true;
                    this.CustomCols.Values.ElementAt(i).Value = sections[0].CustomCols.Values.ElementAt(i).Value;
                }
            }
        }

        /// <summary>
        /// Parses each section's SectionFolders as a JSON list of strings and reports whether all
        /// the lists match. It also rebuilds SharepointFolders on this model, using the first
        /// section's RootFolder in both cases.
        /// </summary>
        private bool IsSameDataKnowledgeSharepointFolders(List<SectionEditModel> sections)
        {
            if (sections.Count == 0)
                return false;

            bool allSame = true;
            List<string>? firstList;

            try
            {
                // If the first section's JSON cannot be parsed, firstList becomes null. The loop
                // below then counts it as a mismatch.
                firstList = JsonConvert.DeserializeObject<List<string>>(sections[0].SharepointFolders.SectionFolders!);
            }
            catch
            {
                firstList = null;
            }

            // The loop starts with the first section, so it is parsed again and compared with
            // itself.
            foreach (SectionEditModel model in sections)
            {
                List<string>? secondList;

                try
                {
                    // A parse error in any section ends the loop and marks the lists as different.
                    secondList = JsonConvert.DeserializeObject<List<string>>(model.SharepointFolders.SectionFolders!);
                }
                catch
                {
                    allSame = false;
                    break;
                }

                // The JSON text "null" deserializes to a null list, so a null list is treated the
                // same way as a parse failure.
                if (firstList == null || secondList == null)
                {
                    allSame = false;
                    break;
                }

                // The lists need the same count and no entry of the first list may be missing from
                // the other. For example, ["A","B"] and ["B","A"] match, while ["A","B"] and
                // ["A","C"] leave "B" in Except, so they do not.
                allSame = firstList.Count == secondList.Count && !firstList.Except(secondList).Any();

                if (!allSame)
                    break;
            }

            // SectionFolders is kept only when all the lists matched and is null otherwise.
            this.SharepointFolders = new()
            {
                RootFolder = sections[0].SharepointFolders.RootFolder,
                SectionFolders = allSame ? sections[0].SharepointFolders.SectionFolders : null
            };

            return allSame;
        }

        /// <summary>
        /// Returns false on the first section whose custom column count differs from
        /// expectedLength. An empty list returns true.
        /// </summary>
        private bool IsSameCustomColsCount(List<SectionEditModel> sections, int expectedLength)
        {
            foreach (SectionEditModel model in sections)
            {
                if (model.CustomCols.Values.Count() != expectedLength)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Compares Subject, UseCustom and Message of one custom notification slot in every
        /// section. The caller must pass a non-empty list, because First() is called here.
        /// </summary>
        private bool IsSameCustomNotification(List<SectionEditModel> sections, int notificationIndex)
        {
            SectionEditModel first = sections.First();
            CustomNotification firstNotificationSetting = first.CustomNotifications[notificationIndex];

            foreach (SectionEditModel model in sections)
            {
                CustomNotification currentNotificationSetting = model.CustomNotifications[notificationIndex];

                // These fields use plain !=, not IsSameStringWrapper, so nulls are not rejected
                // here.
                if (currentNotificationSetting.Subject != firstNotificationSetting.Subject ||
                    currentNotificationSetting.UseCustom != firstNotificationSetting.UseCustom ||
                    currentNotificationSetting.Message != firstNotificationSetting.Message)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Reads one value from each section with getProperty and checks it against the first
        /// section's value using isSame. It stops at the first mismatch. The first section is
        /// compared with itself, so a comparer that rejects nulls fails whenever the first value is
        /// null.
        /// </summary>
        private bool IsSameSectionData<T>(List<SectionEditModel> sections, Func<SectionEditModel, T> getProperty, Func<T, T, bool> isSame)
        {
            SectionEditModel first = sections.First();
            T firstSectionData = getProperty(first);
            bool isSameData = true;

            foreach (SectionEditModel model in sections)
            {
                if (!isSame(getProperty(model), firstSectionData))
                {
                    isSameData = false;
                    break;
                }
            }

            return isSameData;
        }

        /// <summary>
        /// For example, "a" and "a" give true, while null and null give false, so a field that is
        /// empty in every section counts as not matching.
        /// </summary>
        private bool IsSameStringWrapper(string a, string b)
        {
            return a == b && a != null && b != null;
        }

        /// <summary>
        /// These comparers for non-nullable values are plain equality checks, so default values
        /// such as 0 or false that appear in every section count as a match.
        /// </summary>
        private bool IsSameIntWrapper(int a, int b)
        {
            return a == b;
        }

        private bool IsSameIntNullWrapper(int? a, int? b)
        {
            return a == b;
        }

        private bool IsSameBoolWrapper(bool a, bool b)
        {
            return a == b;
        }

        private bool IsSameBoolNullWrapper(bool? a, bool? b)
        {
            return a == b;
        }

        /// <summary>
        /// Requires a value on both sides, so a value that is null in every section counts as not
        /// matching. This is unlike IsSameIntNullWrapper.
        /// </summary>
        private bool IsSameDoubleNullWrapper(double? a, double? b)
        {
            return a == b && a.HasValue && b.HasValue;
        }

        /// <summary>
        /// Loads the sections one after another, awaiting each, and keeps them in the order of the
        /// IDs. A repeated ID is loaded and added again.
        /// </summary>
        private async Task<List<SectionEditModel>> GetSectionsAsync
        (int[] sectionsIds, ITicketRepository ticketRepository,
            INewTicketSectionFormService sectionFormService, CancellationToken cancellationToken, IPropertyRepository propertyRepository)
        {
            var sections = new List<SectionEditModel>();

            foreach (int sectionId in sectionsIds)
            {
                // A new SectionEditModel is created for each ID, and the object returned by
                // GetAsync is what gets added to the list.
                sections.Add(await new SectionEditModel()
                    .GetAsync(sectionId, true, ticketRepository, sectionFormService, propertyRepository, cancellationToken));
            }

            return sections;
        }
    }
}
