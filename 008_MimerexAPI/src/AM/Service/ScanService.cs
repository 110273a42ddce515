/*
 * Checks rights for scan operations on computers and detection groups and carries them out,
 * leaving storage to the detection and object repositories. Both bulk operations first look up the
 * current person and require one of two global roles, throwing UnauthorizedAccessException if
 * neither is held. Manual scan requests are created for the child computers of each given computer
 * inside one database transaction. Profile changes are written and logged per computer, then
 * pushed down to the children of detection groups. The lockout methods load a scanner object,
 * build a comma-separated list of locked kind codes and pass it to a recalculation for the scanner
 * object's whole class.
 */
using Mimerex.API.AM.Model.Detection;
using static Mimerex.API.Common.Model.Database.RoleBehavior;
using static Mimerex.API.AM.Model.Kind;
using Mimerex.API.AM.Repository.Interfaces;
using Mimerex.API.AM.Service.Interfaces;
using Mimerex.API.Common.Service;
using Mimerex.API.Common.Service.Interfaces;
using Mimerex.Context.DB;
using Mimerex.Global;
using System.Data;
using System.Transactions;

namespace Mimerex.API.AM.Service
{   
    internal class ScanService(
        IDetectionRepository detectionRepository,
        IPersonRightsService personService,
        ICurrentPersonService currentPersonService,
        IObjectRepository objectRepository,
        IDbContext dbContext) : ServiceBase, IScanService
    {
        private readonly IDetectionRepository detectionRepository = detectionRepository;
        private readonly IPersonRightsService personService = personService;
        private readonly IObjectRepository objectRepository = objectRepository;
        private readonly ICurrentPersonService currentPersonService = currentPersonService;
        private readonly IDbContext dbContext = dbContext;

        /// <summary>
        /// Grants access if the person holds either the detection-manager or the
        /// asset-administrator global role; the second role is checked only when the first is
        /// missing.
        /// </summary>
        private bool HasPersonAccess(int personId)
        {
            return personService.HaveGlobalRole(personId, BehaviorId.HwAndSwDetectionsManagers, false)
                    || personService.HaveGlobalRole(personId, BehaviorId.AssetAdministrators, false);
        }

        public async Task CreateManualScanRequestsAsync(IEnumerable<int> computerIds, int profileId, CancellationToken cancellationToken) 
        {
            int personId = currentPersonService.Get().iPersonId;

            if (!HasPersonAccess(personId))
            {
                throw new UnauthorizedAccessException($"User with ID {personId} has no rights to create manual scan");
            }

            using var scope = dbContext.GetScope();
            // One transaction spans the whole loop, and the commit is reached only after requests
            // for every computer are created, so an exception or cancellation inside the loop
            // skips it.
            scope.BeginTransaction();

            foreach (int computerId in computerIds)
            {
                // Child computers are looked up by passing the computer id as a string, and their
                // ids are what the requests are created for.
                var detectionIds = objectRepository.GetAllChildrenComputers(computerId.ToString());

                await detectionRepository.CreateNewManualDetectRequestsAsync(personId, detectionIds, profileId, cancellationToken);
            }

            scope.CommitTransaction();
        }

        public void SetScanProfile(IEnumerable<int> computerIds, int profileId)
        {
            int personId = currentPersonService.Get().iPersonId;

            if (!HasPersonAccess(personId))
            {
                throw new UnauthorizedAccessException($"User with ID {personId} has no right to set Scan profile");
            }

            foreach (int computerId in computerIds)
            {
                // The repository returns the previous profile id, which the change log records
                // along with the new one.
                int oldProfileId = detectionRepository.SetScanProfile(computerId, profileId);

                detectionRepository.LogScanProfileChange(computerId, oldProfileId, profileId, personId);

                // Children are switched only when the object's class is a detection group, and
                // only the group's own change is logged, since the return values of the child
                // updates are not used.
                if (objectRepository.GetById(computerId).lintClassId == (int)ClassObjectId.DetectGroup)
                {
                    var childerenDetectioIds = objectRepository.GetAllChildrenComputers(computerId.ToString());

                    foreach (int detectionId in childerenDetectioIds)
                    {
                        detectionRepository.SetScanProfile(detectionId, profileId);
                    }
                }
            }
        }

        public DateTime? LastSWScan(int computerId)
        {
            Log.Trace("{ComputerId}", computerId);
            return detectionRepository.LastSWScan(computerId);
        }

        public void RecalculateAgentScannerPropertyLockout(int objectId)
        {
            Log.Trace("{ObjectId}", objectId);
            // An unknown id throws ArgumentException before anything is recalculated, and only the
            // object's class is used afterwards.
            var agentScanner = objectRepository.GetById(objectId) ?? throw new ArgumentException($"Object with ID {objectId} does not exist.", nameof(objectId));
            // Builds a comma-separated list of kind codes: every kind in
            // CompareComputer.StaticPropertyMap plus Name (the computer's name), which is appended
            // even though the map does not carry it. With map codes 3 and 7 the string is
            // "3,7,0".
            string staticAttributesString = string.Join(",", CompareComputer.StaticPropertyMap.Select(x => (int)x.KindCode).Concat([(int)KindCode.Name]));
            // The agent device-id kind is the locking kind for every object of this class under
            // the agent scanner.
            detectionRepository.RecalculateScannerPropertyLockoutByClass(
                 scannerId: (int)Model.ScannerId.Agent,
                 classId: agentScanner.lintClassId,
                 lockingKindCode: (int)KindCode.MimerexAgentDeviceId,
                 lockedKindCodes: staticAttributesString
                 );
        }

        public void RecalculateSccmScannerPropertyLockout(int objectId)
        {
            Log.Trace("{ObjectId}", objectId);
            var sccmScanner = objectRepository.GetById(objectId) ?? throw new ArgumentException($"Object with ID {objectId} does not exist.", nameof(objectId));
            // Builds the same list as the agent variant except that DnsDomain is left out, so the
            // SCCM scanner does not lock the DNS domain kind, and Name is still appended.
            string staticAttributesString = string.Join(",", CompareComputer.StaticPropertyMap.Where(x => x.KindCode != KindCode.DnsDomain).Select(x => (int)x.KindCode).Concat([(int)KindCode.Name]));
            detectionRepository.RecalculateScannerPropertyLockoutByClass(
                 scannerId: (int)Model.ScannerId.MSSccm,
                 classId: sccmScanner.lintClassId,
                 lockingKindCode: (int)KindCode.MsSccmDeviceId,
                 lockedKindCodes: staticAttributesString);
        }
    }
}
