namespace Mimerex.WebApp.Models.Rights
{
    public partial class SuggestUserOrGroupModel
    {
        /// <summary>
        /// A group row without portrait, e-mail or description, such as the "main" entry (id 0) the
        /// group suggest boxes put first.
        /// </summary>
        public SuggestUserOrGroupModel(int id, string name, string organization)
            : this(id, name, organization, null, null, null, isPerson: false)
        {
        }
    }
}
