using Mimerex.API.Common.Model.Database;

namespace Mimerex.API.Common.Repository.Interfaces
{
    /// <summary>
    /// Data access for people, their role membership, notifications and related lookups.
    /// </summary>
    public interface IPersonRepository
    {
        tPerson GetById(int personId);
        Task<tPerson> GetByIdAsync(int personId, CancellationToken cancellationToken = default);
        tPerson GetByEmail(string email);
        /// <summary>
        /// Unlike GetByEmail, this is meant to match a single unique person by e-mail.
        /// </summary>
        tPerson GetByEmailUnique(string email);
        tPerson GetByDisplayName(string displayName);
        tPerson GetByLogin(string login);
        /// <summary>
        /// Can return several people, because more than one person may share an object id.
        /// </summary>
        IEnumerable<tPerson> GetByAzureObjectId(string azureAdObjectId);
        IEnumerable<tPerson> GetBySid(string userSid);
        /// <summary>
        /// Set includeRemoved to true to also return removed persons.
        /// </summary>
        IEnumerable<tPerson> GetAll(bool includeRemoved);
        /// <summary>
        /// Returns the built-in guest person. GetSystem returns the built-in system person.
        /// </summary>
        tPerson GetGuest();
        tPerson GetSystem();
        int Create(tPerson person);
        void Update(tPerson person);
        /// <summary>
        /// The int result is returned to the caller. The change is recorded against
        /// modifiedByPersonId.
        /// </summary>
        int AddToGroup(int personId, int roleId, int modifiedByPersonId);
        void AddToRegisteredUsersGroup(int personId);
        /// <summary>
        /// Counterpart of AddToGroup, with the same int result and modifier argument.
        /// </summary>
        int RemoveFromGroup(int personId, int roleId, int modifiedByPersonId);
        bool IsMemberOfGroup(int personId, int roleId);

        /// <summary>
        /// Maintains the included role and person data. It is called together with
        /// ReduceIncludedRolePerson.
        /// </summary>
        void GrowIncludedRolePerson();
        void ReduceIncludedRolePerson();

        /// <summary>
        /// A null person id is accepted.
        /// </summary>
        public bool Exists(int? personId);

        /// <summary>
        /// Returns ids of all roles the person is member of
        /// </summary>
        /// <param name="personId"></param>
        /// <param name="onlyDirectMembership">if true, only directly assigned roles are returned (without the roles within roles)</param>
        /// <returns></returns>
        IEnumerable<int> GetGroupMembership(int personId, bool onlyDirectMembership);

        /// <summary>
        /// Tells whether the person has the given SLA within the section.
        /// </summary>
        bool HasSlaInSection(int personId, int slaId, int sectionId);
        tSla GetDefaultSlaInSection(int personId, int sectionId);
        bool IsSystem(int personId);
        /// <summary>
        /// Records that the given e-mail address was used by the person.
        /// </summary>
        void InsertToEmailUsage(int personId, string email);
        IEnumerable<tPerson> GetByAzureTenant(int azureAdTenantId);
        /// <summary>
        /// Recalculates the stored manager of each person.
        /// </summary>
        void RecomputePersonManager();
        tAccount GetOrganization(int personId);
        string GetSignatureForTicket(int personId, int ticketId);
        /// <summary>
        /// Set teams to true to load the person for a Teams notification instead of e-mail.
        /// </summary>
        tPerson GetByIdForNotification(int personId, bool teams = false);
        /// <summary>
        /// Stores the Teams conversation id used to reach the person.
        /// </summary>
        void SetTeamsConversationId(int personId, string conversationId);

        /// <summary>
        /// Inserts a record to the table tMainSolverServiceUsage
        /// This method is async and by calling return immediately
        /// </summary>
        void InsertToMainSolverServiceUsage(int personId, int sectionId);

        /// <summary>
        /// Returns an Mimerex personid which match at least one of the attributes
        /// </summary>
        /// <param name="guid"></param>
        /// <param name="username"></param>
        /// <param name="email"></param>
        /// <returns></returns>
        int GetUserIdByAdGuidUsernameorEmail(string guid, string username, string email);

        /// <summary>
        /// Returns a list of users to be notified via email, or teams if teams is equal true
        /// </summary>
        /// <param name="recipients"></param>
        /// <param name="teams"></param>
        /// <returns></returns>
        IEnumerable<tPerson> GetNotificationRecipientList(IEnumerable<int> recipients, bool teams = false);

        /// <summary>
        /// Returns null when the person has no portrait.
        /// </summary>
        byte[]? GetPortrait(int personId);

        /// <summary>
        /// Returns id of mimerex person id with corresponding objectid
        /// </summary>
        /// <returns>mimerex personId</returns>
        int? GetIdByObjectId(int objectId);

        /// <summary>
        /// Returns true if person is set as a responsible person in any asset
        /// </summary>
        /// <param name="personId">mimerex person id</param>
        /// <returns></returns>
        Task<bool> IsResponsibleForAssetAsync(int personId, CancellationToken cancellationToken = default);

        /// <summary>
        /// tenantId is optional and narrows the result to one tenant.
        /// </summary>
        Task<IEnumerable<tPerson>> GetActiveMsEntraUsersAsync(CancellationToken cancellationToken, int? tenantId = null);
    }
}
