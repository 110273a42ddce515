/*
 * Holds an SLA's id, localized name and description, all set once through its only constructor and
 * read-only afterwards.
 */
namespace Mimerex.WebApp.Models.Database
{
    public class SuggestSlaModel
    {
        public int iSlaId { get; private set; }

        public string LocalizedSla { get; private set; }

        public string LocalizedSlaDesc { get; private set; }

        public SuggestSlaModel(int id, string name, string desc)
        {
            iSlaId = id;
            LocalizedSla = name;
            LocalizedSlaDesc = desc;
        }
    }
}
