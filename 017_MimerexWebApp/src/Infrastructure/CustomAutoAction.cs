using System.Collections.Generic;
using System.Linq;
using Mimerex.API.Common.Model.CustomApps.Requests;

namespace Mimerex.WebApp.Infrastructure
{
    /// <summary>
    /// Hands a change of one ticket or act, made by a person in the web app, to the custom apps'
    /// automatic actions (008's CustomApps hooks). The changed columns ("table.column") are gathered
    /// first; as with the core's own events, a change without any changed column is not sent.
    /// </summary>
    public class CustomAutoAction
    {
        /// <summary>Which automatic action CallCustomApps runs.</summary>
        public enum Service
        {
            OnTicketChange,
            OnActChange,
            OnActRemove
        }

        private readonly int id;
        private readonly int calledByPersonId;
        private readonly List<string> properties = new List<string>();

        /// <param name="actId">The id of the ticket or act the called Service is about (a ticket id for OnTicketChange).</param>
        public CustomAutoAction(int actId, int calledByPersonId)
        {
            this.id = actId;
            this.calledByPersonId = calledByPersonId;
        }

        public void AddProperty(string property)
        {
            properties.Add(property);
        }

        public void AddProperty(IEnumerable<string> changedProperties)
        {
            if (changedProperties != null)
            {
                properties.AddRange(changedProperties);
            }
        }

        public List<string> GetProperties()
        {
            return properties.Distinct().ToList();
        }

        public void CallCustomApps(Service service)
        {
            switch (service)
            {
                case Service.OnTicketChange:
                    if (properties.Count > 0)
                    {
                        API.SD.CustomApps.OnTicketChanged(new OnTicketChangedRequest { TicketId = id, PersonId = calledByPersonId, Properties = string.Join(", ", GetProperties()) });
                    }
                    break;
                case Service.OnActChange:
                    if (properties.Count > 0)
                    {
                        API.SD.CustomApps.OnActChanged(new OnActChangedRequest { ActId = id, PersonId = calledByPersonId, Properties = string.Join(", ", GetProperties()) });
                    }
                    break;
                case Service.OnActRemove:
                    API.SD.CustomApps.OnActRemoved(new OnActRemovedRequest { ActId = id, PersonId = calledByPersonId });
                    break;
            }
        }
    }
}
