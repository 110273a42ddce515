/*
 * Represents one asset inside an asset check and applies partial updates to it. It holds the
 * recorded values, the values as first read and the proposed new values. UpdateAsync first rejects
 * a patch that names any property outside AllowedPropertiesForUpdate, then copies the patch onto
 * the instance. It then runs the user lookup and the state check, but only for the properties the
 * patch changed. The user lookup reads the object and property repositories to fill in the new
 * user's personal id, and the state check records who confirmed the asset and, when needed, the
 * check date.
 */
using Mimerex.API.AM.Model;
using Mimerex.Rest.Api.Exceptions;
using Mimerex.Rest.Api.Infrastructure;
using Mimerex.Rest.Api.Repositories.AM;
using Microsoft.AspNet.OData;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Threading.Tasks;

namespace Mimerex.Rest.Api.Models.AM
{
    [DataContract]
    public class AssetCheckAsset
    {
        [DataMember(Name = "id", EmitDefaultValue = false)]
        public int Id { get; set; }

        /// <summary>
        /// Because EmitDefaultValue is false, a State of 0 is left out of the output rather than
        /// written, and so is a false Locked, Processed or Transfered.
        /// </summary>
        [DataMember(Name = "state", EmitDefaultValue = false)]
        public int State { get; set; }

        [DataMember(Name = "locked", EmitDefaultValue = false)]
        public bool Locked { get; set; }

        [DataMember(Name = "processed", EmitDefaultValue = false)]
        public bool Processed { get; set; }

        [DataMember(Name = "transfered", EmitDefaultValue = false)]
        public bool Transfered { get; set; }

        [DataMember(Name = "confirmedBy", EmitDefaultValue = false)]
        public string ConfirmedBy { get; set; }

        [DataMember(Name = "assetCheckDate", EmitDefaultValue = false)]
        public DateTimeOffset? AssetCheckDate { get; set; }

        [DataMember(Name = "createdDate", EmitDefaultValue = false)]
        public DateTimeOffset? CreatedDate { get; set; }

        [DataMember(Name = "selectionNumber", EmitDefaultValue = false)]
        public int? SelectionNumber { get; set; }

        [DataMember(Name = "assetCheckId", EmitDefaultValue = false)]
        public int? AssetCheckId { get; set; }

        [DataMember(Name = "objectId", EmitDefaultValue = false)]
        public int? ObjectId { get; set; }

        [DataMember(Name = "noteForAdmin", EmitDefaultValue = false)]
        public string NoteForAdmin { get; set; }

        #region non-editable

        [DataMember(Name = "centre", EmitDefaultValue = false)]
        public string Centre { get; set; }

        [DataMember(Name = "assetNumber", EmitDefaultValue = false)]
        public string AssetNumber { get; set; }

        [DataMember(Name = "inventoryNumber", EmitDefaultValue = false)]
        public string InventoryNumber { get; set; }

        [DataMember(Name = "name", EmitDefaultValue = false)]
        public string Name { get; set; }

        [DataMember(Name = "place", EmitDefaultValue = false)]
        public string Place { get; set; }

        [DataMember(Name = "serialNumber", EmitDefaultValue = false)]
        public string SerialNumber { get; set; }

        [DataMember(Name = "user", EmitDefaultValue = false)]
        public string User { get; set; }

        [DataMember(Name = "userPersonalId", EmitDefaultValue = false)]
        public string UserPersonalId { get; set; }

        [DataMember(Name = "note", EmitDefaultValue = false)]
        public string Note { get; set; }

        #endregion non-editable

        #region new

        [DataMember(Name = "centreNew", EmitDefaultValue = false)]
        public string CentreNew { get; set; }

        [DataMember(Name = "classNew", EmitDefaultValue = false)]
        public string ClassNew { get; set; }

        [DataMember(Name = "assetNumberNew", EmitDefaultValue = false)]
        public string AssetNumberNew { get; set; }

        [DataMember(Name = "inventoryNumberNew", EmitDefaultValue = false)]
        public string InventoryNumberNew { get; set; }

        [DataMember(Name = "nameNew", EmitDefaultValue = false)]
        public string NameNew { get; set; }

        [DataMember(Name = "placeNew", EmitDefaultValue = false)]
        public string PlaceNew { get; set; }

        [DataMember(Name = "serialNumberNew", EmitDefaultValue = false)]
        public string SerialNumberNew { get; set; }

        [DataMember(Name = "userNew", EmitDefaultValue = false)]
        public string UserNew { get; set; }

