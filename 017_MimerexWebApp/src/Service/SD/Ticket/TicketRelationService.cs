/*
 * Builds ticket relation models for add and edit forms, and counts a ticket's relations. Each
 * localized relation type becomes selectable items: a begin-side item for every type, plus an
 * end-side item for directional types. Each item carries a composite id that packs the type id
 * above bit 16 and the side into the low two bits. The add and edit paths load types for the
 * current person's locale, then pick the item whose name labels the relation as seen from the
 * viewed ticket.
 */
using Mimerex.API.Common.Service.Interfaces;
using Mimerex.API.SD.Model.Ticket.TicketRelation;
using Mimerex.API.SD.Repository.Interfaces;
using Mimerex.WebApp.Repository.SD.Ticket.Interfaces;
using Mimerex.WebApp.Service.SD.Ticket.Interfaces;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Mimerex.WebApp.Service.SD.Ticket
{
    public class TicketRelationService : ITicketRelationService
    {
        /// <summary>
        /// Default selection for new relations; the label lookups below assume the localized types
        /// contain one with this id.
        /// </summary>
        private const int RelationTypeId_RelatedTo = 1;

        private readonly ITicketRelationTypeRepository ticketRelationTypeRepository;
        private readonly API.SD.Repository.Interfaces.ITicketRelationRepository ticketRelationRepository;
        private readonly ICurrentPersonService currentPersonService;

        public TicketRelationService(ITicketRelationTypeRepository ticketRelationTypeRepository,
            API.SD.Repository.Interfaces.ITicketRelationRepository ticketRelationRepository,
            ICurrentPersonService currentPersonService)
        {
            this.ticketRelationTypeRepository = ticketRelationTypeRepository;
            this.ticketRelationRepository = ticketRelationRepository;
            this.currentPersonService = currentPersonService;
        }

        /// <summary>
        /// The passed id becomes the end ticket of the new relation, and the relation type defaults
        /// to related-to.
        /// </summary>
        public async Task<TicketRelationModel> GetRelationModelForAddAsync(int? id, string endTicketDisplayName, CancellationToken cancellationToken)
        {
            TicketRelationModel model = new TicketRelationModel() { RelationTypeId = RelationTypeId_RelatedTo };
            model.RelationTypeItems = await GetTicketRelationTypeItemModelsAsync(cancellationToken);
            model.EndTicketId = id;
            model.EndTicketName = endTicketDisplayName;
            // Side-1 items are listed before side-2 items, so matching on the id alone returns the
            // begin-side item.
            model.RelationBeginName = model.RelationTypeItems.Where(i => i.Id == RelationTypeId_RelatedTo).FirstOrDefault().Name;
            return model;
        }

        /// <summary>
        /// Synchronous variant with no end ticket set, used as the base model for composite id
        /// lookups.
        /// </summary>
        public TicketRelationModel GetRelationModel()
        {
            TicketRelationModel model = new TicketRelationModel() { RelationTypeId = RelationTypeId_RelatedTo, RelationTypeItems = GetTicketRelationTypeItemModels() };
            model.RelationBeginName = model.RelationTypeItems.Where(i => i.Id == RelationTypeId_RelatedTo).FirstOrDefault().Name;
            return model;
        }

        /// <summary>
        /// Decodes type and side from the composite id, e.g. 196610 gives type 3 and side 2, then
        /// labels the model with the opposite side's name. Side 2 takes BeginName, which matches
        /// the item's OtherSide.
        /// </summary>
        public TicketRelationModel GetByCompositeId(int relCompositeId)
        {
            TicketRelationModel model = GetRelationModel();
            int side = GetSideFromCompositeId(relCompositeId);
            int typeId = GetTypeIdFromCompositeId(relCompositeId);
            var relationType = ticketRelationTypeRepository.GetById(typeId);
            model.RelationTypeId = relationType.id;
            model.RelationBeginName = side == 2 ? relationType.BeginName : relationType.EndName;
            return model;
        }

        public static int GetTypeIdFromCompositeId(int relCompositeId)
        {
            // Drops the low 16 bits, e.g. 196610 >> 16 = 3.
            return relCompositeId >> 16;
        }

        public static int GetSideFromCompositeId(int relCompositeId)
        {
            // Keeps only the two lowest bits, e.g. 196610 & 3 = 2.
            return relCompositeId & 0b11;
        }

        public static int GetCompositeId(int id, int side)
        {
            // Type 3 and side 2 give (3 << 16) | 2 = 196610. The side must fit in two bits to
            // survive decoding.
            return (id << 16) | side;
        }

        /// <summary>
        /// The relation must touch endTicketId on one of its ends, otherwise
        /// InvalidOperationException is thrown. The model is then oriented so endTicketId is always
        /// its end ticket.
        /// </summary>
        public async Task<TicketRelationModel> GetRelationModelForEditAsync(int id, int endTicketId, CancellationToken cancellationToken)
        {
            var relation = await ticketRelationRepository.GetAsync(id, cancellationToken);
            if (relation.BeginHdTicketId != endTicketId && relation.EndHdTicketId != endTicketId)
            {
                throw new System.InvalidOperationException();
            }
            TicketRelationModel model = new TicketRelationModel()
            {
                RelationId = id,
                RelationTypeId = relation.TicketRelationTypeId,
                BeginTicketId = relation.BeginHdTicketId,
                EndTicketId = relation.EndHdTicketId,
            };
            model.RelationTypeItems = await GetTicketRelationTypeItemModelsAsync(cancellationToken);
            // The viewed ticket is the stored begin ticket. The label comes from the side-2 item
            // or, for non-directional types, from their single item.
            if (model.EndTicketId != endTicketId)
            {
                // hodnoty musia byt rozdelene do samostatnych sied, takze zameni hodnoty begin/end ticket id a najde spravnu direction
                model.BeginTicketId = model.EndTicketId;
                model.EndTicketId = endTicketId;
                model.RelationBeginName = model.RelationTypeItems.Where(r => (r.Id == relation.TicketRelationTypeId) && ((r.Directional == false) || (r.Side == 2))).FirstOrDefault().Name;
            }
            else
            {
                // The viewed ticket is already the stored end ticket, so the side-1 item labels
                // the relation.
                model.RelationBeginName = model.RelationTypeItems.Where(r => (r.Id == relation.TicketRelationTypeId) && (r.Side == 1)).FirstOrDefault().Name;
            }
            return model;
        }

        public async Task<IEnumerable<TicketRelationTypeItemModel>> GetTicketRelationTypeItemModelsAsync(CancellationToken cancellationToken)
        {
            // The locale comes from the current person, so names differ per user.
            var allTypes = await ticketRelationTypeRepository.GetLocalizedAsync(currentPersonService.GetLocaleId(), cancellationToken);
            return GetTicketRelationTypeItems(allTypes);
        }

        private IEnumerable<TicketRelationTypeItemModel> GetTicketRelationTypeItemModels()
        {
            var allTypes = ticketRelationTypeRepository.GetLocalized(currentPersonService.GetLocaleId());
            return GetTicketRelationTypeItems(allTypes);
        }

        /// <summary>
        /// Appends side-2 items for directional types only. Two types where only type 2 is
        /// directional yield three items: 1/side 1, 2/side 1, 2/side 2.
        /// </summary>
        private IEnumerable<TicketRelationTypeItemModel> GetTicketRelationTypeItems(IEnumerable<Models.SD.Ticket.TicketRelation.TicketRelationTypeModel> allTypes)
        {
            List<TicketRelationTypeItemModel> list = new List<TicketRelationTypeItemModel>();
            list = allTypes.Select(rt => new TicketRelationTypeItemModel()
                { Id = rt.Id, Name = rt.BeginName, LocalizedName = rt.LocalizedBeginName, OtherSide = rt.EndName, Directional = rt.Directional, Side = 1, CompositeId = GetCompositeId(rt.Id, 1) }).ToList();
            list.AddRange(
                    allTypes.Where(rt => rt.Directional)
                    .Select(rt => new TicketRelationTypeItemModel()
                    { Id = rt.Id, Name = rt.EndName, LocalizedName = rt.LocalizedEndName, OtherSide = rt.BeginName, Directional = rt.Directional, Side = 2, CompositeId = GetCompositeId(rt.Id, 2) }
                    ));
            return list;
        }

        public async Task<int> GetCountAsync(int ticketId, int personId, CancellationToken cancellationToken)
        {
            // Non-positive ticket ids return 0 without querying. Otherwise the person id is passed
            // through to the repository count.
            if (ticketId <= 0)
            {
                return 0;
            }
            return await ticketRelationRepository.GetCountAsync(ticketId, personId, cancellationToken);
        }
    }
}
