/*
 * Builds ticket tiles for display, either from a dynamic row or from a typed TicketTile. Both
 * factories fill the shared tile fields, an icon whose URL points at the section Icon action with
 * a cache version, and a nested set of ticket properties. The Properties getter turns that set
 * into labelled rows in a fixed order: request tag, requester, service, solver, then state.
 */
using System.Collections.Generic;
using Mimerex.API.AI.Model;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Resources;

namespace Mimerex.WebApp.Models
{
    public class TicketsTileModel : BaseTileModel
    {
        public int? TicketUserId { get; set; }
        public bool Resolved { get; set; }

        /// <summary>
        /// True only when the dynamic source's TicketApproving equals 1; GetTileFromModel never
        /// sets it, so it stays false there.
        /// </summary>
        public bool Approving { get; set; }

        /// <summary>
        /// Jméno tiketu s tagem
        /// </summary>
        public string NameWithTag => Name + " (" + TicketProperties.RequestTag + ")";

        /// <summary>
        /// Set the same way as Approving, from TicketCustomWorkflow equal to 1 in the dynamic
        /// source only.
        /// </summary>
        public bool CustomWorkflow { get; set; }

        public override List<TileValuesModel> Properties
        {
            get
            {
                // A new list is built on each read, so later changes to TicketProperties show up
                // in the next read.
                var ret = new List<TileValuesModel>();

                ret.Add(new TileValuesModel(Localization.RequestTag + ":", TicketProperties.RequestTag));

                // The requester row is left out when the value is null or empty; every other row
                // is added even when its value is null.
                if (!string.IsNullOrEmpty(TicketProperties.Requester))
                    ret.Add(new TileValuesModel(Localization.RequesterColon, TicketProperties.Requester ));

                // This is the only row that passes true as the third constructor argument.
                ret.Add(new TileValuesModel(Localization.Service + ":", TicketProperties?.SectionName,true));
                ret.Add(new TileValuesModel(Localization.SolverColon, TicketProperties.Solver));
                ret.Add(new TileValuesModel(Localization.StateColon, TicketProperties.State));

                return ret;
            }
        }

        public override string SortType => "ticket";

        /// <summary>
        /// Starts as an empty instance so that Properties and NameWithTag can read it on a tile
        /// built without the factories.
        /// </summary>
        public TicketsTilePropertyValuesModel TicketProperties { get; set; } = new TicketsTilePropertyValuesModel();

        /// <summary>
        /// Members of tile are bound at run time, so a source lacking one of them fails only when
        /// this runs. Tiles built here get DontUseHref and no Url.
        /// </summary>
        public static TicketsTileModel GetTileFromDynamic(dynamic tile)
        {
            var ret = new TicketsTileModel()
            {
                Id = tile.TicketId,
                Name = tile.TicketName,
                Type = TileType.Ticket,
                TicketUserId = tile.TicketUserId,
                Approving = tile.TicketApproving == 1,
                CustomWorkflow = tile.TicketCustomWorkflow == 1,
                DontUseHref = true,
                Icon = new TileIconModel()
                {

                    BackgroundColor = tile.BackgroundColor,
                    ImgId = tile.ImgId,
                    TileType = tile.TileType,
                    ImgUrl = UrlHelper.Action("Icon", "Section", new { id = tile.ImgId, ver = CacheParams.SectionIcons.Value })

                },
                TicketProperties = new TicketsTilePropertyValuesModel()
                {

                    RequestTag = tile.RequestTag,
                    Requester = tile.TicketRequester,
                    SectionName = tile.TicketSection,
                    Solver = tile.TicketSolver,
                    RequesterAccount = tile.RequesterAccount,
                    SolverAccount = tile.SolverAccount,
                    State = tile.TicketState,
                    RequesterPortraitHash = tile.TicketRequesterPortraitHash

                }

            };
            return ret;
        }

        /// <summary>
        /// Url goes to Act Index when ActId has a value, otherwise to Ticket Index; for example,
        /// ActId 42 gives the Act action with id 42. RequesterAccount is not copied, but Similarity
        /// is.
        /// </summary>
        public static TicketsTileModel GetTileFromModel(TicketTile ticket)
        {
            var ret = new TicketsTileModel()
            {
                Id = ticket.Id,
                Name = ticket.sHdTicket,
                Type = TileType.Ticket,
                TicketUserId = ticket.TicketUserId,
                Url = ticket.ActId == null ? UrlHelper.Action("Index", "Ticket", new { id = ticket.Id }) : UrlHelper.Action("Index", "Act", new { id = ticket.ActId.Value }),
                Icon = new TileIconModel()
                {

                    BackgroundColor = ticket.ServiceTileBackgroundColor,
                    ImgId = ticket.ServiceIconId,
                    TileType = ticket.ServiceTileType,
                    ImgUrl = UrlHelper.Action("Icon", "Section", new { id = ticket.ServiceIconId, ver = CacheParams.SectionIcons.Value })
                },
                TicketProperties = new TicketsTilePropertyValuesModel()
                {

                    RequestTag = ticket.sHdTicketMessageTag,
                    Requester = ticket.Requester,
                    SectionName = ticket.ServiceName,
                    Solver = ticket.Solver,
                    SolverAccount = ticket.SolverAccount,
                    State = ticket.State,
                    RequesterPortraitHash = ticket.RequesterPortraitHash
                },
                Similarity = ticket.Similarity
            };           

            return ret;
        }
    }
}
