/*
 * Gives lazy access to the knowledge-base and news FAQ sets of one section. Each set is built on
 * first read for the current SectionId and then cached. Setting SectionId drops both caches, so
 * the next read rebuilds them for the new section. A SectionId of 0 yields null for both sets, and
 * the knowledge set is also null unless the "Kb" setting is on.
 */
using Mimerex.API;
using Mimerex.WebApp.Models;
using Mimerex.WebApp.Models.Database;
using Mimerex.WebApp.Models.SD;
using Microsoft.Extensions.Configuration;

namespace Mimerex.WebApp.Models
{
    public class FAQModelWrapper
    {
        private bool _knowledgeBaseEnabled;
        private KnowledgeFAQSet _knowledgeFAQSet;
        public NewsFAQSet _newsFaqSet;
        private int _sectionId;

        public FAQModelWrapper()
        {
            // Reads the "Kb" flag once, from configuration taken from the DI container. A missing
            // key gives false, so the knowledge set stays off by default.
            IConfiguration configuration = Mimerex.WebApp.Infrastructure.DIContainerAccessor.Get<IConfiguration>();

            _knowledgeBaseEnabled = configuration.GetValue<bool>("Kb", false);
        }

        public KnowledgeFAQSet KnowledgeFaqSet
        {
            get
            {
                if (SectionId == 0)
                {
                    return null;
                }

                if (!_knowledgeBaseEnabled)
                {
                    return null;
                }

                if (_knowledgeFAQSet == null)
                {
                    _knowledgeFAQSet = new KnowledgeFAQSet(SectionId);
                }

                return _knowledgeFAQSet;
            }
        }

        public NewsFAQSet NewsFaqSet
        {
            get
            {
                if (SectionId == 0)
                {
                    return null;
                }

                if (_newsFaqSet == null)
                {
                    _newsFaqSet = new NewsFAQSet(SectionId);
                }

                return _newsFaqSet;
            }
        }

        public int SectionId
        {
            get
            {
                return _sectionId;
            }

            set
            {
                _sectionId = value;
                // Both caches are cleared so that a set built for the previous section is not
                // returned after the id changes.
                _knowledgeFAQSet = null;
                _newsFaqSet = null;
            }
        }
    }
}
