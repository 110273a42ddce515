/*
 * Holds the latest important news item, read once when the model is built, and works out its link:
 * a provider news page when the item has a positive ProviderId, otherwise the general news page.
 */
using System;

namespace Mimerex.WebApp.Models
{
  public  class ImportantNewsModel
    {
        public NewsToShow News { get; set; }
        public string NewsUrl
        {
            get
            {
                if (News.ProviderId > 0)
                {
                    return Infrastructure.UrlHelper.Action("Index", "ProviderNews", new { id = News.id, providerId = News.ProviderId });
                }
                else
                {
                    return Infrastructure.UrlHelper.Action("ShowNews", "News", new { id = News.id });
                }
            }
        }
        public ImportantNewsModel()
        {
            News = NewsToShow.LatestImportantNews;
        }
    }
}
