/*
 * Holds the exceptions grid for one opening-hours record, together with that record's id and name.
 */
using System.Collections.Generic;

using Mimerex.WebApp.Infrastructure.Data;

namespace Mimerex.WebApp.Models.OpeningHours
{
    public class OpeningHoursExceptionsModel
    {
        public OpeningHoursExceptionsGrid Grid { get; set; }
        public int OpeningHoursId { get; set; }
        public string Name { get; set; }

        public OpeningHoursExceptionsModel(int id, string name)
        {
            Grid = new OpeningHoursExceptionsGrid(id);
            OpeningHoursId = id;
            Name = name;
        }

        /// <summary>
        /// This constructor sets only Grid, leaving OpeningHoursId at 0 and Name null, and restores
        /// the grid's state through LoadState.
        /// </summary>
        public OpeningHoursExceptionsModel(Dictionary<string, string> additionalData)
        {
            Grid = new OpeningHoursExceptionsGrid(additionalData);
            Grid.LoadState();
        }
    }
}
