/*
 * Turns webhook subscription requests of five kinds into stored webhook records, and deletes
 * stored webhooks by id. Each Register overload logs the request, rejects a null request, resolves
 * the request's names or ids into database keys through the injected repositories, then builds a
 * record that is enabled, stamped with the UTC creation time and tagged with its request type's
 * topic id. The record is handed to the static Webhook.Create, and its result is returned. A
 * lookup that fails throws BadRequestException before any record is built, so nothing is created
 * on invalid input.
 */
using Mimerex.API.AM.Repository.Interfaces;
using Mimerex.API.Common.Model.Database;
using Mimerex.API.Common.Repository.Interfaces;
using Mimerex.API.SD.Repository.Interfaces;
using Mimerex.RestApi.Exceptions;
using Mimerex.RestApi.Models.Common;
using Mimerex.RestApi.Services.Common.Interfaces;
using NLog;

namespace Mimerex.RestApi.Services.Common
{
    public class WebhookService : BaseService, IWebhookService
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        private readonly ITicketTypeRepository ticketTypeRepository;
        private readonly IColumnRepository columnRepository;
        private readonly ISectionRepository sectionRepository;
        private readonly ITicketStateRepository ticketStateRepository;
        private readonly IObjectClassRepository objectClassRepository;
        private readonly IObjectPropertyKindRepository objectPropertyKindRepository;
        private readonly IObjectRepository objectRepository;

        public WebhookService(
            ITicketTypeRepository ticketTypeRepository,
            IColumnRepository columnRepository,
            ISectionRepository sectionRepository,
            ITicketStateRepository ticketStateRepository,
            IObjectClassRepository objectClassRepository,
            IObjectPropertyKindRepository objectPropertyKindRepository,
            IObjectRepository objectRepository)
        {
            this.ticketTypeRepository = ticketTypeRepository;
            this.columnRepository = columnRepository;
            this.sectionRepository = sectionRepository;
            this.ticketStateRepository = ticketStateRepository;
            this.objectClassRepository = objectClassRepository;
            this.objectPropertyKindRepository = objectPropertyKindRepository;
            this.objectRepository = objectRepository;
        }

        /// <summary>
        /// The process is resolved first because the status lookup is scoped to it. When no process
        /// is given, the ticket type stays null on the record, but the state is still looked up
        /// with type id 0 because of the `?? 0`.
        /// </summary>
        public int Register(TicketTransitionsToStatusWebhook webhook, string name)
        {
            Logger.Info($"{nameof(Register)} {nameof(TicketTransitionsToStatusWebhook)} - {nameof(webhook)}={webhook}, {nameof(name)}={name}");

            if (webhook == null)
                throw new BadRequestException("Webhook cannot be null.");

            int? ticketTypeId = GetTicketTypeId(webhook.Process);
            // The status is required: GetStateId throws when no state with that name is found for
            // the given type id, so an empty or unknown status aborts registration.
            int stateId = GetStateId(webhook.Status, ticketTypeId ?? 0);
            int? sectionId = GetSectionId(webhook.Service);

            var dbWebhook = new Mimerex.API.Common.Model.Database.Webhook()
            {
                Created = DateTime.UtcNow,
                Enabled = true,
                TicketStateId = stateId,
                TicketTypeId = ticketTypeId,
                SectionId = sectionId,
                Url = webhook.WebhookUrl,
                TopicId = TicketTransitionsToStatusWebhook.TopicId,
                Name = name
            };

            // The id returned to the caller is whatever Webhook.Create returns for the new record.
            return Mimerex.API.Common.Webhook.Create(dbWebhook);
        }

        /// <summary>
        /// The field is required, since FieldId is a plain int and GetColumnId throws when no
        /// column has that id. Process and service are optional filters that resolve to null when
        /// left empty.
        /// </summary>
        public int Register(TicketFieldChangedWebhook webhook, string name)
        {
            Logger.Info($"{nameof(Register)} {nameof(TicketFieldChangedWebhook)} - {nameof(webhook)}={webhook}, {nameof(name)}={name}");

            if (webhook == null)
                throw new BadRequestException("Webhook cannot be null.");

            int columnId = GetColumnId(webhook.FieldId);
            int? ticketTypeId = GetTicketTypeId(webhook.Process);
            int? sectionId = GetSectionId(webhook.Service);

            var dbWebhook = new Mimerex.API.Common.Model.Database.Webhook()
            {
                Created = DateTime.UtcNow,
                Enabled = true,
                ColumnId = columnId,
                TicketTypeId = ticketTypeId,
                SectionId = sectionId,
                Url = webhook.WebhookUrl,
                TopicId = TicketFieldChangedWebhook.TopicId,
                Name = name
            };

            return Mimerex.API.Common.Webhook.Create(dbWebhook);
        }