        [DataMember(Name = "userPersonalIdNew", EmitDefaultValue = false)]
        public string UserPersonalIdNew { get; set; }

        #endregion new

        /// <summary>
        /// Computed from AssetCheckId, Id and ObjectId on every get. A null AssetCheckId or
        /// ObjectId leaves an empty path segment, for example "objects/". The empty setter ignores
        /// any incoming _links value.
        /// </summary>
        [DataMember(Name = "_links", EmitDefaultValue = false)]
        public AssetCheckAssetLinks Links
        {
            get
            {
                return new AssetCheckAssetLinks
                {
                    Self = new Link($"assetChecks/{AssetCheckId}/assets/{Id}"),
                    AssetCheck = new Link($"assetChecks/{AssetCheckId}"),
                    Object = new Link($"objects/{ObjectId}")
                };
            }
            set { }//DO NOTHING
        }

        /// <summary>
        /// Runs after the patch has been copied, so UserNew already holds the client's value, and
        /// clearing it with null or empty throws. A name the repository cannot resolve also throws,
        /// and UserPersonalIdNew then keeps its old value.
        /// </summary>
        private async Task CheckNewUserAsync(IObjectRepository objectRepository, IPropertyRepository propertyRepository)
        {
            if (!string.IsNullOrEmpty(UserNew))
            {
                var newUser = await objectRepository.GetUserByNameAsync(UserNew)
                    ?? throw new InvalidParameterException($"New user could not be changed, user '{UserNew}' not found.");

                // Reads the properties of the resolved user's node and keeps the first PERSONAL_ID
                // value. If there is none, UserPersonalIdNew is overwritten with null.
                var userProperties = await propertyRepository.GetAllByObjects(new int[] { newUser.intNodeId }, true);
                var personalId = userProperties.Where(p => p.KindCode == Kind.KindCode.PERSONAL_ID).FirstOrDefault()?.Value;
                UserPersonalIdNew = personalId;
            }
            else throw new InvalidParameterException("New user cannot be empty.");
        }

        private void CheckNewState(bool checkDateSet)
        {
            // Only NotFound and Found are accepted; any other number, including one outside the
            // enum, is rejected.
            var state = (AssetCheckAssetState)State;
            if (state != AssetCheckAssetState.NotFound && state != AssetCheckAssetState.Found) throw new InvalidParameterException($"Invalid asset state id {State}");

            // Every state change records the current person's login as the confirmer. The check
            // date is set to the current UTC time only when the same patch did not set
            // AssetCheckDate. A patch of State alone therefore gets the current time, while State
            // plus assetCheckDate keeps the client's date, even a null one.
            ConfirmedBy = PersonPrincipal.CurrentPerson.sPersonLogin;
            if (!checkDateSet) AssetCheckDate = DateTime.UtcNow;
        }

        public async Task UpdateAsync(Delta<AssetCheckAsset> change, IObjectRepository objectRepository, IPropertyRepository propertyRepository)
        {
            // The allow-list check runs before any copying, so a rejected patch leaves the
            // instance unchanged.
            var changedProperties = change.GetChangedPropertyNames();
            if (changedProperties.Any(name => !AllowedPropertiesForUpdate.Contains(name)))
                throw new BadRequestException("Only properties note, userNew, state and assetCheckDate can be specified.");

            // From here on the patched values are on this instance; if the user or state check
            // throws, the instance already holds them.
            change.CopyChangedValues(this);

            // The user check runs before the state check, so an unknown user fails the update
            // before ConfirmedBy or AssetCheckDate are touched.
            if (changedProperties.Contains(nameof(UserNew)))
                await CheckNewUserAsync(objectRepository, propertyRepository);

            if (changedProperties.Contains(nameof(State)))
                CheckNewState(changedProperties.Contains(nameof(AssetCheckDate)));
        }

        /// <summary>
        /// Compared with Delta's changed property names, which are C# property names, so the
        /// entries use nameof and the match is case-sensitive. Of these nine names, only UserNew
        /// and State trigger extra checks.
        /// </summary>
        public static readonly List<string> AllowedPropertiesForUpdate = new List<string>
        {
            nameof(Note),
            nameof(NoteForAdmin),
            nameof(AssetNumberNew),
            nameof(InventoryNumberNew),
            nameof(NameNew),
            nameof(PlaceNew),
            nameof(UserNew),
            nameof(State),
            nameof(AssetCheckDate)
        };
    }
}
