/*
 * Serves shared-view lookups by passing each call straight to the repository in the public
 * gridRepository field, which starts as a new GridRepository but can be replaced; results come
 * back unchanged.
 */
using Mimerex.WebApp.Models.Database;
using Mimerex.WebApp.Repository.Common;
using Mimerex.WebApp.Repository.Common.Interfaces;
using Mimerex.WebApp.Service.Common.Interfaces;
using System.Collections.Generic;

namespace Mimerex.WebApp.Service.Common
{
    public class GridService : IGridService
    {
        // Current repository for this service
        public IGridRepository gridRepository = new GridRepository();

        public List<SharedViewExtended> GetAllSharedViews()
        {
            return gridRepository.GetAllSharedViews();
        }

        /// <summary>
        /// Returns plain integers rather than extended view records, and passes personId through
        /// without checking it.
        /// </summary>
        public List<int> GetAllSharedViewsForUser(int personId)
        {
            return gridRepository.GetAllSharedViewsForUser(personId);
        }
    }
}