        /// <summary>
        /// Both the kind and the parent object are optional. A null in the request leaves the
        /// matching column null, and a given id that does not exist throws.
        /// </summary>
        public int Register(ObjectCreatedWebhook webhook, string name)
        {
            Logger.Info($"{nameof(Register)} {nameof(ObjectCreatedWebhook)} - {nameof(webhook)}={webhook}, {nameof(name)}={name}");

            if (webhook == null)
                throw new BadRequestException("Webhook cannot be null.");

            int? nodeClassId = GetObjectKindId(webhook.KindId);
            int? parentNodeId = GetObjectId(webhook.ParentObjectId, "Parent Object");

            var dbWebhook = new Mimerex.API.Common.Model.Database.Webhook()
            {
                Created = DateTime.UtcNow,
                Enabled = true,
                NodeClassId = nodeClassId,
                ParentNodeId = parentNodeId,
                Url = webhook.WebhookUrl,
                TopicId = ObjectCreatedWebhook.TopicId,
                Name = name
            };

            return Mimerex.API.Common.Webhook.Create(dbWebhook);
        }

        /// <summary>
        /// The kind, the source object and the destination object are each optional and checked on
        /// their own. For example, giving only ToObjectId stores a null MovedFromNodeId and a
        /// resolved MovedToNodeId.
        /// </summary>
        public int Register(ObjectMovedWebhook webhook, string name)
        {
            Logger.Info($"{nameof(Register)} {nameof(ObjectMovedWebhook)} - {nameof(webhook)}={webhook}, {nameof(name)}={name}");

            if (webhook == null)
                throw new BadRequestException("Webhook cannot be null.");

            // The labels passed to GetObjectId appear only in the error message, so a caller can
            // tell which of the two ids was rejected.
            int? nodeClassId = GetObjectKindId(webhook.KindId);
            int? movedFromNodeId = GetObjectId(webhook.FromObjectId, "Moved From");
            int? movedToNodeId = GetObjectId(webhook.ToObjectId, "Moved To");

            var dbWebhook = new Mimerex.API.Common.Model.Database.Webhook()
            {
                Created = DateTime.UtcNow,
                Enabled = true,
                NodeClassId = nodeClassId,
                MovedFromNodeId = movedFromNodeId,
                MovedToNodeId = movedToNodeId,
                Url = webhook.WebhookUrl,
                TopicId = ObjectMovedWebhook.TopicId,
                Name = name
            };

            return Mimerex.API.Common.Webhook.Create(dbWebhook);
        }

        public int Register(ObjectPropertyChangedWebhook webhook, string name)
        {
            Logger.Info($"{nameof(Register)} {nameof(ObjectPropertyChangedWebhook)} - {nameof(webhook)}={webhook}, {nameof(name)}={name}");

            if (webhook == null)
                throw new BadRequestException("Webhook cannot be null.");

            int? nodePropertyKindId = GetObjectPropertyKindId(webhook.PropertyKindId);
            // The new value is stored exactly as sent, without any lookup or check, unlike the
            // other filters.
            string nodePropertyNewValue = webhook.NewValue;
            int? nodeClassId = GetObjectKindId(webhook.KindId);
            int? parentNodeId = GetObjectId(webhook.ParentObjectId, "Parent Object");

            var dbWebhook = new Mimerex.API.Common.Model.Database.Webhook()
            {
                Created = DateTime.UtcNow,
                Enabled = true,
                NodePropertyKindId = nodePropertyKindId,
                NodePropertyNewValue = nodePropertyNewValue,
                NodeClassId = nodeClassId,
                ParentNodeId = parentNodeId,
                Url = webhook.WebhookUrl,
                TopicId = ObjectPropertyChangedWebhook.TopicId,
                Name = name
            };

            return Mimerex.API.Common.Webhook.Create(dbWebhook);
        }

