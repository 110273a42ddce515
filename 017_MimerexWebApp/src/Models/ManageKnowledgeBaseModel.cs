/*
 * Gives the knowledge management view a KnowledgeGrid, created new by the constructor.
 */
using Mimerex.API;
using Mimerex.WebApp.Infrastructure;
using System.ComponentModel.DataAnnotations;
using Mimerex.WebApp.Resources;
using Mimerex.WebApp.Models.KnowledgeBase;

namespace Mimerex.WebApp.Models
{
    public class ManageKnowledgeBaseModel
    {
        #region properties

        /// <summary>
        /// The setter is protected, so only this class or a subclass can replace the grid after
        /// construction.
        /// </summary>
        public KnowledgeGrid Grid { get; protected set; }
        #endregion

        #region ctor
        public ManageKnowledgeBaseModel()
        {
            Grid  = new KnowledgeGrid();
        }

       
        #endregion
    }
}
