/*
 * Holds the knowledge-base page state: whether the current person may manage knowledge, that
 * person's id, a selected service and an optional search text. Both constructors read
 * PersonPrincipal.CurrentPerson, so a current person must be available whenever the model is
 * built.
 */
using Mimerex.API;
using Mimerex.WebApp.Infrastructure;
using System.ComponentModel.DataAnnotations;
using Mimerex.WebApp.Resources;

namespace Mimerex.WebApp.Models
{
    public class KnowledgeBaseModel
    {
        #region properties

        public bool canManage;
        public bool searchIncludingSubordinateServices;

        [Display(Name = "Service", ResourceType = typeof(Localization))]
        public int liHdTicketHdSectionIdKb { get; set; }
        
        public string searchedText;

        public int PersonID;
        #endregion
        #region ctor

        public KnowledgeBaseModel()
        {
            canManage = PersonPrincipal.CurrentPerson.CanManageKnowledges();
            PersonID = PersonPrincipal.CurrentPerson.iPersonId;
        }

        /// <summary>
        /// Does the same as the parameterless constructor and also stores the search expression;
        /// searchIncludingSubordinateServices is false after either constructor.
        /// </summary>
        public KnowledgeBaseModel(string searchExp)
        {
           
            PersonID = PersonPrincipal.CurrentPerson.iPersonId;
            canManage = PersonPrincipal.CurrentPerson.CanManageKnowledges();
            this.searchedText = searchExp;
        }
        #endregion
    }
}
