/*
 * Builds the asset tab of a person's detail page and shows it either as a grid or as tile lists.
 * The constructor first resolves the person's node and picks the view: always grid inside a modal,
 * otherwise the current user's stored or computed preference. It then evaluates the rights flag
 * and builds only the view models for the chosen mode. GetMyAssetDisplayType reads the current
 * user's stored view format; when there is none, it chooses one from the asset count and stores it
 * for later calls.
 */
using System;
using Mimerex.API.Common.Model.Database;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Models.Database;
using Mimerex.WebApp.Models.Detail;
using Mimerex.WebApp.Models.Grid;
using Mimerex.WebApp.Service.AM.Interfaces;
using Mimerex.WebApp.Service.Common.Person.Interfaces;

namespace Mimerex.WebApp.Models
{
    public class PersonAssetTabModel : DetailBaseTabDetailModel
    {
        public const string TabName = "asset";

        public int UserNodeId { get; set; }

        public NodeTilesList NodeTilesList { get; set; }
        public NodeTilesList ResponsibleForAsset { get; set; }
        public MyAssetGrid Grid { get; set; }

        public int ViewType { get; set; }

        public bool IsInModal { get; set; }

        public bool HasUnconfirmedAssets { get; set; }

        public PersonDetailsModel PersonDetail { get; set; }
        public PersonAssetTabModel(PersonDetailsModel model, bool isInModal, bool hasUnconfirmedAssets)
        {
            PersonDetail = model;
            NodePersonObject nodePersonObject = Person.GetNodePerson(model.PersonDetail);
            // A person without a node object gets node id 0.
            UserNodeId = nodePersonObject == null ? 0 : nodePersonObject.NodeId;
            HasUnconfirmedAssets = hasUnconfirmedAssets;

            if (isInModal)
                ViewType = (int)MyAssetDisplayModel.Type.Grid;
            else
                ViewType = GetMyAssetDisplayType();


            bool hasRights = CheckRightsForUser(UserNodeId, model.PersonDetail.iPersonId);


            // Only one view is built: in grid mode NodeTilesList and ResponsibleForAsset stay
            // null, and in tile mode Grid stays null.
            if (ViewType == (int)MyAssetDisplayModel.Type.Grid)
            {
                Grid = new MyAssetGrid(UserNodeId, hasRights);
                Grid.LoadState();
            }
            else
            {
                NodeTilesList = new NodeTilesList(UserNodeId, hasRights);
                // The third argument, true, builds the second tile list, the one that
                // IsResponsibleForAsset inspects.
                ResponsibleForAsset = new NodeTilesList(UserNodeId, hasRights, true);
            }

            IsInModal = isInModal;            
            Path = "~/Views/Person/Detail/_Asset.cshtml";
        }

        /// <summary>
        /// Returns false when the node is the current user's own, the current person is an AM
        /// admin, or the person is someone else who is the current user's subordinate; otherwise it
        /// returns true. The result is passed as hasRights to the grid and tile constructors.
        /// </summary>
        public static bool CheckRightsForUser(int userNodeId, int personId)
        {
            return !(userNodeId == PersonPrincipal.Current.UserNodeId || PersonPrincipal.CurrentPerson.IsAMAdmin() || ((personId != PersonPrincipal.CurrentPersonId && PersonPrincipal.CurrentPerson.HaveSubordinate(personId))));
        }

        public static int GetMyAssetDisplayType()
        {
            ProfileValue displayStyle = null;
            // Users with id 0 or below skip both the lookup and the save, so their view type is
            // recomputed on every call.
            if(PersonPrincipal.CurrentPersonId > 0)
            {
                displayStyle = ProfileValue.Get(PersonPrincipal.CurrentPersonId, "Software\\ALC\\MIMEREX Asset Management\\WebApp\\ObjectsViewFormat", false);
            }

            if (displayStyle == null)
            {
                int displayType = 0; //tiles
                IPersonService personService = DIContainerAccessor.Get<IPersonService>();
                // More than 15 assets selects the grid. For example, 16 assets gives 1 and exactly
                // 15 gives 0.
                if(personService.GetPersonAssetCount(PersonPrincipal.Current.UserNodeId, PersonPrincipal.CurrentPersonId) > 15)
                {
                    displayType = 1; //grid
                }

                if (PersonPrincipal.CurrentPersonId > 0)
                {
                    ProfileValue.InsertOrUpdate(PersonPrincipal.CurrentPersonId, "Software\\ALC\\MIMEREX Asset Management\\WebApp\\ObjectsViewFormat", null, displayType, false);
                }

                return displayType;
            }
            else
            {
                // A stored value with a null IntValue counts as tiles.
                return displayStyle.IntValue ?? 0;
            }
        }

        /// <summary>
        /// Relies on tile mode, because ResponsibleForAsset is assigned only when ViewType is
        /// tiles.
        /// </summary>
        public bool IsResponsibleForAsset()
        {
            return ResponsibleForAsset.ChildNodeTiles.Count > 0;
            
        }
    }



    public class MyAssetDisplayModel
    {
        /// <summary>
        /// The numeric values are the same 0 and 1 stored in the ObjectsViewFormat profile value.
        /// </summary>
        public enum Type
        {
            Tiles = 0,
            Grid = 1
        }





}
}