        /// <summary>
        /// The webhook is fetched first, so that Delete receives the stored record. When no webhook
        /// has that id, the `&amp;&amp;` short-circuits and false is returned without calling
        /// Delete; otherwise Delete's own result is returned.
        /// </summary>
        public bool Unregister(int webhookId)
        {
            Logger.Info($"{nameof(Unregister)} - {nameof(webhookId)}={webhookId}");

            Mimerex.API.Common.Model.Database.Webhook dbWebhook = Mimerex.API.Common.Webhook.GetById(webhookId);
            return dbWebhook != null && Mimerex.API.Common.Webhook.Delete(dbWebhook);
        }

        /// <summary>
        /// Null or empty names mean "no process filter" and yield null. Otherwise the repository
        /// result is kept, and any value below 1 is treated as not found; for example, a name that
        /// resolves to 0 throws naming that process.
        /// </summary>
        private int? GetTicketTypeId(string processName)
        {
            int? ticketTypeId = null;

            if (!string.IsNullOrEmpty(processName))
            {
                ticketTypeId = ticketTypeRepository.GetByName(processName);
                if (ticketTypeId < 1)
                    throw new BadRequestException($"Process '{processName}' not found.");
            }

            return ticketTypeId;
        }

        /// <summary>
        /// The state is matched by name within the given ticket type only, so the same status name
        /// under another process is not found. The error message carries the type id used for the
        /// lookup.
        /// </summary>
        private int GetStateId(string stateName, int tikcetTypeId)
        {
            TicketState? ticketState = ticketStateRepository.GetByNameFromProcess(tikcetTypeId, stateName);
            // A null state from the repository turns into a BadRequestException through the throw
            // expression, so callers always get a real id or an exception.
            return ticketState?.id ?? throw new BadRequestException($"Status '{stateName}' not found on process with ID = {tikcetTypeId}.");
        }

        /// <summary>
        /// Same pattern as GetTicketTypeId: an empty service name gives null, and a lookup result
        /// below 1 throws with the service name.
        /// </summary>
        private int? GetSectionId(string serviceName)
        {
            int? sectionId = null;

            if (!string.IsNullOrEmpty(serviceName))
            {
                sectionId = sectionRepository.GetIdByName(serviceName);
                if (sectionId < 1)
                    throw new BadRequestException($"Service '{serviceName}' not found.");
            }

            return sectionId;
        }

        /// <summary>
        /// The column row is fetched only to prove the id exists; the id returned is taken from
        /// that row.
        /// </summary>
        private int GetColumnId(int fieldId)
        {
            tColumn? column = columnRepository.GetById(fieldId);
            return column?.iColumnId ?? throw new BadRequestException("Invalid value for parameter 'Field'.");
        }

        /// <summary>
        /// A null kind id means no filter and skips the repository call. A non-null id that matches
        /// no class throws with the parameter name 'Kind'.
        /// </summary>
        private int? GetObjectKindId(int? classId)
        {
            if (classId == null)
                return null;

            vClass? objectClass = objectClassRepository.GetById((int)classId);
            return objectClass?.intClassId ?? throw new BadRequestException($"Invalid value for parameter 'Kind'.");
        }

        /// <summary>
        /// The parameter name only feeds the error text, letting the same helper check parent,
        /// source and destination ids.
        /// </summary>
        private int? GetObjectId(int? objectId, string parameterName)
        {
            if (objectId == null)
                return null;

            tblNode? node = objectRepository.GetById((int)objectId);
            return node?.intNodeId ?? throw new BadRequestException($"Invalid value for parameter '{parameterName}'.");
        }

        /// <summary>
        /// Follows the same null-skip, fetch, throw-when-missing pattern as the other id helpers,
        /// reporting failures under 'Property'.
        /// </summary>
        private int? GetObjectPropertyKindId(int? kindId)
        {
            if (kindId == null)
                return null;

            tblKind? kind = objectPropertyKindRepository.GetByKindId((int)kindId);
            return kind?.intKindId ?? throw new BadRequestException($"Invalid value for parameter 'Property'.");
        }
    }
}
