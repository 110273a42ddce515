namespace Mimerex.WebApp.Models.Database
{
    /// <summary>
    /// The article right, apart from the other person members: it asks the knowledge model.
    /// </summary>
    public partial class tPerson
    {
        public bool CanManageTargetKnowledge(int articleId) => Knowledge.HaveKnowledgeRights(articleId, iPersonId);
    }
}
