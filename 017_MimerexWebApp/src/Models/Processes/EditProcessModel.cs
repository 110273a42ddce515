/*
 * Form model for creating or editing a process. GetObjectHealthImpact turns the health-impact
 * records from the object health service into dropdown items, marking as selected the one whose id
 * equals the argument. CreateOrUpdate copies name, description and health impact into a new
 * TicketType record and passes it to the process service, creating when id is 0 and editing
 * otherwise.
 */
using System.Collections.Generic;
using System.Linq;
using Mimerex.WebApp.Models.Database;
using Mimerex.WebApp.Resources;
using Mimerex.WebApp.Service.AM;
using Mimerex.WebApp.Service.AM.Interfaces;
using Mimerex.WebApp.Service.SD;
using Mimerex.WebApp.Service.SD.Interfaces;
using Microsoft.AspNetCore.Mvc.Rendering;

namespace Mimerex.WebApp.Models.Processes
{
    public class EditProcessModel
    {
        public int id { get; set; }
        public string TicketType { get; set; }
        public string OriginalTicketTypeForTitle { get; set; }
        public string Description { get; set; }
        public ObjectHealthImpact ObjectHealthImpact { get; set; }
        public bool DuplicateExisting { get; set; }
        public int? DuplicateFromProcessId { get; set; }
        public bool LockDuplicationProperties { get; set; }

        public IEnumerable<SelectListItem> GetObjectHealthImpact(int selected)
        {
            var items = new List<SelectListItem>();
            IObjectHealthService objectHealthService = new ObjectHealthService();
            var lt = objectHealthService.GetAllTicketTypeNodeHealthImpacts();
            items.AddRange(lt.Select(o => new SelectListItem
            {
                Selected = o.id == selected,
                Value = o.id.ToString(),
                Text = o.Name
            }));

            return items;
        }

        public static void CreateOrUpdate(EditProcessModel model)
        {
            IProcessService processService = new ProcessService();

            var ticketType = new Models.Database.TicketType();
            ticketType._TicketType = model.TicketType;            
            ticketType.Description = model.Description;
            // The numeric value of the ObjectHealthImpact enum is stored directly as the
            // health-impact id.
            ticketType.TicketTypeNodeHealthImpactId = (int)model.ObjectHealthImpact;

            // For id 0, the id returned by Create is written back into model.id so the caller sees
            // it. Otherwise the id is copied into the record so Edit targets the existing row.
            if (model.id == 0)
            {
                model.id = processService.Create(ticketType);
            }
            else
            {
                ticketType.id = model.id;
                processService.Edit(ticketType);
            }
        }
    }
}
